/*
 * Wraps a USBDriver to find a HID device whose path matches one of several vendor/product id
 * pairs, track whether it is connected, and exchange 64-byte reports with it. detectDevice walks
 * the device interfaces, opens the first match and records which pair it was. writeData sends only
 * while the connection flag is set, so detectDevice must find the device first. sendRecieveHID
 * builds a command packet, writes it, and can read and check one reply.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace USB
{
    class USBHID
    {
        // Set HID Size
        private const int MAX_PKT_SZ = 64;
        /// <summary>
        /// Each write is one leading report-id byte plus 64 data bytes.
        /// </summary>
        private const int TX_MAX_PKT_SZ = 65;
        /// <summary>
        /// 64 bytes less the command byte and the length byte.
        /// </summary>
        public const int MAX_DATA_SZ = 62;

        // Maintain vendor ID and product ID and device path 
        private ushort currentVendorID;
        private ushort currentProductID;
        private bool deviceConnected;
        private ushort[] vendorIDList;
        private ushort[] productIDList;
        private string devicePath;
        private USBDriver usbDriver;
        // Device management functions

        #region Device management functions

        /*---------------------------------------------
         * Constructor to take in lists of vendor IDs and product IDs
         * ---------------------------------------------*/
        public USBHID(ushort[] VIDList, ushort[] PIDList)
        {
            // Pairs are matched by index, so lists of unequal length are dropped and detectDevice
            // then returns false.
            if (VIDList.Length != PIDList.Length)
            {
                this.vendorIDList = null;
                this.productIDList = null;
            }
            else
            {
                this.vendorIDList = VIDList;
                this.productIDList = PIDList;
            }
            usbDriver = new USBDriver();
        }

        public USBHID(UInt16 VID, UInt16 PID)
        {
            this.vendorIDList = new ushort[1];
            this.vendorIDList[0] = VID;
            this.productIDList = new ushort[1];
            this.productIDList[0] = PID;
            usbDriver = new USBDriver();
        }

        /*---------------------------------------------
         * Detect device with given vendorID and productID
         *  - i.e. device is plugged in
         * ---------------------------------------------*/
        public bool detectDevice()
        {

            if (productIDList == null || productIDList.Length == 0 || vendorIDList == null || vendorIDList.Length == 0)
            {
                return false;
            }
            this.devicePath = String.Empty;
            // Loads the HID class GUID and a SetupDi device set, which the loop then walks by
            // MemberIndex.
            usbDriver.CT_HidGuid();
            usbDriver.CT_SetupDiGetClassDevs();
            bool devicefound = false;
            bool connect_state = false;
            int result = -1;
            int MemberIndex = 0;

            int dwRegType = 0;
            int dwRegSize = 0;
            int structsize = 0;

            string searchVidPid;
            // Stops once the enumeration call returns 0; the body still runs for that final call.
            while (result != 0)
            {
                result = usbDriver.CT_SetupDiEnumDeviceInterfaces(MemberIndex);
                // The first call gets the required detail size and the second fills the detail
                // using that size.
                usbDriver.CT_SetupDiGetDeviceInterfaceDetail(ref structsize, 0);
                dwRegSize = structsize;
                usbDriver.CT_SetupDiGetDeviceInterfaceDetailx(ref structsize, dwRegSize);

                //Find
                if (!this.deviceConnected)
                {
                    for (int j = 0; j < this.productIDList.Length; j++)
                    {
                        // Ids are written as four lower-case hex digits; for example, VID 0x04D8
                        // with PID 0x003F gives "vid_04d8&pid_003f".
                        searchVidPid = "vid_" + vendorIDList[j].ToString("x4") + "&pid_" + productIDList[j].ToString("x4");
                        if (usbDriver.DevicePathName.IndexOf(searchVidPid) > 0)
                        {
                            this.devicePath = usbDriver.DevicePathName;
                            usbDriver.CT_SetupDiEnumDeviceInterfaces(MemberIndex); //revert structsize
                            devicefound = true;
                            usbDriver.CT_CreateFile(this.devicePath);

                            // Room for 63 UTF-16 characters, freed once the serial number is
                            // printed.
                            IntPtr serialNumberPtr = Marshal.AllocHGlobal(126);
                            usbDriver.CT__HidD_GetSerialNumberString(usbDriver.HidHandle, serialNumberPtr, 126);
                            Console.WriteLine(Marshal.PtrToStringAuto(serialNumberPtr));
                            Marshal.FreeHGlobal(serialNumberPtr);

                            //Set the current vid and pid
                            currentConnectedIndex = j;
                            currentVendorID = vendorIDList[j];
                            currentProductID = productIDList[j];
                            break;
                        }
                    }
                    if (devicefound)
                    {
                        break;
                    }
                }
                else
                {
                    //Check the connected device is still present
                    for (int j = 0; j < this.productIDList.Length; j++)
                    {
                        searchVidPid = "vid_" + vendorIDList[j].ToString("x4") + "&pid_" + productIDList[j].ToString("x4");
                        if (usbDriver.DevicePathName.IndexOf(searchVidPid) > 0)
                        {
                            devicefound = true;
                            break;
                        }
                    }
                }
                MemberIndex = MemberIndex + 1;
            }

            // The return value is true only when the state changes: a device is newly found while
            // disconnected, or is missing while connected. The stored flag always becomes
            // devicefound.
            if (deviceConnected == true)
            {
                if (devicefound == true)
                {
                    connect_state = false;
                }
                else
                {
                    connect_state = true;
                }
                setConnectionState(devicefound);
            }
            else
            {
                if (devicefound == true)
                {
                    connect_state = true;
                }
                else
                {
                    connect_state = false;
                }
                setConnectionState(devicefound);
            }
           
            return connect_state;
        }

        int currentConnectedIndex = -1;

        /// <summary>
        /// Returns 0 when not connected or when the stored index is outside the list.
        /// </summary>
        public UInt16 GetConnectedPid()
        {
            if(deviceConnected)
            {
                int index = currentConnectedIndex;
                int pidArrayLength = productIDList.Length;

                if (index >= 0 && index < pidArrayLength)
                {
                    return productIDList[index];
                }
                return 0; 
            }
            return 0;
        }

        /// <summary>
        /// Clears only the flag, so the next detectDevice searches for and opens a device again.
        /// </summary>
        public void forceDisconnect()
        {
            setConnectionState(false);
        }

        private void setConnectionState(bool state)
        {
            deviceConnected = state;
        }

        public bool getConnectionState()
        {
            return deviceConnected;
        }
        #endregion

        // Read and writes

        #region Data read/writes
        public bool writeData(byte[] bDataToWrite)
        {
            // Splits the data into 65-byte reports, each with report id 0 and zero padding.
            // Example: 66 bytes become two reports, the first holding bytes 0 to 63 and the second
            // bytes 64 and 65 followed by zeros. The returned value comes from the last write.
            bool devicewrites = false;

            if (getConnectionState())
            {
                int bEffWritten;
                try
                {
                    int writeleng = TX_MAX_PKT_SZ;

                    int dtrCnt = 0;

                    while (dtrCnt < bDataToWrite.Length)
                    {
                        byte[] bufOwDst = new byte[writeleng];

                        bufOwDst[0] = 0; //report ID
                        for (int i = 1; i < bufOwDst.Length; i++)
                        {
                            if (dtrCnt < bDataToWrite.Length)
                            {
                                bufOwDst[i] = bDataToWrite[dtrCnt];
                                dtrCnt++;
                            }
                            else
                            {
                                bufOwDst[i] = 0;
                            }
                        }
                        bEffWritten = 0;

                        // A nonzero return from CT_WriteFile counts as a successful write.
                        int err = usbDriver.CT_WriteFile(usbDriver.HidHandle, ref bufOwDst[0], bufOwDst.Length, ref bEffWritten, 0);
                        devicewrites = ((err == 0) ? false : true);
                    }

                }
                catch (AccessViolationException ex)
                {
                    System.Console.WriteLine("AccessViolationException", ex);
                    devicewrites = false;
                }
            }
            else
            {
                System.Console.WriteLine("Not connected");
                devicewrites = false;
            }
            return devicewrites;
        }
        public byte[] readData(int length)
        {
            return usbDriver.CT_ReadFile(length);
        }
        #endregion
        // HID send and reads

        #region HID Send/revieve
        public int sendRecieveHID(byte sendCmd, byte[] sendData, ushort sendLength, byte recCmd, byte[] recData, ushort recLength)
        {
            // Builds a 64-byte packet of [cmd, length, data]. If sendCmd is 0, nothing is written,
            // success stays false and the result is -1.
            bool success = false;
            var txarr = Enumerable.Repeat((byte)0, MAX_PKT_SZ).ToArray();

            if (sendCmd != 0x00)
            {
                txarr[0] = sendCmd;
                txarr[1] = (sendLength > MAX_DATA_SZ) ? (byte)MAX_DATA_SZ : (byte)sendLength;
                if (sendLength > 0)
                {
                    System.Array.Copy(sendData, 0, txarr, 2, sendLength);
                }

                success = writeData(txarr);
            }
            // In the reply, byte 1 must equal recCmd and byte 2 must equal recLength; recLength
            // bytes are then copied from index 3.
            if (recLength > 0 & success) //option status update
            {
                success = false;
                txarr = readData(MAX_PKT_SZ);
                if (txarr != null)
                {
                    if (txarr[2] == recLength && txarr[1] == recCmd)
                    {
                        System.Array.Copy(txarr, 3, recData, 0, recLength);
                        success = true;
                    }
                    else
                    {
                        System.Console.WriteLine("cmd mismatch exp {0} rec {1}", recCmd, txarr[1]);
                        success = false;
                        System.Console.WriteLine("length mismatch exp {0} rec {1}", recLength, txarr[2]);
                        success = false;
                    }
                }
                else
                {
                    System.Console.WriteLine("Null read");
                    success = false;
                }

            }
            // 1 means success and -1 any failure.
            if (!success) { return -1; } else { return 1; }
        }
        #endregion
        private static int METHOD_BUFFERED = 0;
        private static int FILE_ANY_ACCESS = 0;
        private static int FILE_DEVICE_HAL = 0x00000101;
        const int ERROR_NOT_SUPPORTED = 50;
        const int ERROR_INSUFFICIENT_BUFFER = 122;

    }
}
