/*
 * Runs the application's main window: a top menu of four pages and a column of six side buttons
 * whose labels come from the page on show. On load it registers a USB callback, creates the device
 * objects and the four pages, then shows the About page. Callbacks from USB, the updater page and
 * the devices are queued onto the window's dispatcher by UpdateUi, so controls are touched only on
 * the UI thread. Page switches go through LoadMainWindow, which does nothing while the updater
 * page reports an update in progress. CurrentSelection, shared by all handlers, decides where
 * side-button clicks and refreshes are routed.
 */
using Logging;
using GALTALIX.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using USB;
using GGP;
using Arrti;
using System.Windows.Interop;
using System.Threading;

namespace GALTALIX {
	public partial class MainWindow : Window {
		/// <summary>
		/// Page instances are created once in mainWindow_Loaded and reused on every switch; they
		/// stay null until then, which is why the refresh code checks them before use.
		/// </summary>
		private About AboutPage;
		private Configure ConfigurePage;
		private Updater UpdaterPage;
		private Support SupportPage;

		/// <summary>
		/// Built in mainWindow_Loaded; index i shows the i-th name a page returns, so a page must
		/// return at most six names.
		/// </summary>
		private Button[] SideButtons;

		private enum MainWindows { About, Firmware, Support, Configure };

		/// <summary>
		/// Set by LoadMainWindow before the page is shown and read by SideButton_Click and
		/// UpdateUiInThread to route work to the visible page.
		/// </summary>
		private MainWindows CurrentSelection;

		#region ui page updates

		//ui page refresh stuff
		private enum UIUPdate { USB, Device }

		#endregion ui page updates

		#region windows usb connected and removed
		/// <summary>
		/// Win32 device-change message and its wParam event codes; only the node-changed code
		/// triggers a connection check.
		/// </summary>
		private const int WM_DEVICECHANGE = 0x219;

		private const int DBT_DEVNODES_CHANGED = 0x0007;
		private const int DBT_DEVICEARRIVAL = 0x8000;

		/// <summary>
		/// The hook is added here because the native window handle exists only once the source is
		/// initialized, which is after the constructor has run.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e) {
			base.OnSourceInitialized(e);

			HwndSource hs = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			hs.AddHook(new HwndSourceHook(WndProc));
		}

		/// <summary>
		/// Every WM_DEVICECHANGE is marked handled whatever its wParam; other messages pass through
		/// untouched, and the return value is always zero.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
			if (msg == WM_DEVICECHANGE) {
				// A node change is raised for both plugging and unplugging, so the connection is
				// rechecked in either case.
				if ((int)wParam == DBT_DEVNODES_CHANGED) {
					//Start Protocol Communication
					UsbComm.CheckForConnection();
					Console.WriteLine("device changed");
				}
				handled = true;
			}
			return IntPtr.Zero;
		}
		#endregion windows usb connected and removed

		//new menu icon colors
		private BrushConverter bc;

		/// <summary>
		/// Relative paths, resolved by FillBackground through UriKind.RelativeOrAbsolute.
		/// </summary>
		private string bgImg_hover = "Resources\\Images\\submenuitem_hover.png";
		private string bgGreyImg = "Resources\\Images\\submenuitem_grey.png";

		/// <summary>
		/// Highlight color for the selected menu label and side button, turned into a brush by the
		/// BrushConverter on each use.
		/// </summary>
		private string TextColor = "#0071AC";

		private GGPDevice ggp;

		public List<ProgressBar> pBarList;
		public ArrtiDevice Arrti;



		public MainWindow() {
			//inits
			bc = new BrushConverter();
			InitializeComponent();

			//init menu buttons and their backgrounds
			btnConfigure.Background = FillBackground("Resources\\Images\\configure.png");
			// About starts highlighted to match the page mainWindow_Loaded shows first.
			btnAbout.Background = FillBackground("Resources\\Images\\about_hover.png");
			btnFirmware.Background = FillBackground("Resources\\Images\\firmware.png");
			btnSupport.Background = FillBackground("Resources\\Images\\support.png");
			TopBar.Background = FillBackground("Resources\\Images\\topbar_bg.png");
			BottomBar.Background = FillBackground("Resources\\Images\\bottombar_bg.png");
			maingrid.Background = FillBackground("Resources\\Images\\menuslider_bg.png");

			//set      
			lblAbout.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom(TextColor);

			// Side buttons stay hidden and grey until a page is loaded and supplies their names.
			SetAllSideButtonsVisibility(false);
			SetAllSideButtonsDefaultTextColor();


			// The update check runs on its own thread, so launching the process does not hold up
			// window construction.
			Thread t = new Thread(StartSilentAppUpdateCheck);
			t.Start();
		}

		/// <summary>
		/// Starts updater.exe from the current directory with check flags; Close releases the
		/// process handle without waiting for it to exit, and any exception is logged as a failed
		/// check.
		/// </summary>
		public void StartSilentAppUpdateCheck() {
			try {
				Thread.Sleep(100);
				Process p = Process.Start(System.Environment.CurrentDirectory + "\\updater.exe", "/checknow -minuseractions");
				p.Close();
				WriteToLog("App Checked for Updates.");
			} catch {
				WriteToLog("App Update Check Failed.");
			}
		}

		// Main Window Loads
		private void mainWindow_Loaded(object sender, RoutedEventArgs e) {
			// The separator line marks the start of a new session in the log.
			LogFile.WriteToLog("   ================================***=========================================   ");
			LogFile.WriteToLog("App started.");
			// Order matters: LoadMainWindow fills these buttons by index from each page's name
			// list.
			SideButtons = new Button[] { btnSideButton1, btnSideButton2, btnSideButton3, btnSideButton4,
                btnSideButton5, btnSideButton6 };

			//Add the communication delegate to receive messages from the protocol
			UsbComm.AddDelegate(UsbUpdate);
			// An initial check covers a device that was already attached before any device-change
			// message arrived.
			UsbComm.CheckForConnection();
			ggp = new GGPDevice();
			Arrti = new ArrtiDevice(ArrtiUpdate);

			//Sets Pages
			ConfigurePage = new Configure(ggp, Arrti);
			UpdaterPage = new Updater();
			SupportPage = new Support();
			AboutPage = new About(UpdaterPage);

			//add updater deletates
			UpdaterPage.AddDelegate(NameUpdate);

			//add other delegates
			ggp.AddDelegate(GGPUpdate);

			CurrentSelection = MainWindows.About;
			LoadMainWindow(CurrentSelection);
		}

		#region usb and risc v protocol delegates

		//update ui when connected or not
		private void UsbUpdate(byte type, byte[] inData) {
			// Only connection-state messages change the connection display; every other type is
			// ignored here.
			if (type == (byte)Usb_Packets.Connection_State) {
				UpdateUi(UIUPdate.USB);
			}
		}

		/// <summary>
		/// The updater, GGP and Arrti callbacks all map to the same device refresh; which module
		/// changed is ignored.
		/// </summary>
		private void NameUpdate() {
			UpdateUi(UIUPdate.Device);
		}
		private void GGPUpdate() {
			UpdateUi(UIUPdate.Device);
		}
		private void ArrtiUpdate(ArrtiDevice.ArrtiModules mod) {
			UpdateUi(UIUPdate.Device);
		}

		//update ui for everything else
		private void UpdateUi(UIUPdate mod) {
			// BeginInvoke queues the work and returns at once, so callers on other threads never
			// block, and several refreshes can queue up in a row.
			this.Dispatcher.BeginInvoke(new Action(() => UpdateUiInThread(mod)));
		}

		//update ui for everything else
		private void UpdateUiInThread(UIUPdate mod) {
			// On connect the window jumps to the About page and refreshes the updater; on
			// disconnect only the title changes here.
			if (mod == UIUPdate.USB) {
				if (UsbComm.IsConnected()) {
					Title = "SELRODEX APP - Connected";
					LoadMainWindow(MainWindows.About);
					if (UpdaterPage != null) {
						UpdaterPage.Refresh();
					}
				} else {
					Title = "SELRODEX APP - Disconnected";
				}

			} else if (mod == UIUPdate.Device) {
				if (AboutPage != null) {
					AboutPage.Refresh();
				}

				if (UsbComm.IsConnected()) {
					// While connected, the title takes the product name reported by the updater
					// page.
					Title = UpdaterPage.GetProductName() + " - Connected";
				} else {
					// A device update seen while disconnected sends the user back to the About
					// page.
					LoadMainWindow(MainWindows.About);
					Title = "SELRODEX APP - Disconnected";
				}

			}

			//update ui depending on page selection
			switch (CurrentSelection) {
				case MainWindows.About: {
						if (AboutPage != null) {
							AboutPage.Refresh();
						}
						break;
					}
				case MainWindows.Firmware: {
						break;
					}
				case MainWindows.Support: {
						break;
					}
				case MainWindows.Configure: {
						break;
					}
			}
			if (ConfigurePage != null) {
				ConfigurePage.Refresh();
			}
		}

		#endregion

		#region general ui stuff

		//side button handling
		private void SideButton_Click(object sender, RoutedEventArgs e) {
			// Exceptions, such as a click arriving before the pages exist, are caught and only
			// written to the console.
			try {
				Button b = (Button)sender;

				//update background colors for side buttons
				SetAllSideButtonsDefaultTextColor();
				b.Background = FillBackground(bgImg_hover);
				b.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom(TextColor);

				switch (CurrentSelection) {
					case MainWindows.About: {
							// About and Firmware always receive 1 whatever button was clicked,
							// Configure receives the button's label, and Support gets no call.
							AboutPage.SideButtonClick(1);
							break;
						}
					case MainWindows.Configure: {
							ConfigurePage.SideButtonClick((string)b.Content);
							// The frame is refilled from ConfigurePage.Content after the click, so
							// it shows whatever Content holds once the click is handled.
							MainFrame.Children.Clear();
							MainFrame.Children.Add(ConfigurePage.Content);
							break;
						}
					case MainWindows.Firmware: {
							UpdaterPage.SideButtonClick(1);
							break;
						}
				}
			} catch (Exception) {
				Console.WriteLine("SideClicked exception");
			}
		}

		//new menu selection
		private void MenuBtnSelection(object sender, RoutedEventArgs e) {
			// The page is picked by the button's Name; any unknown name falls back to About.
			Button b = (Button)sender;
			Console.WriteLine("MenuButton: " + b.Name);
			//if Update is in progress, do not allow other pages to be loaded
			if (UpdaterPage != null) {
				if (UpdaterPage.UpdateInProgress()) {
					return;
				}
			}

			MainWindows window;
			if (b.Name == "btnAbout") {
				window = MainWindows.About;
			} else if (b.Name == "btnFirmware") {
				window = MainWindows.Firmware;
			} else if (b.Name == "btnConfigure") {
				window = MainWindows.Configure;
			} else if (b.Name == "btnSupport") {
				window = MainWindows.Support;
			} else {
				window = MainWindows.About;
			}

			LoadMainWindow(window);
		}

		//load mainwindow page
		private void LoadMainWindow(MainWindows sel) {
			// Call updater function to see if updates are in progress
			if (UpdaterPage.UpdateInProgress()) {
				return;
			}

			string[] btnNames = null;
			// Set before the switch, so later routing and refreshes match the page being loaded.
			CurrentSelection = sel;
			switch (sel) {
				case MainWindows.About: {
						AboutPage.Refresh();
						MainFrame.Children.Clear();
						MainFrame.Children.Add(AboutPage);
						btnNames = AboutPage.GetSideButtons();
						break;
					}
				case MainWindows.Firmware: {
						UpdaterPage.Refresh();
						MainFrame.Children.Clear();
						MainFrame.Children.Add(UpdaterPage);
						btnNames = UpdaterPage.GetSideButtons();
						break;
					}
				case MainWindows.Support: {
						MainFrame.Children.Clear();
						MainFrame.Children.Add(SupportPage);
						btnNames = SupportPage.GetSideButtons();
						break;
					}
				case MainWindows.Configure: {
						ConfigurePage.Refresh();
						MainFrame.Children.Clear();
						MainFrame.Children.Add(ConfigurePage.Content);
						btnNames = ConfigurePage.GetSideButtons();
						// On entry the first side-button name is selected automatically, so
						// GetSideButtons must return at least one name; the frame is then refilled
						// with the resulting Content.
						ConfigurePage.SideButtonClick(btnNames[0]);
						MainFrame.Children.Clear();
						MainFrame.Children.Add(ConfigurePage.Content);
						break;
					}
			}
			// Order matters: menu highlight first, then all side buttons hidden and cleared, then
			// the current page's names shown.
			ChangeMenuItemAndSubMenuItem(sel);
			SetAllSideButtonsVisibility(false);
			SetAllSideButtonsDefaultTextColor();
			if (btnNames != null) {
				//there are sidebuttons to show
				for (int i = 0; i < btnNames.Length; i++) {
					SideButtons[i].Visibility = Visibility.Visible;
					SideButtons[i].Content = btnNames[i];
					// Only the first entry, the one selected on load, is drawn as selected.
					if (i == 0) {
						SideButtons[i].Background = FillBackground(bgImg_hover);
						SideButtons[i].Foreground = (System.Windows.Media.Brush)bc.ConvertFrom(TextColor);
					}
				}
			}
		}

		//logging
		private void WriteToLog(string logLine) {
			// Appends one timestamped line to log.txt in the current directory, opening and
			// closing the file on each call.
			using (StreamWriter file = File.AppendText(Directory.GetCurrentDirectory() + "\\log.txt")) {
				file.WriteLine(DateTime.Now.ToString() + " " + logLine);
				file.Close();
			}
		}

		//fill background as image
		public ImageBrush FillBackground(string relativePath) {
			// A new brush and bitmap are made on every call, and nothing is cached.
			return new ImageBrush {
				ImageSource = new BitmapImage(new Uri(relativePath, UriKind.RelativeOrAbsolute))
			};
		}

		// creates and sets image
		private BitmapImage SetImage(string relativePath) {
			// The path must be absolute here, unlike FillBackground, which also accepts relative
			// paths.
			return new BitmapImage(new Uri(relativePath, UriKind.Absolute));
		}

		// Shows a side button with the given content
		private void ChangeButtonContent(byte number, string content) {
			// Numbers 1–6 pick a button; for 2–6 the separator above it is shown too, and any
			// other number changes nothing.
			switch (number) {
				case 1:
					btnSideButton1.Visibility = Visibility.Visible;
					btnSideButton1.Content = content;
					break;
				case 2:
					SideSeparator1.Visibility = Visibility.Visible;
					btnSideButton2.Visibility = Visibility.Visible;
					btnSideButton2.Content = content;
					break;
				case 3:
					SideSeparator2.Visibility = Visibility.Visible;
					btnSideButton3.Visibility = Visibility.Visible;
					btnSideButton3.Content = content;
					break;
				case 4:
					SideSeparator3.Visibility = Visibility.Visible;
					btnSideButton4.Visibility = Visibility.Visible;
					btnSideButton4.Content = content;
					break;
				case 5:
					SideSeparator4.Visibility = Visibility.Visible;
					btnSideButton5.Visibility = Visibility.Visible;
					btnSideButton5.Content = content;
					break;
				case 6:
					SideSeparator5.Visibility = Visibility.Visible;
					btnSideButton6.Visibility = Visibility.Visible;
					btnSideButton6.Content = content;
					break;
				default:
					return;
			}
		}

		//set all side buttons visibility
		private void SetAllSideButtonsVisibility(bool value) {
			// Content is cleared as well, so hidden buttons keep no label from the previous page.
			btnSideButton1.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			btnSideButton1.Content = "";

			btnSideButton2.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			btnSideButton2.Content = "";

			btnSideButton3.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			btnSideButton3.Content = "";

			btnSideButton4.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			btnSideButton4.Content = "";

			btnSideButton5.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			btnSideButton5.Content = "";

			btnSideButton6.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			btnSideButton6.Content = "";

			SideSeparator1.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			SideSeparator2.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			SideSeparator3.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			SideSeparator4.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			SideSeparator5.Visibility = value ? Visibility.Visible : Visibility.Hidden;
		}

		//set all side buttons default text color
		private void SetAllSideButtonsDefaultTextColor() {
			btnSideButton1.Background = FillBackground(bgGreyImg);
			btnSideButton1.Foreground = System.Windows.Media.Brushes.Black;

			btnSideButton2.Background = FillBackground(bgGreyImg);
			btnSideButton2.Foreground = System.Windows.Media.Brushes.Black;

			btnSideButton3.Background = FillBackground(bgGreyImg);
			btnSideButton3.Foreground = System.Windows.Media.Brushes.Black;

			btnSideButton4.Background = FillBackground(bgGreyImg);
			btnSideButton4.Foreground = System.Windows.Media.Brushes.Black;

			btnSideButton5.Background = FillBackground(bgGreyImg);
			btnSideButton5.Foreground = System.Windows.Media.Brushes.Black;

			btnSideButton6.Background = FillBackground(bgGreyImg);
			btnSideButton6.Foreground = System.Windows.Media.Brushes.Black;
		}

		/// <summary>
		/// Gives the selected menu button its hover image and highlight color and resets the other
		/// three; the Configure branch also greys all side buttons.
		/// </summary>
		private void ChangeMenuItemAndSubMenuItem(MainWindows win) {
			string configHoverBg = "Resources\\Images\\configure_hover.png";
			string configBg = "Resources\\Images\\configure.png";

			string aboutHoverBg = "Resources\\Images\\about_hover.png";
			string aboutBg = "Resources\\Images\\about.png";

			string supportHoverBg = "Resources\\Images\\support_hover.png";
			string supportBg = "Resources\\Images\\support.png";

			string firmwareBg = "Resources\\Images\\firmware.png";
			string firmwareHoverBg = "Resources\\Images\\firmware_hover.png";

			if (win == MainWindows.Configure) {
				btnConfigure.Background = FillBackground(configHoverBg);
				btnFirmware.Background = FillBackground(firmwareBg);
				btnAbout.Background = FillBackground(aboutBg);
				btnSupport.Background = FillBackground(supportBg);

				lblConfigure.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom(TextColor);
				lblFirmware.Foreground = System.Windows.Media.Brushes.Black;
				lblAbout.Foreground = System.Windows.Media.Brushes.Black;
				lblSupport.Foreground = System.Windows.Media.Brushes.Black;

				SetAllSideButtonsDefaultTextColor();
			} else if (win == MainWindows.Firmware) {
				btnConfigure.Background = FillBackground(configBg);
				btnFirmware.Background = FillBackground(firmwareHoverBg);
				btnAbout.Background = FillBackground(aboutBg);
				btnSupport.Background = FillBackground(supportBg);

				lblConfigure.Foreground = System.Windows.Media.Brushes.Black;
				lblFirmware.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom(TextColor);
				lblAbout.Foreground = System.Windows.Media.Brushes.Black;
				lblSupport.Foreground = System.Windows.Media.Brushes.Black;
			} else if (win == MainWindows.About) {
				btnAbout.Background = FillBackground(aboutHoverBg);
				btnFirmware.Background = FillBackground(firmwareBg);
				btnConfigure.Background = FillBackground(configBg);
				btnSupport.Background = FillBackground(supportBg);

				lblAbout.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom(TextColor);
				lblConfigure.Foreground = System.Windows.Media.Brushes.Black;
				lblFirmware.Foreground = System.Windows.Media.Brushes.Black;
				lblSupport.Foreground = System.Windows.Media.Brushes.Black;
			} else if (win == MainWindows.Support) {
				btnConfigure.Background = FillBackground(configBg);
				btnFirmware.Background = FillBackground(firmwareBg);
				btnAbout.Background = FillBackground(aboutBg);
				btnSupport.Background = FillBackground(supportHoverBg);

				lblSupport.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom(TextColor);
				lblAbout.Foreground = System.Windows.Media.Brushes.Black;
				lblFirmware.Foreground = System.Windows.Media.Brushes.Black;
				lblConfigure.Foreground = System.Windows.Media.Brushes.Black;
			}
		}
		#endregion
	}
}
