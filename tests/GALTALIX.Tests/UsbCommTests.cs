/*
 * Tests UsbComm through the USBDriver queue and written-report list. It covers registration by
 * AddDelegate or by the constructor, connect and disconnect events, and padding and splitting of
 * sent data into 65-byte reports. It also covers delegate removal and refusal to write before a
 * connection is found. Delegates receive type 0 events carrying 1 on connect and 0 on disconnect,
 * and type 1 events carrying a 64-byte report.
 */
using System.Linq;
using USB;
using Xunit;

namespace GALTALIX.Tests
{
    public class UsbCommTests : LinkTest
    {
        [Fact]
        public void LinkConnectsSendsReceivesAndDisconnects()
        {
            Receiver first = new Receiver();
            Receiver second = new Receiver();
            UsbComm.AddDelegate(first.Update);
            // Passing a delegate to the constructor registers it just as AddDelegate does, and
            // both receivers get every event below.
            new UsbComm(second.Update);

            Module.Plug(true);
            Assert.True(UsbComm.IsConnected());
            foreach (Receiver r in new[] { first, second })
            {
                Assert.Single(r.Events);
                Assert.Equal(0, r.Events.First().Item1);
                Assert.Equal(new byte[] { 1 }, r.Events.First().Item2);
            }

            int mark = Module.Mark();
            Assert.True(UsbComm.Send(new byte[] { 1, 2, 3, 4 }));
            byte[] written = USBDriver.Written.Skip(mark).Single();
            Assert.Equal(65, written.Length);
            // Each report is 65 bytes: report ID 0, then the data, then zero padding.
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, written.Take(5));
            Assert.All(written.Skip(5), b => Assert.Equal(0, b));

            Module.Reply(0x11, 0x22);
            foreach (Receiver r in new[] { first, second })
            {
                byte[] report = r.Events.Where(e => e.Item1 == 1).Single().Item2;
                Assert.Equal(64, report.Length);
                Assert.Equal(new byte[] { 0x11, 0x22, 0 }, report.Take(3));
            }

            Module.Plug(false);
            // Waits for the third event (connect, data, then disconnect) before checking the last
            // one.
            Module.Until(() => second.Events.Count == 3);
            foreach (Receiver r in new[] { first, second })
            {
                Assert.Equal(0, r.Events.Last().Item1);
                Assert.Equal(new byte[] { 0 }, r.Events.Last().Item2);
            }
            Assert.False(UsbComm.IsConnected());
        }

        [Fact]
        public void FirmwareLineOfSixtySixBytesGoesOutAsTwoReports()
        {
            Module.Plug(true);
            byte[] line = Enumerable.Range(1, 66).Select(i => (byte)i).ToArray();
            int mark = Module.Mark();

            UsbComm.Send(line);

            byte[][] reports = USBDriver.Written.Skip(mark).ToArray();
            Assert.Equal(2, reports.Length);
            Assert.Equal(line.Take(64), reports[0].Skip(1));
            // 66 bytes need two reports: 64 bytes in the first, then bytes 65 and 66 followed by
            // zeros in the second.
            Assert.Equal(new byte[] { 0, 65, 66, 0 }, reports[1].Take(4));
        }

        [Fact]
        public void RemovedDelegateGetsNothingMore()
        {
            Receiver removed = new Receiver();
            Receiver kept = new Receiver();
            UsbComm.AddDelegate(removed.Update);
            UsbComm.AddDelegate(kept.Update);
            // A new delegate over the same target and method compares equal to the registered one,
            // so removing it unregisters that receiver.
            UsbComm.RemoveDelegate(new UsbComm.UsbUpdate(removed.Update));

            Module.Plug(true);
            Module.Reply(0x11);

            Assert.Empty(removed.Events);
            // Two events: the connect and the 0x11 report.
            Assert.Equal(2, kept.Events.Count);
        }

        [Fact]
        public void NothingIsWrittenWhileDisconnected()
        {
            // The module is in, but the link has not found it yet.
            USBDriver.PluggedIn = true;
            int mark = Module.Mark();

            // Send returns false and writes nothing while the link has not found the module.
            Assert.False(UsbComm.Send(new byte[] { 1, 2, 3, 4 }));
            Assert.Empty(Module.WrittenSince(mark));
        }
    }
}
