/*
 * Runs the tray side of the till viewer: a client connection delivers server messages, which are
 * marshalled onto the UI thread and dispatched by their action to one PosClientForm per source id,
 * created on first use. Replies raised by those forms are sent straight back through the same
 * client. Every message is written to a locked in-memory buffer that a one-second timer flushes
 * into the two read-only text boxes. Closing from the title bar only hides the window; a real exit
 * comes from the menu or from a private window message. It saves, disconnects and disposes every
 * till window before the client.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Posviewer.Common;

namespace Posviewer
{
	public partial class PosMainForm : Form, IMessageFilter
	{
		/// <summary>
		/// Picked in update by the "wide" parameter: 1 gives 16:9, any other value 4:3.
		/// </summary>
		private const double NORMAL_ASPECT_RATIO = 4.0 / 3.0;
		private const double WIDE_ASPECT_RATIO = 16.0 / 9.0;

		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_CLOSE = 0xF060;
		private const int SC_COMMAND_MASK = 0xFFF0;
		/// <summary>
		/// Private message number that PreFilterMessage treats as a request to shut the whole
		/// application down.
		/// </summary>
		private const int WM_CLOSE_APPLICATION = 0x0BD0;

		internal static DRAREREX.Framework.Utility.Logging.Log4NetRollingFile Logging;

		private readonly Iidk.Client _client;
		private bool _clientConnected;
		private static PosLocalization _localization;

		public delegate void SetupHandler(DRAREREX.Misc.Msg msg);

		public event SetupHandler SetupEvent;

		/// <summary>
		/// Keyed by the message SourceId; getForm is the only place that adds entries and delete is
		/// the only place that removes them.
		/// </summary>
		protected readonly Dictionary<string, PosClientForm> _clients = new Dictionary<string, PosClientForm>();

		/// <summary>
		/// Pending log text per pane, written by Log and emptied by timer_Tick; both take a lock on
		/// this dictionary.
		/// </summary>
		private Dictionary<Logtype, StringBuilder> _outputText = new Dictionary<Logtype, StringBuilder>();

		private enum Logtype
		{
			FromServer = 0,
			FromClient = 1,
		}

		public PosMainForm()
		{
			InitializeComponent();
			// The filter is application-wide, so WM_CLOSE_APPLICATION is caught whichever window
			// it reaches.
			Application.AddMessageFilter(this);
			_client = new Iidk.Client(string.Empty, DRAREREX.Misc.IntellectConstants.CoreIpAddress, "POSVIEWER", Iidk.Client.ResponceType.ResponceTypeRaw, false, false, "", "", "", false);
			setIcon();
			_client.OnMessage += client_OnMessage;
			Logging = new DRAREREX.Framework.Utility.Logging.Log4NetRollingFile("Posviewer");
		}

		/// <summary>
		/// Connecting waits until a handle exists because client_OnMessage needs one for
		/// BeginInvoke; the flag stops a recreated handle from connecting a second time.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (!_clientConnected)
			{
				_clientConnected = true;
				Log(Logtype.FromClient, string.Format("Connecting to {0} ...", OemInfoNativeLibrary.OemInfo.Get_Oem_ProductName()), true);
				_client.Connect();
			}
		}

		/// <summary>
		/// BeginInvoke queues the message onto the form's UI thread, where all till windows are
		/// touched. Messages that arrive before the handle exists or after disposal are dropped,
		/// and the catch covers a handle destroyed between the check and the call.
		/// </summary>
		private void client_OnMessage(object sender, Iidk.Client.MessageEventArgs e)
		{
			if (IsDisposed || Disposing || !IsHandleCreated)
				return;
			try
			{
				BeginInvoke(new MethodInvoker(() => processClientMessage(e.Message)));
			}
			catch (InvalidOperationException)
			{
			}
		}

		private void processClientMessage(DRAREREX.Misc.Msg msg)
		{
			string text = msg.ToString();
			Log(Logtype.FromClient, text, true);
			Iidk.Client.Log(text);
			try
			{
				// SEND_CAM_TITLE, SEND_POS, SEND_CAM, SETUP and SET_TITLE_PARAMS create the till
				// window if needed. CLEAR_HISTORY does too. DELETE, ACTIVATE and DEACTIVATE act
				// only on an existing one. Any other action goes to the virtual
				// ProcessClientMessage.
				if (msg.Action == "SEND_CAM_TITLE" || msg.Action == "SEND_POS")
					updateCamTitle(msg);
				else if (msg.Action == "SEND_CAM")
					updateCam(msg);
				else if (msg.Action == "SETUP")
					update(msg);
				else if (msg.Action == "DELETE")
					delete(msg);
				else if (msg.Action == "ACTIVATE")
					activate(msg, true);
				else if (msg.Action == "DEACTIVATE")
					activate(msg, false);
				else if (msg.Action == "CLEAR_HISTORY")
					clearHistory(msg);
				else if (msg.Action == "SET_TITLE_PARAMS")
					setTitleParams(msg);
				else
					ProcessClientMessage(msg);
			}
			catch (Exception ex)
			{
				// A failure in one handler is logged and swallowed, so one message cannot stop the
				// loop.
				string error = string.Format("Msg = {0}, exception = {1}", msg, ex.Message);
				logError(error);
			}
		}

		private void setIcon()
		{
			Icon icon = GetIcon();
			Icon = icon;
			notifyIcon.Icon = icon;
			notifyIcon.Text = Text;
		}

		public virtual Icon GetIcon()
		{
			return new Icon(SystemIcons.Application, 40, 40);
		}

		public virtual PosClientForm CreateClientForm(string id)
		{
			return new PosClientForm(this, id);
		}

		public virtual void ProcessClientMessage(DRAREREX.Misc.Msg msg)
		{
			string text = string.Format("Message not processed:{0}", msg.ToString());
			Log(Logtype.FromClient, text, true);
		}

		private void logError(string message)
		{
			string text = "Error :" + message;
			Iidk.Client.Log(text);
			Log(Logtype.FromClient, text, true);
		}

		private void clearHistory(DRAREREX.Misc.Msg msg)
		{
			PosClientForm form = getForm(msg.SourceId);
			form.ClearHistory();
		}

		private void setTitleParams(DRAREREX.Misc.Msg msg)
		{
			PosClientForm form = getForm(msg.SourceId);
			form.SetTitleParams(msg);
		}

		/// <summary>
		/// Creates and registers the window on first reference, subscribing its OnMessage so its
		/// replies reach the server through clientForm_OnMessage.
		/// </summary>
		protected PosClientForm getForm(string id)
		{
			PosClientForm form;
			if (!_clients.TryGetValue(id, out form))
			{
				form = CreateClientForm(id);
				form.OnMessage += clientForm_OnMessage;
				_clients[id] = form;
			}
			return form;
		}

		protected void clientForm_OnMessage(object sender, MsgArgs e)
		{
			_client.SendReact(e.Message.ToString());
		}

		private void updateCam(DRAREREX.Misc.Msg msg)
		{
			PosClientForm form = getForm(msg.SourceId);
			form.AddCam(msg.GetParam("id"), msg.GetParam("objname"), msg.GetParam("ip_address"));
		}

		private void updateCamTitle(DRAREREX.Misc.Msg msg)
		{
			PosClientForm form = getForm(msg.SourceId);
			form.AddViewer(msg);
		}

		public virtual string GetAddInfo(string titleId)
		{
			return "";
		}

		/// <summary>
		/// Reads the value as 0x00BBGGRR with red in the low byte. For example, 0x00336699 gives
		/// red 0x99=153, green 0x66=102 and blue 0x33=51.
		/// </summary>
		public static Color ConvertFromWin32Color(int color)
		{
			int red = color & 0xFF;
			int green = (color & 0xFF00) >> 8;
			int blue = (color & 0xFF0000) >> 16;
			return Color.FromArgb(red, green, blue);
		}

		private void update(DRAREREX.Misc.Msg msg)
		{
			PosClientForm form = getForm(msg.SourceId);
			// The old camera connection is dropped before anything else is applied, then Connect
			// is called with the new object list.
			form.CammonitorDisconnect();
			form.Text = msg.GetParam("name");
			form.Login = msg.GetParam("login");
			form.Pwd = "coded:" + msg.GetParam("user_password");
			form.ArchPwd = "coded:" + msg.GetParam("password_crc");
			form.TopMost = msg.GetParamAsBool("topmost");
			form.UpdateTimeSearchDeep(msg.GetParamAsInt32("deep"));
			int color = msg.GetParamAsInt32("color");
			form.WordColor = ConvertFromWin32Color(color);

			List<string> objectIds = new List<string>();
			int count = msg.GetParamAsInt32(GetNameObjectParam() + ".count");
			for (int i = 0; i < count; i++)
			{
				string paramName = string.Format("{0}.{1}", GetNameObjectParam(), i);
				string objectId = msg.GetParam(paramName);
				int number;
				if (int.TryParse(objectId, out number))
					objectId = number.ToString();
				objectIds.Add(objectId);
			}
			form.Connect(objectIds.ToArray());

			form.AspectRatio = msg.GetParamAsInt32("wide") == 1 ? WIDE_ASPECT_RATIO : NORMAL_ASPECT_RATIO;
			form.PrintButtonVisible = msg.GetParamAsInt32("print") > 0;
			form.VideoMode = msg.GetParamAsInt32("arch_mode") == 0 ? SourceVideoMode.VideoServer : SourceVideoMode.Archive;

			int screenIndex = msg.GetParamAsInt32("monitor_screen");
			// Screens are ordered left to right, then top to bottom, so index 0 is the leftmost.
			// An index past the end falls back to the primary monitor.
			Screen[] screens = Screen.AllScreens.OrderBy(x => x.Bounds.Left).ThenBy(x => x.Bounds.Top).ToArray();
			Size screenSize;
			Rectangle workingArea;
			if (screens.Length == 0 || screenIndex >= screens.Length)
			{
				screenSize = SystemInformation.PrimaryMonitorSize;
				workingArea = SystemInformation.WorkingArea;
			}
			else
			{
				screenSize = screens[screenIndex].Bounds.Size;
				workingArea = screens[screenIndex].WorkingArea;
			}
			int screenWidth = screenSize.Width;
			int screenHeight = screenSize.Height;
			// x, y, w and h are percentages of the chosen screen's full size, offset by its
			// working area, and the size is held to at least 720x240. On a 1920x1080 screen, x=50
			// gives a left edge 960 past the working area. w=25 yields 480, raised to 720, and
			// h=50 yields 540.
			Rectangle percentBounds = new Rectangle(msg.GetParamAsInt32("x"), msg.GetParamAsInt32("y"), msg.GetParamAsInt32("w"), msg.GetParamAsInt32("h"));
			Rectangle bounds = new Rectangle(
				workingArea.Location.X + percentBounds.X * screenWidth / 100,
				workingArea.Location.Y + percentBounds.Y * screenHeight / 100,
				Math.Max(720, percentBounds.Width * screenWidth / 100),
				Math.Max(240, percentBounds.Height * screenHeight / 100));
			form.Bounds = bounds;
			form.AllowMove = msg.GetParamAsBool("allow_move");
			// Settings are saved only once the window has loaded them.
			if (form.IsSettingsLoaded)
				form.SaveSettings();
			// Subscribers see the SETUP message only after the window is fully configured.
			SetupEvent?.Invoke(msg);
		}

		public virtual void ActiveClientsTerminal(PosClientForm form)
		{
		}

		public virtual string GetNameObjectParam()
		{
			return "POS.pos_id";
		}

		/// <summary>
		/// Settings are saved before disposal; an unknown id is ignored.
		/// </summary>
		private void delete(DRAREREX.Misc.Msg msg)
		{
			PosClientForm form;
			if (_clients.TryGetValue(msg.SourceId, out form))
			{
				form.SaveSettings();
				form.Dispose();
				_clients.Remove(msg.SourceId);
			}
		}

		private void activate(DRAREREX.Misc.Msg msg, bool show)
		{
			PosClientForm form;
			if (_clients.TryGetValue(msg.SourceId, out form))
			{
				// The token is stored on hide as well as on show.
				form.AccessToken = msg.GetParam("acess_token");
				if (show)
					form.Show();
				else
					form.Hide();
			}
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void Log(Logtype logType, string message, bool inMessage = true)
		{
			// Each entry is stamped and cut to its first 1024 characters, prefix included. Every
			// current caller passes true, so all entries read "IN".
			message = string.Format("[{0}] [{1}] -> {2}", DateTime.Now, inMessage ? "IN" : "OUT", message);
			lock (_outputText)
			{
				StringBuilder builder;
				if (!_outputText.TryGetValue(logType, out builder))
				{
					builder = new StringBuilder();
					_outputText[logType] = builder;
				}
				builder.AppendLine(message.Substring(0, Math.Min(1024, message.Length)));
			}
		}

		public static void ScrollToBottom(TextBox textBox)
		{
		}

		private void logText(TextBox selectedTextBox, string message)
		{
			selectedTextBox.SuspendLayout();
			// Once the box exceeds 1500 lines it is emptied before appending, which bounds its
			// memory.
			if (selectedTextBox.Lines.Length > 1500)
				selectedTextBox.Clear();
			selectedTextBox.AppendText(message);
			ScrollToBottom(selectedTextBox);
			selectedTextBox.ResumeLayout(false);
		}

		protected override void WndProc(ref Message m)
		{
			// The low four bits of the system-command parameter are masked off as Win32 requires.
			// A close from the title bar or Alt+F4 therefore only hides the form. Close() sends
			// WM_CLOSE instead, so it is not intercepted.
			if (m.Msg == WM_SYSCOMMAND && (m.WParam.ToInt32() & SC_COMMAND_MASK) == SC_CLOSE)
			{
				Hide();
				return;
			}
			base.WndProc(ref m);
		}

		public virtual bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == WM_CLOSE_APPLICATION)
			{
				Application.RemoveMessageFilter(this);
				Close();
				// Returning true consumes the message so no window processes it further.
				return true;
			}
			return false;
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Unsubscribing first stops new messages from being queued against till windows that
			// are about to be disposed.
			_client.OnMessage -= client_OnMessage;
			foreach (PosClientForm form in _clients.Values)
			{
				form.SaveSettings();
				form.CammonitorDisconnect();
				form.Dispose();
			}
			_client.Dispose();
		}

		private void clearToolStripMenuItem_Click(object sender, EventArgs e)
		{
			textBox.Text = string.Empty;
			textBoxServer.Text = string.Empty;
		}

		protected bool IsDebug
		{
			get { return DRAREREX.Misc.IntellectConstants.DebugModeValue != "0"; }
		}

		private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Every till window is brought forward. The main log window appears only when the
			// debug setting is not "0".
			activateClientWindows();
			if (IsDebug)
			{
				base.Show();
				Activate();
			}
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			lock (_outputText)
			{
				foreach (KeyValuePair<Logtype, StringBuilder> pair in _outputText)
				{
					StringBuilder builder;
					if (_outputText.TryGetValue(pair.Key, out builder) && builder != null && builder.Length > 0)
					{
						// FromServer text goes to the right-hand pane; everything else goes to the
						// left one.
						TextBox target = pair.Key == Logtype.FromServer ? textBoxServer : textBox;
						logText(target, pair.Value.ToString());
						builder.Clear();
					}
				}
			}
		}

		public static PosLocalization Localization
		{
			get
			{
				// Loaded once and cached. Any read or parse failure yields an empty instance.
				// Afterwards every public property whose value is null or empty text is set to its
				// own name in brackets, so a missing Title shows as "[Title]".
				if (_localization == null)
				{
					try
					{
						using (FileStream stream = File.OpenRead(LocalizationPath))
						{
							XmlSerializer serializer = new XmlSerializer(typeof(PosLocalization));
							_localization = serializer.Deserialize(stream) as PosLocalization;
						}
					}
					catch (Exception)
					{
						_localization = new PosLocalization();
					}
					PropertyInfo[] properties = typeof(PosLocalization).GetProperties(BindingFlags.Instance | BindingFlags.Public);
					foreach (PropertyInfo property in properties)
					{
						string value = property.GetValue(_localization, null) as string;
						if (string.IsNullOrEmpty(value))
							property.SetValue(_localization, string.Format("[{0}]", property.Name), null);
					}
				}
				return _localization;
			}
		}

		public static string LocalizationCulture
		{
			get
			{
				// product.json is read from the parent of the executable's folder. A missing file
				// shows a message box, but the read is still attempted.
				string configPath = Path.GetDirectoryName(AppPath) + "\\product.json";
				if (!File.Exists(configPath))
					MessageBox.Show(string.Format("Localization config file '{0}' not found!", configPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return DRAREREX.AppSetting.Helpers.GetCurrentSetting(configPath).Culture;
			}
		}

		public static string LocalizationPath
		{
			get
			{
				string culture = LocalizationCulture;
				string fileName = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".xml";
				// For an executable at C:\App\bin\Posviewer.exe with culture "ru-RU", this gives
				// C:\App\Languages\ru-RU\Posviewer.xml.
				return string.Format("{0}\\Languages\\{1}\\{2}", Path.GetDirectoryName(AppPath), culture, fileName);
			}
		}

		public static string AppPath
		{
			get { return Path.GetDirectoryName(Application.ExecutablePath); }
		}

		public static string ExportFolder
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\NorviVio\\Export"; }
		}

		private void activateClientWindows()
		{
			foreach (KeyValuePair<string, PosClientForm> pair in _clients)
			{
				// Windows hidden from the taskbar are put back on it before being activated.
				if (!pair.Value.ShowInTaskbar)
					pair.Value.ShowInTaskbar = true;
				pair.Value.Activate();
			}
		}
	}
}
