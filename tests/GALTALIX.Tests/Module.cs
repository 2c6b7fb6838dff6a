using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using USB;
using Xunit;

// All tests share the one static USB link, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALTALIX.Tests
{
    /// <summary>
    /// The module at the end of the cable, driven through the stand-in USBDriver.
    /// </summary>
    static class Module
    {
        /// <summary>
        /// Plugs the module in or out and checks the connection, as a WM_DEVICECHANGE does.
        /// </summary>
        public static void Plug(bool pluggedIn)
        {
            USBDriver.PluggedIn = pluggedIn;
            UsbComm.CheckForConnection();
        }

        /// <summary>
        /// The number of reports written so far; WrittenSince reads the ones after it.
        /// </summary>
        public static int Mark()
        {
            return USBDriver.Written.Count;
        }

        /// <summary>
        /// The reports written since the mark, without their report ID.
        /// </summary>
        public static byte[][] WrittenSince(int mark)
        {
            return USBDriver.Written.Skip(mark).Select(r => r.Skip(1).ToArray()).ToArray();
        }

        /// <summary>
        /// Whether a report written since the mark begins with these bytes.
        /// </summary>
        public static bool Wrote(int mark, params byte[] start)
        {
            return WrittenSince(mark).Any(r => r.Take(start.Length).SequenceEqual(start));
        }

        /// <summary>
        /// Sends a report from the module and waits until the link has handed it to every
        /// delegate: the reader has taken it and come back for the next one.
        /// </summary>
        public static void Reply(params byte[] report)
        {
            USBDriver.Queue(report);
            Until(() => USBDriver.QueuedCount == 0);
            int reads = USBDriver.Reads;
            Until(() => USBDriver.Reads > reads);
        }

        /// <summary>
        /// Pumps the dispatcher until the condition holds; fails after five seconds.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Pump(10);
            }
        }

        /// <summary>
        /// Runs this thread's dispatcher, and so its DispatcherTimers, for a while.
        /// </summary>
        public static void Pump(int milliseconds)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            stop.Tick += (s, e) =>
            {
                stop.Stop();
                frame.Continue = false;
            };
            stop.Start();
            Dispatcher.PushFrame(frame);
        }
    }

    /// <summary>
    /// Starts each test with the module unplugged and no delegate left on the link from an
    /// earlier test, and unplugs it after.
    /// </summary>
    public abstract class LinkTest : IDisposable
    {
        protected LinkTest()
        {
            Module.Plug(false);
            typeof(UsbComm).GetField("Receivers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            Module.Plug(false);
        }
    }

    /// <summary>
    /// A delegate that keeps every event it is given.
    /// </summary>
    class Receiver
    {
        public readonly ConcurrentQueue<Tuple<byte, byte[]>> Events = new ConcurrentQueue<Tuple<byte, byte[]>>();

        public void Update(byte type, byte[] inData)
        {
            Events.Enqueue(Tuple.Create(type, inData));
        }
    }
}
