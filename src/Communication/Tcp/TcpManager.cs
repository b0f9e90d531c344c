using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Evdenia.Configuration.Registry;
using Evdenia.Properties;
using Evdenia.Utils;

namespace Evdenia.Communication.Tcp
{
    // Implements TCP connection to a remote host, with optional SSL connection.
    internal class TcpManager : IDisposable
    {
        /// <summary>
        /// Each read requests at most this many bytes, so one DataArrived call never carries more
        /// than 8192 bytes.
        /// </summary>
        private const int ReceiveBufferSize = 8192;

        // KeepAlive socket option - time in ms after which the socket should send a keepalive probe
        private const int KeepAliveTime = 600000;

        // KeepAlive socket option - interval in ms on which keepalive probes should be sent
        private const int KeepAliveInterval = 1000;

        /// <summary>
        /// Chain problems that only mean the issuer or revocation could not be confirmed; any other
        /// chain status counts as a hard error and is never silently accepted from the registry.
        /// </summary>
        private const X509ChainStatusFlags SoftCertificateErrors = X509ChainStatusFlags.UntrustedRoot |
                                                                     X509ChainStatusFlags.RevocationStatusUnknown |
                                                                     X509ChainStatusFlags.PartialChain |
                                                                     X509ChainStatusFlags.OfflineRevocation;

        /// <summary>
        /// Replaced in SetupSsl when the handshake is retried, and set to null when ReadAsync ends.
        /// </summary>
        TcpClient _client;

        /// <summary>
        /// Used in the registry key for remembered certificates, together with the port.
        /// </summary>
        private string _host;
        /// <summary>
        /// Null when the host was given as an address, so GetHostName returns a name only when one
        /// was resolved here.
        /// </summary>
        private string _hostName;

        private readonly byte[] _receiveBuffer = new byte[ReceiveBufferSize];

        private int _port;

        private Stream _stream;

        private bool _disconnectedByClient;
        /// <summary>
        /// Cleared when SetupSsl starts and set by the certificate dialog; SetupSsl reads it after
        /// a failed handshake to decide whether to reconnect and retry.
        /// </summary>
        private bool _userAllowedConnection;

        public bool Connected => _client?.Client?.Connected == true;

        public delegate void ConnectDoneEventHandler();
        public delegate void DataArrivedEventHandler(byte[] data);
        public delegate void DisconnectedEventHandler(bool networkError);

        public event ConnectDoneEventHandler ConnectDone;
        public event DataArrivedEventHandler DataArrived;
        public event DisconnectedEventHandler Disconnected;

        // Connects to the host by hostname and port -- asynchronous
        // Returns true when connection is successfully made
        public async Task<bool> Connect(string host, int port, bool tls)
        {
            // Reset so a ReadAsync loop on this connection reports a later disconnect unless
            // Disconnect is called again.
            _disconnectedByClient = false;
            IPEndPoint endpoint = GeneralUtils.AddressPortToEndpoint(host, port);

            try
            {
                // No endpoint means the host could not be parsed as an address, so TcpClient
                // resolves the name itself; this runs on the pool because that constructor blocks.
                if (endpoint == null)
                {
                    await Task.Run(() => _client = new TcpClient(host, port)).ConfigureAwait(true);
                    _host = _hostName = host;
                }
                else
                {
                    // The socket was created in IPv4 or IPv6 mode, depending on the system configuration and the DNS response.
                    _client = new TcpClient(endpoint.AddressFamily);
                    // ReSharper disable once AsyncConverter.AsyncAwaitMayBeElidedHighlighting
                    await _client.ConnectAsync(endpoint.Address, endpoint.Port).ConfigureAwait(true);
                    _host = host;
                    _hostName = null;
                }
                _port = port;

                // On the retry path SetupSsl swaps _client, so the stream returned belongs to the
                // new client, not the one GetStream was called on here.
                _stream = tls ? await SetupSsl(_client.GetStream(), host).ConfigureAwait(true) : _client.GetStream();

                if (_stream == null)
                {
                    _client?.Dispose();
                    return false;
                }
                // Keepalive is set only after TLS succeeds, on whichever socket ended up in
                // _client.
                SetupKeepAlive(_client.Client);
                
            }
            catch (SocketException) // Can be triggered by Connect()
            {
                _client?.Dispose();
                return false;
            }
            catch (IOException) // Can be triggered by GetStream()
            {
                _client?.Dispose();
                return false;
            }
            catch (AuthenticationException) // Can be triggered by the retried handshake in SetupSsl()
            {
                _client?.Dispose();
                return false;
            }

            // Raised only on success; the failure paths return false without any event.
            ConnectDone?.Invoke();
            return true;
        }

        // If remote certificate is invalid, check if the errors are soft and let user decide
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Validation callback, called again during the retried handshake.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // Without a certificate there is nothing to show the user or remember, so the
            // connection is refused outright.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
                return false;

            var errorMessages = new List<string>();
            var hasHardErrors = false;

            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                errorMessages.Add(Strings.CertNameMismatch + "\r\n");
            }
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                foreach (var chainStatus in chain.ChainStatus)
                {
                    errorMessages.Add(chainStatus.StatusInformation);
                    // Any status bit outside the soft set marks the chain as hard-failed.
                    if ((chainStatus.Status & ~SoftCertificateErrors) != 0)
                        hasHardErrors = true;
                }
            }

            // A remembered hash is honoured only when every error is soft; with hard errors the
            // dialog is always shown.
            if (!hasHardErrors && RegistryUtils.GetRegistryValue($@"{RegistryConstants.RegBasePath}\{RegistryConstants.RegKeyCertificates}\{_host}|{_port}", RegistryConstants.RegNameCertHash, "") == certificate.GetCertHashString())
                return true;

            using (var cert = new X509Certificate2(certificate))
            {
                _userAllowedConnection = WindowsFormsUtils.ShowSecurityAlertDialog(hasHardErrors, _host, cert, errorMessages);

                if (!_userAllowedConnection)
                    return false;

                // The hash is stored per host and port, so the same certificate on another port
                // asks again.
                RegistryUtils.SetRegistryValue($@"{RegistryConstants.RegBasePath}\{RegistryConstants.RegKeyCertificates}\{_host}|{_port}", RegistryConstants.RegNameCertHash,
                    certificate.GetCertHashString(), Microsoft.Win32.RegistryValueKind.String);
            }            
            // Returns false even after the user agrees: this handshake fails, and SetupSsl
            // reconnects and retries, when the stored hash now matches.
            return false;
        }

        // Reinitializes underlying TcpClient and performs SSL handshake with given hostname
        // Returns new SSL stream on success, null otherwise
        private async Task<Stream> SetupSsl(Stream insecureStream, string serverName)
        {
            _userAllowedConnection = false;
            var sslStream = new SslStream(insecureStream, false, ValidateServerCertificate, null);
            // Kept before the first stream is closed, since closing it also closes the socket that
            // the retry must reconnect to.
            var remoteEp = _client.Client.RemoteEndPoint;

            try
            {
                // Revocation is checked (last argument true), which may produce the soft
                // revocation statuses.
                await sslStream.AuthenticateAsClientAsync(serverName, new X509CertificateCollection(), true);
            }
            catch (AuthenticationException)
            {
                sslStream.Close();

                // A failure the user did not accept, or a hard error, ends here with no retry.
                if (!_userAllowedConnection)
                    return null;

                // Recreate initial connection then retry the handshake
                _client = new TcpClient(remoteEp.AddressFamily);
                switch (remoteEp)
                {
                    case IPEndPoint ipEndPoint:
                        // ConnectAsync is bugged on mono and will fail silently
                        await _client.ConnectAsync(ipEndPoint.Address, ipEndPoint.Port).ConfigureAwait(true);
                        break;
                    case DnsEndPoint dnsEndPoint:
                        await _client.ConnectAsync(dnsEndPoint.Host, dnsEndPoint.Port).ConfigureAwait(true);
                        break;
                }
                sslStream = new SslStream(_client.GetStream(), false, ValidateServerCertificate, null);
                // A second AuthenticationException propagates to Connect, which disposes the new
                // client and returns false.
                await sslStream.AuthenticateAsClientAsync(serverName);

                return sslStream;
            }

            return sslStream;            
        }

        // Enables and adjusts keepalive packets on the connection
        private static void SetupKeepAlive(Socket socket)
        {
            // 4 bytes; the buffer holds three 32-bit fields: on/off, idle time, probe interval.
            int size = Marshal.SizeOf(0u);               // Calculate size of unsigned (32-bit) int

            byte[] inOptionValues = new byte[size * 3];  // Create an empty array to hold the three values.

            // Now set the three values in their proper places.
            // We use 1 (TRUE) to indicate that we want to turn keep-alive on. For a BOOL, Windows considers all
            // non-zero values to be TRUE, so we could use any non-zero value here, but for the purposes of writing
            // cross-platform code, we really should stick to using 1 for TRUE when there's a choice, because some
            // platforms (e.g., Linux) implement BOOL being a byte (which is standard), and others (Windows) implement
            // BOOL to be a 32-bit int (which is non-standard). 1 works in both cases; 2 doesn't.
            Buffer.BlockCopy(BitConverter.GetBytes((uint)1), 0, inOptionValues, 0, size);           // OnOff
            // 600000 ms, so the first probe is sent after 10 minutes of silence.
            Buffer.BlockCopy(BitConverter.GetBytes((uint)KeepAliveTime), 0, inOptionValues, size, size);       // Keep Alive Time
            // Probes then follow every 1000 ms.
            Buffer.BlockCopy(BitConverter.GetBytes((uint)KeepAliveInterval), 0, inOptionValues, size * 2, size);  // Keep Alive Interval

            // Now make the call
            socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }

        // Work loop, reads until connection is broken
        public async Task ReadAsync()
        {
            try
            {
                while (true)
                {
                    // Stays on the captured context, so DataArrived handlers run on the caller's
                    // thread (normally the UI thread).
                    var read = await _stream.ReadAsync(_receiveBuffer, 0, ReceiveBufferSize).ConfigureAwait(true);
                    // Copies only the bytes read, because the buffer is reused; a read of 0
                    // delivers an empty array before the loop stops.
                    DataArrived?.Invoke(_receiveBuffer.Take(read).ToArray());
                    if (!_client.Client.Connected || read == 0)
                        break;
                }
                // A clean close started locally raises no event; a remote close raises
                // Disconnected(false).
                if (!_disconnectedByClient)
                    Disconnected?.Invoke(false);
            }
            catch (IOException) // Cancel called on MyNetworkStream or underlying Socket
            {               
                if (!_disconnectedByClient)
                    Disconnected?.Invoke(true);
            }
            catch (ObjectDisposedException)
            {
                // occurs when reading following Disconnect usage                
            }
            finally
            {
                // After the loop ends the manager holds no connection; Connected then reports
                // false.
                _stream = null;
                _client = null;
            }
        }

        // Writes data to underlying stream
        // Returns true upon successful write
        public bool Write(byte[] data)
        {
            // Returns false without writing when no connection is open.
            if (!Connected) return false;
            try
            {
                _stream?.Write(data, 0, data.Length);                
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }

        // Used for voluntarily disconnecting from the host
        public bool Disconnect()
        {
            // Already closed counts as success and leaves _disconnectedByClient unchanged.
            if (_client == null || !_client.Connected)
                return true;

            // Set before closing so the read loop, which wakes on the close, knows not to report
            // the disconnect.
            _disconnectedByClient = true;
            _stream?.Close();
            _client?.Close();
            return true;
        }

        public IPEndPoint GetLocalEndpoint()
        {
            return (IPEndPoint)_client.Client.LocalEndPoint;
        }

        public IPEndPoint GetRemoteEndpoint()
        {
            return (IPEndPoint)_client.Client.RemoteEndPoint;
        }

        public string GetHostName()
        {
            return _hostName;
        }

        public void Dispose()
        {
            _stream?.Dispose();
            _client?.Dispose();
        }
    }
}
