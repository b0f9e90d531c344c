/*
 * Assembles the program's settings in layers: built-in defaults, then an INI file in the startup
 * folder, then the registry, then the command line, with later sources mostly overriding only the
 * values they supply. The instance type is detected first, because the default window placement,
 * the registry key used for positions and the visibility of view elements depend on it. The
 * setters for view flags, documents folder and font write straight back to the registry. Static
 * helpers store, list, read and delete named connections as registry subkeys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evdenia.Configuration.Cli;
using Evdenia.Configuration.Ini;
using Evdenia.Configuration.Registry;
using Evdenia.Properties;
using Evdenia.Utils;
using Microsoft.Win32;

namespace Evdenia.Configuration
{
	internal class ConfigManager
	{
		private const string FontDefault = "Courier New";

		public const int MinWidthPixel = 600;

		public const int MinHeightPixel = 400;

		private bool _connectDialog;
		private string _documents;

		private string _font;
		private bool _statusBar;

		private bool _toolbar;

		private bool _menu;

		public string Server { get; set; }

		public int Port { get; set; }

		public bool Tls { get; set; }

		public string ConnectionName { get; set; }

		public WindowStatePosition WindowState { get; private set; }

		/// <summary>
		/// A thread instance reports this and the other view flags as false, whatever the stored
		/// field holds.
		/// </summary>
		public bool Menu
		{
			get
			{
				if (_menu)
				{
					return CurrentInstanceType != InstanceType.Thread;
				}
				return false;
			}
			private set
			{
				_menu = value;
			}
		}

		/// <summary>
		/// The setter persists all view flags through SaveViewOptions, which reads the getters, so
		/// in a thread instance every flag is written as false.
		/// </summary>
		public bool Toolbar
		{
			get
			{
				if (_toolbar)
				{
					return CurrentInstanceType != InstanceType.Thread;
				}
				return false;
			}
			set
			{
				_toolbar = value;
				SaveViewOptions();
			}
		}

		public bool StatusBar
		{
			get
			{
				if (_statusBar)
				{
					return CurrentInstanceType != InstanceType.Thread;
				}
				return false;
			}
			set
			{
				_statusBar = value;
				SaveViewOptions();
			}
		}

		public bool ConnectDialog
		{
			get
			{
				if (_connectDialog)
				{
					return CurrentInstanceType != InstanceType.Thread;
				}
				return false;
			}
			set
			{
				_connectDialog = value;
				SaveViewOptions();
			}
		}

		public string Documents
		{
			get
			{
				return _documents;
			}
			set
			{
				_documents = value;
				SaveDocumentsDir(_documents);
			}
		}

		public string Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
				SaveFontName(_font);
			}
		}

		public byte DefaultFgColorIndex { get; private set; }

		public byte DefaultBgColorIndex { get; private set; }

		public EncodingUtils.CodePage CodePage { get; set; }

		public string Answerback { get; private set; }

		public string CacheProcId { get; private set; }

		public InstanceType CurrentInstanceType { get; private set; }

		/// <summary>
		/// Order matters: the instance type must be known before SetDefaults picks a window layout
		/// and LoadRegistry picks keys, and each later loader overwrites what earlier ones set.
		/// </summary>
		public static ConfigManager LoadConfiguration()
		{
			ConfigManager configManager = new ConfigManager();
			configManager.DetectInstanceType();
			configManager.SetDefaults();
			configManager.LoadIni();
			configManager.LoadRegistry();
			configManager.ParseCommandLine();
			return configManager;
		}

		/// <summary>
		/// Only Main or Thread comes out of this check; the executable path is skipped so it is not
		/// tested as an argument.
		/// </summary>
		private void DetectInstanceType()
		{
			List<string> arguments = Environment.GetCommandLineArgs().Skip(1).ToList();
			CurrentInstanceType = !arguments.Exists(argument => StringUtils.StartsWith(argument, CliConstants.CacheProcId + ":")) ? InstanceType.Main : InstanceType.Thread;
		}

		public void SetDefaults()
		{
			Server = "";
			Port = 23;
			Answerback = "";
			_font = FontDefault;
			_documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			// If the documents folder cannot be resolved to a non-empty path, the documents
			// setting stays empty rather than becoming a bare subfolder name.
			_documents = ((Documents.Length > 0) ? System.IO.Path.Combine(Documents, TmpSubDirName) : "");
			// Fields are set directly instead of through public setters, so loading defaults does
			// not write view flags back to the registry.
			Menu = true;
			_toolbar = true;
			_statusBar = true;
			CodePage = EncodingUtils.CodePage.Cp1250;
			DefaultFgColorIndex = 7;
			DefaultBgColorIndex = 0;
			if (CurrentInstanceType == InstanceType.Thread)
			{
				// A thread window fills the working area less a 20-pixel margin on each side, but
				// never below the minimum: a 1920x1040 area gives 1880x1000, while a 500-wide area
				// gives 600.
				System.Drawing.Rectangle workingArea = WindowsFormsUtils.GetWorkingArea();
				WindowState = new WindowStatePosition
				{
					X = 20,
					Y = 20,
					Width = ((workingArea.Width - 40 > MinWidthPixel) ? (workingArea.Width - 40) : MinWidthPixel),
					Height = ((workingArea.Height - 40 > MinHeightPixel) ? (workingArea.Height - 40) : MinHeightPixel),
					State = CustomWindowState.Normal
				};
			}
			else
			{
				// Main instance starts maximized; the minimum size is used when it is later restored.
				WindowState = new WindowStatePosition
				{
					X = 0,
					Y = 0,
					Width = MinWidthPixel,
					Height = MinHeightPixel,
					State = CustomWindowState.Maximized
				};
			}
		}

		public void LoadRegistry()
		{
			RegistryLoader registryLoader = new RegistryLoader();
			registryLoader.LoadParameters(CurrentInstanceType);
			// Each value overrides the current one only when the registry actually held it.
			if (registryLoader.Toolbar.HasValue)
			{
				_toolbar = registryLoader.Toolbar.Value;
			}
			if (registryLoader.StatusBar.HasValue)
			{
				_statusBar = registryLoader.StatusBar.Value;
			}
			if (registryLoader.ConnectDialog.HasValue)
			{
				_connectDialog = registryLoader.ConnectDialog.Value;
			}
			if (registryLoader.Documents != null)
			{
				_documents = registryLoader.Documents;
			}
			if (registryLoader.FontName != null)
			{
				_font = registryLoader.FontName;
			}
			// The stored size is raised to at least the minimum size.
			if (registryLoader.WindowPosition != null)
			{
				// The stored size is raised to at least the minimum size.
				WindowState = StringToWindowPosition(registryLoader.WindowPosition, MinWidthPixel, MinHeightPixel);
			}
		}

		public void LoadIni()
		{
			IniParser iniParser = new IniParser();
			string path = System.IO.Path.Combine(WindowsFormsUtils.GetStartupPath(), IniConstants.AppIni);
			// Without the INI file, every value keeps its default.
			if (!System.IO.File.Exists(path))
			{
				return;
			}
			iniParser.ParseFile(path);
			if (iniParser.Server?.Length > 0)
			{
				Server = iniParser.Server;
			}
			if (iniParser.Port?.Length > 0)
			{
				Port = StringUtils.StringToInt(iniParser.Port);
			}
			if (iniParser.Tls.HasValue)
			{
				Tls = iniParser.Tls.Value;
			}
			// An unrecognised code page leaves the current one unchanged.
			try
			{
				CodePage = EncodingUtils.StringToCodePage(iniParser.CodePage);
			}
			catch (InvalidOperationException)
			{
			}
			// Unlike the other INI values, the answerback is reset to empty when the file lacks
			// it.
			Answerback = iniParser.Answerback ?? "";
		}

		private void ParseCommandLine()
		{
			CliParser cliParser = new CliParser();
			cliParser.ParseCliParams(Environment.GetCommandLineArgs().Skip(1).ToList());
			if (cliParser.CodePage != null)
			{
				try
				{
					CodePage = EncodingUtils.StringToCodePage(cliParser.CodePage);
				}
				catch (InvalidOperationException)
				{
				}
			}
			if (cliParser.Toolbar.HasValue)
			{
				_toolbar = cliParser.Toolbar.Value;
			}
			if (cliParser.StatusBar.HasValue)
			{
				_statusBar = cliParser.StatusBar.Value;
			}
			if (cliParser.Menu.HasValue)
			{
				_menu = cliParser.Menu.Value;
			}
			// The current server and port are passed in as fallbacks for whatever the argument
			// omits, and TLS is switched off unless the TLS option was also given.
			if (cliParser.ServerPort != null)
			{
				string server = Server;
				int port = Port;
				GeneralUtils.StringToServerPort(cliParser.ServerPort, ref server, ref port);
				Server = server;
				Port = port;
				Tls = cliParser.Tls.HasValue && cliParser.Tls.Value;
			}
			if (cliParser.WindowPosition != null)
			{
				WindowState = StringToWindowPosition(cliParser.WindowPosition, MinWidthPixel, MinHeightPixel);
			}
			if (cliParser.Answerback != null)
			{
				Answerback = cliParser.Answerback;
			}
			if (cliParser.CacheProcId != null)
			{
				CacheProcId = cliParser.CacheProcId;
			}
		}

		public void SavePositionMaximized()
		{
			SavePosition("Max");
		}

		public void SavePosition(int left, int top, int width, int height)
		{
			SavePosition(left + "," + top + "," + width + "," + height);
		}

		/// <summary>
		/// Main and thread instances keep separate start positions; None writes nothing, and any
		/// other type, such as Process, throws.
		/// </summary>
		private void SavePosition(string s)
		{
			switch (CurrentInstanceType)
			{
			case InstanceType.Main:
				RegistryUtils.SetRegistryValue(RegistryConstants.RegBasePath, RegistryConstants.RegKeyStartPosition, s, RegistryValueKind.String);
				break;
			case InstanceType.Thread:
				RegistryUtils.SetRegistryValue(RegistryConstants.RegBasePath, RegistryConstants.RegKeyThreadStartPosition, s, RegistryValueKind.String);
				break;
			default:
				// Placing the default label before a case label does not change matching in C#.
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Strings.VariableHasInvalidValue, "instanceType"));
			case InstanceType.None:
				break;
			}
		}

		private static void SaveDocumentsDir(string documentsDir)
		{
			RegistryUtils.SetRegistryValue(RegistryConstants.RegBasePath, RegistryConstants.RegKeyDocuments, documentsDir, RegistryValueKind.String);
		}

		private void SaveViewOptions()
		{
			// Flags are combined bitwise, so toolbar plus connect dialog gives 1 + 32 = 33, stored
			// as a DWORD.
			ViewOptions viewOptions = ViewOptions.None;
			if (Toolbar)
			{
				viewOptions |= ViewOptions.ToolBarVisible;
			}
			if (StatusBar)
			{
				viewOptions |= ViewOptions.StatusBarVisible;
			}
			if (ConnectDialog)
			{
				viewOptions |= ViewOptions.ShowConnectDialog;
			}
			RegistryUtils.SetRegistryValue(RegistryConstants.RegBasePath, RegistryConstants.RegKeyFlag, viewOptions, RegistryValueKind.DWord);
		}

		/// <summary>
		/// Each connection is a subkey named after the connection; port and TLS are stored as
		/// strings, TLS as "True" or "False".
		/// </summary>
		public static void SaveConnection(string connectionName, string host, string port, bool tls)
		{
			RegistryUtils.SetRegistryValue(ConnectionKey(connectionName), RegistryConstants.RegKeyServer, host, RegistryValueKind.String);
			RegistryUtils.SetRegistryValue(ConnectionKey(connectionName), RegistryConstants.RegKeyPort, port, RegistryValueKind.String);
			RegistryUtils.SetRegistryValue(ConnectionKey(connectionName), RegistryConstants.RegKeyTls, tls ? "True" : "False", RegistryValueKind.String);
		}

		private static void SaveFontName(string fontName)
		{
			RegistryUtils.SetRegistryValue(RegistryConstants.RegBasePath, RegistryConstants.RegKeyFont, fontName, RegistryValueKind.String);
		}

		private static string ConnectionKey(string connectionName)
		{
			return RegistryConstants.RegBasePath + "\\" + RegistryConstants.RegKeyConnection + "\\" + connectionName;
		}

		/// <summary>
		/// Returns the subkey names under the connection key, one per saved connection.
		/// </summary>
		public static string[] GetConnectionNames()
		{
			return RegistryUtils.GetRegistrySubKeyNames(RegistryConstants.RegPathEvdenia + "\\" + RegistryConstants.RegKeyConnection);
		}

		public static string GetServerOfConnection(string connectionName)
		{
			return RegistryUtils.GetRegistryValue(ConnectionKey(connectionName), RegistryConstants.RegKeyServer, "");
		}

		public static string GetPortOfConnection(string connectionName)
		{
			return RegistryUtils.GetRegistryValue(ConnectionKey(connectionName), RegistryConstants.RegKeyPort, "");
		}

		public static bool GetTlsOfConnection(string connectionName)
		{
			// Only the exact stored text "True" counts as enabled; a missing value reads as
			// "False".
			return StringUtils.Equals(RegistryUtils.GetRegistryValue(ConnectionKey(connectionName), RegistryConstants.RegKeyTls, "False"), "True");
		}

		public static void DeleteConnection(string connectionName)
		{
			RegistryUtils.DeleteRegistrySubKey(RegistryConstants.RegPathEvdenia + "\\" + RegistryConstants.RegKeyConnection + "\\" + connectionName);
		}

		/// <summary>
		/// Parses "Max" or "left,top,width,height"; malformed input yields the default struct,
		/// which is Normal at 0,0 with zero size. Example: "10,20,500,300" with minimums 600 and
		/// 400 gives X 10, Y 20, Width 600, Height 400, Normal.
		/// </summary>
		public static WindowStatePosition StringToWindowPosition(string value, int minWidth, int minHeight)
		{
			WindowStatePosition result = default;
			// For "Max", the coordinates and size stay zero.
			if (value == "Max")
			{
				result.State = CustomWindowState.Maximized;
				return result;
			}
			string[] parts = value.Split(',');
			if (parts.Length != 4)
			{
				return result;
			}
			int left = StringUtils.StringToInt(parts[0]);
			int top = StringUtils.StringToInt(parts[1]);
			int width = StringUtils.StringToInt(parts[2]);
			int height = StringUtils.StringToInt(parts[3]);
			// Non-positive sizes are rejected outright instead of being raised to the minimum.
			if (width <= 0 || height <= 0)
			{
				return result;
			}
			result.X = left;
			result.Y = top;
			result.Width = ((width < minWidth) ? minWidth : width);
			result.Height = ((height < minHeight) ? minHeight : height);
			result.State = CustomWindowState.Normal;
			return result;
		}

		/// <summary>
		/// DetectInstanceType assigns only Thread or Main; None and Process are handled by
		/// SavePosition as a no-op and an error.
		/// </summary>
		public enum InstanceType
		{
			None,
			Thread,
			Main,
			Process
		}

		[Flags]
		public enum ViewOptions
		{
			None = 0,
			ToolBarVisible = 1,
			StatusBarVisible = 4,
			ShowConnectDialog = 32
		}

		public enum CustomWindowState
		{
			Normal,
			Maximized
		}

		/// <summary>
		/// Holds a window state with position and size; the size fields are meaningful only when
		/// State is Normal.
		/// </summary>
		public struct WindowStatePosition
		{
			public CustomWindowState State;

			public int X;

			public int Y;

			public int Width;

			public int Height;
		}

		/// <summary>
		/// Subfolder appended to the user's documents folder to form the default documents path.
		/// </summary>
		public readonly string TmpSubDirName = "Selvadex";
	}
}
