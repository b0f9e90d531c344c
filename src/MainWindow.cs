/*
 * Implements the main terminal window. It loads the configuration, builds the Terminal that draws
 * into the picture box, builds the sequences parser, and wraps that parser in a DataRouter through
 * which every outgoing string is sent. Keyboard, mouse, wheel, drag-and-drop, menu and toolbar
 * actions become escape strings. These go out through SendKey or SendMouse, and both are muted
 * while _suppressEvents is set. The connection runs from MainWindow_Shown or the connect dialog
 * through TryConnect into ServerConnect, then to ToConnectedState, and back through
 * ToDisconnectedState, which resets every per-session field. Public methods let other code switch
 * the host session, enable toolbar buttons, build a user toolbar, show a picture preview bar and
 * set drop areas. ApplyConfiguration must run before DataRouter is created and before any layout
 * or input handler touches Terminal or ConfigManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Evdenia.CommonForms;
using Evdenia.Communication;
using Evdenia.Communication.DataTransmit;
using Evdenia.Communication.Tcp;
using Evdenia.Configuration;
using Evdenia.Utils;

namespace Evdenia
{
	partial class MainWindow : Form
	{
        /// <summary>
        /// Starts true and is cleared by the constructor right after InitializeComponent. Until
        /// then, the Resize handlers wired up by the designer code do nothing, because
        /// ConfigManager and Terminal are still null.
        /// </summary>
        private readonly bool _isInitializing = true;  

	/// <summary>
	/// Event ids placed as the third character of the string built by SendMouse. The wheel ids are
	/// used by PictureBoxTerminal_MouseWheel and the drag ids by the four drag handlers at the end
	/// of the class.
	/// </summary>
	private const byte WheelDownId = 46;
	private const byte WheelUpId = 47;
	private const byte DragEnterId = 71;
	private const byte DragLeaveId = 72;
	private const byte DragOverId = 73;
	private const byte DragDropId = 74;

    /// <summary>
    /// True between SystemOn and SystemOff or a disconnect. While set, mainWindow_FormClosing
    /// intercepts closing and Paste asks the host instead of typing the clipboard.
    /// </summary>
    private bool _systemOn;
	private string _caption;
	private string _flickingCaption;
	private bool _flickingCaptionVisible;

	/// <summary>
	/// _control and _shift hold the modifier state of the last KeyDown. HandleKeyPress reads them
	/// because KeyPressEventArgs carries no modifiers.
	/// </summary>
	private bool _control;
	private bool _escKeyAsSequence;
	private bool _leaveKeyPress;	
	/// <summary>
	/// Guards ServerConnect against a second attempt. It is set before the connection is awaited
	/// and cleared again only in ToDisconnectedState.
	/// </summary>
	private bool _operating;
	private PreviewPosition _previewPosition = PreviewPosition.Hidden;
	private bool _shift;
	/// <summary>
	/// While true, SendKey and SendMouse drop their output. PicturePreviewUpdate sets it when image
	/// data is announced, and HandlePreviewData clears it in its finally block.
	/// </summary>
	private bool _suppressEvents;
	private SequencesParser _sequencesParser;
	/// <summary>
	/// Width or height in pixels of the docked preview bar, depending on _previewPosition. It is
	/// zero while the bar is hidden.
	/// </summary>
	private int _previewSize;

	public string CantCloseMessage { get; set; } = Properties.Strings.CantCloseMessageDefault;

	/// <summary>
	/// Forwards to Terminal. It reads false and ignores writes until ApplyConfiguration has created
	/// the Terminal.
	/// </summary>
	public bool SendEventsExt
	{
		get => Terminal?.SendEventsExt == true;
		set
		{
			if (Terminal != null)
			{
				Terminal.SendEventsExt = value;
			}
		}
	}

	/// <summary>
	/// These values differ from the numbers the host sends to PicturePreviewShow. That method maps
	/// 2, 3 and 4 to Bottom, Left and Top, and any other number to Right.
	/// </summary>
	public enum PreviewPosition
	{
		Hidden = 0,
		Left = 1,
		Top = 2,
		Right = 3,
		Bottom = 4
	}

	private delegate void TryConnectEventHandler();
	/// <summary>
	/// Subscribed to ServerConnect in the constructor, so invoking it starts a connection attempt
	/// with the current ConfigManager settings.
	/// </summary>
	private event TryConnectEventHandler TryConnect;

	public Communication.DataTransmit.PreviewDataParser PreviewDataParser { get; private set; }

	public DataRouter DataRouter;

	public Terminal Terminal { get; private set; }
	public ConfigManager ConfigManager { get; private set; }

	public bool CanClose { get; set; }

	public void SetNewCaption(string s)
	{
		_caption = s;
		Text = _caption;
	}

	public void SetEscKeyAsSequence(bool value)
	{
		_escKeyAsSequence = value;
	}

	/// <summary>
	/// Runs on every idle pass of the message loop and recomputes which edit commands are usable.
	/// Paste needs a connection; Copy needs a connection plus a visual selection or host-side
	/// events; Cut needs a connection plus host-side events. It is skipped while minimized or while
	/// events are suppressed.
	/// </summary>
	public void Application_Idle(object sender, EventArgs e)
	{
        if (WindowState == FormWindowState.Minimized)
        {
            return;
        }

		if (_suppressEvents) return;

		var conn = DataRouter.TcpManager.Connected;

		PasteEnabledSwitch(conn);
            
		var copyEnabled = DataRouter.TcpManager.Connected && (Terminal.VisualSelection || SendEventsExt);
		CopyEnabledSwitch(copyEnabled);

		var cutEnabled = DataRouter.TcpManager.Connected && SendEventsExt;
		CutEnabledSwitch(cutEnabled);
	}

	/// <summary>
	/// Order matters here. ApplyConfiguration creates ConfigManager, Terminal and _sequencesParser,
	/// and only then can DataRouter be built around that parser. Preview data arriving later is
	/// handed to HandlePreviewData.
	/// </summary>
	private void MainWindow_Load(object eventSender, EventArgs eventArgs)
	{
		Application.Idle += Application_Idle;

		InitializeMainWindow();
		ApplyConfiguration();

		DataRouter = new DataRouter(_sequencesParser);
		PreviewDataParser = new Communication.DataTransmit.PreviewDataParser();
		PreviewDataParser.DataReady += HandlePreviewData;
	}

	/// <summary>
	/// Runs when the form is first shown. The connect dialog opens if the configuration asks for it
	/// or no server is set; otherwise the saved server is connected to directly.
	/// </summary>
	private void MainWindow_Shown(object eventSender, EventArgs eventArgs)
	{
		if (ConfigManager.ConnectDialog || string.IsNullOrEmpty(ConfigManager.Server))
		{
			MenuItemConnect.Enabled = true;
			mnuConnect_Click(MenuItemConnect, EventArgs.Empty);
		}
		else
		{
			TryConnect?.Invoke();
		}
	}

	private void InitializeMainWindow()
	{
		_caption = Properties.Strings.Evdenia;
		Text = _caption;

		ToolStripUserToolbar.Left = ToolStripToolbar.Width;
	}

	/// <summary>
	/// Loads the configuration and rebuilds the parser and Terminal from it. It then restores the
	/// window placement and shows or hides the menu, toolbar and status bar.
	/// </summary>
	public void ApplyConfiguration()
	{
		ConfigManager = ConfigManager.LoadConfiguration();

		_sequencesParser= new SequencesParser();
		_sequencesParser.Init(this);

		Terminal = new Terminal(this, PictureBoxTerminal);
		Terminal.FillScreenDefault();

		switch (ConfigManager.WindowState.State)
		{
			case ConfigManager.CustomWindowState.Normal:
				// A saved Normal placement is reused only when more than 50 percent of that
				// rectangle lies on a screen; otherwise the window opens maximized.
				if (WindowsFormsUtils.GetPercentageOnScreen(new Rectangle
				{ X = ConfigManager.WindowState.X, Y = ConfigManager.WindowState.Y, Width = ConfigManager.WindowState.Width, Height = ConfigManager.WindowState.Height })>50f)
				{
					WindowState = FormWindowState.Normal;
					SetBounds(ConfigManager.WindowState.X, ConfigManager.WindowState.Y, ConfigManager.WindowState.Width, ConfigManager.WindowState.Height);
				}
				else
				{
					WindowState = FormWindowState.Maximized;
				}
				break;
			case ConfigManager.CustomWindowState.Maximized:
				WindowState = FormWindowState.Maximized;
				break;
			default:
				throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Strings.VariableHasInvalidValue, nameof(ConfigManager.WindowState.State)));
		}

		MenuStripMainMenu.Visible = ConfigManager.Menu;
		PanelToolbar.Visible = ConfigManager.Toolbar;
		StatusStripBottom.Visible = ConfigManager.StatusBar;

		// Lays out terminal and preview for the new window state and bar visibility.
		mainWindow_Resize(this, EventArgs.Empty);
	}

	/// <summary>
	/// While the host session is on, closing is always cancelled here. If the host allowed closing,
	/// the selection is cleared and a request string is sent to the host. Otherwise the user sees
	/// CantCloseMessage. The form only closes once _systemOn is false, as ToDisconnectedState
	/// arranges before HandleDisconnect calls Close.
	/// </summary>
	private void mainWindow_FormClosing(object eventSender, FormClosingEventArgs eventArgs)
	{
		if (!_systemOn) return;
            
		eventArgs.Cancel = true;
		if (CanClose)
		{
			Terminal.ClearSelection();
			DataRouter.SendString("\x001B\x001Bc");
		}
		else
		{
			MessageBox.Show(this, CantCloseMessage, Properties.Strings.ExitProgram, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	/// <summary>
	/// Splits the client area among menu, toolbar, status bar, terminal and preview, and bars
	/// hidden in the configuration take no space. Example: an 800x600 client with a 24 px menu, 40
	/// px toolbar and 22 px status bar gives the terminal top 64 and height 514. With a Right
	/// preview of 150, the terminal is 650 wide and the preview starts at x 651, leaving a 1 px
	/// gap.
	/// </summary>
	private void GetTerminalAndPreviewBounds(out int terminalLeft, out int terminalTop, out int terminalWidth, out int terminalHeight, out int previewLeft, out int previewTop, out int previewWidth, out int previewHeight)
	{
		// All bounds come back as zero while minimized.
		if (WindowState == FormWindowState.Minimized)
		{
			terminalLeft = terminalTop = terminalWidth = terminalHeight = 0;
			previewLeft = previewTop = previewWidth = previewHeight = 0;
			return;
		}

		var clientRectangle = new Rectangle(ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width, ClientRectangle.Height);

        var toolbarHeight = ConfigManager.Toolbar ? PanelToolbar.Height : 0;
        var statusBarHeight = ConfigManager.StatusBar ? StatusStripBottom.Height : 0;
        var mainMenuHeight = ConfigManager.Menu ? MenuStripMainMenu.Height : 0;

        terminalLeft = clientRectangle.Left;
        terminalTop = clientRectangle.Top + mainMenuHeight + toolbarHeight;
        terminalWidth = clientRectangle.Width;
        terminalHeight = clientRectangle.Height - (mainMenuHeight + toolbarHeight + statusBarHeight);

		previewLeft = 0;
		previewTop = 0;
		previewWidth = 0;
		previewHeight = 0;

		switch (_previewPosition)
		{
			case PreviewPosition.Hidden:
				break;
			case PreviewPosition.Right:
				previewWidth = _previewSize;
				terminalWidth = terminalWidth - previewWidth;
				previewLeft = terminalLeft + terminalWidth + 1;
				previewTop = terminalTop;
				previewHeight = terminalHeight;
				break;
			case PreviewPosition.Bottom:
				previewHeight = _previewSize;
				terminalHeight = terminalHeight - previewHeight;
				previewLeft = terminalLeft;
				previewTop = terminalTop + terminalHeight + 1;
				previewWidth = terminalWidth;
				break;
			case PreviewPosition.Left:
				previewLeft = terminalLeft;
				previewTop = terminalTop;
				previewWidth = _previewSize;
				previewHeight = terminalHeight;
				terminalLeft = terminalLeft + previewWidth + 1;
				terminalWidth = terminalWidth - previewWidth;
				break;
			case PreviewPosition.Top:
				previewLeft = terminalLeft;
				previewTop = terminalTop;
				previewWidth = terminalWidth;
				previewHeight = _previewSize;
				terminalTop = terminalTop + previewHeight + 1;
				terminalHeight = terminalHeight - previewHeight;
				break;
		}
	}  

	/// <summary>
	/// Handles Resize and is also called directly after anything that changes the layout. The
	/// picture box gets totalWidth and totalHeight from Terminal.UpdateCellsOffsets rather than the
	/// raw available size. The preview list is moved only when the bar is shown.
	/// </summary>
	public void mainWindow_Resize(object eventSender, EventArgs eventArgs)
	{
        // Skipped until construction and ApplyConfiguration are done, since both Terminal and
        // ConfigManager are needed below.
        if (_isInitializing || ConfigManager == null) return;

		if (WindowState == FormWindowState.Minimized)
		{
			return;
		}

		GetTerminalAndPreviewBounds(out var terminalLeft, out var terminalTop, out var terminalWidth, out var terminalHeight, out var previewLeft, out var previewTop, out var previewWidth, out var previewHeight);

		Terminal.UpdateCellsOffsets(terminalWidth, terminalHeight, out _, out _, out var totalWidth, out var totalHeight);

		PictureBoxTerminal.SetBounds(terminalLeft, terminalTop, totalWidth, totalHeight);

		if (_previewPosition != PreviewPosition.Hidden)
		{
			ListViewPreview.SetBounds(previewLeft, previewTop, previewWidth, previewHeight);
		}
	}

	/// <summary>
	/// Applies the new grid in Terminal first, then re-lays out the window for the grid's new pixel
	/// size.
	/// </summary>
	public void ChangeColumnsLinesResolution(int columns, int lines, int preserve)
	{
		Terminal.ChangeColumnsLinesResolution(columns, lines, preserve);

		mainWindow_Resize(this, EventArgs.Empty);
	}

	/// <summary>
	/// Tells the host the size of one measured character in the 14 pt regular terminal font and the
	/// pixel area the terminal may use. The format is ESC #$%&amp; width # height # areaWidth #
	/// areaHeight CR LF. Character sizes use two decimals and a dot separator in every culture, so
	/// 9.5 by 17.25 gives 9.50#17.25#.
	/// </summary>
	public void SendCharAndTerminalSize()
	{
		using var g = CreateGraphics();

		var stringFormat = StringFormat.GenericTypographic;

		using (var font = Terminal.GetFont(FontStyle.Regular, 14))
		{
			var measureString = g.MeasureString(Properties.Strings.MeasuredCharacter, font, int.MaxValue, stringFormat);
			var numberFormatInfo = new System.Globalization.NumberFormatInfo
			{
				NumberDecimalSeparator = "."
			};

			var response = "\x1B#$%&" + measureString.Width.ToString("#.00", numberFormatInfo) +
			               "#" + measureString.Height.ToString("#.00", numberFormatInfo) + "#";

			// The terminal area here already excludes the preview bar when one is shown.
			GetTerminalAndPreviewBounds(out _, out _, out var terminalWidth, out var terminalHeight,
				out _, out _, out _, out _);

			response += $"{terminalWidth}{'#'}{terminalHeight}\r\n";

			DataRouter.SendString(response);
		}
	}

	/// <summary>
	/// When the preview list is visible and no top menu item is selected, the four arrow keys go
	/// straight to OnKeyDown. They thus reach mainWindow_KeyDown and the host rather than moving
	/// within the list view.
	/// </summary>
	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		if (!MenuStripMainMenu.Items.Cast<ToolStripItem>().Any(item => item.Selected))
		{
			if (ListViewPreview.Visible)
			{
				if ((keyData == Keys.Right) || (keyData == Keys.Left) || (keyData == Keys.Up) || (keyData == Keys.Down))
				{
					OnKeyDown(new KeyEventArgs(keyData));
					return true;
				}
			}
		}

		return base.ProcessCmdKey(ref msg, keyData);
	}

	/// <summary>
	/// Menu mnemonics need Alt, as on Windows; Mono would otherwise take plain characters typed
	/// for the host as mnemonics.
	/// </summary>
	protected override bool ProcessDialogChar(char charCode)
	{
		return (ModifierKeys & Keys.Alt) == Keys.Alt && base.ProcessDialogChar(charCode);
	}

	/// <summary>
	/// Marks the host session as on; mainWindow_FormClosing and mnuPaste_Click behave differently
	/// from then on.
	/// </summary>
	public void SystemOn()
	{
		_systemOn = true;

		Terminal.SendEvents = true;
	}

	/// <summary>
	/// Also disables the five function-key toolbar buttons. Copy and Paste are left to
	/// Application_Idle.
	/// </summary>
	public void SystemOff()
	{
		_systemOn = false;

		Terminal.SendEvents = false;

		ToolbarButtonsDisableAll();
	}

	/// <summary>
	/// Window placement is saved unless this instance runs as a separate process, and nothing is
	/// saved for a minimized window.
	/// </summary>
	private void HandleFormClosed(object eventSender, FormClosedEventArgs eventArgs)
	{
		if (ConfigManager.CurrentInstanceType != ConfigManager.InstanceType.Process)
		{
			switch (WindowState)
			{
				case FormWindowState.Minimized:
					break;
				case FormWindowState.Maximized:
					ConfigManager.SavePositionMaximized();
					break;
				case FormWindowState.Normal:
					ConfigManager.SavePosition(Left, Top, Width, Height);
					break;
				default:
					throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Strings.VariableHasInvalidValue, nameof(WindowState)));
			}
		}

		// The Documents folder is emptied only when GetNumberOfInstances reports a single running
		// instance.
		if (GeneralUtils.GetNumberOfInstances() == 1)
		{
			FileUtils.ClearDirectory(ConfigManager.Documents);
		}
	}

	public void HandleExitClick(object eventSender, EventArgs eventArgs)
	{
		Close();
	}

	public void HandlePrintScreenClick(object eventSender, EventArgs eventArgs)
	{
		Terminal.PrintScreen();
	}

	/// <summary>
	/// Repaints the whole terminal after a size change; ignored while the designer code is still
	/// running.
	/// </summary>
	private void HandleTerminalResize(object eventSender, EventArgs eventArgs)
	{
        if (_isInitializing)
        {
            return;
        }

		PictureBoxTerminal.Invalidate();
    }

	private void HandleTerminalPaint(object eventSender, PaintEventArgs eventArgs)
	{            
		Terminal.PaintTerminal(eventArgs.ClipRectangle, eventArgs.Graphics);
	}

	/// <summary>
	/// Translates keys that give no usable character into host strings. Navigation and function
	/// keys share one pattern: ESC [ when plain, 0x1D [ with Shift, 0x1C [ with Ctrl, and 0x1C (
	/// with Ctrl+Shift. A final letter follows: Home H, End F, PageUp I, PageDown G, arrows A to D.
	/// Modifiers are read again from every event.
	/// </summary>
	private void mainWindow_KeyDown(object eventSender, KeyEventArgs eventArgs)
	{
		_leaveKeyPress = false;

		_shift = eventArgs.Shift;
		_control = eventArgs.Control;

		var outString = "";
		switch (eventArgs.KeyCode)
		{
			case Keys.ControlKey:
				_control = true;
				break;
			case Keys.ShiftKey:
				_shift = true;
				break;
			case Keys.A:
				if (_control & _shift)
				{
					outString = "\x1B[a";
					_leaveKeyPress = true;
				}
				break;
			case Keys.C:
				if (_control & _shift)
				{
					outString = "\x0003";
					_leaveKeyPress = true;
				}
				break;
			case Keys.H:
				if (_control)
				{
					outString = "\x1B/H";
					_leaveKeyPress = true;
				}
				break;
			case Keys.I:
				if (_control)
				{
					outString = "\x1B/I";
					_leaveKeyPress = true;
				}
				break;
			case Keys.M:
				if (_control)
				{
					outString = "\x1B/M";
					_leaveKeyPress = true;
				}
				break;
			case Keys.Z:
				if (_shift & _control)
				{
					outString = "\x1B[z";
					_leaveKeyPress = true;
				}
				break;
			case Keys.F1:
			case Keys.F2:
			case Keys.F3:
			case Keys.F4:
			case Keys.F5:
			case Keys.F6:
			case Keys.F7:
			case Keys.F8:
			case Keys.F9:
			case Keys.F10:
			case Keys.F11:
			case Keys.F12:
				if ((_shift & _control))
				{
					// Keys.F1 is 112, so subtracting 35 yields 'M' for F1 up to 'X' for F12. For
					// example, F6 becomes ESC [ R, the same string the Print toolbar button sends.
					outString = "\x001C(" + (char)(eventArgs.KeyCode - 35);
				}
				else if (_control)
				{
					outString = "\x001C[" + (char)(eventArgs.KeyCode - 35);
				}
				else if (_shift)
				{
					outString = "\x001D[" + (char)(eventArgs.KeyCode - 35);
				}
				else
				{
					outString = "\x001B[" + (char)(eventArgs.KeyCode - 35);
				}
				// For F10 the following KeyPress is suppressed as well.
				if (eventArgs.KeyCode == Keys.F10) eventArgs.SuppressKeyPress = true;
				break;
			case Keys.End:
				if ((_shift & _control))
				{
					outString = "\x001C(F";
				}
				else if (_control)
				{
					outString = "\x001C[F";
				}
				else if (_shift)
				{
					outString = "\x001D[F";
				}
				else
				{
					outString = "\x001B[F";
				}
				break;
			case Keys.Home:
				if ((_shift & _control))
				{
					outString = "\x001C(H";
				}
				else if (_control)
				{
					outString = "\x001C[H";
				}
				else if (_shift)
				{
					outString = "\x001D[H";
				}
				else
				{
					outString = "\x001B[H";
				}
				break;
			case Keys.Prior:
				if ((_shift & _control))
				{
					outString = "\x001C(I";
				}
				else if (_control)
				{
					outString = "\x001C[I";
				}
				else if (_shift)
				{
					outString = "\x001D[I";
				}
				else
				{
					outString = "\x001B[I";
				}
				break;
			case Keys.Next:
				if ((_shift & _control))
				{
					outString = "\x001C(G";
				}
				else if (_control)
				{
					outString = "\x001C[G";
				}
				else if (_shift)
				{
					outString = "\x001D[G";
				}
				else
				{
					outString = "\x001B[G";
				}
				break;
			case Keys.Tab:
				// Mono raises no KeyPress for Shift+Tab, so its sequence is sent from here.
				if (_shift)
				{
					outString = "\x001B[Z";
					_leaveKeyPress = true;
				}
				break;
			// Insert and Delete are sent whatever modifiers are held.
			case Keys.Insert:
				outString = "\x001B[L";
				break;
			case Keys.Delete:
				outString = "\x007F";
				break;
			case Keys.NumPad0:
			case Keys.NumPad1:
			case Keys.NumPad2:
			case Keys.NumPad3:
			case Keys.NumPad4:
			case Keys.NumPad5:
			case Keys.NumPad6:
			case Keys.NumPad7:
			case Keys.NumPad8:
			case Keys.NumPad9:
				if (_control)
				{
					// Keys.NumPad0 is 96, so subtracting 48 gives the digits '0' to '9'. Only
					// Ctrl+numpad is sent here; plain digits arrive through KeyPress.
					outString = "\x001C(" + (char)(eventArgs.KeyCode - 48);
				}
				break;
			case Keys.Subtract:
				if (_control)
				{
					outString = "\x001B[-";
				}
				break;
			case Keys.Add:
				if (_control)
				{
					outString = "\x001B[+";
				}
				break;
			case Keys.Enter:
				if (_control)
				{
					_leaveKeyPress = true;
					outString = "\x001B[e";
				}
				break;
			case Keys.Up:
				if ((_shift & _control))
				{
					outString = "\x001C(A";
				}
				else if (_control)
				{
					outString = "\x001C[A";
				}
				else if (_shift)
				{
					outString = "\x001D[A";
				}
				else
				{
					outString = "\x001B[A";
				}
				break;
			case Keys.Left:
				if ((_shift & _control))
				{
					outString = "\x001C(D";
				}
				else if (_control)
				{
					outString = "\x001C[D";
				}
				else if (_shift)
				{
					outString = "\x001D[D";
				}
				else
				{
					outString = "\x001B[D";
				}
				break;
			case Keys.Right:
				if ((_shift & _control))
				{
					outString = "\x001C(C";
				}
				else if (_control)
				{
					outString = "\x001C[C";
				}
				else if (_shift)
				{
					outString = "\x001D[C";
				}
				else
				{
					outString = "\x001B[C";
				}
				break;
			case Keys.Down:
				if ((_shift & _control))
				{
					outString = "\x001C(B";
				}
				else if (_control)
				{
					outString = "\x001C[B";
				}
				else if (_shift)
				{
					outString = "\x001D[B";
				}
				else
				{
					outString = "\x001B[B";
				}
				break;
		}

		// Keys with no mapping send nothing and leave any selection alone. Otherwise a started
		// selection is cleared before sending.
		if (outString.Length <= 0) return;

		if (Terminal.SelectionStarted())
		{
			Terminal.ClearSelection();
		}
		SendKey(outString);
	}

	/// <summary>
	/// Sends typed characters. The first KeyPress after a KeyDown that set _leaveKeyPress is
	/// swallowed. Without a connection, Enter retries the connection instead of being sent.
	/// </summary>
	private void HandleKeyPress(object eventSender, KeyPressEventArgs eventArgs)
	{
		if (_leaveKeyPress)
		{
			_leaveKeyPress = false;
			if (eventArgs.KeyChar == 0)
				eventArgs.Handled = true;
			return;
		}
		if (!DataRouter.TcpManager.Connected && eventArgs.KeyChar == 13)
		{
			TryConnect?.Invoke();
			eventArgs.KeyChar = '\0';
			eventArgs.Handled = true;
			return;
		}

		var outString = "";
		switch (eventArgs.KeyChar)
		{
			case '\t':
				// Shift+Tab gives the same back-tab string as mainWindow_KeyDown whenever a
				// KeyPress does arrive for it.
				outString = _shift ? "\x001B[Z" : "\t";
				break;
			case '\r':
				// Enter is sent as CR LF.
				outString = "\r\n";
				break;
			case (char)27:
				if (_escKeyAsSequence)
					outString = "\x001B[~";
				else
					outString = "\x001B";
				break;
			case ' ':
				if (_control)
				{
					outString = "\x001B[ ";
				}
				else
				{
					outString = " ";
				}
				break;
			// The Ctrl+C and Ctrl+V characters are never sent as such; Ctrl+Shift+C is sent from
			// mainWindow_KeyDown instead.
			case '\x0003': // break
				break;
			case '\x0016':
				break;
			default:
				outString = eventArgs.KeyChar.ToString();
				break;
		}

		if (outString.Length > 0)
		{
			if (Terminal.SelectionStarted())
			{
				Terminal.ClearSelection();
			}
			SendKey(outString);
		}

		// A zero character is marked handled.
		if (eventArgs.KeyChar == 0)
			eventArgs.Handled = true;
	}

	/// <summary>
	/// The button tag is padded with spaces and cut to exactly five characters. Tag 12 is sent as
	/// ESC ESC ( followed by '12   ', and a null tag becomes five spaces.
	/// </summary>
	private void tbrUserToolBar_ButtonClick(object eventSender, ToolStripItemClickedEventArgs eventArgs)
	{
		var id = eventArgs.ClickedItem.Tag?.ToString() + new String(' ', 5);
		id = id.Substring(0, 5);

		SendKey("\x001B\x001B(" + id);
	}

	/// <summary>
	/// Each tick (1000 ms in the designer) switches the title between the caption alone and the
	/// caption followed by five spaces and the flicking text.
	/// </summary>
	private void tmrFlickInfo_Tick(object eventSender, EventArgs eventArgs)
	{
		_flickingCaptionVisible = !_flickingCaptionVisible;
		Text = _flickingCaptionVisible ? _caption + "     " + _flickingCaption : _caption;
	}

	private void tmrCursorTimer_Tick(object eventSender, EventArgs eventArgs)
	{
		Terminal.FlipCursor();
	}

	public void SetCursorTimer(bool shouldEnable)
	{
		TimerCursor.Enabled = shouldEnable;
	}

	/// <summary>
	/// A null or empty text stops the timer and restores the plain caption; any other text starts
	/// the flicking.
	/// </summary>
	public void SetFlickingCaption(string s)
	{
		_flickingCaption = s;
		TimerFlickInfo.Enabled = _flickingCaption?.Length > 0;
		if (!TimerFlickInfo.Enabled) Text = _caption;
	}

	/// <summary>
	/// Disables Connect and Disconnect first, refuses while _operating is set, fills the status
	/// bar, then awaits TcpManager.Connect. ConfigureAwait(true) resumes on the UI thread, where
	/// ToConnectedState or HandleNetworkError update controls.
	/// </summary>
	private async void ServerConnect()
	{
		MenuItemConnect.Enabled = false;
		MenuItemDisconnect.Enabled = false;

		if (_operating)
		{
			return;
		}

		// The lock image marks a TLS connection.
		StatusLabelConnectionState.Image = ConfigManager.Tls ? Properties.Resources.timeline_lock_on_16x : null;
		StatusLabelConnectionState.Text = string.Format(Properties.Strings.Connecting, ConfigManager.Server);

		// If server and port cannot be turned into an endpoint, the raw server and port text is
		// shown instead.
		var remoteEndpoint = GeneralUtils.AddressPortToEndpoint(ConfigManager.Server, ConfigManager.Port);
		if (remoteEndpoint == null)
		{
			StatusLabelAddressServer.Text = "Server: " + ConfigManager.Server + ":" + ConfigManager.Port;
		}
		else
		{
			StatusLabelAddressServer.Text = "Server: " + remoteEndpoint;
		}

		StatusLabelAddressServer.Visible = true;

		_operating = true;

		if (await DataRouter.TcpManager.Connect(ConfigManager.Server, ConfigManager.Port, ConfigManager.Tls).ConfigureAwait(true))
		{
			ToConnectedState();
		}
		else
		{
			HandleNetworkError();
		}
	} 

	/// <summary>
	/// Resets the terminal, starts the cursor timer, and shows the peer in the status bar. The peer
	/// appears as host name and port, or as the raw endpoint when no host name is known. The
	/// connection name is prefixed in brackets when set. Modifiers are cleared so no stale Shift or
	/// Ctrl state changes the first keys.
	/// </summary>
	private void ToConnectedState()
	{
		StatusLabelConnectionState.Text = string.Format(Properties.Strings.Connected, ConfigManager.Server);

		Terminal.Reset();

		Terminal.CursorOn = true;
		Terminal.SetCursorTimer(true);

		var toolTip = DataRouter.TcpManager.GetHostName();
		if (toolTip == null)
		{
			toolTip = DataRouter.TcpManager.GetRemoteEndpoint().ToString();
		}
		else
		{
			toolTip = toolTip + ":" + DataRouter.TcpManager.GetRemoteEndpoint().Port;
		}
		if (ConfigManager.ConnectionName != null)
			toolTip = "[" + ConfigManager.ConnectionName + "] " + toolTip + "   ";
		StatusLabelAddressServer.Text = "Server: " + toolTip;

		MenuItemDisconnect.Enabled = true;
		MenuItemConnect.Enabled = false;
		MenuItemPrintScreen.Enabled = true;

		_shift = false;
		_control = false;
	}

	/// <summary>
	/// A network error closes the window only for thread instances; a plain disconnect always
	/// closes it.
	/// </summary>
	public void Disconnect(bool networkError)
	{
		if (networkError)
		{
			HandleNetworkError();
		}
		else
		{
			HandleDisconnect();
		}
	}
            
	private void HandleNetworkError()
	{
		ToDisconnectedState(false);

		if (ConfigManager.CurrentInstanceType == ConfigManager.InstanceType.Thread)
		{
			Close();
		}
	}

	public void HandleDisconnect()
	{
		ToDisconnectedState(false);

		Close();
	}
            
	/// <summary>
	/// Returns every per-session setting to its default: status text, menus, both toolbars, preview
	/// bar, caption, flags, modifiers and cursor. Only an intentional disconnect calls
	/// Terminal.Reset; otherwise Terminal.ToDisconnected is used. Clearing _systemOn lets a later
	/// Close go through, and clearing _operating allows a new ServerConnect.
	/// </summary>
	private void ToDisconnectedState(bool intentional)
	{
		StatusLabelConnectionState.Text = Properties.Strings.NotConnected;
		StatusLabelConnectionState.Image = null;

		StatusLabelAddressServer.Text = "";
		StatusLabelAddressServer.Visible = false;

		MenuItemDisconnect.Enabled = false;
		MenuItemConnect.Enabled = true;
		MenuItemPrintScreen.Enabled = false;

		foreach (var item in ToolStripToolbar.Items)
		{
		    ((ToolStripItem) item).Enabled = false;
		}

		ToolStripUserToolbar.Items.Clear();

		if (_previewPosition != PreviewPosition.Hidden)
		{
			DestroyPreviewBar();
		}

		_systemOn = false;
		CanClose = false;
		_operating = false;
                
		_caption = Properties.Strings.Evdenia;
		Text = _caption;
		CantCloseMessage = Properties.Strings.CantCloseMessageDefault;
		_flickingCaption = null;
		_flickingCaptionVisible = false;
		_shift = false;
		_control = false;
		_leaveKeyPress = false;
		_suppressEvents = false;
		SendEventsExt = false;
		_escKeyAsSequence = false;
		DefaultCursorOn();

		if (intentional)
		{
			Terminal.Reset();
		}
		else
		{
			Terminal.ToDisconnected();
		}

		mainWindow_Resize(this, EventArgs.Empty);
	}            

	public void mnuConnect_Click(object eventSender, EventArgs eventArgs)
	{
		ShowConnectDialog(ConfigManager);
	}

	/// <summary>
	/// After the user confirms, the connection is closed, the window and parser are reset, and the
	/// connect dialog offers a new connection.
	/// </summary>
	public void mnuDisconnect_Click(object eventSender, EventArgs eventArgs)
	{
		if (MessageBox.Show(this, Properties.Strings.DisconnectConfirm, Properties.Strings.Disconnect, MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
			is DialogResult.OK)
		{
			DataRouter.Disconnect();
			ToDisconnectedState(true);
			_sequencesParser.Reset();
			ShowConnectDialog(ConfigManager);
		}
	}
	
	/// <summary>
	/// Only an OK result starts a connection; cancelling leaves the window disconnected.
	/// </summary>
	private void ShowConnectDialog(ConfigManager configManager)
	{
		using (var cd = new ConnectDialog(configManager))
		{
			if (cd.ShowDialog(this) is DialogResult.OK)
			{
				TryConnect?.Invoke();
			}
		}
	}
			
	/// <summary>
	/// Cut exists only as a host-side action and does nothing without host-side events.
	/// </summary>
	public void mnuCut_Click(object eventSender, EventArgs eventArgs)
	{
            if (SendEventsExt)
            {
                SendKey("\x1B(X");
            }
	}

	/// <summary>
	/// With host-side events the host performs the copy. Otherwise the local visual selection is
	/// put on the clipboard and cleared.
	/// </summary>
	public void mnuCopy_Click(object eventSender, EventArgs eventArgs)
	{
            if (SendEventsExt)
            {
                SendKey("\x1B(C");
            }
            else
            {
                ClipboardUtils.ClearClipboard();
                ClipboardUtils.SetText(Terminal.GetAndClearSelection());
            }
	}

	/// <summary>
	/// During a host session the host handles paste. Otherwise clipboard text is typed into the
	/// host, at most MaxPasteLength characters. A tab becomes '  |  ', CR becomes CR LF, and other
	/// control characters are dropped. So 'a', tab, 'b', CR, LF is sent as 'a  |  b' CR LF.
	/// </summary>
	public void mnuPaste_Click(object eventSender, EventArgs eventArgs)
	{
		if (_systemOn)
		{
			SendKey("\x1B(V");
		}
		else
		{
			var response = "";

			var clipboardTxt = ClipboardUtils.GetTxt().ToArray();

			var length = clipboardTxt.Length > ClipboardUtils.MaxPasteLength ? ClipboardUtils.MaxPasteLength : clipboardTxt.Length;

			WaitCursorOn();
			for (var i = 0; i < length; i++)
			{
				{
					response +=
						clipboardTxt[i] == 9
							? "  |  " 
							: clipboardTxt[i] == 13
								? "\r\n"
								: char.IsControl(clipboardTxt[i])
									? ""
									: clipboardTxt[i].ToString();
				}

				// Text is sent in pieces of just over 1000 characters, and the remainder goes out
				// after the loop.
				if (response.Length > 1000)
				{
					DataRouter.SendString(response);
					response = "";
				}
			}

			if (response.Length > 0)
			{
				DataRouter.SendString(response);
			}
			DefaultCursorOn();
		}
	}

	public void MenuItemSettingsClick(object eventSender, EventArgs eventArgs)
	{
		using (var sd=new SettingsDialog(ConfigManager))
		{
			if (sd.ShowDialog(this) is DialogResult.OK)
			{
				PanelToolbar.Visible = ConfigManager.Toolbar;
				StatusStripBottom.Visible = ConfigManager.StatusBar;

				mainWindow_Resize(this, EventArgs.Empty);
				PictureBoxTerminal.Invalidate();
			}
		}
	}

	public void mnuAbout_Click(object eventSender, EventArgs eventArgs)
	{
	    using (var frmAbout = new FormAbout())
	    {
	        frmAbout.ShowDialog(this);
	    }
	}

	public void SetSuppressEvents(bool b)
	{
		_suppressEvents = b;
	}

	/// <summary>
	/// Builds ESC ESC, the event id as one character, then x and y in cell units with at least
	/// three digits each; x 5 and y 12 give 005012. Nothing is sent while events are suppressed.
	/// </summary>
	private void SendMouse(byte id, int x, int y)
	{
		if (_suppressEvents)
		{
			return;
		}

		DataRouter.SendString("\x1B\x1B" + (char)id + x.ToString("000", System.Globalization.CultureInfo.InvariantCulture) + y.ToString("000", System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Every key and toolbar string goes through here so that _suppressEvents can hold it back.
	/// </summary>
	private void SendKey(string s)
	{
		if (_suppressEvents)
		{
			return;
		}

		DataRouter.SendString(s);
	}

	/// <summary>
	/// Before Windows 10, the terminal takes focus when the mouse enters and the form drops it when
	/// the mouse leaves.
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseEnter(object sender, EventArgs e)
	{
		if (!GeneralUtils.IsWindows10OrHigher())
		{
			PictureBoxTerminal.Focus();
		}
	}

	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseLeave(object sender, EventArgs e)
	{
		if (!GeneralUtils.IsWindows10OrHigher())
		{
			ActiveControl = null;
		}
	}

	/// <summary>
	/// Wheel events are reported only during a host session or with host-side events.
	/// Terminal.Wheel converts pixels to a cell, and a zero Delta sends nothing.
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseWheel(object eventSender, MouseEventArgs eventArgs)
	{
		if(!(_systemOn | SendEventsExt))
			return;

		if (Terminal.SelectionStarted())
		{
			Terminal.ClearSelection();
		}

			Terminal.Wheel(eventArgs.X, eventArgs.Y, out var x, out var y);

		if (eventArgs.Delta < 0)
		{
			SendMouse(WheelDownId, x, y);
		}
		else if (eventArgs.Delta > 0)
		{
			SendMouse(WheelUpId, x, y);
		}
	}

	/// <summary>
	/// Down, move, up, click and double-click follow one path. Each is ignored without a
	/// connection. Otherwise the button is mapped, and Terminal decides whether the event is
	/// reported and at which cell; only then is the matching id sent. Down also clears a started
	/// selection.
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseDown(object eventSender, MouseEventArgs eventArgs)
	{
		if (!DataRouter.TcpManager.Connected)
		{
			return;
		}

		if (Terminal.SelectionStarted())
		{
			Terminal.ClearSelection();
		}

		var mouseButton = WindowsFormsUtils.MouseButtonsMapper(eventArgs.Button);

		if (Terminal.Down(eventArgs.X, eventArgs.Y, mouseButton, out var x, out var y))
		{
			SendMouse(GeneralUtils.MouseButtonsDownToId(mouseButton), x, y);
		}
	}

	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseMove(object eventSender, MouseEventArgs eventArgs)
	{
		if (!DataRouter.TcpManager.Connected)
		{
			return;
		}

		var mouseButton = WindowsFormsUtils.MouseButtonsMapper(eventArgs.Button);

		if (Terminal.Moving(eventArgs.X, eventArgs.Y, mouseButton, out var x, out var y))
		{
			SendMouse(GeneralUtils.MouseButtonsMoveToId(mouseButton), x, y);
		}
	}

	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseUp(object eventSender, MouseEventArgs eventArgs)
	{
		if (!DataRouter.TcpManager.Connected)
		{
			return;
		}

		var mouseButton = WindowsFormsUtils.MouseButtonsMapper(eventArgs.Button);

		if (Terminal.Up(eventArgs.X, eventArgs.Y, mouseButton, out var x, out var y))
		{
			SendMouse(GeneralUtils.MouseButtonsUpToId(mouseButton), x, y);
		}
	}

	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseClick(object eventSender, MouseEventArgs eventArgs)
	{
            if (!DataRouter.TcpManager.Connected)
            {
                return;
            }

            GeneralUtils.MouseButtons mouseButton = WindowsFormsUtils.MouseButtonsMapper(eventArgs.Button);
            if (Terminal.MouseClick(mouseButton, out var x, out var y))
            {
                SendMouse(GeneralUtils.MouseButtonsClickToId(mouseButton), x, y);
            }
	}

	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void PictureBoxTerminal_MouseDoubleClick(object eventSender, MouseEventArgs eventArgs)
	{
		if (!DataRouter.TcpManager.Connected)
		{
			return;
		}

		var mouseButton = WindowsFormsUtils.MouseButtonsMapper(eventArgs.Button);

		if (Terminal.MouseDoubleClick(mouseButton, out var x, out var y))
		{
			SendMouse(GeneralUtils.MouseButtonsDoubleClickToId(mouseButton), x, y);
		}
	}

	public void PasteEnabledSwitch(bool b)
	{
		MenuItemPaste.Enabled = b;
		ToolStripButtonPaste.Enabled = b;
	}

	private void CopyEnabledSwitch(bool b)
	{
            MenuItemCopy.Enabled = b;
            ToolStripButtonCopy.Enabled = b;
	}

	private void CutEnabledSwitch(bool b)
	{
            MenuItemCut.Enabled = b;
	}

	/// <summary>
	/// Copy and Paste buttons are not touched here, since Application_Idle drives them.
	/// </summary>
	private void ToolbarButtonsDisableAll()
	{
		ToolStripButtonEsc.Enabled = false;
		ToolStripButtonHelp.Enabled = false;
		ToolStripButtonSearch.Enabled = false;
		ToolStripButtonPrint.Enabled = false;
		ToolStripButtonPatient.Enabled = false;
	}

	public void WaitCursorOn()
	{
		PictureBoxTerminal.Cursor = Cursors.WaitCursor;
	}

	public void DefaultCursorOn()
	{
		PictureBoxTerminal.Cursor = Cursors.Default;
	}

	/// <summary>
	/// Disables everything first, then enables each named button, ignoring unknown names. The names
	/// match the keys whose strings the buttons send; for example, F6 and the Print button both
	/// send ESC [ R.
	/// </summary>
	public void ToolbarButtonsEnable(string[] enabledButtons)
	{
		ToolbarButtonsDisableAll();
		foreach (var value in enabledButtons)
		{
			switch (value)
			{
				case "ESC":
					ToolStripButtonEsc.Enabled = true;
					break;
				case "F1":
					ToolStripButtonHelp.Enabled = true;
					break;
				case "F6":
					ToolStripButtonPrint.Enabled = true;
					break;
				case "F7":
					ToolStripButtonSearch.Enabled = true;
					break;
				case "F8":
					ToolStripButtonPatient.Enabled = true;
					break;
			}
		}
	}

	/// <summary>
	/// Each entry is 'index#tooltip#image', with the tooltip as UTF-8 Base64 and the image as
	/// Base64 picture data. A picture that cannot be decoded is replaced by the system error icon.
	/// Buttons start disabled; UserToolbarIconsEnable enables them by tag, which is the index as
	/// StringUtils.IntToString writes it.
	/// </summary>
	public void UserToolbarButtons(string[] userButtons)
	{
		for (var i = 0; i < userButtons.Length; i++)
		{
			var parameters = userButtons[i].Split('#');
			var index = StringUtils.StringToInt(parameters[0]);

			Image img;
			try
			{
			    // The decoded image is copied into a new Bitmap so that the stream and source
			    // image can be disposed right away.
			    using (var ms = new MemoryStream(Convert.FromBase64String(parameters[2])))
			    using (var image = Image.FromStream(ms))
			    {
                    img = new Bitmap(image);
			    }
			}
			catch (Exception)
			{
				img = null;
			}

            var btn = new ToolStripButton
            {
                Margin = new Padding(0, 1, 0, 1),
                Tag = StringUtils.IntToString(index),
                ImageKey = "K" + index,
                ImageScaling = ToolStripItemImageScaling.None,
                ToolTipText = EncodingUtils.StringFromUtf8Base64(parameters[1]),
                Enabled = false
            };

            ToolStripUserToolbar.ImageList.Images.Add("K" + index, img ?? SystemIcons.Error.ToBitmap());
            ToolStripUserToolbar.Items.Add(btn);
        }
		mainWindow_Resize(this, EventArgs.Empty);
    }

	/// <summary>
	/// Installs an empty 32x24 image list and removes all buttons. UserToolbarButtons adds its
	/// images to whichever list is set here.
	/// </summary>
	public void UserToolBarReset()
	{
		ToolStripUserToolbar.ImageList = new ImageList
		                                 {
			                                 ColorDepth = ColorDepth.Depth32Bit,
			                                 ImageSize = new Size(32, 24),
			                                 TransparentColor = Color.FromArgb(0, 128, 128)
		                                 };
		ToolStripUserToolbar.Items.Clear();

		ToolStripUserToolbar.Width = 0;
	}

	/// <summary>
	/// A button is enabled only when its tag is in the list; every other button is disabled.
	/// </summary>
	public void UserToolbarIconsEnable(string[] enabledButtons)
	{
		foreach (var item in ToolStripUserToolbar.Items.Cast<ToolStripItem>())
		{
			item.Enabled = enabledButtons.Contains(item.Tag.ToString());
		}
	}

	/// <summary>
	/// A left double-click on an item sends FS FS, the item's tag and CR LF to the host and focuses
	/// the item. A double-click on empty space only clears the focus.
	/// </summary>
	private void previewBar_MouseDoubleClick(object sender, MouseEventArgs e)
	{
        if (e.Button != MouseButtons.Left) return;

		var item = ListViewPreview.GetItemAt(e.X, e.Y);
		if (item is null)
		{
			ListViewPreview.FocusedItem = null;
			return;
		}

		DataRouter.SendString("\x1C\x1C" + item.Tag + "\r\n");
			
		ListViewPreview.FocusedItem = item;
	}

	/// <summary>
	/// With item tooltips on, each item shows its own; with them off, one tooltip covers the whole
	/// list.
	/// </summary>
	public void UpdatePreviewBar(string mainToolTip, bool showItemToolTips)
	{
		ClearPreviewBar();

		ListViewPreview.ShowItemToolTips = showItemToolTips;
		if (!showItemToolTips)
		{
			PreviewToolTip.SetToolTip(ListViewPreview, mainToolTip);
		}
	}

	/// <summary>
	/// _previewSize must be set before this, because the layout below reads it.
	/// </summary>
	public void ShowPreviewBar(PreviewPosition position)
	{
		_previewPosition = position;

		mainWindow_Resize(this, EventArgs.Empty);

		ListViewPreview.Visible = true;
	}

	public void DestroyPreviewBar()
	{
		ClearPreviewBar();

		_previewPosition = PreviewPosition.Hidden;
		_previewSize = 0;
		ListViewPreview.Visible = false;
		mainWindow_Resize(this, EventArgs.Empty);
	}

	public void ClearPreviewBar()
	{
		PreviewToolTip.SetToolTip(ListViewPreview, null);
		ListViewPreview.Items.Clear();
		ImageListPreview.Images.Clear();
	}

	/// <summary>
	/// Command 1 shows the bar (position, size), 2 hides it, and 3 updates it (frames flag, Base64
	/// tooltip, picture width, height, data length). A wrong parameter count is answered with the
	/// error string. Returns false only when command 3 announces image data, and true otherwise,
	/// including for unknown commands.
	/// </summary>
	public bool PicturePreview(int previewCommand, string[] parameters = null)
	{
		switch (previewCommand)
		{
			case 1:
				if (parameters == null || parameters.Length != 2)
				{
					DataRouter.SendString("\x1B#$%&error\r\n");
					break;
				}
				PicturePreviewShow(StringUtils.StringToInt(parameters[0]), StringUtils.StringToInt(parameters[1]));
				break;
			case 2:
				PicturePreviewHide();
				break;
			case 3:
				if (parameters == null || parameters.Length != 5)
				{
					DataRouter.SendString("\x1B#$%&error\r\n");
				}
				else
				{
					return PicturePreviewUpdate(parameters[0] != "0", EncodingUtils.StringFromUtf8Base64(parameters[1]),
					                             StringUtils.StringToInt(parameters[2]), StringUtils.StringToInt(parameters[3]),
					                             StringUtils.StringToInt(parameters[4]));
				}
				break;
		}
        
		return true;
	}

	/// <summary>
	/// An already visible bar is an error. The position is resolved first, but nothing changes
	/// unless the size is at least 1 pixel.
	/// </summary>
	private void PicturePreviewShow(int positionNumber, int sizePx)
	{
		if (ListViewPreview.Visible)
		{
			DataRouter.SendString("\x1B#$%&error\r\n");
			return;
		}

		PreviewPosition position;
		switch (positionNumber)
		{
			default: position = PreviewPosition.Right; break;
			case 2: position = PreviewPosition.Bottom; break;
			case 3: position = PreviewPosition.Left; break;
			case 4: position = PreviewPosition.Top; break;
		}

		if (sizePx < 1)
		{
			DataRouter.SendString("\x1B#$%&error\r\n");
			return;
		}

		_previewSize = sizePx;

		ShowPreviewBar(position);

		DataRouter.SendString("\x1B#$%&ok\r\n");
	}

	/// <summary>
	/// A positive dataLength hands the picture settings to PreviewDataParser and mutes key and
	/// mouse output until HandlePreviewData runs. A zero length only empties the bar.
	/// </summary>
	private bool PicturePreviewUpdate(bool frames, string tooltip, int pictureWidth, int pictureHeight, int dataLength)
	{
		if (!ListViewPreview.Visible)
		{
			DataRouter.SendString("\x1B#$%&error\r\n");
			return true;
		}

		UpdatePreviewBar(tooltip, dataLength > 0);
            
		if (dataLength > 0)
		{
			PreviewDataParser.Init(dataLength, frames, pictureWidth, pictureHeight);
			SetSuppressEvents(true);
			DataRouter.SendString("\x1B#$%&ok\r\n");
			return false;
		}
	  
		ClearPreviewBar();
		DataRouter.SendString("\x1B#$%&ok\r\n");

		return true;
	}

	/// <summary>
	/// The data is '#'-separated groups of four fields: Base64 UTF-8 text, tooltip and tag, then
	/// Base64 picture data. Leftover fields after the last full group are ignored, so 9 fields give
	/// 2 items.
	/// </summary>
	private void HandlePreviewData(List<char> data, int targetWidth, int targetHeight, bool paintBorders)
	{
		try
		{
            ImageListPreview.ImageSize = new Size(targetWidth, targetHeight);
            var arrData = new string(data.ToArray()).Split('#');

            for (var i = 0; i < arrData.Length / 4; i++)
            {
                // ImageIndex is taken before the picture is added, so it points at the picture
                // added just below.
                var item = new ListViewItem
                           {
                               Text = EncodingUtils.StringFromUtf8Base64(arrData[i * 4]),
                               ToolTipText = EncodingUtils.StringFromUtf8Base64(arrData[i * 4 + 1]),
                               Tag = EncodingUtils.StringFromUtf8Base64(arrData[i * 4 + 2]),
                               ImageIndex = ImageListPreview.Images.Count
                           };

                ListViewPreview.LargeImageList = ImageListPreview;
                ListViewPreview.Items.Add(item);
                ImageListPreview.Images.Add(ImageUtils.CreateBitmap(new MemoryStream(Convert.FromBase64String(arrData[i * 4 + 3])),
                                                                    targetWidth, targetHeight, paintBorders));
            }
        }
        catch (ArgumentException) { }
        finally
        {
            // Runs even when decoding fails, so a failed preview does not leave key and mouse
            // output muted.
            SetSuppressEvents(false);
        }
	}

	private void PicturePreviewHide()
	{
		if (!ListViewPreview.Visible)
		{
			return;
		}
           
		DestroyPreviewBar();
	}

	/// <summary>
	/// Copy and Paste buttons reuse the menu handlers. The other buttons send the same strings as
	/// the unmodified keys F6, F8, F7, Escape and F1.
	/// </summary>
	private void _ToolStripButtonCopy_Click(object sender, EventArgs e)
	{
		mnuCopy_Click(MenuItemCopy, EventArgs.Empty);
	}

	private void _ToolStripButtonPaste_Click(object sender, EventArgs e)
	{
		mnuPaste_Click(MenuItemPaste, EventArgs.Empty);
	}

	private void _ToolStripButtonPrint_Click(object sender, EventArgs e)
	{
		SendKey("\x1B[R");
	}

	private void _ToolStripButtonPatient_Click(object sender, EventArgs e)
	{
		SendKey("\x1B[T");
	}

	private void _ToolStripButtonSearch_Click(object sender, EventArgs e)
	{
		SendKey("\x1B[S");
	}

	/// <summary>
	/// Follows the same Escape setting as HandleKeyPress.
	/// </summary>
	private void _ToolStripButtonEsc_Click(object sender, EventArgs e)
	{
		SendKey(_escKeyAsSequence ? "\x1B[~" : "\x1B");
	}

	private void _ToolStripButtonHelp_Click(object sender, EventArgs e)
	{
		SendKey("\x1B[M");
	}

	/// <summary>
	/// Null leaves drag and drop unchanged, and an empty string enables dropping without passing
	/// any areas. Otherwise entries look like 'TEXT,0,0,10,2#FILE,0,5,20,3', one type and four
	/// integers each. Other types are skipped, and a type with no entries is not passed to
	/// Terminal.
	/// </summary>
	public void AllowDropAreas(string dropAreas)
	{
		if (dropAreas == null) return;

		AllowDrop = true;

		if ("".Equals(dropAreas))
		{
			return;
		}

        List<Rectangle> textAreas = new List<Rectangle>(), fileAreas = new List<Rectangle>();

        foreach (var area in dropAreas.Split('#'))
		{
			var type = area.Split(',').First();
            var rectangle = area.Split(',').Skip(1).Select(str => int.Parse(str)).ToArray();

			if ("TEXT".Equals(type))
			{
                textAreas.Add(new Rectangle(rectangle[0], rectangle[1], rectangle[2], rectangle[3]));
            }
            else if ("FILE".Equals(type))
            {
                fileAreas.Add(new Rectangle(rectangle[0], rectangle[1], rectangle[2], rectangle[3]));
            }
		}

        if (textAreas.Count > 0)
        {
            Terminal.SetDropAreas(textAreas, "TEXT");
        }

        if (fileAreas.Count > 0)
        {
            Terminal.SetDropAreas(fileAreas, "FILE");
        }
    }

	public void DisableDropAreas()
	{
		AllowDrop = false;

        Terminal.RemoveDropAreas();
	}        

	/// <summary>
	/// The drop position is shifted by the terminal's offset and converted to a cell. Inside the
	/// terminal, Copy is offered only when the data type matches a droppable area at that cell, and
	/// every move is reported to the host.
	/// </summary>
	private void MainWindow_DragOver(object sender, DragEventArgs e)
    {
        Point pos = PointToClient(new Point(e.X - PictureBoxTerminal.Left, e.Y - PictureBoxTerminal.Top));

        Terminal.PixelCoordinatesToCellCoordinates(pos.X, pos.Y, out int x, out int y);

        string type = "";

        if (e.Data.GetDataPresent(DataFormats.FileDrop))
            type = "FILE";
        else if (e.Data.GetDataPresent(DataFormats.UnicodeText))
            type = "TEXT";

        if (PictureBoxTerminal.ClientRectangle.Contains(pos))
        {
            if ("TEXT".Equals(type) && Terminal.IsDroppable(x, y, "TEXT"))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if ("FILE".Equals(type) && Terminal.IsDroppable(x, y, "FILE"))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }

            SendMouse(DragOverId, x, y);
        }
    }

    /// <summary>
    /// Reports the drop cell first. It then sends either FILE# with each path as UTF-8 Base64
    /// joined by '#', or TEXT# with the Base64 text, followed by CR LF. Other data types send only
    /// the position.
    /// </summary>
    private void MainWindow_DragDrop(object sender, DragEventArgs e)
    {
        Point pos = PointToClient(new Point(e.X - PictureBoxTerminal.Left, e.Y - PictureBoxTerminal.Top));

        Terminal.PixelCoordinatesToCellCoordinates(pos.X, pos.Y, out int x, out int y);

        SendMouse(DragDropId, x, y);

        string messageString;

        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var files = ((string[])e.Data.GetData(DataFormats.FileDrop)).Select(EncodingUtils.StringToUtf8Base64);

            messageString = "FILE#" + string.Join("#", files);
        }
        else if (e.Data.GetDataPresent(DataFormats.UnicodeText))
        {
            string text = EncodingUtils.StringToUtf8Base64((string)e.Data.GetData(DataFormats.UnicodeText));

            messageString = "TEXT#" + text;
        }
        else
        {
            return;
        }

        if (messageString.Length > 0)
            DataRouter.SendString(messageString + "\r\n");
	}

    /// <summary>
    /// Enter and leave are reported with cell 0,0.
    /// </summary>
    private void MainWindow_DragEnter(object sender, DragEventArgs e)
    {
        SendMouse(DragEnterId, 0, 0);
    }

    private void MainWindow_DragLeave(object sender, EventArgs e)
    {
        SendMouse(DragLeaveId, 0, 0);
    }
}
}
