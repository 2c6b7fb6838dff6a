// Stand-in for Windows' HID API (hid.dll, setupapi.dll, kernel32.dll) and for the module at the
// end of the cable. The tests build it in place of src/USB/USBDriver.cs, with the same class and
// members. A test plugs the module in or out, reads every report written to it, and queues the
// reports that it sends back; the stand-in makes up no answers of its own.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;

namespace USB
{
    class USBDriver
    {
        /// <summary>
        /// Whether the module is plugged in. While it is, it enumerates as the one HID device, its
        /// path carrying UsbComm's vendor and product ID.
        /// </summary>
        public static bool PluggedIn;

        /// <summary>
        /// Every report written to the module, report ID first.
        /// </summary>
        public static readonly ConcurrentQueue<byte[]> Written = new ConcurrentQueue<byte[]>();

        /// <summary>
        /// Calls of CT_ReadFile so far. One more after a queued report has been taken means the
        /// reader has handed that report on.
        /// </summary>
        public static int Reads;

        /// <summary>
        /// Reports queued for the reader, without their report ID.
        /// </summary>
        private static readonly BlockingCollection<byte[]> Queued = new BlockingCollection<byte[]>();

        public string DevicePathName = "";
        public IntPtr HidHandle = IntPtr.Zero;
        private bool Listed;

        public static void Queue(byte[] report)
        {
            Queued.Add(report);
        }

        public static int QueuedCount
        {
            get { return Queued.Count; }
        }

        public void CT_HidGuid()
        {
        }

        public void CT_SetupDiGetClassDevs()
        {
            Listed = PluggedIn;
        }

        public int CT_SetupDiEnumDeviceInterfaces(int memberIndex)
        {
            if (Listed && memberIndex == 0)
            {
                DevicePathName = string.Format(@"\\?\hid#vid_{0:x4}&pid_{1:x4}#module", UsbComm.VENDOR_ID, UsbComm.PRODUCT_ID);
                return 1;
            }
            DevicePathName = "";
            return 0;
        }

        public int CT_SetupDiGetDeviceInterfaceDetail(ref int requiredSize, int detailSize)
        {
            requiredSize = DevicePathName.Length;
            return 0;
        }

        public int CT_SetupDiGetDeviceInterfaceDetailx(ref int requiredSize, int detailSize)
        {
            return DevicePathName.Length > 0 ? 1 : 0;
        }

        public void CT_CreateFile(string devicePathName)
        {
            HidHandle = new IntPtr(1);
        }

        /// <summary>
        /// The module has no serial number: the buffer gets an empty string.
        /// </summary>
        public bool CT__HidD_GetSerialNumberString(IntPtr hidHandle, IntPtr buffer, int bufferLength)
        {
            for (int i = 0; i < bufferLength; i++)
            {
                Marshal.WriteByte(buffer, i, 0);
            }
            return true;
        }

        public unsafe int CT_WriteFile(IntPtr hidHandle, ref byte buffer, int numberOfBytesToWrite, ref int numberOfBytesWritten, int overlapped)
        {
            if (!PluggedIn)
            {
                return 0;
            }
            byte[] report = new byte[numberOfBytesToWrite];
            fixed (byte* first = &buffer)
            {
                Marshal.Copy((IntPtr)first, report, 0, report.Length);
            }
            Written.Enqueue(report);
            numberOfBytesWritten = report.Length;
            return 1;
        }

        /// <summary>
        /// Waits briefly for a queued report and returns it behind report ID 0, zero padded to
        /// length bytes; null when none comes or the module is out.
        /// </summary>
        public byte[] CT_ReadFile(int length)
        {
            Interlocked.Increment(ref Reads);
            byte[] queued;
            if (!PluggedIn || !Queued.TryTake(out queued, 50))
            {
                return null;
            }
            byte[] report = new byte[length + 1];
            Array.Copy(queued, 0, report, 1, queued.Length);
            return report;
        }
    }
}
