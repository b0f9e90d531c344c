using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Evdenia
{
	partial class MainWindow
	{
		private IContainer components;
		public ToolTip PreviewToolTip;
		private ToolStripMenuItem _MenuItemConnect;
		private ToolStripMenuItem _MenuItemDisconnect;
		private ToolStripSeparator _SeparatorTerminal1;
		private ToolStripMenuItem _MenuItemPrintScreen;
		private ToolStripSeparator _SeparatorTerminal2;
		private ToolStripMenuItem _MenuItemExit;
		private ToolStripMenuItem _MenuItemTerminal;
		private ToolStripMenuItem _MenuItemCut;
		private ToolStripMenuItem _MenuItemCopy;
		private ToolStripMenuItem _MenuItemPaste;
		private ToolStripSeparator _SeparatorEdit;
		private ToolStripMenuItem _MenuItemSettings;
		private ToolStripMenuItem _MenuItemEdit;
		private ToolStripMenuItem _MenuItemAbout;
		private ToolStripMenuItem _MenuItemHelp;
		private MenuStrip _MenuStripMainMenu;
		private ImageList _ImageListPreview;
		private ListView _ListViewPreview;
		private ImageList _ImageListUserTool;
		private Timer _TimerFlickInfo;
		private ToolStrip _ToolStripUserToolbar;
		private ToolStripButton _ToolStripButtonCopy;
		private ToolStripButton _ToolStripButtonPaste;
		private ToolStripButton _ToolStripButtonPrint;
		private ToolStripButton _ToolStripButtonPatient;
		private ToolStripButton _ToolStripButtonSearch;
		private ToolStripButton _ToolStripButtonEsc;
		private ToolStripButton _ToolStripButtonHelp;
		private ToolStrip _ToolStripToolbar;
		private FlowLayoutPanel _PanelToolbar;
		private ToolStripStatusLabel _StatusLabelConnectionState;
		private ToolStripStatusLabel _StatusLabelAddressServer;
		private StatusStrip _StatusStripBottom;
		private Timer _TimerCursor;
		private PictureBox _PictureBoxTerminal;
		private OpenFileDialog _OpenFileDialog1;
		private SaveFileDialog _SaveFileDialog1;
		private FolderBrowserDialog _FolderBrowserDialog1;

		[DebuggerNonUserCode]
		public MainWindow()
		{
			InitializeComponent();
			_isInitializing = false;
			TryConnect += ServerConnect;
		}

		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (_sequencesParser != null)
				{
					_sequencesParser.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		public ToolStripMenuItem MenuItemConnect
		{
			get => _MenuItemConnect;
			set
			{
				if (_MenuItemConnect != null) _MenuItemConnect.Click -= mnuConnect_Click;
				_MenuItemConnect = value;
				if (_MenuItemConnect != null) _MenuItemConnect.Click += mnuConnect_Click;
			}
		}

		public ToolStripMenuItem MenuItemDisconnect
		{
			get => _MenuItemDisconnect;
			set
			{
				if (_MenuItemDisconnect != null) _MenuItemDisconnect.Click -= mnuDisconnect_Click;
				_MenuItemDisconnect = value;
				if (_MenuItemDisconnect != null) _MenuItemDisconnect.Click += mnuDisconnect_Click;
			}
		}

		public ToolStripSeparator SeparatorTerminal1
		{
			get => _SeparatorTerminal1;
			set => _SeparatorTerminal1 = value;
		}

		public ToolStripMenuItem MenuItemPrintScreen
		{
			get => _MenuItemPrintScreen;
			set
			{
				if (_MenuItemPrintScreen != null) _MenuItemPrintScreen.Click -= HandlePrintScreenClick;
				_MenuItemPrintScreen = value;
				if (_MenuItemPrintScreen != null) _MenuItemPrintScreen.Click += HandlePrintScreenClick;
			}
		}

		public ToolStripSeparator SeparatorTerminal2
		{
			get => _SeparatorTerminal2;
			set => _SeparatorTerminal2 = value;
		}

		public ToolStripMenuItem MenuItemExit
		{
			get => _MenuItemExit;
			set
			{
				if (_MenuItemExit != null) _MenuItemExit.Click -= HandleExitClick;
				_MenuItemExit = value;
				if (_MenuItemExit != null) _MenuItemExit.Click += HandleExitClick;
			}
		}

		public ToolStripMenuItem MenuItemTerminal
		{
			get => _MenuItemTerminal;
			set => _MenuItemTerminal = value;
		}

		public ToolStripMenuItem MenuItemCut
		{
			get => _MenuItemCut;
			set
			{
				if (_MenuItemCut != null) _MenuItemCut.Click -= mnuCut_Click;
				_MenuItemCut = value;
				if (_MenuItemCut != null) _MenuItemCut.Click += mnuCut_Click;
			}
		}

		public ToolStripMenuItem MenuItemCopy
		{
			get => _MenuItemCopy;
			set
			{
				if (_MenuItemCopy != null) _MenuItemCopy.Click -= mnuCopy_Click;
				_MenuItemCopy = value;
				if (_MenuItemCopy != null) _MenuItemCopy.Click += mnuCopy_Click;
			}
		}

		public ToolStripMenuItem MenuItemPaste
		{
			get => _MenuItemPaste;
			set
			{
				if (_MenuItemPaste != null) _MenuItemPaste.Click -= mnuPaste_Click;
				_MenuItemPaste = value;
				if (_MenuItemPaste != null) _MenuItemPaste.Click += mnuPaste_Click;
			}
		}

		public ToolStripSeparator SeparatorEdit
		{
			get => _SeparatorEdit;
			set => _SeparatorEdit = value;
		}

		public ToolStripMenuItem MenuItemSettings
		{
			get => _MenuItemSettings;
			set
			{
				if (_MenuItemSettings != null) _MenuItemSettings.Click -= MenuItemSettingsClick;
				_MenuItemSettings = value;
				if (_MenuItemSettings != null) _MenuItemSettings.Click += MenuItemSettingsClick;
			}
		}

		public ToolStripMenuItem MenuItemEdit
		{
			get => _MenuItemEdit;
			set => _MenuItemEdit = value;
		}

		public ToolStripMenuItem MenuItemAbout
		{
			get => _MenuItemAbout;
			set
			{
				if (_MenuItemAbout != null) _MenuItemAbout.Click -= mnuAbout_Click;
				_MenuItemAbout = value;
				if (_MenuItemAbout != null) _MenuItemAbout.Click += mnuAbout_Click;
			}
		}

		public ToolStripMenuItem MenuItemHelp
		{
			get => _MenuItemHelp;
			set => _MenuItemHelp = value;
		}

		public MenuStrip MenuStripMainMenu
		{
			get => _MenuStripMainMenu;
			set => _MenuStripMainMenu = value;
		}

		public ImageList ImageListPreview
		{
			get => _ImageListPreview;
			set => _ImageListPreview = value;
		}

		public ListView ListViewPreview
		{
			get => _ListViewPreview;
			set
			{
				if (_ListViewPreview != null) _ListViewPreview.MouseDoubleClick -= previewBar_MouseDoubleClick;
				_ListViewPreview = value;
				if (_ListViewPreview != null) _ListViewPreview.MouseDoubleClick += previewBar_MouseDoubleClick;
			}
		}

		public ImageList ImageListUserTool
		{
			get => _ImageListUserTool;
			set => _ImageListUserTool = value;
		}

		public Timer TimerFlickInfo
		{
			get => _TimerFlickInfo;
			set
			{
				if (_TimerFlickInfo != null) _TimerFlickInfo.Tick -= tmrFlickInfo_Tick;
				_TimerFlickInfo = value;
				if (_TimerFlickInfo != null) _TimerFlickInfo.Tick += tmrFlickInfo_Tick;
			}
		}

		public ToolStrip ToolStripUserToolbar
		{
			get => _ToolStripUserToolbar;
			set
			{
				if (_ToolStripUserToolbar != null) _ToolStripUserToolbar.ItemClicked -= tbrUserToolBar_ButtonClick;
				_ToolStripUserToolbar = value;
				if (_ToolStripUserToolbar != null) _ToolStripUserToolbar.ItemClicked += tbrUserToolBar_ButtonClick;
			}
		}

		public ToolStripButton ToolStripButtonCopy
		{
			get => _ToolStripButtonCopy;
			set
			{
				if (_ToolStripButtonCopy != null) _ToolStripButtonCopy.Click -= _ToolStripButtonCopy_Click;
				_ToolStripButtonCopy = value;
				if (_ToolStripButtonCopy != null) _ToolStripButtonCopy.Click += _ToolStripButtonCopy_Click;
			}
		}

		public ToolStripButton ToolStripButtonPaste
		{
			get => _ToolStripButtonPaste;
			set
			{
				if (_ToolStripButtonPaste != null) _ToolStripButtonPaste.Click -= _ToolStripButtonPaste_Click;
				_ToolStripButtonPaste = value;
				if (_ToolStripButtonPaste != null) _ToolStripButtonPaste.Click += _ToolStripButtonPaste_Click;
			}
		}

		public ToolStripButton ToolStripButtonPrint
		{
			get => _ToolStripButtonPrint;
			set
			{
				if (_ToolStripButtonPrint != null) _ToolStripButtonPrint.Click -= _ToolStripButtonPrint_Click;
				_ToolStripButtonPrint = value;
				if (_ToolStripButtonPrint != null) _ToolStripButtonPrint.Click += _ToolStripButtonPrint_Click;
			}
		}

		public ToolStripButton ToolStripButtonPatient
		{
			get => _ToolStripButtonPatient;
			set
			{
				if (_ToolStripButtonPatient != null) _ToolStripButtonPatient.Click -= _ToolStripButtonPatient_Click;
				_ToolStripButtonPatient = value;
				if (_ToolStripButtonPatient != null) _ToolStripButtonPatient.Click += _ToolStripButtonPatient_Click;
			}
		}

		public ToolStripButton ToolStripButtonSearch
		{
			get => _ToolStripButtonSearch;
			set
			{
				if (_ToolStripButtonSearch != null) _ToolStripButtonSearch.Click -= _ToolStripButtonSearch_Click;
				_ToolStripButtonSearch = value;
				if (_ToolStripButtonSearch != null) _ToolStripButtonSearch.Click += _ToolStripButtonSearch_Click;
			}
		}

		public ToolStripButton ToolStripButtonEsc
		{
			get => _ToolStripButtonEsc;
			set
			{
				if (_ToolStripButtonEsc != null) _ToolStripButtonEsc.Click -= _ToolStripButtonEsc_Click;
				_ToolStripButtonEsc = value;
				if (_ToolStripButtonEsc != null) _ToolStripButtonEsc.Click += _ToolStripButtonEsc_Click;
			}
		}

		public ToolStripButton ToolStripButtonHelp
		{
			get => _ToolStripButtonHelp;
			set
			{
				if (_ToolStripButtonHelp != null) _ToolStripButtonHelp.Click -= _ToolStripButtonHelp_Click;
				_ToolStripButtonHelp = value;
				if (_ToolStripButtonHelp != null) _ToolStripButtonHelp.Click += _ToolStripButtonHelp_Click;
			}
		}

		public ToolStrip ToolStripToolbar
		{
			get => _ToolStripToolbar;
			set => _ToolStripToolbar = value;
		}

		public FlowLayoutPanel PanelToolbar
		{
			get => _PanelToolbar;
			set => _PanelToolbar = value;
		}

		public ToolStripStatusLabel StatusLabelConnectionState
		{
			get => _StatusLabelConnectionState;
			set => _StatusLabelConnectionState = value;
		}

		public ToolStripStatusLabel StatusLabelAddressServer
		{
			get => _StatusLabelAddressServer;
			set => _StatusLabelAddressServer = value;
		}

		public StatusStrip StatusStripBottom
		{
			get => _StatusStripBottom;
			set => _StatusStripBottom = value;
		}

		public Timer TimerCursor
		{
			get => _TimerCursor;
			set
			{
				if (_TimerCursor != null) _TimerCursor.Tick -= tmrCursorTimer_Tick;
				_TimerCursor = value;
				if (_TimerCursor != null) _TimerCursor.Tick += tmrCursorTimer_Tick;
			}
		}

		public PictureBox PictureBoxTerminal
		{
			get => _PictureBoxTerminal;
			set
			{
				if (_PictureBoxTerminal != null)
				{
					_PictureBoxTerminal.Resize -= HandleTerminalResize;
					_PictureBoxTerminal.Paint -= HandleTerminalPaint;
					_PictureBoxTerminal.MouseEnter -= PictureBoxTerminal_MouseEnter;
					_PictureBoxTerminal.MouseLeave -= PictureBoxTerminal_MouseLeave;
					_PictureBoxTerminal.MouseWheel -= PictureBoxTerminal_MouseWheel;
					_PictureBoxTerminal.MouseDown -= PictureBoxTerminal_MouseDown;
					_PictureBoxTerminal.MouseMove -= PictureBoxTerminal_MouseMove;
					_PictureBoxTerminal.MouseUp -= PictureBoxTerminal_MouseUp;
					_PictureBoxTerminal.MouseClick -= PictureBoxTerminal_MouseClick;
					_PictureBoxTerminal.MouseDoubleClick -= PictureBoxTerminal_MouseDoubleClick;
				}
				_PictureBoxTerminal = value;
				if (_PictureBoxTerminal != null)
				{
					_PictureBoxTerminal.Resize += HandleTerminalResize;
					_PictureBoxTerminal.Paint += HandleTerminalPaint;
					_PictureBoxTerminal.MouseEnter += PictureBoxTerminal_MouseEnter;
					_PictureBoxTerminal.MouseLeave += PictureBoxTerminal_MouseLeave;
					_PictureBoxTerminal.MouseWheel += PictureBoxTerminal_MouseWheel;
					_PictureBoxTerminal.MouseDown += PictureBoxTerminal_MouseDown;
					_PictureBoxTerminal.MouseMove += PictureBoxTerminal_MouseMove;
					_PictureBoxTerminal.MouseUp += PictureBoxTerminal_MouseUp;
					_PictureBoxTerminal.MouseClick += PictureBoxTerminal_MouseClick;
					_PictureBoxTerminal.MouseDoubleClick += PictureBoxTerminal_MouseDoubleClick;
				}
			}
		}

		internal OpenFileDialog OpenFileDialog1
		{
			get => _OpenFileDialog1;
			set => _OpenFileDialog1 = value;
		}

		internal SaveFileDialog SaveFileDialog1
		{
			get => _SaveFileDialog1;
			set => _SaveFileDialog1 = value;
		}

		internal FolderBrowserDialog FolderBrowserDialog1
		{
			get => _FolderBrowserDialog1;
			set => _FolderBrowserDialog1 = value;
		}

		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager(typeof(MainWindow));
			PreviewToolTip = new ToolTip(components);
			_MenuStripMainMenu = new MenuStrip();
			_MenuItemTerminal = new ToolStripMenuItem();
			_MenuItemConnect = new ToolStripMenuItem();
			_MenuItemDisconnect = new ToolStripMenuItem();
			_SeparatorTerminal1 = new ToolStripSeparator();
			_MenuItemPrintScreen = new ToolStripMenuItem();
			_SeparatorTerminal2 = new ToolStripSeparator();
			_MenuItemExit = new ToolStripMenuItem();
			_MenuItemEdit = new ToolStripMenuItem();
			_MenuItemCut = new ToolStripMenuItem();
			_MenuItemCopy = new ToolStripMenuItem();
			_MenuItemPaste = new ToolStripMenuItem();
			_SeparatorEdit = new ToolStripSeparator();
			_MenuItemSettings = new ToolStripMenuItem();
			_MenuItemHelp = new ToolStripMenuItem();
			_MenuItemAbout = new ToolStripMenuItem();
			_ImageListPreview = new ImageList(components);
			_ListViewPreview = new ListView();
			_ImageListUserTool = new ImageList(components);
			_TimerFlickInfo = new Timer(components);
			_PanelToolbar = new FlowLayoutPanel();
			_ToolStripToolbar = new ToolStrip();
			_ToolStripButtonCopy = new ToolStripButton();
			_ToolStripButtonPaste = new ToolStripButton();
			_ToolStripButtonPrint = new ToolStripButton();
			_ToolStripButtonPatient = new ToolStripButton();
			_ToolStripButtonSearch = new ToolStripButton();
			_ToolStripButtonEsc = new ToolStripButton();
			_ToolStripButtonHelp = new ToolStripButton();
			_ToolStripUserToolbar = new ToolStrip();
			_StatusStripBottom = new StatusStrip();
			_StatusLabelConnectionState = new ToolStripStatusLabel();
			_StatusLabelAddressServer = new ToolStripStatusLabel();
			_TimerCursor = new Timer(components);
			_OpenFileDialog1 = new OpenFileDialog();
			_SaveFileDialog1 = new SaveFileDialog();
			_FolderBrowserDialog1 = new FolderBrowserDialog();
			_PictureBoxTerminal = new PictureBox();
			_MenuStripMainMenu.SuspendLayout();
			_PanelToolbar.SuspendLayout();
			_ToolStripToolbar.SuspendLayout();
			_StatusStripBottom.SuspendLayout();
			((ISupportInitialize)_PictureBoxTerminal).BeginInit();
			SuspendLayout();
			// 
			// PreviewToolTip
			// 
			PreviewToolTip.AutomaticDelay = 100;
			PreviewToolTip.AutoPopDelay = 5000;
			PreviewToolTip.InitialDelay = 100;
			PreviewToolTip.ReshowDelay = 20;
			PreviewToolTip.ShowAlways = true;
			// 
			// _MenuStripMainMenu
			// 
			_MenuStripMainMenu.Items.AddRange(new ToolStripItem[] { _MenuItemTerminal, _MenuItemEdit, _MenuItemHelp });
			resources.ApplyResources(_MenuStripMainMenu, "_MenuStripMainMenu");
			_MenuStripMainMenu.Name = "_MenuStripMainMenu";
			// 
			// _MenuItemTerminal
			// 
			_MenuItemTerminal.DropDownItems.AddRange(new ToolStripItem[] { _MenuItemConnect, _MenuItemDisconnect, _SeparatorTerminal1, _MenuItemPrintScreen, _SeparatorTerminal2, _MenuItemExit });
			_MenuItemTerminal.Name = "_MenuItemTerminal";
			resources.ApplyResources(_MenuItemTerminal, "_MenuItemTerminal");
			// 
			// _MenuItemConnect
			// 
			resources.ApplyResources(_MenuItemConnect, "_MenuItemConnect");
			_MenuItemConnect.Image = Properties.Resources.Connect_16x;
			_MenuItemConnect.Name = "_MenuItemConnect";
			_MenuItemConnect.Click += mnuConnect_Click;
			// 
			// _MenuItemDisconnect
			// 
			resources.ApplyResources(_MenuItemDisconnect, "_MenuItemDisconnect");
			_MenuItemDisconnect.Image = Properties.Resources.Disconnect_16x;
			_MenuItemDisconnect.Name = "_MenuItemDisconnect";
			_MenuItemDisconnect.Click += mnuDisconnect_Click;
			// 
			// _SeparatorTerminal1
			// 
			_SeparatorTerminal1.Name = "_SeparatorTerminal1";
			resources.ApplyResources(_SeparatorTerminal1, "_SeparatorTerminal1");
			// 
			// _MenuItemPrintScreen
			// 
			resources.ApplyResources(_MenuItemPrintScreen, "_MenuItemPrintScreen");
			_MenuItemPrintScreen.Name = "_MenuItemPrintScreen";
			_MenuItemPrintScreen.Click += HandlePrintScreenClick;
			// 
			// _SeparatorTerminal2
			// 
			_SeparatorTerminal2.Name = "_SeparatorTerminal2";
			resources.ApplyResources(_SeparatorTerminal2, "_SeparatorTerminal2");
			// 
			// _MenuItemExit
			// 
			_MenuItemExit.Name = "_MenuItemExit";
			resources.ApplyResources(_MenuItemExit, "_MenuItemExit");
			_MenuItemExit.Click += HandleExitClick;
			// 
			// _MenuItemEdit
			// 
			_MenuItemEdit.DropDownItems.AddRange(new ToolStripItem[] { _MenuItemCut, _MenuItemCopy, _MenuItemPaste, _SeparatorEdit, _MenuItemSettings });
			_MenuItemEdit.Name = "_MenuItemEdit";
			resources.ApplyResources(_MenuItemEdit, "_MenuItemEdit");
			// 
			// _MenuItemCut
			// 
			resources.ApplyResources(_MenuItemCut, "_MenuItemCut");
			_MenuItemCut.Image = Properties.Resources.Cut_16x;
			_MenuItemCut.Name = "_MenuItemCut";
			_MenuItemCut.TextDirection = ToolStripTextDirection.Horizontal;
			_MenuItemCut.Click += mnuCut_Click;
			// 
			// _MenuItemCopy
			// 
			resources.ApplyResources(_MenuItemCopy, "_MenuItemCopy");
			_MenuItemCopy.Image = Properties.Resources.Copy_24x;
			_MenuItemCopy.Name = "_MenuItemCopy";
			_MenuItemCopy.Click += mnuCopy_Click;
			// 
			// _MenuItemPaste
			// 
			resources.ApplyResources(_MenuItemPaste, "_MenuItemPaste");
			_MenuItemPaste.Image = Properties.Resources.Paste_24x;
			_MenuItemPaste.Name = "_MenuItemPaste";
			_MenuItemPaste.Click += mnuPaste_Click;
			// 
			// _SeparatorEdit
			// 
			_SeparatorEdit.Name = "_SeparatorEdit";
			resources.ApplyResources(_SeparatorEdit, "_SeparatorEdit");
			// 
			// _MenuItemSettings
			// 
			_MenuItemSettings.Image = Properties.Resources.Settings_16x;
			_MenuItemSettings.Name = "_MenuItemSettings";
			resources.ApplyResources(_MenuItemSettings, "_MenuItemSettings");
			_MenuItemSettings.Click += MenuItemSettingsClick;
			// 
			// _MenuItemHelp
			// 
			_MenuItemHelp.DropDownItems.AddRange(new ToolStripItem[] { _MenuItemAbout });
			_MenuItemHelp.Name = "_MenuItemHelp";
			resources.ApplyResources(_MenuItemHelp, "_MenuItemHelp");
			// 
			// _MenuItemAbout
			// 
			_MenuItemAbout.Name = "_MenuItemAbout";
			resources.ApplyResources(_MenuItemAbout, "_MenuItemAbout");
			_MenuItemAbout.Click += mnuAbout_Click;
			// 
			// _ImageListPreview
			// 
			_ImageListPreview.ColorDepth = ColorDepth.Depth32Bit;
			resources.ApplyResources(_ImageListPreview, "_ImageListPreview");
			_ImageListPreview.TransparentColor = Color.FromArgb(192, 192, 192);
			// 
			// _ListViewPreview
			// 
			_ListViewPreview.BackColor = SystemColors.Window;
			_ListViewPreview.CausesValidation = false;
			_ListViewPreview.ForeColor = SystemColors.WindowText;
			_ListViewPreview.HideSelection = false;
			resources.ApplyResources(_ListViewPreview, "_ListViewPreview");
			_ListViewPreview.Name = "_ListViewPreview";
			_ListViewPreview.ShowItemToolTips = true;
			_ListViewPreview.TabStop = false;
			_ListViewPreview.UseCompatibleStateImageBehavior = false;
			_ListViewPreview.MouseDoubleClick += previewBar_MouseDoubleClick;
			// 
			// _ImageListUserTool
			// 
			_ImageListUserTool.ColorDepth = ColorDepth.Depth8Bit;
			resources.ApplyResources(_ImageListUserTool, "_ImageListUserTool");
			_ImageListUserTool.TransparentColor = Color.FromArgb(0, 128, 128);
			// 
			// _TimerFlickInfo
			// 
			_TimerFlickInfo.Interval = 1000;
			_TimerFlickInfo.Tick += tmrFlickInfo_Tick;
			// 
			// _PanelToolbar
			// 
			resources.ApplyResources(_PanelToolbar, "_PanelToolbar");
			_PanelToolbar.BorderStyle = BorderStyle.FixedSingle;
			_PanelToolbar.Controls.Add(_ToolStripToolbar);
			_PanelToolbar.Controls.Add(_ToolStripUserToolbar);
			_PanelToolbar.ForeColor = SystemColors.ControlText;
			_PanelToolbar.Name = "_PanelToolbar";
			// 
			// _ToolStripToolbar
			// 
			_ToolStripToolbar.CanOverflow = false;
			resources.ApplyResources(_ToolStripToolbar, "_ToolStripToolbar");
			_ToolStripToolbar.GripStyle = ToolStripGripStyle.Hidden;
			_ToolStripToolbar.ImageScalingSize = new Size(24, 24);
			_ToolStripToolbar.Items.AddRange(new ToolStripItem[] { _ToolStripButtonCopy, _ToolStripButtonPaste, _ToolStripButtonPrint, _ToolStripButtonPatient, _ToolStripButtonSearch, _ToolStripButtonEsc, _ToolStripButtonHelp });
			_ToolStripToolbar.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
			_ToolStripToolbar.Name = "_ToolStripToolbar";
			_ToolStripToolbar.Stretch = true;
			// 
			// _ToolStripButtonCopy
			// 
			resources.ApplyResources(_ToolStripButtonCopy, "_ToolStripButtonCopy");
			_ToolStripButtonCopy.Image = Properties.Resources.Copy_24x;
			_ToolStripButtonCopy.Name = "_ToolStripButtonCopy";
			_ToolStripButtonCopy.Padding = new Padding(6, 0, 6, 0);
			_ToolStripButtonCopy.Click += _ToolStripButtonCopy_Click;
			// 
			// _ToolStripButtonPaste
			// 
			resources.ApplyResources(_ToolStripButtonPaste, "_ToolStripButtonPaste");
			_ToolStripButtonPaste.Image = Properties.Resources.Paste_24x;
			_ToolStripButtonPaste.Name = "_ToolStripButtonPaste";
			_ToolStripButtonPaste.Padding = new Padding(6, 0, 6, 0);
			_ToolStripButtonPaste.Click += _ToolStripButtonPaste_Click;
			// 
			// _ToolStripButtonPrint
			// 
			resources.ApplyResources(_ToolStripButtonPrint, "_ToolStripButtonPrint");
			_ToolStripButtonPrint.Image = Properties.Resources.Print_24x;
			_ToolStripButtonPrint.Name = "_ToolStripButtonPrint";
			_ToolStripButtonPrint.Padding = new Padding(6, 0, 6, 0);
			_ToolStripButtonPrint.Click += _ToolStripButtonPrint_Click;
			// 
			// _ToolStripButtonPatient
			// 
			resources.ApplyResources(_ToolStripButtonPatient, "_ToolStripButtonPatient");
			_ToolStripButtonPatient.Image = Properties.Resources.LookupUser_24x;
			_ToolStripButtonPatient.Name = "_ToolStripButtonPatient";
			_ToolStripButtonPatient.Padding = new Padding(6, 0, 6, 0);
			_ToolStripButtonPatient.Click += _ToolStripButtonPatient_Click;
			// 
			// _ToolStripButtonSearch
			// 
			resources.ApplyResources(_ToolStripButtonSearch, "_ToolStripButtonSearch");
			_ToolStripButtonSearch.Image = Properties.Resources.Search_24x;
			_ToolStripButtonSearch.Name = "_ToolStripButtonSearch";
			_ToolStripButtonSearch.Padding = new Padding(6, 0, 6, 0);
			_ToolStripButtonSearch.Click += _ToolStripButtonSearch_Click;
			// 
			// _ToolStripButtonEsc
			// 
			resources.ApplyResources(_ToolStripButtonEsc, "_ToolStripButtonEsc");
			_ToolStripButtonEsc.Image = Properties.Resources.Backwards_24x;
			_ToolStripButtonEsc.Name = "_ToolStripButtonEsc";
			_ToolStripButtonEsc.Padding = new Padding(6, 0, 6, 0);
			_ToolStripButtonEsc.Click += _ToolStripButtonEsc_Click;
			// 
			// _ToolStripButtonHelp
			// 
			resources.ApplyResources(_ToolStripButtonHelp, "_ToolStripButtonHelp");
			_ToolStripButtonHelp.Image = Properties.Resources.F1Help_24x;
			_ToolStripButtonHelp.Name = "_ToolStripButtonHelp";
			_ToolStripButtonHelp.Padding = new Padding(6, 0, 6, 0);
			_ToolStripButtonHelp.Click += _ToolStripButtonHelp_Click;
			// 
			// _ToolStripUserToolbar
			// 
			_ToolStripUserToolbar.CanOverflow = false;
			resources.ApplyResources(_ToolStripUserToolbar, "_ToolStripUserToolbar");
			_ToolStripUserToolbar.GripStyle = ToolStripGripStyle.Hidden;
			_ToolStripUserToolbar.ImageScalingSize = new Size(32, 24);
			_ToolStripUserToolbar.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
			_ToolStripUserToolbar.Name = "_ToolStripUserToolbar";
			_ToolStripUserToolbar.ItemClicked += tbrUserToolBar_ButtonClick;
			// 
			// _StatusStripBottom
			// 
			_StatusStripBottom.BackColor = SystemColors.Control;
			_StatusStripBottom.ImageScalingSize = new Size(24, 24);
			_StatusStripBottom.Items.AddRange(new ToolStripItem[] { _StatusLabelConnectionState, _StatusLabelAddressServer });
			resources.ApplyResources(_StatusStripBottom, "_StatusStripBottom");
			_StatusStripBottom.Name = "_StatusStripBottom";
			// 
			// _StatusLabelConnectionState
			// 
			_StatusLabelConnectionState.BorderSides = ToolStripStatusLabelBorderSides.All;
			_StatusLabelConnectionState.BorderStyle = Border3DStyle.SunkenOuter;
			resources.ApplyResources(_StatusLabelConnectionState, "_StatusLabelConnectionState");
			_StatusLabelConnectionState.Name = "_StatusLabelConnectionState";
			_StatusLabelConnectionState.Padding = new Padding(8, 0, 8, 0);
			// 
			// _StatusLabelAddressServer
			// 
			_StatusLabelAddressServer.BorderSides = ToolStripStatusLabelBorderSides.All;
			_StatusLabelAddressServer.BorderStyle = Border3DStyle.SunkenOuter;
			_StatusLabelAddressServer.Name = "_StatusLabelAddressServer";
			_StatusLabelAddressServer.Padding = new Padding(8, 0, 8, 0);
			resources.ApplyResources(_StatusLabelAddressServer, "_StatusLabelAddressServer");
			// 
			// _TimerCursor
			// 
			_TimerCursor.Interval = 500;
			_TimerCursor.Tick += tmrCursorTimer_Tick;
			// 
			// _OpenFileDialog1
			// 
			_OpenFileDialog1.FileName = "OpenFileDialog1";
			// 
			// _PictureBoxTerminal
			// 
			_PictureBoxTerminal.BackColor = Color.Black;
			_PictureBoxTerminal.Cursor = Cursors.Default;
			resources.ApplyResources(_PictureBoxTerminal, "_PictureBoxTerminal");
			_PictureBoxTerminal.ForeColor = Color.White;
			_PictureBoxTerminal.Name = "_PictureBoxTerminal";
			_PictureBoxTerminal.TabStop = false;
			_PictureBoxTerminal.Paint += HandleTerminalPaint;
			_PictureBoxTerminal.MouseClick += PictureBoxTerminal_MouseClick;
			_PictureBoxTerminal.MouseDoubleClick += PictureBoxTerminal_MouseDoubleClick;
			_PictureBoxTerminal.MouseDown += PictureBoxTerminal_MouseDown;
			_PictureBoxTerminal.MouseEnter += PictureBoxTerminal_MouseEnter;
			_PictureBoxTerminal.MouseLeave += PictureBoxTerminal_MouseLeave;
			_PictureBoxTerminal.MouseMove += PictureBoxTerminal_MouseMove;
			_PictureBoxTerminal.MouseUp += PictureBoxTerminal_MouseUp;
			_PictureBoxTerminal.MouseWheel += PictureBoxTerminal_MouseWheel;
			_PictureBoxTerminal.Resize += HandleTerminalResize;
			// 
			// MainWindow
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(_ListViewPreview);
			Controls.Add(_PanelToolbar);
			Controls.Add(_StatusStripBottom);
			Controls.Add(_PictureBoxTerminal);
			Controls.Add(_MenuStripMainMenu);
			KeyPreview = true;
			Name = "MainWindow";
			FormClosing += mainWindow_FormClosing;
			FormClosed += HandleFormClosed;
			Load += MainWindow_Load;
			Shown += MainWindow_Shown;
			DragDrop += MainWindow_DragDrop;
			DragEnter += MainWindow_DragEnter;
			DragOver += MainWindow_DragOver;
			DragLeave += MainWindow_DragLeave;
			KeyDown += mainWindow_KeyDown;
			KeyPress += HandleKeyPress;
			Resize += mainWindow_Resize;
			_MenuStripMainMenu.ResumeLayout(false);
			_MenuStripMainMenu.PerformLayout();
			_PanelToolbar.ResumeLayout(false);
			_PanelToolbar.PerformLayout();
			_ToolStripToolbar.ResumeLayout(false);
			_ToolStripToolbar.PerformLayout();
			_StatusStripBottom.ResumeLayout(false);
			_StatusStripBottom.PerformLayout();
			((ISupportInitialize)_PictureBoxTerminal).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
