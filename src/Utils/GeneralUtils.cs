/*
 * Gathers host facts and launches processes: instance count, machine and user names, OS details,
 * .NET runtime details read from the output of `dotnet`, environment variables and printers.
 * RunEvdenia turns its options into command-line switches and passes them to RunProgram, which
 * maps numeric window-state codes onto ProcessStartInfo. The parsing helpers turn version strings,
 * server[:port] text and array slots into integers through StringUtils.StringToInt, so malformed
 * numbers surface as ArgumentException. The mouse-button helpers translate the button enum into a
 * fixed byte id for each action. CreateWebClient builds a WebClient whose subclass adjusts
 * certificate checking and decompression on each request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Evdenia.Utils
{
    internal class GeneralUtils
    {
        /// <summary>
        /// Numeric window-state codes accepted by RunProgram; the names follow the Win32 ShowWindow
        /// constants SW_HIDE, SW_SHOWMINIMIZED, SW_SHOWMAXIMIZED and SW_MINIMIZE.
        /// </summary>
        private const int SwHide = 0;
        private const int SwShowMinimized = 2;
        private const int SwShowMaximized = 3;
        private const int SwMinimize = 6;

        #region Miscellaneous

        /// <summary>
        /// Counts every running process that shares this process's name, the current one included,
        /// so a result of 1 means no other instance is running.
        /// </summary>
        public static int GetNumberOfInstances()
        {
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
        }


        #endregion

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        public static string GetUsername()
        {
            return Environment.UserName;
        }
        
        /// <summary>
        /// Splits Environment.OSVersion into strings: platformId is the PlatformID enum's numeric
        /// value (Win32NT gives "2"), osVersion is major.minor.build without the revision, and the
        /// architecture is the operating system's as reported by RuntimeInformation.
        /// </summary>
        public static void GetOsVersion(out string platformId, out string osVersion, out string osVersionText,
            out string platformArchitecture)
        {
            var os = Environment.OSVersion;

            platformId = $"{(int)os.Platform}";
            osVersion = $"{os.Version.Major}.{os.Version.Minor}.{os.Version.Build}";
            osVersionText = os.VersionString;
            platformArchitecture = RuntimeInformation.OSArchitecture.ToString();
        }

        /// <summary>
        /// Both outputs start empty and stay empty when dotnet.exe is absent under Program
        /// Files\dotnet. Otherwise the first line printed for --version becomes dotnetVersion, and
        /// only when that line is non-empty is --list-runtimes run and its whole trimmed output
        /// stored in runtimeVariants.
        /// </summary>
        public static void GetDotNetVariants(out string dotnetVersion, out string runtimeVariants)
        {
            dotnetVersion = "";
            runtimeVariants = "";

            var dotNetFileName = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "dotnet"),
                "dotnet.exe");

            if (!File.Exists(dotNetFileName))
            {
                return;
            }

            var processStartInfo = new ProcessStartInfo
            {
                FileName = dotNetFileName,
                Arguments = "--version",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };

            // Any exception while starting or reading the tool is swallowed and the outputs keep
            // whatever was assigned before it, so callers get strings rather than an exception.
            try
            {
                var process = Process.Start(processStartInfo);

                process.StartInfo = processStartInfo;
                process.Start();
                dotnetVersion = process.StandardOutput.ReadLine();
                process.WaitForExit();
                process.Dispose();

                if (string.IsNullOrEmpty(dotnetVersion))
                {
                    dotnetVersion = "";
                    return;
                }

                // The same start info is reused with only the arguments changed, so output stays
                // redirected and no window is shown.
                processStartInfo.Arguments = "--list-runtimes";
                process = Process.Start(processStartInfo);

                process.StartInfo = processStartInfo;
                process.Start();
                runtimeVariants = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                process.Dispose();

            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns "" both when the variable is not set (GetEnvironmentVariable yields null) and
        /// when a SecurityException denies reading it, so callers never receive null.
        /// </summary>
        public static string GetEnvironmentVariableValue(string environmentVariable)
        {
            string value;

            try
            {
                value = Environment.GetEnvironmentVariable(environmentVariable);
            }
            catch (System.Security.SecurityException)
            {
                value = "";
            }

            return value ?? "";
        }

        /// <summary>
        /// Returns settings bound to the named printer, or null when PrinterSettings reports that
        /// name as not a valid printer.
        /// </summary>
        public static PrinterSettings GetPrinterSettings(string printerName)
        {
            var printerSettings = new PrinterSettings {PrinterName = printerName};

            if (printerSettings.IsValid)
            {
                return printerSettings;
            }

            return null;

        }

        /// <summary>
        /// Builds the switches for starting another copy of this executable; port is written only
        /// together with a server. Example: server "host", port 992, tls true and id "A" give
        /// "/S:host:992 /TLS /ID:A". With no server and only multiInstance set, the string is " /M"
        /// with a leading space.
        /// </summary>
        public static Process RunEvdenia(string server = null, int port = 23,
            bool tls = false, string id = null, string codePage = "", bool multiInstance = false)
        {
            var arguments = server == null ? "" : $"/S:{server}:{port}";
            arguments += tls ? " /TLS" : "";
            arguments += id == null ? "" : " /ID:" + id;
            arguments += string.IsNullOrEmpty(codePage) ? "" : " /CP:" + codePage;
            arguments += multiInstance ? " /M" : "";
            return RunProgram(WindowsFormsUtils.GetExecutablePath(), arguments);
        }

        /// <summary>
        /// Only the optional arguments that are non-null are applied. UseShellExecute is set to
        /// true, so the Verb goes through the shell. Process.Start can return null when no new
        /// process is started.
        /// </summary>
        public static Process RunProgram(string fileName, string arguments, string verb = null, string workingDirectory = null, int? windowState = null)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments
            };

            if (verb != null)
            {
                startInfo.Verb = verb;
            }

            if (workingDirectory != null)
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            if (windowState != null)
            {
                // Code 0 asks for no window, 2 and 6 both map to minimized and 3 to maximized; any
                // other code leaves the default window style.
                switch (windowState)
                {
                    case SwHide:
                        startInfo.CreateNoWindow = true;
                        break;
                    case SwShowMinimized:
                    case SwMinimize:
                        startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                        break;
                    case SwShowMaximized:
                        startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                        break;
                }
            }

            startInfo.UseShellExecute = true;
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Packs up to three dot-separated parts into one integer with 1000 per place: "1.2.3"
        /// gives 1*1000000 + 2*1000 + 3 = 1002003. A fourth part is still parsed but multiplied by
        /// 0. The places stay distinct only while each part is below 1000, and a non-numeric part
        /// throws ArgumentException from StringToInt.
        /// </summary>
        public static int ProductVersionToInt(string productVersionString)
        {
            var splitVersion = productVersionString.Split('.');
            var multiplier = 1000000;
            var versionInteger = 0;

            foreach (var part in splitVersion)
            {
                versionInteger += StringUtils.StringToInt(part) * multiplier;
                multiplier /= 1000;
            }

            return versionInteger;
        }

        /// <summary>
        /// True only on the NT platform with a major OS version of at least 10, as reported by
        /// Environment.OSVersion.
        /// </summary>
        public static bool IsWindows10OrHigher()
        {
            return Environment.OSVersion.Platform.Equals(PlatformID.Win32NT) && Environment.OSVersion.Version.Major >= 10;
        }

        /// <summary>
        /// Accepts only a literal IPv4 or IPv6 address; a host name is not resolved and yields
        /// null.
        /// </summary>
        public static IPEndPoint AddressPortToEndpoint(string address, int port)
        {
            if (!IPAddress.TryParse(address, out var ip))
            {
                return null;
            }

            return new IPEndPoint(ip, port);
        }

        /// <summary>
        /// server and port change only when the text matches, and port keeps its incoming value
        /// when no port part follows.
        /// </summary>
        public static void StringToServerPort(string value, ref string server, ref int port)
        {
            // Bracketed form for IPv6 literals: "[::1]:8080" sets server "::1" and port 8080,
            // while "[::1]" sets only the server.
            var m = Regex.Match(value, @"^\[(.+?)\](:(.+))?$");

            if (m.Success)
            {
                server = m.Groups[1].Value;
                if (m.Groups[3].Success) port = StringUtils.StringToInt(m.Groups[3].Value);
            }
            else
            {
                // The unbracketed form splits at the first colon because the host group is lazy.
                // "host:23" gives "host" and 23, while "a:b:c" leaves "b:c" as the port, which
                // makes StringToInt throw. An empty string matches neither pattern and changes
                // nothing.
                m = Regex.Match(value, @"^(.+?)(:(.+))?$");

                if (!m.Success) return;

                server = m.Groups[1].Value;
                if (m.Groups[3].Success) port = StringUtils.StringToInt(m.Groups[3].Value);
            }
        }

        /// <summary>
        /// Returns defaultValue when index is past the end or the slot holds an empty string;
        /// otherwise the slot must parse as an int or StringToInt throws. Example: for {"5", ""},
        /// index 0 gives 5 and indexes 1 and 2 give defaultValue.
        /// </summary>
        public static int GetAsIntegerOrDefault(string[] values, int index, int defaultValue = 0)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return index <= values.Length - 1 && values[index].Length>0 ? 
                StringUtils.StringToInt(values[index]) : defaultValue;
        }

        /// <summary>
        /// defaultPrinterRank is a 1-based position in installedPrinters. It stays 0 when no
        /// printers are installed or none matches the default name. Example: printers A, B, C with
        /// default B give rank 2.
        /// </summary>
        public static void GetPrintersList(out List<string> installedPrinters, out int defaultPrinterRank)
        {
            defaultPrinterRank = 0;
            installedPrinters = new List<string>();

            if (PrinterSettings.InstalledPrinters.Count <= 0)
            {
                return;
            }

            // Get the default printer
            var printerSettings = new PrinterSettings();
            // A new PrinterSettings is bound to the system default printer, so its PrinterName is
            // the name each installed printer is compared with.
            var defaultPrinter = printerSettings.PrinterName;

            var printerIndex = 0;

            foreach (string installedPrinter in PrinterSettings.InstalledPrinters)
            {
                printerIndex++;

                if (StringUtils.Equals(defaultPrinter, installedPrinter))
                {
                    defaultPrinterRank = printerIndex;
                }

                installedPrinters.Add(installedPrinter);
            }
        }

        /// <summary>
        /// Button values independent of Windows Forms; WindowsFormsUtils.MouseButtonsMapper
        /// converts into this enum, and the *ToId methods below turn it into byte ids.
        /// </summary>
        public enum MouseButtons
        {
            None,
            Left,
            Right,
            Middle
        }

        /// <summary>
        /// Each *ToId method maps a button to a fixed byte id for one action (click, double click,
        /// down, move or up). A button with no id for that action, such as None here, throws
        /// InvalidOperationException naming the parameter.
        /// </summary>
        public static byte MouseButtonsClickToId(MouseButtons mouseButtons)
        {
            switch (mouseButtons)
            {
                case MouseButtons.Left:
                    return 32;
                case MouseButtons.Right:
                    return 33;
                case MouseButtons.Middle:
                    return 34;
                default:
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            Properties.Strings.ValueOfVariableHasNoId, nameof(mouseButtons)));
            }

        }

        public static byte MouseButtonsDoubleClickToId(MouseButtons mouseButtons)
        {
            switch (mouseButtons)
            {
                case MouseButtons.Left:
                    return 35;
                case MouseButtons.Right:
                    return 36;
                case MouseButtons.Middle:
                    return 37;
                default:
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            Properties.Strings.ValueOfVariableHasNoId, nameof(mouseButtons)));
            }
        }

        public static byte MouseButtonsDownToId(MouseButtons mouseButtons)
        {
            switch (mouseButtons)
            {
                case MouseButtons.Left:
                    return 38;
                case MouseButtons.Right:
                    return 39;
                case MouseButtons.Middle:
                    return 41;
                default:
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            Properties.Strings.ValueOfVariableHasNoId, nameof(mouseButtons)));
            }

        }

        /// <summary>
        /// Unlike the other actions, move also has an id for None, so only values outside the enum
        /// throw.
        /// </summary>
        public static byte MouseButtonsMoveToId(MouseButtons mouseButtons)
        {

            switch (mouseButtons)
            {
                case MouseButtons.Left:
                    return 42;
                case MouseButtons.Right:
                    return 43;
                case MouseButtons.None:
                    return 44;
                case MouseButtons.Middle:
                    return 45;
                default:
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            Properties.Strings.ValueOfVariableHasNoId, nameof(mouseButtons)));
            }

        }

        public static byte MouseButtonsUpToId(MouseButtons mouseButtons)
        {
            switch (mouseButtons)
            {
                case MouseButtons.Left:
                    return 49;
                case MouseButtons.Right:
                    return 50;
                case MouseButtons.Middle:
                    return 51;
                default:
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            Properties.Strings.ValueOfVariableHasNoId, nameof(mouseButtons)));
            }
        }

        /// <summary>
        /// Custom headers are copied first and the gzip Accept-Encoding is set afterwards, so with
        /// allowGzip it replaces any Accept-Encoding passed in headers. validateCertificate is
        /// inverted into the client's allow-all flag.
        /// </summary>
        public static WebClient CreateWebClient(NameValueCollection headers, bool validateCertificate, bool allowGzip) {
            var client = new CustomWebClient(!validateCertificate, allowGzip);

            foreach (string key in headers)
            {
                client.Headers[key] = headers[key];
            }

            if (allowGzip)
            {
                client.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
            }

            return client;
        }
        
        /// <summary>
        /// Applies its two flags to each HttpWebRequest it creates; requests of other kinds are
        /// returned untouched.
        /// </summary>
        class CustomWebClient : WebClient {
            private readonly bool _allowAllCertificates;
            private readonly bool _autoGzipDecompression;

            public CustomWebClient(bool allowAllCertificates, bool autoGzipDecompression) {
                _allowAllCertificates = allowAllCertificates;
                _autoGzipDecompression = autoGzipDecompression;
            }
            protected override WebRequest GetWebRequest(Uri address) {
                var result = base.GetWebRequest(address);
                
                if (!(result is HttpWebRequest request)) {
                    return result;
                }

                if (_allowAllCertificates) {
                    // Replaces validation for this request only. Errors without a chain error,
                    // such as a name mismatch alone, are accepted. With chain errors the
                    // certificate is refused only if some chain status carries NotTimeValid, so an
                    // expired certificate fails while, for instance, an untrusted root within its
                    // validity period passes.
                    request.ServerCertificateValidationCallback = (sender, cert, chain, errors) => {
                        if (!errors.HasFlag(System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)) {
                            return true;
                        }
                        
                        foreach (var status in chain.ChainStatus) {
                            if (status.Status.HasFlag(System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NotTimeValid)) {
                                return false;
                            }
                        }

                        return true;
                    };
                }

                if (_autoGzipDecompression) {
                    // Lets the request decompress gzip and deflate responses itself, matching the
                    // Accept-Encoding header set in CreateWebClient.
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                }

                return result;
            }
        }

    }
}
