using System;
using System.Threading.Tasks;
using Evdenia.Communication.Tcp;
using Evdenia.Communication.Telnet;
using Evdenia.Utils;

namespace Evdenia.Communication
{
    internal class DataRouter
    {
        private readonly TelnetParser _telnetParser;
        private readonly SequencesParser _sequencesParser;

        private bool _parsingAllowed;

        public TcpManager TcpManager { get; }


        public DataRouter(SequencesParser sequencesParser)
        {
            TcpManager = new TcpManager();
            _telnetParser = new TelnetParser();

            _sequencesParser = sequencesParser;

            TcpManager.ConnectDone += StartReadCycle;
            TcpManager.DataArrived += ParseData;
            TcpManager.Disconnected += HandleDisconnected;

            _telnetParser.ResponseGenerated += SendBytes;
            _sequencesParser.ResponseGenerated += SendString;
        }

        /// <summary>
        /// Reads each byte from the data and if the telnet parser is waiting for more data,
        /// it transfers the data to the telnet parser, otherwise to the sequence parser.
        /// </summary>
        /// <param name="data">Data to be parsed.</param>
        public void ParseData(byte[] data)
        {
            if (!_parsingAllowed) return;

            // Notify the sequence parser that we have received some data
            _sequencesParser.ReceiveDataStarted();

            foreach (byte item in data)
            {
                if (_telnetParser.AwaitingData())
                {
                    _telnetParser.ProcessByte(item);
                }
                else if (_sequencesParser.NormalState && item == DataByte.IAC)
                {
                    _telnetParser.CurrentTelnetState = TelnetParser.TelnetState.GoIac;
                }
                else
                {
                    _sequencesParser.ProcessByte(item);
                }
            }

            // Notify the sequence parser that we have finished with receiving the data
            _sequencesParser.ReceiveDataFinished();
        }

        /// <summary>
        /// Async void: exceptions from the read loop are not observed by any caller. Parsing is
        /// enabled before reading starts so the first block is not dropped.
        /// </summary>
        private async void StartReadCycle()
        {
            _parsingAllowed = true;
            _telnetParser.ToConnectedState();
            // Reading starts once Connect has returned and the window has reset its screen for
            // the new connection; a first block already buffered (as after a TLS handshake) would
            // otherwise be parsed at once and then wiped by that reset.
            await Task.Yield();
            await TcpManager.ReadAsync();
        }

        public void Disconnect()
        {
            // Cleared before the socket closes so data arriving during shutdown is discarded.
            _parsingAllowed = false;
            TcpManager.Disconnect();
        }

        private void HandleDisconnected(bool networkError)
        {
            _parsingAllowed = false;
            _sequencesParser.Disconnect(networkError);
        }

        /// <summary>
        /// Empty responses are dropped rather than written as zero-length sends.
        /// </summary>
        public void SendBytes(byte[] data)
        {
            if (data.Length <= 0)
            {
                return;
            }

            TcpManager.Write(data);
        }

        public void SendString(string data)
        {
            // Encoded with the code page currently in effect in the sequence parser.
            SendBytes(EncodingUtils.StringToBytes(data, _sequencesParser.CurrentCodePage));
        }
    }
}
