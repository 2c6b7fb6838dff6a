/*
 * Shows the connected device's software version, hardware version and product name, taken from the
 * Updater page. The constructor registers NewUpdaterInfo with the Updater. Each time the Updater
 * has new device information, NewUpdaterInfo copies it into fields and queues Refresh on the UI
 * thread, and Refresh formats the fields into the labels.
 */
namespace GALTALIX.Pages
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl
    {
        private Updater updaterMod;

        /// <summary>
        /// Each field stays null, or empty for the name, until the Updater first reports.
        /// </summary>
        private byte[] appVerArry = null;
        private byte[] HwVerArry = null;
        private string productName = "";


        public About(Updater updaterRef)
        {
            this.InitializeComponent();

            this.updaterMod = updaterRef;
            // The callback is added to the Updater's static delegate, so this page is notified
            // whenever any Updater instance parses a USB message.
            this.updaterMod.AddDelegate(this.NewUpdaterInfo);
            this.Refresh();
        }

        public void Refresh()
        {
            // The USB thread may replace the arrays at any time, so each is read once.
            byte[] appVerArry = this.appVerArry;
            byte[] HwVerArry = this.HwVerArry;
            if (this.updaterMod != null)
            {
                if (appVerArry != null)
                {
                    // Three bytes are shown as a dotted version, for example {1, 2, 3} gives
                    // "01.02.03". Other lengths are read as a big-endian number, for example
                    // {0x01, 0x2C} gives "300".
                    if (appVerArry.Length == 3)
                    {
                        this.lblSoftwareVersion.Content = string.Format("{0:D2}.{1:D2}.{2:D2}", appVerArry[0], appVerArry[1], appVerArry[2]);
                    }
                    else
                    {
                        this.lblSoftwareVersion.Content = string.Format("{0}", (appVerArry[0] << 8) | appVerArry[1]);
                    }
                }
                else
                {
                    this.lblSoftwareVersion.Content = "";
                }
                if (HwVerArry != null)
                {
                    // Two bytes are shown dotted, for example {3, 7} gives "03.07". Otherwise only
                    // the first byte is shown.
                    if (HwVerArry.Length == 2)
                    {
                        this.lblHardwareVersion.Content = string.Format("{0:D2}.{1:D2}", HwVerArry[0], HwVerArry[1]);
                    }
                    else
                    {
                        this.lblHardwareVersion.Content = string.Format("{0}", HwVerArry[0]);
                    }
                }
                else
                {
                    this.lblHardwareVersion.Content = "";
                }
                if (this.productName != null)
                {
                    this.lblSoftwareName.Content = this.productName;
                }
                else
                {
                    this.lblSoftwareName.Content = "";
                }
            }
        }

        public void NewUpdaterInfo()
        {
            // This runs on the thread that delivers USB messages, so it only stores values here.
            this.appVerArry = this.updaterMod.GetAppVersion();
            this.HwVerArry = this.updaterMod.GetHardwareVersion();
            this.productName = this.updaterMod.GetProductName();
            // BeginInvoke queues Refresh on the UI thread, because the labels may only be changed
            // there.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.Refresh();
            }));
        }

        // ***************************************************
        // Side Button Clicked
        // ***************************************************
        public string[] GetSideButtons()
        {
            return new string[]
            {
                "My Device"
            };
        }

        public void SideButtonClick(int btnNum)
        {
            System.Console.WriteLine("About: Button " + btnNum + " clicked");
        }
    }
}
