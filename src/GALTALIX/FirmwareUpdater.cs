/*
 * Runs a firmware update over USB on a BackgroundWorker. It sends the update file's first chunk to
 * the device to get back a header naming the target and version, then asks the user to confirm.
 * After that it erases the chip, streams the file in chunks and asks the device to switch to its
 * application. Each request resets an ack field to 0xFF, sends a bootloader command through
 * UsbComm, and polls with short sleeps until ReceiveData stores the reply byte; ReceiveData is the
 * delegate registered with UsbComm in the constructor. Progress and the final CompleteStatus go to
 * the caller's UpdateStatus delegate from the worker's ProgressChanged and RunWorkerCompleted
 * handlers, which UpdateFirmware wires before it starts the worker.
 */
using System;
using System.Text;
using USB;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Threading;
using Logging;
namespace GALTALIX
{
    class FirmwareUpdater
    {
        /// <summary>
        /// Holds the instance made by the latest UpdateFirmware call; each new call replaces it.
        /// </summary>
        static FirmwareUpdater Updater;
        //Command line formats
        enum UsbCommands
        {
            USB_MSG_RSVD = 0x0,
            USB_MSG_UNKNOWN_DEVICE_HDR,								// 1
            /// <summary>
            /// Bootloader ids start at 0xF0, and ReceiveData ignores data messages whose first byte
            /// is lower; each reply id is its request id plus one.
            /// </summary>
            USB_MSG_ERASE_CHIP = 0xF0,								// 240
            USB_MSG_ERASE_CHIP_REPLY,								// 241
            USB_MSG_DATA_FLASH,										// 242
            USB_MSG_DATA_FLASH_REPLY,								// 243
            USB_MSG_SWITCH_APP,										// 244
            USB_MSG_SWITCH_APP_REPLY,								// 245
            USB_MSG_DECRYPT_FILE_INFO,								// 246
            /// <summary>
            /// Value 247; its payload is the header that ValidateFile parses.
            /// </summary>
            USB_MSG_DECRYPT_FILE_INFO_REPLY,
        }

        /// <summary>
        /// Cleared by ValidateFile before it sends the header request, set by ReceiveData when the
        /// reply arrives, and polled by ValidateFile.
        /// </summary>
        bool FileInfo;
        /// <summary>
        /// Header bytes from the decrypt-info reply; the length comes from byte 1 of that message.
        /// </summary>
        byte[] DecryptInfo;
        /// <summary>
        /// 0xFF means no reply yet: each request resets its ack to 0xFF and ReceiveData overwrites
        /// it with byte 2 of the reply, so a reply status of 0xFF cannot be told apart from
        /// silence.
        /// </summary>
        byte EraseChipAck = 0xFF;
        byte FlashDataAck = 0xFF;
        byte SwitchAppAck = 0xFF;
        string UpdateFilePath = "";
        string UpdateDeviceName = "";
        /// <summary>
        /// For Progress, val is a percentage from 0 to 100; for FlashComplete it is a
        /// CompleteStatus cast to int.
        /// </summary>
        public delegate void UpdateStatus(StatusType type, int val);
        UpdateStatus UpdateStatusFunc;
        /// <summary>
        /// Used only in the confirmation dialog text.
        /// </summary>
        string CurrentVersion = "";

        public FirmwareUpdater(String devName, String filePath, UpdateStatus del, string version)
        {
            CurrentVersion = version;
            UpdateStatusFunc = del;
            UpdateFilePath = filePath;
            UpdateDeviceName = devName;
            // Lets UsbComm pass incoming messages to this instance; FlashCompleted removes the
            // delegate once the update ends.
            UsbComm.AddDelegate(new UsbComm.UsbUpdate(ReceiveData));
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so the removal in
        /// FlashCompleted is the one tied to the end of the update.
        /// </summary>
        ~FirmwareUpdater()
        {
            UsbComm.RemoveDelegate(new UsbComm.UsbUpdate(ReceiveData));
        }

        /// <summary>
        /// Handles only DAT messages. Byte 0 is the command id; for ack replies byte 2 is the
        /// status, and for the header reply byte 1 is the payload length with the payload starting
        /// at byte 2.
        /// </summary>
        void ReceiveData(byte type, byte[] inData)
        {
            switch (type)
            {
                case (byte)UsbComm.UsbMsgType.DAT:
                    {
                        // Ids below 0xF0 belong to other traffic and are left for other handlers.
                        if (inData[0] < 0xF0)//Not of bootloader msg type
                        {
                            return;
                        }
                        switch ((UsbCommands)inData[0])
                        {
                            case UsbCommands.USB_MSG_ERASE_CHIP_REPLY:
                                EraseChipAck = inData[2];
                                break;
                            case UsbCommands.USB_MSG_DATA_FLASH_REPLY:
                                FlashDataAck = inData[2];
                                break;
                            case UsbCommands.USB_MSG_SWITCH_APP_REPLY:
                                SwitchAppAck = inData[2];
                                break;
                            case UsbCommands.USB_MSG_DECRYPT_FILE_INFO_REPLY:
                                // Example: a reply {0xF7, 4, '%', 'A', ',', '1'} makes a 4-byte
                                // DecryptInfo holding bytes 2 to 5.
                                DecryptInfo = new byte[inData[1]];
                                Array.Copy(inData, 2, DecryptInfo, 0, DecryptInfo.Length);
                                // Set after DecryptInfo is assigned, because ValidateFile reads
                                // DecryptInfo as soon as it sees this flag.
                                FileInfo = true;
                                break;
                            default:
                                Console.WriteLine("FirmwareUpdater: Unknown msgid. " + inData[0]);
                                break;
                        }
                        break;
                    }
            };
        }

        /// <summary>
        /// Sent as the int value of a FlashComplete status; NoError is 0.
        /// </summary>
        public enum CompleteStatus
        {
            NoError = 0,
            InvalidFilePath,
            InvalidTarget,
            FailedChipErase,
            FailedFlashDownload,
            FailedSwitchApp,
            UserCanceled,
        }

        public enum StatusType
        {
            Progress,
            FlashComplete,
        }

        /// <summary>
        /// Returns at once, while UpdateDevice runs on a thread-pool thread. ignoreProductName goes
        /// in as the worker argument so ValidateFile can skip the name check. The progress and
        /// completion handlers run through the synchronization context captured by RunWorkerAsync,
        /// such as the UI thread when it is called from there.
        /// </summary>
        public static void UpdateFirmware(string path, String devName, UpdateStatus del, string version, bool ignoreProductName = false)
        {
            Updater = new FirmwareUpdater(devName, path, del, version);
            BackgroundWorker flashWorker = new BackgroundWorker();
            flashWorker.WorkerReportsProgress = true;
            flashWorker.WorkerSupportsCancellation = true;
            flashWorker.DoWork +=
                new DoWorkEventHandler(Updater.UpdateDevice);
            flashWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(Updater.FlashCompleted);
            flashWorker.ProgressChanged +=
                new ProgressChangedEventHandler(Updater.ProgressChanged);
            flashWorker.RunWorkerAsync(ignoreProductName); // Start the asynchronous operation.
        }

        void FlashCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("Flashing compelted");
            // This update is over, so its replies are no longer wanted.
            UsbComm.RemoveDelegate(new UsbComm.UsbUpdate(ReceiveData));
            if (UpdateStatusFunc != null)
            {
                // An exception in UpdateDevice leaves no Result to read; it is reported as a
                // failed download.
                if (e.Error != null)
                {
                    Console.WriteLine("Update failed: " + e.Error.Message);
                    UpdateStatusFunc(StatusType.FlashComplete, (int)CompleteStatus.FailedFlashDownload);
                    return;
                }
                if (e.Result == null)
                {
                    Console.WriteLine("NUll result");
                    return;
                }
                // Result is the CompleteStatus that UpdateDevice set; NoError when every step
                // passed.
                UpdateStatusFunc(StatusType.FlashComplete, (int)e.Result);
            }
        }   

        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (UpdateStatusFunc != null)
            {
                UpdateStatusFunc(StatusType.Progress, e.ProgressPercentage);
            }
        }   

        /// <summary>
        /// Steps run in order: open, validate, confirm, erase, download, switch. Any failure closes
        /// the file, sets Result and returns. Result starts as NoError, so reaching the end means
        /// success. Validation and confirmation come before the erase so that a wrong file or a
        /// refusal stops the update before the chip is touched.
        /// </summary>
        void UpdateDevice(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker s = sender as BackgroundWorker;
            bool ignorePordName = (bool)e.Argument;

            //General status
            e.Result = CompleteStatus.NoError;

            //Verify file existance
            FileStream rdr;
            // On failure the dialog is shown from the worker thread and the update ends with
            // InvalidFilePath.
            try
            {
                //Open the file stream
                rdr = new FileStream(UpdateFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            }
            catch (Exception ex)
            {
                
                if(UpdateFilePath == null)
                {
                    System.Windows.MessageBox.Show("Update path null. Exception: " + ex.ToString());
                }
                else
                {
                    System.Windows.MessageBox.Show("Update path caused exception: " + ex.ToString() + " (" + UpdateFilePath + ")");
                }
                e.Result = CompleteStatus.InvalidFilePath;
                return;
            }

            //Verify file contents
            string updateVersionData = "";
            // ValidateFile rewinds the stream to 0 when it gets a reply, so the download below
            // starts again from the first byte, header chunk included.
            if (ValidateFile(UpdateDeviceName, rdr, ref updateVersionData, ignorePordName) == false)
            {
                Console.WriteLine("Failed to validate file");
                rdr.Close();
                e.Result = CompleteStatus.InvalidTarget;
                return;
            }

            Console.WriteLine("File good");

            //Ask user to verify flash
            if (System.Windows.MessageBox.Show("Curernt Version: " + CurrentVersion + "\n" +
                "New Version: " + updateVersionData + "\n" +
                "Do you want to update?", "Firmware Update", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                rdr.Close();
                e.Result = CompleteStatus.UserCanceled;
                return;
            }

            // A nonzero result, including 0xFF when no reply came, aborts the update.
            byte EraseChipResult = EraseChip();

            if (EraseChipResult == 0)
            {
                Console.WriteLine("Erased chip");
            }
            else
            {
                Console.WriteLine("Failed to erase chip: " + EraseChipResult);
                rdr.Close();
                e.Result = CompleteStatus.FailedChipErase;
                return;
            }

            // Chunks are at most 64 bytes; SendFlashData adds a 2-byte prefix.
            byte[] flashData = new byte[64];
            int length = 0;
            // A byte counter that wraps from 255 to 0, so progress is reported after chunks 150,
            // 256, 406, 512 and so on.
            byte lineNumber = 0;
            long dataLeft = rdr.Length;
            byte flashResult;
            Console.WriteLine("File length " + dataLeft);
            s.ReportProgress(0);
            // dataLeft falls by each chunk's length; if the stream ends early, GetNextLine returns
            // 0 and the download fails.
            while (dataLeft > 0)
            {
                // A chunk ends after a space followed by '!', when 64 bytes are filled, or at the
                // end of the stream.
                length = GetNextLine(rdr, flashData);
                if (length <= 0)
                {
                    rdr.Close();
                    e.Result = CompleteStatus.FailedFlashDownload;
                    return;
                }
                flashResult = SendFlashData(flashData, (byte)length, lineNumber);
                if(flashResult != 0)
                {
                    rdr.Close();
                    e.Result = CompleteStatus.FailedFlashDownload;
                    return;
                }
                lineNumber++;
                dataLeft -= length;
                if((lineNumber % 150) == 0)
                {
                    // Example: a 10000-byte file with 4000 bytes left reports (6000 / 10000) * 100
                    // = 60.
                    s.ReportProgress((int)(((double)(rdr.Length - dataLeft) / (double)rdr.Length) * 100));
                }
            }
            rdr.Close();
            s.ReportProgress(100);

            byte switchResult = SwitchApp();

            if(switchResult != 0)
            {
                Console.WriteLine("SwitchRet: " + switchResult);
                e.Result = CompleteStatus.FailedSwitchApp;
                return;
            }
            return;
        }


        /// <summary>
        /// Polls up to 1500 times, sleeping at least 1 ms each time. If no reply came, the ack
        /// stays 0xFF and 0 is returned, the same value as a successful switch.
        /// </summary>
        byte SwitchApp()
        {
            byte[] data = new byte[] { (byte)UsbCommands.USB_MSG_SWITCH_APP, 0 };
            SwitchAppAck = 0xFF;
            UsbComm.Send(data);
            int waits = 0;
            while ((SwitchAppAck == 0xFF) && (waits++ < 1500))
            {
                Thread.Sleep(1);
            }
            Console.WriteLine("Switch app: " + SwitchAppAck);
            if(SwitchAppAck != 0xFF)
            {
                return SwitchAppAck;
            }
            return 0;
        }

        byte EraseChip()
        {
            // The command id is followed by a zero length byte.
            byte[] eraseChipPayload = new byte[] { (byte)UsbCommands.USB_MSG_ERASE_CHIP, 0 };

            EraseChipAck = 0xFF;
            UsbComm.Send(eraseChipPayload);
            int waits = 0;
            // Waits about ten seconds; with no reply the ack stays 0xFF, which the caller treats
            // as a failed erase.
            while((EraseChipAck == 0xFF) && (waits++ < 10000))
            {
                Thread.Sleep(1);
            }
            return EraseChipAck;
        }

        /// <summary>
        /// Reads one byte at a time until it has stored the pair 0x20 0x21, filled the array, or
        /// hit end of stream, and returns the count stored, marker included. Example: input "AB !C"
        /// stores "AB !" and returns 4.
        /// </summary>
        private static int GetNextLine(Stream fileStream, byte[] dataArray)
        {
            bool flg = false;
            int i = 0;
            while (flg == false && i < dataArray.Length)
            {
                int value = fileStream.ReadByte();
                if (value < 0)
                {
                    break;
                }
                dataArray[i] = (byte)value;
                if ((i > 1) && (dataArray[i - 1] == 0x20) && (dataArray[i] == 0x21))
                {
                    flg = true;
                }
                i++;
            }
            return i;
        }

        /// <summary>
        /// Sends [0xF2, length, chunk bytes] and returns the device's status. After more than 1000
        /// polls with no reply it returns 5, which the caller treats as a failure like any nonzero
        /// value.
        /// </summary>
        byte SendFlashData(byte[] flashData, byte flashLength, byte lineNumber)
        {
            byte[] data = new byte[flashLength + 2];

            data[0] = (byte)UsbCommands.USB_MSG_DATA_FLASH;
            data[1] = flashLength;
            Array.Copy(flashData, 0, data, 2, flashLength);

            FlashDataAck = 0xFF;
            UsbComm.Send(data);
            int waits = 0;
            while ((FlashDataAck == 0xFF))
            {
                Thread.Sleep(1);
                waits++;
                if (waits > 1000)
                {
                    return 5;
                }
            }
            return FlashDataAck;
        }

        /// <summary>
        /// The first chunk is read into a 61-byte array so that, with the 3-byte prefix, it fits
        /// the 64-byte message. The length byte counts the chunk plus the zero at index 2; for
        /// example, a 20-byte chunk gives 21. The device's reply must start with '%', or match
        /// stays false.
        /// </summary>
        bool ValidateFile(String devName, FileStream fs, ref string UpdateFileAppVersionStr, bool ignoreFileName = false)
        {
            bool match = false;
            fs.Position = 0;
            byte[] dataArray = new byte[64];
            byte[] sourceArray = new byte[dataArray.Length - 3];
            int length = GetNextLine(fs, sourceArray);
            dataArray[0] = (byte)UsbCommands.USB_MSG_DECRYPT_FILE_INFO;
            dataArray[1] = (byte)(1 + length);
            dataArray[2] = 0;

            Array.Copy(sourceArray, 0, dataArray, 3, length);
            FileInfo = false;
            UsbComm.Send(dataArray);
            int waits = 0;
            // Allows about 200 polls of at least 10 ms; on timeout it returns without rewinding
            // the stream.
            while (FileInfo == false)
            {
                Thread.Sleep(10);
                waits++;
                if (waits > 200)
                {
                    System.Windows.MessageBox.Show("Failed receiving a response!", "Update Failed", MessageBoxButton.OK);
                    return false;
                }
            }

            if(DecryptInfo.Length >= 3 && DecryptInfo[0] == 0x25)//0x25 '%'
            {
                // The text after the '%' marker, less two trailing bytes, is split on commas:
                // field 0 is the target name and field 1 is the version. A header without the
                // version is not a valid target.
                var matchString = System.Text.Encoding.Default.GetString(DecryptInfo, 1, DecryptInfo.Length - 1 - 2);
                var values = matchString.Split(',');

                foreach(var str in values)
                {
                    Console.WriteLine(str);
                }
                if (values.Length < 2)
                {
                    return false;
                }
                UpdateFileAppVersionStr = values[1];

                if(ignoreFileName)
                {
                    match = true;
                }
                //Verify the two word match
                else if (values[0] == devName)
                {
                    match = true;
                }
                else
                {
                    Console.WriteLine("Target(" + devName + ") does not match file(" + values[0] + ")");
                }
            }
            // Rewinds so the download sends the file from its start.
            fs.Position = 0;
            return match;
        }
    }
}
