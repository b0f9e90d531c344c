/*
 * Plays the remote host for one terminal connection. The constructor binds a loopback listener,
 * and Accept takes the terminal's connection, optionally through TLS, and starts a background
 * reader. The test then writes with Send and checks what came back with Received, WaitFor or
 * WaitForClose. The reader appends each chunk to a shared list under its lock and pulses it, while
 * the waiting methods sleep on that same monitor with a deadline. A wait therefore ends as soon as
 * matching bytes or the close arrive. Text is decoded as Windows-1250 unless another encoding is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Evdenia.Tests.Harness
{
    /// <summary>
    /// The host side of a test: a listener on 127.0.0.1 that sends what the test says and keeps
    /// every byte the terminal sends.
    /// </summary>
    internal sealed class LoopbackHost : IDisposable
    {
        public static readonly Encoding Cp1250 = Encoding.GetEncoding("windows-1250");
        /// <summary>
        /// Latin-1 maps each byte to the char of the same value, which is how TelnetOffers is
        /// written.
        /// </summary>
        public static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// The terminal's answer to a telnet terminal-type request, as 1250 text.
        /// </summary>
        public static readonly string TelnetTypeReply = Cp1250.GetString(new byte[] { 255, 250, 24, 0 }) + "DEC-VT100" + Cp1250.GetString(new byte[] { 255, 240 });

        /// <summary>
        /// The telnet offers the terminal sends when it connects.
        /// </summary>
        public const string TelnetOffers = "\u00ff\u00fd\u0001\u00ff\u00fd\u0003\u00ff\u00fb\u001f\u00ff\u00fb\u0018";

        private readonly TcpListener _listener;
        private readonly List<byte> _received = new List<byte>();
        private TcpClient _client;
        private System.IO.Stream _stream;

        /// <summary>
        /// With port 0 the system picks a free port, and Port reads back the one chosen.
        /// </summary>
        public LoopbackHost(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            // This is set before Start so that a fixed port can be bound again soon after an
            // earlier listener released it.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public bool ClientClosed { get; private set; }

        /// <summary>
        /// Accepts the terminal; with a certificate, as a TLS server that accepts again after a
        /// handshake the terminal broke off (it reconnects once the user trusts the certificate).
        /// </summary>
        public void Accept(int timeoutMs = 10000, X509Certificate2 certificate = null)
        {
            // Each attempt waits at most timeoutMs for a connection. A failed TLS handshake closes
            // that client and loops back for the next one.
            while (true)
            {
                var accept = _listener.AcceptTcpClientAsync();
                if (!accept.Wait(timeoutMs))
                {
                    throw new TimeoutException("The terminal did not connect");
                }
                _client = accept.Result;
                if (certificate == null)
                {
                    _stream = _client.GetStream();
                    break;
                }
                var tls = new SslStream(_client.GetStream());
                try
                {
                    tls.AuthenticateAsServer(certificate);
                    _stream = tls;
                    break;
                }
                catch (Exception e) when (e is AuthenticationException || e is System.IO.IOException)
                {
                    // Counted so a test can see how many handshakes failed before one succeeded.
                    HandshakesRefused++;
                    _client.Close();
                }
            }
            // The reader starts only once _stream holds the final plain or TLS stream.
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        public int HandshakesRefused { get; private set; }

        private void ReadLoop()
        {
            var buffer = new byte[65536];
            try
            {
                int read;
                while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // The lock guards _received against the test thread, and PulseAll wakes every
                    // WaitFor and WaitForClose blocked on it.
                    lock (_received)
                    {
                        _received.AddRange(buffer.Take(read));
                        Monitor.PulseAll(_received);
                    }
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
            }
            // Reached at end of stream or after a caught read error. ClientClosed is set under the
            // lock and waiters are woken so that WaitForClose can return.
            lock (_received)
            {
                ClientClosed = true;
                Monitor.PulseAll(_received);
            }
        }

        public void Send(byte[] data) => _stream.Write(data, 0, data.Length);

        public void Send(string text, Encoding encoding = null) => Send((encoding ?? Cp1250).GetBytes(text));

        public byte[] Received
        {
            get { lock (_received) return _received.ToArray(); }
        }

        public string ReceivedText(Encoding encoding = null) => (encoding ?? Cp1250).GetString(Received);

        public void Clear()
        {
            lock (_received) _received.Clear();
        }

        /// <summary>
        /// Waits until the received text contains the given text, and returns all received text.
        /// </summary>
        public string WaitFor(string text, int timeoutMs = 10000, Encoding encoding = null, int count = 1)
        {
            // One deadline covers the whole wait. Each wake-up re-decodes all bytes received so
            // far and sleeps only for the time left.
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_received)
            {
                while (true)
                {
                    var all = (encoding ?? Cp1250).GetString(_received.ToArray());
                    if (Count(all, text) >= count)
                    {
                        return all;
                    }
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("The host did not receive \"" + text + "\"; it has \"" + all + "\"");
                    }
                    // Wait releases the lock while sleeping, which lets ReadLoop add bytes.
                    Monitor.Wait(_received, left);
                }
            }
        }

        public static int Count(string all, string text)
        {
            var count = 0;
            // Occurrences do not overlap, because each search resumes after the previous match:
            // "aaaa" holds "aa" twice.
            for (var i = all.IndexOf(text, StringComparison.Ordinal); i >= 0; i = all.IndexOf(text, i + text.Length, StringComparison.Ordinal))
            {
                count++;
            }
            return count;
        }

        public void WaitForClose(int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_received)
            {
                while (!ClientClosed)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("The terminal did not close the connection");
                    }
                    Monitor.Wait(_received, left);
                }
            }
        }

        public void CloseClient()
        {
            // Shuts down both directions before closing, so the terminal sees the connection end.
            _client?.Client.Shutdown(SocketShutdown.Both);
            _client?.Close();
        }

        public void Dispose()
        {
            _client?.Close();
            _listener.Stop();
        }
    }
}
