/*
 * Reads the identity of the USB-connected device and runs firmware updates from a file. UsbComm
 * passes each incoming message to UsbUpdate. A connection message can clear the stored versions,
 * serial number and name. A version response is parsed in the older layout, or only triggers a
 * network-properties request once that request has been answered. A network-properties response is
 * parsed in the newer layout. Listeners added with AddDelegate are called after each message that
 * changes this information. The select button passes the chosen file to FirmwareUpdater, whose
 * status callback moves the progress bar and reports the result.
 */
namespace GALTALIX.Pages
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Updater.xaml
    /// </summary>
    public partial class Updater : UserControl
    {
        public delegate void UpdaterUpdate();
        /// <summary>
        /// Static, so it is shared by every Updater instance, and handlers added through
        /// AddDelegate are never removed.
        /// </summary>
        private static UpdaterUpdate UpdateDel;

        private FirmwareUpdater FirmUpdater;
        private USB.UsbComm updateComm;
        /// <summary>
        /// True from the start of an update until its FlashComplete status arrives.
        /// </summary>
        private bool IsUpdating;

        /// <summary>
        /// The older layout fills 2 hardware and 3 application bytes. The newer layout fills 1
        /// hardware, 2 application and 2 bootloader bytes. All stay null until a version message
        /// arrives.
        /// </summary>
        private byte[] HardwareVersion;
        private byte[] AppVersion;
        private byte[] BootloaderVer;
        private byte[] SerialNumber;
        private string ProductName;

        private string FileName = "";
        /// <summary>
        /// Set when a network-properties response arrives and cleared on every connection message;
        /// while set, version responses are not parsed.
        /// </summary>
        private bool UseNewVersions;

        public Updater()
        {
            this.InitializeComponent();

            this.btn_select.Visibility = Visibility.Visible;
            this.pb_progress.Visibility = Visibility.Hidden;

            this.updateComm = new USB.UsbComm(new USB.UsbComm.UsbUpdate(this.UsbUpdate));
        }

        public void AddDelegate(UpdaterUpdate del)
        {
            UpdateDel += del;
        }

        public byte[] GetHardwareVersion()
        {
            return this.HardwareVersion;
        }

        public byte[] GetAppVersion()
        {
            return this.AppVersion;
        }

        public string GetProductName()
        {
            return this.ProductName;
        }

        public void Refresh()
        {
            // Nothing is sent while disconnected; the answer arrives later in UsbUpdate.
            if (USB.UsbComm.IsConnected())
            {
                USB.UsbComm.Send(new byte[] { (byte)USB.UsbComm.SendType.SI_USB_WELRENIX_VERSION });
            }
        }

        public bool UpdateInProgress()
        {
            return IsUpdating;
        }

        // ***************************************************
        // Side Button Clicked
        // ***************************************************
        public string[] GetSideButtons()
        {
            return new string[]
            {
                "Update Firmware"
            };
        }

        public void SideButtonClick(int btnNum)
        {
            System.Console.WriteLine("Update: Button " + btnNum + " clicked");
        }


        // ***************************************************
        // Select Button Clicked, open file dialog
        // ***************************************************
        private void btn_select_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            bool ignoreTargets = false;

            // No update starts until a device has been identified: before any message AppVersion
            // is null, and after a disconnect ProductName is "".
            if (this.ProductName == "" || this.AppVersion == null) { return; } //Error

            openFileDialog.Filter = "Welrenix Update File (*.pufx)|*.pufx";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == true)
            {
                string curVer = "";
                // Formatted as on the About page: {1, 2, 3} gives "01.02.03", and two bytes {0x01,
                // 0x2C} give "300".
                if (this.AppVersion.Length == 3)
                {
                    curVer = string.Format("{0:D2}.{1:D2}.{2:D2}", this.AppVersion[0], this.AppVersion[1], this.AppVersion[2]);
                }
                else
                {
                    curVer = string.Format("{0}", (this.AppVersion[0] << 8) | this.AppVersion[1]);
                }


                // IsUpdating is set before the update starts.
                this.IsUpdating = true;
                FirmwareUpdater.UpdateFirmware(openFileDialog.FileName, this.ProductName, new FirmwareUpdater.UpdateStatus(this.UpdateStatus), curVer, ignoreTargets);
                // Hiding the select button keeps a second update from starting until FlashComplete
                // shows the button again.
                this.btn_select.Visibility = Visibility.Hidden;
                this.pb_progress.Visibility = Visibility.Visible;
            }
        }

        // ***************************************************
        // Update Firmware Status, update progress or display
        // ***************************************************
        private void UpdateStatus(FirmwareUpdater.StatusType type, int val)
        {
            if (type == FirmwareUpdater.StatusType.Progress)
            {
                this.pb_progress.Value = val;
                System.Console.WriteLine("Update Progress: " + val);
            }
            else if (type == FirmwareUpdater.StatusType.FlashComplete)
            {
                // val is cast to CompleteStatus; a value with no case shows no message, but the
                // page is still reset below.
                switch ((FirmwareUpdater.CompleteStatus)val)
                {
                    case FirmwareUpdater.CompleteStatus.FailedChipErase: MessageBox.Show("Failed to erase chip.", "Update Status"); break;
                    case FirmwareUpdater.CompleteStatus.FailedFlashDownload: MessageBox.Show("Failed downloading to chip.", "Update Status"); break;
                    case FirmwareUpdater.CompleteStatus.NoError: MessageBox.Show("Update completed.", "Update Status"); break;
                    case FirmwareUpdater.CompleteStatus.InvalidFilePath: MessageBox.Show("Invalid file path.", "Update Status"); break;
                    case FirmwareUpdater.CompleteStatus.InvalidTarget: MessageBox.Show("Wrong product connected for this update file", "Update Status"); break;
                    case FirmwareUpdater.CompleteStatus.FailedSwitchApp: MessageBox.Show("Failed to restart the chip.", "Update Status"); break;
                    case FirmwareUpdater.CompleteStatus.UserCanceled: MessageBox.Show("User canceled the update.", "Update Status"); break;
                }
                
                System.Console.WriteLine("Update Complete: " + val);
                // The page is reset whatever the result, so a failed update can be retried.
                this.btn_select.Visibility = Visibility.Visible;
                this.pb_progress.Visibility = Visibility.Hidden;
                this.IsUpdating = false;
            }
        }

        // ***************************************************
        // Receive USB message
        // ***************************************************
        private void UsbUpdate(byte type, byte[] inData)
        {
            // nameLength is the count of bytes after the fixed fields, which are 2 header bytes,
            // then 2+3+16 value bytes in the older layout.
            int nameLength;

            // type selects the message kind; for type collections, inData[0] holds the sub-type.
            switch ((USB.UsbComm.ReceiveType)type)
            {
                case USB.UsbComm.ReceiveType.SI_USB_CONNECTION:
                    // A first byte of 0 clears all device information, and any other value keeps
                    // it. Either way UseNewVersions is cleared and listeners are told.
                    if (inData[0] <= 0)
                    {
                        this.HardwareVersion = null;
                        this.AppVersion = null;
                        this.BootloaderVer = null;
                        this.SerialNumber = null;
                        this.ProductName = "";
                    }
                    this.UseNewVersions = false;

                    if (UpdateDel != null) { UpdateDel(); }
                    break;
                case USB.UsbComm.ReceiveType.SI_USB_TYPE_COLLECTION:
                    switch ((USB.UsbComm.Type_Collection)inData[0])
                    {
                        case USB.UsbComm.Type_Collection.SI_USB_WELRENIX_VERSION___RESP:
                            // A device that has answered the network-properties request is not
                            // parsed here; the version response only asks for the properties
                            // again, which carry the values.
                            if (this.UseNewVersions)
                            {
                                USB.UsbComm.Send(new byte[] { (byte)USB.UsbComm.SendType.SI_USB_NETWORK_PROPERTIES___RQST });
                            }
                            else
                            {
                                // Older layout: inData[1] is the length, bytes 2-3 are hardware,
                                // 4-6 application and 7-22 serial, and the name starts at 23.
                                this.HardwareVersion = new byte[2];
                                this.AppVersion = new byte[3];
                                this.SerialNumber = new byte[16];
                                this.ProductName = "";

                                this.HardwareVersion[0] = inData[2];
                                this.HardwareVersion[1] = inData[3];
                                this.AppVersion[0] = inData[4];
                                this.AppVersion[1] = inData[5];
                                this.AppVersion[2] = inData[6];

                                this.SerialNumber[0] = inData[7];
                                this.SerialNumber[1] = inData[8];
                                this.SerialNumber[2] = inData[9];
                                this.SerialNumber[3] = inData[10];
                                this.SerialNumber[4] = inData[11];
                                this.SerialNumber[5] = inData[12];
                                this.SerialNumber[6] = inData[13];
                                this.SerialNumber[7] = inData[14];
                                this.SerialNumber[8] = inData[15];
                                this.SerialNumber[9] = inData[16];
                                this.SerialNumber[10] = inData[17];
                                this.SerialNumber[11] = inData[18];
                                this.SerialNumber[12] = inData[19];
                                this.SerialNumber[13] = inData[20];
                                this.SerialNumber[14] = inData[21];
                                this.SerialNumber[15] = inData[22];

                                // For example, inData[1] = 30 gives 30 - 21 = 9 name bytes at 23
                                // to 31. A length of 21 or less gives "----".
                                nameLength = inData[1] - 2 - 3 - 16;
                                if (nameLength > 0)
                                {
                                    for (int i = 0; i < nameLength; i++)
                                    {
                                        // Only printable ASCII (32 to 126) is kept, so other bytes
                                        // are dropped and the name can be shorter than nameLength.
                                        if (inData[23 + i] >= 32 && inData[23 + i] <= 126)
                                        {
                                            this.ProductName += System.Convert.ToChar(inData[23 + i]).ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    this.ProductName = "----";
                                }

                                // After the older layout is parsed, the device is asked for
                                // network properties. If it answers, the newer layout replaces
                                // these values and later version responses are no longer parsed.
                                USB.UsbComm.Send(new byte[] { (byte)USB.UsbComm.SendType.SI_USB_NETWORK_PROPERTIES___RQST });
                                if (UpdateDel != null) { UpdateDel(); }
                            }
                            break;

                        case USB.UsbComm.Type_Collection.SI_USB_NETWORK_PROPERTIES___RESP:
                            // Newer layout: byte 2 is hardware, 3-4 application, 5-6 bootloader
                            // and 7-22 serial.
                            this.UseNewVersions = true;
                            this.HardwareVersion = new byte[1];
                            this.AppVersion = new byte[2];
                            this.BootloaderVer = new byte[2];
                            this.SerialNumber = new byte[16];
                            this.ProductName = "";

                            this.HardwareVersion[0] = inData[2];
                            this.AppVersion[0] = inData[3];
                            this.AppVersion[1] = inData[4];
                            this.BootloaderVer[0] = inData[5];
                            this.BootloaderVer[1] = inData[6];

                            this.SerialNumber[0] = inData[7];
                            this.SerialNumber[1] = inData[8];
                            this.SerialNumber[2] = inData[9];
                            this.SerialNumber[3] = inData[10];
                            this.SerialNumber[4] = inData[11];
                            this.SerialNumber[5] = inData[12];
                            this.SerialNumber[6] = inData[13];
                            this.SerialNumber[7] = inData[14];
                            this.SerialNumber[8] = inData[15];
                            this.SerialNumber[9] = inData[16];
                            this.SerialNumber[10] = inData[17];
                            this.SerialNumber[11] = inData[18];
                            this.SerialNumber[12] = inData[19];
                            this.SerialNumber[13] = inData[20];
                            this.SerialNumber[14] = inData[21];
                            this.SerialNumber[15] = inData[22];

                            // The newer fixed fields are 1+2+2+16 = 21 bytes, the same as the
                            // older 2+3+16, so the name again starts at 23 and the same
                            // subtraction applies.
                            nameLength = inData[1] - 2 - 3 - 16;
                            if (nameLength > 0)
                            {
                                for (int i = 0; i < nameLength; i++)
                                {
                                    if (inData[23 + i] >= 32 && inData[23 + i] <= 126)
                                    {
                                        this.ProductName += System.Convert.ToChar(inData[23 + i]).ToString();
                                    }
                                }
                            }
                            else
                            {
                                this.ProductName = "----";
                            }

                            // Listeners are called on this thread; the About page moves its update
                            // to the UI thread.
                            if (UpdateDel != null) { UpdateDel(); }
                            break;
                    }
                    break;
            }
        }
    }
}
