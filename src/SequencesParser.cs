using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evdenia.CommonForms;
using Evdenia.Communication;
using Evdenia.Communication.DataTransmit;
using Evdenia.Print;
using Evdenia.Properties;
using Evdenia.Utils;

namespace Evdenia
{
    /// <summary>
    /// Turns the bytes the host sends (after telnet) into characters, VT100 sequences and the
    /// host's private commands, and routes them to the terminal and the main window.
    /// </summary>
    internal class SequencesParser : IDisposable
    {
        /// <summary>
        /// Prefix of both the private commands (host to client) and the replies (client to host).
        /// </summary>
        private const string CommandPrefix = "\x1B#$%&";

        /// <summary>
        /// Commands that answer the host, so that malformed fields are answered with error.
        /// </summary>
        private static readonly string[] RepliedCommands =
        {
            "TERMINAL.SIZE", "PREVIEW.SHOW", "PREVIEW.UPDATE", "MESSAGE.SHOW", "CLIPBOARD.GET",
            "FILE.DOWNLOAD", "FILE.UPLOAD", "HTTP.DOWNLOAD", "HTTP.UPLOAD", "PRINT.INIT",
            "DIALOG.OPEN", "DIALOG.SAVE", "DIALOG.FOLDER", "PROGRAM.RUN", "PROGRAM.TERMINAL",
            "INFO.COMPUTER", "INFO.USER", "INFO.OS", "INFO.DOTNET", "INFO.ENV", "INFO.PRINTERS",
            "INFO.VERSION", "INFO.FOLDERS", "INFO.ADDRESS", "INFO.ID"
        };

        /// <summary>
        /// Ok needs no reply. ResponseOk and ResponseOkFinished both answer "ok", ResponseError
        /// answers "error" and ResponseStorno answers "storno".
        /// </summary>
        public enum ProcessStatus
        {
            Ok,
            ResponseOk,
            ResponseOkFinished,
            ResponseError,
            ResponseStorno
        }

        /// <summary>
        /// SO selects G1 (semigraphics), SI selects G0 (the code page).
        /// </summary>
        public enum CharNumberSet
        {
            G0,
            G1
        }

        /// <summary>
        /// Ground is plain text. Every other state consumes characters until its sequence, command
        /// or transfer ends, and NormalState is false meanwhile.
        /// </summary>
        private enum ParserState
        {
            Ground,
            Escape,
            CommandPrefix,
            Csi,
            Command,
            PreviewData,
            Download,
            Upload,
            PrintCapture
        }

        public delegate void ResponseGeneratedEventHandler(string response);

        public event ResponseGeneratedEventHandler ResponseGenerated;

        /// <summary>
        /// Holds the bytes of a partly received UTF-8 character between calls.
        /// </summary>
        private readonly Utf8Buffer _utf8Buffer = new Utf8Buffer();
        private readonly Redirection _redirection = new Redirection();
        /// <summary>
        /// Collects the intermediates of an escape, the CSI parameters or the command text. It is
        /// cleared on each ESC in Ground.
        /// </summary>
        private readonly StringBuilder _sequence = new StringBuilder();

        private MainWindow _mainWindow;
        private FileDownloader _fileDownloader;
        private FileUploader _fileUploader;
        private ParserState _state;
        private CharNumberSet _charNumberSet;
        /// <summary>
        /// Null until a PRINT.INIT succeeds. It is kept for every later capture.
        /// </summary>
        private PrintWin.PrintSettings? _printSettings;

        public EncodingUtils.CodePage CurrentCodePage { get; set; }

        public bool NormalState => _state == ParserState.Ground;

        private Terminal Terminal => _mainWindow.Terminal;

        public void Init(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            CurrentCodePage = mainWindow.ConfigManager.CodePage;
            // Each call subscribes HandleRedirectCompleted again, so the handler runs once per
            // call when a capture ends.
            _redirection.RedirectCompleted += HandleRedirectCompleted;
        }

        public void Reset()
        {
            // An active download or upload is left as it is. Only the state leaves it, and the
            // transfer object is disposed by the next start or by Dispose.
            _state = ParserState.Ground;
            _charNumberSet = CharNumberSet.G0;
            _sequence.Clear();
            _utf8Buffer.Clear();
        }

        public void Disconnect(bool networkError)
        {
            Reset();
            _mainWindow.Disconnect(networkError);
        }

        /// <summary>
        /// The cursor is hidden while a block of data is drawn, so it never stays at an old place.
        /// </summary>
        public void ReceiveDataStarted()
        {
            Terminal.SetCursorTimer(false);
        }

        public void ReceiveDataFinished()
        {
            // Restores the timer to the terminal's own cursor setting after ReceiveDataStarted
            // stopped it.
            Terminal.SetCursorTimer(Terminal.CursorOn);
        }

        public void ProcessByte(byte b)
        {
            // Semigraphics apply only in Ground and only to bytes above 127. Inside sequences, and
            // for bytes up to 127, the code page path is used.
            if (_state == ParserState.Ground && _charNumberSet == CharNumberSet.G1 && b > 127)
            {
                // 128-175 and 255 have no glyph and show nothing.
                var ch = EncodingUtils.SemiGraphicsToChar(b);
                if (ch != '\0')
                {
                    ProcessChar(ch);
                }
                return;
            }

            if (CurrentCodePage != EncodingUtils.CodePage.Utf8)
            {
                // Each byte is decoded on its own, and only the first character of the result is
                // used.
                ProcessChar(EncodingUtils.BytesToString(new[] { b }, CurrentCodePage)[0]);
                return;
            }

            try
            {
                _utf8Buffer.Add(b);
            }
            catch (FormatException)
            {
                // A continuation byte without its lead byte is dropped.
                _utf8Buffer.Clear();
                return;
            }

            // Nothing is shown until every byte of the character has arrived.
            if (!_utf8Buffer.IsComplete())
            {
                return;
            }

            // A four-byte sequence gives a surrogate pair, and each half is passed on separately.
            var s = _utf8Buffer.GetString();
            _utf8Buffer.Clear();
            foreach (var ch in s)
            {
                ProcessChar(ch);
            }
        }

        private void ProcessChar(char ch)
        {
            switch (_state)
            {
                case ParserState.Ground:
                    ProcessGroundChar(ch);
                    break;
                case ParserState.Escape:
                    ProcessEscapeChar(ch);
                    break;
                case ParserState.CommandPrefix:
                    // ESC '#' must go on with "$%&"; anything else drops the sequence.
                    _sequence.Append(ch);
                    // With _sequence starting as "\x1B#", "\x1B#$" is still a prefix and waits.
                    // "\x1B#x" is not, and the character that broke it is lost too.
                    if (!CommandPrefix.StartsWith(_sequence.ToString(), StringComparison.Ordinal))
                    {
                        _state = ParserState.Ground;
                    }
                    else if (_sequence.Length == CommandPrefix.Length)
                    {
                        // From here _sequence holds only the command text, without the prefix.
                        _sequence.Clear();
                        _state = ParserState.Command;
                    }
                    break;
                case ParserState.Csi:
                    // 0x40-0x7E are the CSI final bytes. Everything before them is collected as
                    // parameters.
                    if (ch >= 0x40 && ch <= 0x7E)
                    {
                        // Ground is set before ExecuteCsi, so that CSI 5 i can switch to
                        // PrintCapture.
                        _state = ParserState.Ground;
                        ExecuteCsi(_sequence.ToString(), ch);
                    }
                    else
                    {
                        _sequence.Append(ch);
                    }
                    break;
                case ParserState.Command:
                    if (ch != '\n')
                    {
                        _sequence.Append(ch);
                        break;
                    }
                    // Ground is set before the command runs, so that a command can switch to
                    // PreviewData, Download or Upload.
                    _state = ParserState.Ground;
                    // A command is "NAME#field#..." ended by LF. A CR before the LF is removed.
                    ExecuteCommand(_sequence.ToString().TrimEnd('\r'));
                    break;
                case ParserState.PreviewData:
                    // True means the picture data has ended, and its status is answered.
                    if (_mainWindow.PreviewDataParser.ProcessChar(ch, out var status))
                    {
                        _state = ParserState.Ground;
                        Respond(status);
                    }
                    break;
                case ParserState.Download:
                    // Download is left only through BlockFinished with a status other than
                    // ResponseOk.
                    _fileDownloader.ProcessChar(ch);
                    break;
                case ParserState.PrintCapture:
                    // The capture ends with ESC [ x i, which Redirection recognises.
                    if (_redirection.Add(ch))
                    {
                        _state = ParserState.Ground;
                    }
                    break;
                case ParserState.Upload:
                    // The error and storno endings are answered through ResponseReady.
                    if (_fileUploader.ProcessChar(ch) && _state == ParserState.Upload)
                    {
                        _state = ParserState.Ground;
                        Respond(ProcessStatus.ResponseOk);
                    }
                    break;
            }
        }

        private void ProcessGroundChar(char ch)
        {
            switch (ch)
            {
                case '\x1B':
                    // Intermediates of an earlier sequence must not carry over into the new one.
                    _sequence.Clear();
                    _state = ParserState.Escape;
                    break;
                case '\b':
                    Terminal.BkSpc();
                    break;
                case '\n':
                // VT and FF move down a line like LF.
                case '\v':
                case '\f':
                    Terminal.LineFeed();
                    break;
                case '\r':
                    Terminal.CarriageReturn();
                    break;
                case '\x0E':
                    _charNumberSet = CharNumberSet.G1;
                    break;
                case '\x0F':
                    _charNumberSet = CharNumberSet.G0;
                    break;
                case '\x05':
                    // The answerback goes out as it is, without the reply frame.
                    ResponseGenerated?.Invoke(_mainWindow.ConfigManager.Answerback);
                    break;
                default:
                    // Remaining control characters, tab and bell among them, are ignored.
                    if (!char.IsControl(ch))
                    {
                        Terminal.SaveChar(ch);
                    }
                    break;
            }
        }

        private void ProcessEscapeChar(char ch)
        {
            // Any final character, known or not, ends the escape sequence.
            _state = ParserState.Ground;
            // Intermediate characters (0x20-0x2F, '#' only after another one) keep the sequence
            // going until its final character; such a sequence is dropped as a whole.
            if (ch >= 0x20 && ch <= 0x2F && (ch != '#' || _sequence.Length > 0))
            {
                _sequence.Append(ch);
                _state = ParserState.Escape;
                return;
            }
            if (_sequence.Length > 0)
            {
                return;
            }
            switch (ch)
            {
                case '[':
                    _state = ParserState.Csi;
                    break;
                case '#':
                    // _sequence now holds "\x1B#" so that the following characters can be matched
                    // against CommandPrefix.
                    _sequence.Append('\x1B').Append(ch);
                    _state = ParserState.CommandPrefix;
                    break;
                case '7':
                    Terminal.SaveCursorPosition(true);
                    break;
                case '8':
                    Terminal.RestoreCursorPosition(true);
                    break;
                case 'D':
                    Terminal.LineFeed();
                    break;
                case 'E':
                    Terminal.NextLine();
                    break;
                case 'c':
                    // Only the terminal is reset. The parser's G0/G1 choice stays as it was.
                    Terminal.Reset();
                    break;
            }
        }

        private void ExecuteCsi(string parameters, char finalByte)
        {
            // An empty parameter string still gives one empty value, and "5;" gives {"5", ""}.
            var values = parameters.Split(';');
            try
            {
                switch (finalByte)
                {
                    case 'A':
                        Terminal.CursorUp(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'B':
                        Terminal.CursorDown(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'C':
                        Terminal.CursorRight(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'D':
                        Terminal.CursorLeft(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'H':
                    case 'f':
                        Terminal.SetCursorPosition(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1),
                            GeneralUtils.GetAsIntegerOrDefault(values, 1, 1));
                        break;
                    case 'J':
                        Terminal.EraseDisplay(GeneralUtils.GetAsIntegerOrDefault(values, 0));
                        break;
                    case 'K':
                        Terminal.EraseLine(GeneralUtils.GetAsIntegerOrDefault(values, 0));
                        break;
                    case 'L':
                        Terminal.InsertLine(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'M':
                        Terminal.DeleteLine(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'P':
                        Terminal.DeleteChar(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'X':
                        Terminal.EraseChar(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1));
                        break;
                    case 'r':
                        // "CSI r" resets the region. "CSI ;20 r" is not empty, so the top falls
                        // back to 1.
                        if (parameters.Length == 0)
                        {
                            Terminal.ResetScrollRgn();
                        }
                        else
                        {
                            // A missing bottom line means the last line.
                            Terminal.SetScrollRgn(GeneralUtils.GetAsIntegerOrDefault(values, 0, 1),
                                GeneralUtils.GetAsIntegerOrDefault(values, 1, int.MaxValue));
                        }
                        break;
                    case 'm':
                        // CSI m without parameters is handled as "0".
                        Terminal.SetTerminalAttributes(parameters.Length == 0 ? new[] { "0" } : values);
                        break;
                    case 'h':
                    case 'l':
                        // "?25;7" is two private modes: the leading '?' belongs to each value.
                        var prefix = parameters.StartsWith("?", StringComparison.Ordinal) ? "?" : "";
                        foreach (var value in parameters.TrimStart('?').Split(';'))
                        {
                            if (finalByte == 'h')
                            {
                                Terminal.H_Values(prefix + value);
                            }
                            else
                            {
                                Terminal.L_Values(prefix + value);
                            }
                        }
                        break;
                    case 's':
                        Terminal.SaveCursorPosition();
                        break;
                    case 'u':
                        Terminal.RestoreCursorPosition();
                        break;
                    case 'i':
                        // Only exactly "5" starts the capture, and other values of CSI i are
                        // ignored.
                        if (parameters == "5")
                        {
                            _redirection.Init(Redirection.RedirectType.Print);
                            // This overrides the Ground set before ExecuteCsi, so the following
                            // characters go to Redirection.
                            _state = ParserState.PrintCapture;
                        }
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
            {
                // A sequence with values the terminal cannot read is dropped.
            }
        }

        private void ExecuteCommand(string command)
        {
            // "NAME#a#b" gives the name "NAME" and the fields {"a", "b"}. A name without '#' gets
            // no fields, so fields[0] throws and the command falls into the catch below.
            var parts = command.Split('#');
            var name = parts[0];
            var fields = parts.Skip(1).ToArray();
            try
            {
                ExecuteCommand(name, fields);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is Win32Exception)
            {
                // Missing or malformed fields, or a program that does not start: a command with a
                // reply answers error, others are dropped.
                if (RepliedCommands.Contains(name))
                {
                    Respond(ProcessStatus.ResponseError);
                }
            }
        }

        private void ExecuteCommand(string name, string[] fields)
        {
            switch (name)
            {
                case "TITLE.SET":
                    _mainWindow.SetNewCaption(Text(fields[0]));
                    break;
                case "TITLE.FLICK":
                    _mainWindow.SetFlickingCaption(Text(fields[0]));
                    break;
                case "SYSTEM.ON":
                    _mainWindow.SystemOn();
                    break;
                case "SYSTEM.OFF":
                    _mainWindow.SystemOff();
                    break;
                case "CLOSE.ALLOW":
                    // Only a field that reads as 1 is true.
                    _mainWindow.CanClose = Flag(fields[0]);
                    // An empty or missing second field keeps the earlier message.
                    if (fields.Length > 1 && fields[1].Length > 0)
                    {
                        _mainWindow.CantCloseMessage = Text(fields[1]);
                    }
                    break;
                case "KEYS.ESCSEQ":
                    _mainWindow.SetEscKeyAsSequence(Flag(fields[0]));
                    break;
                case "EVENTS.EXT":
                    _mainWindow.SendEventsExt = Flag(fields[0]);
                    break;
                case "TERMINAL.SIZE":
                    _mainWindow.SendCharAndTerminalSize();
                    break;
                case "TERMINAL.RESOLUTION":
                    _mainWindow.ChangeColumnsLinesResolution(Int(fields[0]), Int(fields[1]), Int(fields[2]));
                    break;
                case "MODE.SET":
                    Terminal.User_H_Values(fields[0]);
                    break;
                case "MODE.RESET":
                    Terminal.User_L_Values(fields[0]);
                    break;
                case "CURSOR.TYPE":
                    Terminal.SetCursorType(Int(fields[0]));
                    break;
                case "DRAW.BOX":
                    Terminal.DrawBox(Int(fields[0]), Int(fields[1]), Int(fields[2]), Int(fields[3]), Int(fields[4]));
                    break;
                case "DRAW.HLINE":
                    // One field and three fields are the two accepted forms. Two fields make
                    // fields[2] throw, and the command is dropped.
                    if (fields.Length == 1)
                    {
                        Terminal.DrawHorizontalLine(Int(fields[0]));
                    }
                    else
                    {
                        Terminal.DrawHorizontalLine(Int(fields[0]), Int(fields[1]), Int(fields[2]));
                    }
                    break;
                case "DRAW.VLINE":
                    if (fields.Length == 1)
                    {
                        Terminal.DrawVerticalLine(Int(fields[0]));
                    }
                    else
                    {
                        Terminal.DrawVerticalLine(Int(fields[0]), Int(fields[1]), Int(fields[2]));
                    }
                    break;
                case "DRAW.COLOR":
                    Terminal.RedrawRgn(Int(fields[0]), Int(fields[1]), Int(fields[2]), Int(fields[3]));
                    break;
                case "SCROLL.AREA":
                    Terminal.ScrollArea(fields[0], Int(fields[1]), Int(fields[2]), Int(fields[3]), Int(fields[4]));
                    break;
                case "SCREEN.SAVE":
                    // The G0/G1 choice is passed by reference, so a restore can change it.
                    Terminal.SaveRestoreScreen(1, ref _charNumberSet);
                    break;
                case "SCREEN.RESTORE":
                    Terminal.SaveRestoreScreen(0, ref _charNumberSet);
                    break;
                case "TOOLBAR.ENABLE":
                    _mainWindow.ToolbarButtonsEnable(fields);
                    break;
                case "USERBAR.SET":
                    _mainWindow.UserToolBarReset();
                    // Fields are grouped by three into "a#b#c" entries. With 7 fields, (7 + 2) / 3
                    // = 3 entries, and the last holds one field.
                    _mainWindow.UserToolbarButtons(Enumerable.Range(0, (fields.Length + 2) / 3)
                        .Select(i => string.Join("#", fields.Skip(i * 3).Take(3))).ToArray());
                    break;
                case "USERBAR.ENABLE":
                    _mainWindow.UserToolbarIconsEnable(fields);
                    break;
                case "PREVIEW.SHOW":
                    _mainWindow.PicturePreview(1, fields);
                    break;
                case "PREVIEW.HIDE":
                    _mainWindow.PicturePreview(2);
                    break;
                case "PREVIEW.UPDATE":
                    // False means the picture data follows and belongs to the PreviewDataParser.
                    if (!_mainWindow.PicturePreview(3, fields))
                    {
                        // Later characters go to the PreviewDataParser until it reports the end.
                        _state = ParserState.PreviewData;
                    }
                    break;
                case "DROP.ALLOW":
                    _mainWindow.AllowDropAreas(string.Join("#", fields));
                    break;
                case "DROP.DISABLE":
                    _mainWindow.DisableDropAreas();
                    break;
                case "MESSAGE.SHOW":
                    // ShowDialog blocks this call, so the reply goes out only after the dialog is
                    // closed.
                    using (var formMessage = new FormMessage())
                    {
                        formMessage.Init(fields);
                        formMessage.ShowDialog(_mainWindow);
                    }
                    Respond(ProcessStatus.ResponseOk);
                    break;
                case "CLIPBOARD.SET":
                    ClipboardUtils.SetData(Text(fields[0]), Text(fields[1]), Text(fields[2]));
                    break;
                case "CLIPBOARD.GET":
                    // The reply always has three fields in this order. A null first value is sent
                    // as an empty field.
                    Respond(EncodingUtils.StringToUtf8Base64(ClipboardUtils.GetIsL3Box() ?? ""),
                        EncodingUtils.StringToUtf8Base64(ClipboardUtils.GetRtf()),
                        EncodingUtils.StringToUtf8Base64(ClipboardUtils.GetTxt()));
                    break;
                case "FILE.DOWNLOAD":
                    StartDownload(Text(fields[0]), Int(fields[1]), Int(fields[2]));
                    break;
                case "FILE.UPLOAD":
                    StartUpload(Text(fields[0]), Int(fields[1]));
                    break;
                case "HTTP.DOWNLOAD":
                case "HTTP.UPLOAD":
                    // Field 2 is the timeout in seconds, with 30000 ms (30 s) as the fallback.
                    // Fields 3 and 4 are flags, and field 5 holds optional headers.
                    var client = GeneralUtils.CreateWebClient(Headers(fields), Flag(fields[3]), Flag(fields[4]));
                    var timeout = StringUtils.ParseSecondsAsMiliseconds(fields[2], 30000);
                    // The reply comes later from RespondWhenDone, and other replies may go out
                    // before it.
                    RespondWhenDone(name == "HTTP.DOWNLOAD"
                        ? FileUtils.DownloadFile(client, Text(fields[0]), Text(fields[1]), timeout, true)
                        : FileUtils.UploadFile(client, Text(fields[0]), Text(fields[1]), timeout, true));
                    break;
                case "PRINT.INIT":
                    var printerName = Text(fields[0]);
                    // Fields 2 to 9 are kept as raw strings for PrintWin.
                    var settings = new PrintWin.PrintSettings
                    {
                        PrinterName = printerName,
                        DocumentName = Text(fields[1]),
                        CopiesStr = fields[2],
                        ColorPrint = fields[3],
                        Collate = fields[4],
                        Duplex = fields[5],
                        Orientation = fields[6],
                        Quality = fields[7],
                        PaperSourceRawKind = fields[8],
                        PaperSizeRawKind = fields[9]
                    };
                    // An empty name means the default printer. The installed list is asked first, as
                    // Mono throws instead of reporting an unknown name as not valid.
                    if (printerName.Length > 0 && (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(printerName)
                                                   || GeneralUtils.GetPrinterSettings(printerName) == null))
                    {
                        Respond(ProcessStatus.ResponseError);
                        break;
                    }
                    // Settings are stored only after the check, so a PRINT.INIT that fails keeps
                    // the earlier ones.
                    _printSettings = settings;
                    Respond(ProcessStatus.ResponseOk);
                    break;
                case "DIALOG.OPEN":
                    if (WindowsFormsUtils.OpenFileDialog(Text(fields[0]), Text(fields[1]), Int(fields[2]), Text(fields[3]),
                            Flag(fields[4]), out var fileNames))
                    {
                        // The reply is "ok" followed by each chosen file name in Base64 form.
                        Respond(new[] { "ok" }.Concat(fileNames.Select(EncodingUtils.StringToUtf8Base64)).ToArray());
                    }
                    else
                    {
                        Respond(ProcessStatus.ResponseStorno);
                    }
                    break;
                case "DIALOG.SAVE":
                    if (WindowsFormsUtils.SaveFileDialog(Text(fields[0]), Text(fields[1]), Text(fields[2]), Int(fields[3]),
                            Text(fields[4]), Text(fields[5]), Flag(fields[6]), out var fileName, out var filterIndex))
                    {
                        Respond("ok", EncodingUtils.StringToUtf8Base64(fileName), StringUtils.IntToString(filterIndex));
                    }
                    else
                    {
                        Respond(ProcessStatus.ResponseStorno);
                    }
                    break;
                case "DIALOG.FOLDER":
                    if (WindowsFormsUtils.FolderBrowserDialog(Text(fields[0]), Text(fields[1]), out var folder))
                    {
                        Respond("ok", EncodingUtils.StringToUtf8Base64(folder));
                    }
                    else
                    {
                        Respond(ProcessStatus.ResponseStorno);
                    }
                    break;
                case "PROGRAM.RUN":
                    // Empty third and fourth fields are passed as null, and an empty fifth field
                    // as no number.
                    GeneralUtils.RunProgram(Text(fields[0]), Text(fields[1]), NullIfEmpty(Text(fields[2])),
                        NullIfEmpty(Text(fields[3])), fields[4].Length == 0 ? (int?)null : Int(fields[4]));
                    Respond(ProcessStatus.ResponseOk);
                    break;
                case "PROGRAM.TERMINAL":
                    GeneralUtils.RunEvdenia(NullIfEmpty(Text(fields[0])), Int(fields[1]), Flag(fields[2]), Text(fields[3]),
                        fields[4], Flag(fields[5]));
                    Respond(ProcessStatus.ResponseOk);
                    break;
                case "INFO.COMPUTER":
                    Respond(EncodingUtils.StringToUtf8Base64(GeneralUtils.GetComputerName()));
                    break;
                case "INFO.USER":
                    Respond(EncodingUtils.StringToUtf8Base64(GeneralUtils.GetUsername()));
                    break;
                case "INFO.OS":
                    GeneralUtils.GetOsVersion(out var platformId, out var osVersion, out var osVersionText, out var architecture);
                    Respond(platformId, osVersion, EncodingUtils.StringToUtf8Base64(osVersionText), architecture);
                    break;
                case "INFO.DOTNET":
                    GeneralUtils.GetDotNetVariants(out var dotnetVersion, out var runtimes);
                    Respond(EncodingUtils.StringToUtf8Base64(dotnetVersion), EncodingUtils.StringToUtf8Base64(runtimes));
                    break;
                case "INFO.ENV":
                    Respond(EncodingUtils.StringToUtf8Base64(GeneralUtils.GetEnvironmentVariableValue(Text(fields[0]))));
                    break;
                case "INFO.PRINTERS":
                    GeneralUtils.GetPrintersList(out var printers, out var defaultRank);
                    // The first field is the default printer's rank, followed by the printer
                    // names.
                    Respond(new[] { StringUtils.IntToString(defaultRank) }.Concat(printers.Select(EncodingUtils.StringToUtf8Base64)).ToArray());
                    break;
                case "INFO.VERSION":
                    var version = WindowsFormsUtils.GetVersion();
                    Respond(version, StringUtils.IntToString(GeneralUtils.ProductVersionToInt(version)));
                    break;
                case "INFO.FOLDERS":
                    Respond(EncodingUtils.StringToUtf8Base64(FileUtils.GetDocumentsFolder()),
                        EncodingUtils.StringToUtf8Base64(FileUtils.GetTemporaryFolder()),
                        EncodingUtils.StringToUtf8Base64(_mainWindow.ConfigManager.Documents));
                    break;
                case "INFO.ADDRESS":
                    var endpoint = _mainWindow.DataRouter.TcpManager.GetLocalEndpoint();
                    Respond(endpoint.Address.ToString(), StringUtils.IntToString(endpoint.Port));
                    break;
                case "INFO.ID":
                    Respond(EncodingUtils.StringToUtf8Base64(_mainWindow.ConfigManager.CacheProcId ?? ""));
                    break;
                default:
                    // Unknown commands are dropped.
                    break;
            }
        }

        private static string NullIfEmpty(string value) => value.Length == 0 ? null : value;

        /// <summary>
        /// Prints what the host sent between CSI 5 i and CSI 4 i with the settings of PRINT.INIT.
        /// </summary>
        private void HandleRedirectCompleted(Redirection.RedirectType redirectType)
        {
            var data = _redirection.Receive();
            _redirection.Finish();
            if (!_printSettings.HasValue)
            {
                WindowsFormsUtils.ShowErrorMessageBox(Strings.PrintNotInitialized, Strings.PrintError);
                return;
            }

            // Data shorter than two characters is refused before it is indexed.
            if (data.Length < 2 || data[0] != '\x1B' || "0Aa".IndexOf(data[1]) < 0)
            {
                WindowsFormsUtils.ShowErrorMessageBox(Strings.PrintDataHasInvalidStartSequence, Strings.PrintError);
                return;
            }

            using (var printWin = new PrintWin(_printSettings.Value))
            {
                printWin.Init();
                switch (printWin.CurrentPrintTaskState)
                {
                    case PrintBase.PrintTaskState.Initialized:
                        // The captured characters are handed to the printer only when a printer
                        // was found and initialised.
                        printWin.DoPrint(data.ToList());
                        break;
                    case PrintBase.PrintTaskState.NoPrinterAvailable:
                        WindowsFormsUtils.ShowErrorMessageBox(Strings.NoPrinterAvailable, Strings.PrintError);
                        break;
                    default:
                        WindowsFormsUtils.ShowErrorMessageBox(string.Format(CultureInfo.InvariantCulture, Strings.PrinterNotFound,
                            _printSettings.Value.PrinterName), Strings.PrintError);
                        break;
                }
            }
        }

        private void StartDownload(string path, int block, int size)
        {
            // Only one download exists at a time, and starting a new one disposes the old one.
            _fileDownloader?.Dispose();
            _fileDownloader = new FileDownloader();
            // This is subscribed before Init, so statuses raised during Init also reach it.
            // ResponseOk keeps the Download state for further blocks.
            _fileDownloader.BlockFinished += status =>
            {
                Respond(status);
                if (status != ProcessStatus.ResponseOk)
                {
                    _state = ParserState.Ground;
                }
            };
            var started = _fileDownloader.Init(path, block, size, out var initialStatus);
            // The initial status is answered even when the download does not start.
            Respond(initialStatus);
            if (started)
            {
                _state = ParserState.Download;
            }
        }

        private void StartUpload(string path, int block)
        {
            _fileUploader?.Dispose();
            _fileUploader = new FileUploader();
            _fileUploader.ResponseReady += (status, buffer) =>
            {
                // A block of data is answered in Base64 and Upload continues. Any other case ends
                // the upload and answers its status.
                if (status == ProcessStatus.ResponseOk && buffer != null)
                {
                    Respond(Convert.ToBase64String(buffer));
                    return;
                }
                _state = ParserState.Ground;
                Respond(status);
            };
            var started = _fileUploader.Init(path, block, out var bytesLeft);
            // The number of bytes left is answered even when the upload does not start.
            Respond(StringUtils.IntToString(bytesLeft));
            if (started)
            {
                _state = ParserState.Upload;
            }
        }

        /// <summary>
        /// The optional sixth field holds "Name: value" lines separated by CR LF.
        /// </summary>
        private static NameValueCollection Headers(string[] fields)
        {
            var headers = new NameValueCollection();
            if (fields.Length > 5)
            {
                foreach (var line in Text(fields[5]).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A line without ':' gives -1, and Substring throws an ArgumentException that
                    // ExecuteCommand answers with error.
                    var colon = line.IndexOf(':');
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            return headers;
        }

        /// <summary>
        /// HTTP transfers run on while the parser goes on reading; the reply is sent when they end.
        /// </summary>
        private async void RespondWhenDone(Task<Tuple<string, string>> transfer)
        {
            try
            {
                var result = await transfer;
                Respond(result.Item1, result.Item2);
            }
            catch (FormatException)
            {
                // An address that is not a URI.
                Respond(ProcessStatus.ResponseError);
            }
        }

        private static string Text(string field) => EncodingUtils.StringFromUtf8Base64(field);

        private static int Int(string field) => StringUtils.StringToInt(field);

        /// <summary>
        /// Only a field that reads as 1 is true, and any other number is false.
        /// </summary>
        private static bool Flag(string field) => StringUtils.StringToInt(field) == 1;

        private void Respond(params string[] fields)
        {
            // Respond("ok", "x") sends "\x1B#$%&ok#x\r\n".
            ResponseGenerated?.Invoke(CommandPrefix + string.Join("#", fields) + "\r\n");
        }

        private void Respond(ProcessStatus status)
        {
            // Ok sends nothing.
            switch (status)
            {
                case ProcessStatus.ResponseOk:
                case ProcessStatus.ResponseOkFinished:
                    Respond("ok");
                    break;
                case ProcessStatus.ResponseError:
                    Respond("error");
                    break;
                case ProcessStatus.ResponseStorno:
                    Respond("storno");
                    break;
            }
        }

        public void Dispose()
        {
            // The event handlers stay subscribed. Only the transfer objects are released.
            _fileDownloader?.Dispose();
            _fileUploader?.Dispose();
        }
    }
}
