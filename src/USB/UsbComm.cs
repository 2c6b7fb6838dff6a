using System;
using System.Threading;

namespace USB
{
    /// <summary>
    /// Message types handed to the UsbComm delegates
    /// </summary>
    public enum Usb_Packets : byte
    {
        Connection_State = 0,
        GGP_Settings = 1
    }

    /// <summary>
    /// The one USB link to the module, shared by every part of the program. Every registered
    /// delegate gets every event: type 0 when the connection changes (inData[0] 1 when connected,
    /// 0 when gone) and type 1 for each report read from the module (the 64 bytes after the report
    /// ID). Each receiver picks its own frames by inData[0].
    /// </summary>
    public class UsbComm
    {
        /// <summary>
        /// Vendor and product ID of the module. Assumed: the files that came with this class do not
        /// name them.
        /// </summary>
        internal const ushort VENDOR_ID = 0x04D8;
        internal const ushort PRODUCT_ID = 0x0001;

        public delegate void UsbUpdate(byte type, byte[] inData);

        public enum ReceiveType : byte
        {
            SI_USB_CONNECTION = 0,
            SI_USB_TYPE_COLLECTION = 1
        }

        public enum UsbMsgType : byte
        {
            DAT = 1
        }

        /// <summary>
        /// Requests sent as the first byte of a report. The codes are assumed.
        /// </summary>
        public enum SendType : byte
        {
            SI_USB_WELRENIX_VERSION = 0x01,
            SI_USB_NETWORK_PROPERTIES___RQST = 0x03
        }

        /// <summary>
        /// First byte of the replies to SendType; each is its request plus one. The codes are
        /// assumed, clear of the GGP (0xA0), Arrti (0xAA) and bootloader (0xF0 and up) frames.
        /// </summary>
        public enum Type_Collection : byte
        {
            SI_USB_WELRENIX_VERSION___RESP = 0x02,
            SI_USB_NETWORK_PROPERTIES___RESP = 0x04
        }

        private const int REPORT_SIZE = 64;

        private static USBHID Hid = new USBHID(VENDOR_ID, PRODUCT_ID);
        private static UsbUpdate Receivers;
        /// <summary>
        /// Keeps the UI thread's and the reader's connection checks apart.
        /// </summary>
        private static readonly object ConnectionLock = new object();
        private static Thread Reader;

        /// <summary>
        /// Only registers the delegate; the link itself is static.
        /// </summary>
        public UsbComm(UsbUpdate del)
        {
            AddDelegate(del);
        }

        public static void AddDelegate(UsbUpdate del)
        {
            lock (ConnectionLock)
            {
                Receivers += del;
            }
        }

        public static void RemoveDelegate(UsbUpdate del)
        {
            lock (ConnectionLock)
            {
                Receivers -= del;
            }
        }

        /// <summary>
        /// Looks for the module. On a change every delegate is told (type 0), and a new connection
        /// starts the thread that reads the module's reports.
        /// </summary>
        public static void CheckForConnection()
        {
            lock (ConnectionLock)
            {
                if (!Hid.detectDevice())
                {
                    return;
                }
                bool connected = Hid.getConnectionState();
                Notify((byte)Usb_Packets.Connection_State, new byte[] { connected ? (byte)1 : (byte)0 });
                if (connected && Reader == null)
                {
                    Reader = new Thread(ReadReports);
                    Reader.IsBackground = true;
                    Reader.Start();
                }
            }
        }

        public static bool IsConnected()
        {
            return Hid.getConnectionState();
        }

        public static bool Send(byte[] data)
        {
            return Hid.writeData(data);
        }

        /// <summary>
        /// Hands each report to every delegate, on this thread, until the link is gone. A read that
        /// gives nothing checks the connection again.
        /// </summary>
        private static void ReadReports()
        {
            while (true)
            {
                lock (ConnectionLock)
                {
                    if (!Hid.getConnectionState())
                    {
                        Reader = null;
                        return;
                    }
                }
                byte[] report = Hid.readData(REPORT_SIZE);
                if (report == null)
                {
                    CheckForConnection();
                    continue;
                }
                byte[] inData = new byte[report.Length - 1];
                Array.Copy(report, 1, inData, 0, inData.Length);
                Notify((byte)UsbMsgType.DAT, inData);
            }
        }

        private static void Notify(byte type, byte[] inData)
        {
            UsbUpdate receivers = Receivers;
            if (receivers != null)
            {
                receivers(type, inData);
            }
        }
    }
}
