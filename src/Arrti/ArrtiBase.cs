using System;

namespace Arrti.Base
{
    /// <summary>
    /// Base of every Arrti module class: builds and sends the module's frames
    /// </summary>
    class ArrtiBase
    {
        /// <summary>
        /// Simple helper method for building the comm protocol and being the communication to the selrodex's usb module
        /// </summary>
        /// <param name="major">Major Command Number</param>
        /// <param name="minor">Minor Command Number</param>
        /// <param name="payload">Payload Data</param>
        /// <param name="length">Payload Data length</param>
        protected void Send(byte major, byte minor, byte[] payload, byte length)
        {
            //create new return buffer that together makes 5 bytes for the header.
            //add 5 to lenth so it is the proper length when returning the buffer
            byte[] buf = new byte[length + 5];
            //set the header data
            buf[0] = 0xAA;
            buf[1] = 0x55;
            buf[2] = major;
            buf[3] = minor;
            buf[4] = length;

            //special case no pay load is sent
            if (payload != null)
            {
                // Copies exactly length bytes, so the payload array must hold at least that many.
                // With a null payload the five header bytes are sent alone and length should be 0.
                Array.Copy(payload, 0, buf, 5, length);
            }
            //send the buffer data over usb
            USB.UsbComm.Send(buf);

            //only filter out ACKs
            if (buf[3] != 0x01 && buf[2] != 0x10)
            {
                Console.Write("Arrti Send: ");
                // Reads the length back out of the header, so the echo covers the header plus
                // exactly the payload that was copied.
                for (int i = 0; i < buf[4] + 5; i++)
                {
                    Console.Write(String.Format("{0:X02} ", buf[i]));
                }
                Console.WriteLine();
            }
        }
    }
}
