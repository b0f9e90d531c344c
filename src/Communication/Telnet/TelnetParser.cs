using System;
using System.Collections.Generic;
using System.Globalization;

namespace Evdenia.Communication.Telnet;

/// <summary>
/// Processes the Telnet stream data.
/// </summary>
internal class TelnetParser
{
    /// <summary>
    /// Response generation event handler.
    /// </summary>
    /// <param name="data">The response.</param>
    public delegate void ResponseGeneratedEventHandler(byte[] data);

    public enum TelnetState
    {
        /// <summary>
        /// normal global state
        /// </summary>
        GoNorm,

        /// <summary>
        /// global state after IAC received
        /// </summary>
        GoIac,

        /// <summary>
        /// global state after IAC DO received
        /// </summary>
        GoIacDo,

        /// <summary>
        /// global state after IAC DONT received
        /// </summary>
        GoIacDont,

        /// <summary>
        /// global state after IAC WILL received
        /// </summary>
        GoIacWill,

        /// <summary>
        /// global state after IAC WONT received
        /// </summary>
        GoIacWont,

        /// <summary>
        /// global state after IAC SB received
        /// </summary>
        GoIacSb
    }

    /// <summary>
    /// Holds the bytes received after IAC SB, up to the next IAC. Index 0 is the option code and
    /// index 1 is the subcommand, where 1 means SEND.
    /// </summary>
    private readonly List<byte> _subNegotiationParameters = new List<byte>();

    /// <summary>
    /// These flags make each reply go out only once, so that two peers that keep confirming each
    /// other do not loop forever.
    /// </summary>
    private bool _telnetEcho;
    private bool _telnetIGoAhead;
    private bool _telnetTerminalTypeSent;
    private bool _telnetUGoAhead;

    /// <summary>
    /// Current Telnet state.
    /// </summary>
    public TelnetState CurrentTelnetState { get; set; }

    /// <summary>
    /// Response generation event.
    /// </summary>
    public event ResponseGeneratedEventHandler ResponseGenerated;

    /// <summary>
    /// Processes the data.
    /// </summary>
    /// <param name="b">The data to process.</param>
    public void ProcessByte(byte b)
    {
        // Each state handles exactly one byte and returns the next state. Every handler except
        // IacSb goes back to GoNorm, so a command ends after its option byte.
        switch (CurrentTelnetState)
        {
            case TelnetState.GoIac:
                CurrentTelnetState = Iac(b);
                break;

            case TelnetState.GoIacDo:
                CurrentTelnetState = IacDo(b);
                break;

            case TelnetState.GoIacDont:
                CurrentTelnetState = IacDont(b);
                break;

            case TelnetState.GoIacWill:
                CurrentTelnetState = IacWill(b);
                break;

            case TelnetState.GoIacWont:
                CurrentTelnetState = IacWont(b);
                break;

            case TelnetState.GoIacSb:
                CurrentTelnetState = IacSb(b);
                break;

            // A byte in GoNorm leaves the state as it is.
            case TelnetState.GoNorm:
                break;

            default:
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                                                                  Properties.Strings.VariableHasInvalidValue,
                                                                  nameof(CurrentTelnetState)));
        }
    }

    /// <summary>
    /// Determines whether there is an unfinished Telnet command.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if the input contains an unfinished Telnet command, <c>false</c> otherwise.
    /// </returns>
    public bool AwaitingData()
    {
        // True between an IAC and the byte that completes its command, including the whole time
        // inside a subnegotiation.
        return CurrentTelnetState != TelnetState.GoNorm;
    }

    /// <summary>
    /// Processes the IAC command received.
    /// </summary>
    /// <param name="b">The character received.</param>
    private TelnetState Iac(byte b)
    {
        switch (b)
        {
            case 253: // DO
                return TelnetState.GoIacDo;

            case 254: // DONT
                return TelnetState.GoIacDont;

            case 251: // WILL
                return TelnetState.GoIacWill;

            case 252: // WONT
                return TelnetState.GoIacWont;

            case 250: // SB
                // Cleared here so that bytes from an earlier subnegotiation cannot be read as part
                // of this one.
                _subNegotiationParameters.Clear();
                return TelnetState.GoIacSb;

            case 240: //SE
            {
                // Both the option code and the subcommand are needed. A shorter block is dropped
                // without a reply, and the state still returns to GoNorm.
                if (_subNegotiationParameters.Count < 2)
                {
                    break;
                }

                switch (_subNegotiationParameters[0])
                {
                    case 24: // TERM ('\030')
                        if (_subNegotiationParameters[1] == 1) // SEND
                        {
                            // Answers SEND with IS and the terminal name. The trailing IAC SE
                            // closes the subnegotiation.
                            ResponseGenerated?.Invoke(new byte[]
                            {
                                255, // IAC
                                250, // SB
                                24, // TERM
                                0, // IS
                                Convert.ToByte('D'),
                                Convert.ToByte('E'),
                                Convert.ToByte('C'),
                                Convert.ToByte('-'),
                                Convert.ToByte('V'),
                                Convert.ToByte('T'),
                                Convert.ToByte('1'),
                                Convert.ToByte('0'),
                                Convert.ToByte('0'),
                                255, // IAC
                                240 // SE
                            });
                        }

                        break;

                    case 32: // TSPEED (' ')
                        if (_subNegotiationParameters[1] == 1)
                        {
                            // WILL TSPEED goes out before the IS reply, so the server sees the
                            // option agreed before it reads the speed.
                            ResponseGenerated?.Invoke(new[]
                            {
                                (byte)255, // IAC: WILL TSPEED
                                (byte)251,
                                (byte)32
                            });

                            // The speed is sent as "transmit,receive", and both are 57600.
                            ResponseGenerated?.Invoke(new byte[]
                            {
                                255, // IAC
                                250, // SB
                                32, // TSPEED
                                0, // IS
                                Convert.ToByte('5'),
                                Convert.ToByte('7'),
                                Convert.ToByte('6'),
                                Convert.ToByte('0'),
                                Convert.ToByte('0'),
                                Convert.ToByte(','),
                                Convert.ToByte('5'),
                                Convert.ToByte('7'),
                                Convert.ToByte('6'),
                                Convert.ToByte('0'),
                                Convert.ToByte('0'),
                                255, // IAC
                                240 // SE
                            });
                        }
                        break;
                }
            }
                break;
        }

        return TelnetState.GoNorm;
    }

    /// <summary>
    /// Processes the IAC DO command received.
    /// </summary>
    /// <param name="b">The character received.</param>
    private TelnetState IacDo(byte b)
    {
        switch (b)
        {
            case 0: // TRANSMIT-BINARY
                // Binary transmission and echo by this side are refused with WONT (252).
                ResponseGenerated?.Invoke(new byte[] { 255, 252, 0 });
                break;
            case 1: // ECHO
                ResponseGenerated?.Invoke(new byte[] { 255, 252, 1 });
                break;
            case 31: // WINSZ
                // The window size goes out as IAC SB 31 followed by width and height, each two
                // bytes with the high byte first. Here 0,80 gives 80 columns and 0,25 gives 25
                // rows.
                ResponseGenerated?.Invoke(new byte[] { 255, 250, 31, 0, 80, 0, 25, 255, 240 });
                break;

            case 3: // SUPPRESS-GO-AHEAD
                // WILL is sent only the first time. A repeated DO is not answered, which stops the
                // loop.
                if (!_telnetIGoAhead)
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 251, 3 });
                    _telnetIGoAhead = true;
                }
                break;

            case 24: // TERM
                // The terminal type is sent at most once until ToConnectedState resets the flag.
                if (!_telnetTerminalTypeSent)
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 251, 24 });
                    ResponseGenerated?.Invoke(new[]
                    {
                        // IAC
                        (byte)255,
                        // SB
                        (byte)250,
                        // TERM-IS
                        (byte)24,
                        (byte)0,
                        // V
                        Convert.ToByte('V'),
                        // T
                        Convert.ToByte('T'),
                        // 1
                        Convert.ToByte('1'),
                        // 0
                        Convert.ToByte('0'),
                        // 0
                        Convert.ToByte('0'),
                        // IAC
                        (byte)255,
                        // SE
                        (byte)240
                    });
                    _telnetTerminalTypeSent = true;
                }
                break;
            // Unlike TERM this has no flag, so every DO TSPEED gets a full reply again.
            case 32: // TSPEED
                ResponseGenerated?.Invoke(new byte[] { 255, 251, 32 });
                ResponseGenerated?.Invoke(new[]
                {
                    // IAC
                    (byte)255,
                    // SB
                    (byte)250,
                    // TSPEED-IS
                    (byte)32,
                    (byte)0,
                    // 5
                    Convert.ToByte('5'),
                    // 7
                    Convert.ToByte('7'),
                    // 6
                    Convert.ToByte('6'),
                    // 0
                    Convert.ToByte('0'),
                    // 0
                    Convert.ToByte('0'),
                    // ,
                    Convert.ToByte(','),
                    // 5
                    Convert.ToByte('5'),
                    // 7
                    Convert.ToByte('7'),
                    // 6
                    Convert.ToByte('6'),
                    // 0
                    Convert.ToByte('0'),
                    // 0
                    Convert.ToByte('0'),
                    // IAC
                    (byte)255,
                    // SE
                    (byte)240
                });
                break;
            case 37: // ENVIRON
                ResponseGenerated?.Invoke(new byte[] { 255, 251, 37 });
                // The ENVIRON IS block is sent with three zero bytes after IS.
                ResponseGenerated?.Invoke(new[]
                {
                    // IAC
                    (byte)255,
                    // SB
                    (byte)250,
                    // ENVIRONMENT-IS
                    (byte)37,
                    (byte)0,
                    (byte)0,
                    (byte)0,
                    (byte)0,
                    // IAC
                    (byte)255,
                    // SE
                    (byte)240
                });
                break;

            default:
                // Any option not listed above is refused with WONT.
                ResponseGenerated?.Invoke(new byte[] { 255, 252, b });
                break;
        }

        return TelnetState.GoNorm;
    }

    /// <summary>
    /// Processes the IAC DONT command received.
    /// </summary>
    /// <param name="b">The character received.</param>
    private TelnetState IacDont(byte b)
    {
        switch (b)
        {
            case 1: // ECHO
                if (!_telnetEcho)
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 252, 1 });
                    _telnetEcho = true;
                }
                break;

            case 3: // SUPPRESS-GO-AHEAD
                if (!_telnetUGoAhead)
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 252, 3 });
                    _telnetUGoAhead = true;
                }
                break;

            // An SE after DONT is ignored with no reply.
            case 240: // SE
                break;

            default:
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 252, b });
                    break;
                }
        }

        return TelnetState.GoNorm;
    }

    /// <summary>
    /// Processes the IAC WILL command received.
    /// </summary>
    /// <param name="b">The character received.</param>
    private TelnetState IacWill(byte b)
    {
        switch (b)
        {
            case 1: // ECHO
                // Because ToConnectedState sets _telnetEcho to true, a WILL ECHO answering our own
                // DO ECHO is not confirmed a second time.
                if (!_telnetEcho)
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 253, 1 });
                    _telnetEcho = true;
                }
                break;

            case 3: // SUPPRESS-GO-AHEAD
                if (!_telnetUGoAhead)
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 253, 3 });
                    _telnetUGoAhead = true;
                }
                break;

            default:
                // Every WILL other than ECHO and SUPPRESS-GO-AHEAD is refused with DONT (254).
                ResponseGenerated?.Invoke(new byte[] { 255, 254, b });
                break;
        }

        return TelnetState.GoNorm;
    }

    /// <summary>
    /// Processes the IAC WONT command received.
    /// </summary>
    /// <param name="b">The character received.</param>
    private TelnetState IacWont(byte b)
    {
        switch (b)
        {
            case 1: // ECHO
                // The DONT reply is sent only when echo was on, and echo is then marked off.
                if (_telnetEcho)
                {
                    ResponseGenerated?.Invoke(new byte[] { 255, 254, 1 });
                    _telnetEcho = false;
                }
                break;

            case 3: // SUPPRESS-GO-AHEAD
                // This reply is always sent. Clearing _telnetIGoAhead lets a later DO
                // SUPPRESS-GO-AHEAD get a WILL again.
                ResponseGenerated?.Invoke(new byte[] { 255, 254, 3 });
                _telnetIGoAhead = false;
                break;

            case 5: // STATUS
            case 6: // TIMING-MARK
            case 32: // TSPEED
            case 33: // TOGGLE-FLOW-CONTROL
            case 34: // LINEMODE
            case 35: // X-DISPLAY-LOCATION
            case 36: // ENVIRON
            case 39: // NEW-ENVIRON
                // These options are answered with DONT. Every other WONT is answered with WONT.
                ResponseGenerated?.Invoke(new byte[] { 255, 254, b });
                break;

            default:
                ResponseGenerated?.Invoke(new byte[] { 255, 252, b });
                break;
        }

        return TelnetState.GoNorm;
    }

    /// <summary>
    /// Processes the IAC SB command received.
    /// </summary>
    /// <param name="b">The character received.</param>
    private TelnetState IacSb(byte b)
    {
        // If IAC has been received
        if (b == DataByte.IAC)
        {
            // The next byte is handed to Iac. When it is SE, Iac reads the parameters collected
            // so far.
            return TelnetState.GoIac;
        }

        _subNegotiationParameters.Add(b);

        return TelnetState.GoIacSb;
    }

    /// <summary>
    /// Resets the negotiation flags for a new connection, then sends the opening offers in one
    /// block. _telnetEcho and _telnetUGoAhead start as true because DO ECHO and DO
    /// SUPPRESS-GO-AHEAD are sent here, so the server's WILL is not answered again.
    /// </summary>
    public void ToConnectedState()
    {
        _telnetUGoAhead = true;
        _telnetIGoAhead = false;
        _telnetEcho = true;
        _telnetTerminalTypeSent = false;
        ResponseGenerated?.Invoke(new byte[]
        {
            255, // IAC
            253, // DO
            1,   // ECHO
            255, // IAC
            253, // DO
            3,   // SUPPRESS-GO-AHEAD
            255, // IAC
            251, // WILL
            31,  // WINSIZE
            255, // IAC
            251, // WILL
            24   // TERM
        });
    }
}
