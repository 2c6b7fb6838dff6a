/*
 * Drives whole firmware updates over the USBDriver link, with the test acting as the module's
 * bootloader. Update writes the test file to a temp path and starts
 * FirmwareUpdater.UpdateFirmware. It then loops, answering each report the updater writes and
 * pumping the dispatcher, until a FlashComplete status arrives or 30 seconds pass. Line payloads
 * are collected in FlashedLines, and Mark records where the latest run's reports begin so that
 * Written counts commands per run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Status = GALTALIX.FirmwareUpdater.CompleteStatus;

namespace GALTALIX.Tests
{
    public class FirmwareUpdaterTests : LinkTest
    {
        /// <summary>
        /// A .pufx file: an opaque header line and two lines of data, each ending in 0x20 0x21,
        /// " !".
        /// </summary>
        private static readonly byte[] Pufx = Encoding.ASCII.GetBytes("HDR-opaque !first line !two !");

        /// <summary>
        /// Payloads of every 0xF2 report answered in this test instance, in order. It stays empty
        /// if the updater never reaches a flash request.
        /// </summary>
        private readonly List<byte[]> FlashedLines = new List<byte[]>();
        private int Mark;

        /// <summary>
        /// Runs an update of Pufx for "Module" as the Update Firmware page starts it, with the
        /// module answering the bootloader: the header decrypts to this text, and an erase is
        /// answered only when asked. Returns the completion status.
        /// </summary>
        private Status Update(byte[] header, bool eraseAnswered)
        {
            ConcurrentQueue<int> completed = new ConcurrentQueue<int>();
            Module.Plug(true);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Pufx);
            Mark = Module.Mark();
            // Index of the next report to answer. It advances once per report, so each request
            // gets exactly one reply even across pumps.
            int seen = Mark;
            FirmwareUpdater.UpdateFirmware(path, "Module", (type, val) =>
            {
                if (type == FirmwareUpdater.StatusType.FlashComplete)
                {
                    completed.Enqueue(val);
                }
            }, "01.00.00");
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (completed.IsEmpty && DateTime.Now < deadline)
            {
                foreach (byte[] r in Module.WrittenSince(seen))
                {
                    seen++;
                    if (r[0] == 0xF6)
                    {
                        // The 0xF6 request is answered with 0xF7, the header length, then the
                        // header bytes. For "%Module,2.00\r\n" the length is 14.
                        USB.USBDriver.Queue(new byte[] { 0xF7, (byte)header.Length }.Concat(header).ToArray());
                    }
                    else if (r[0] == 0xF0 && eraseAnswered)
                    {
                        USB.USBDriver.Queue(new byte[] { 0xF1, 1, 0 });
                    }
                    else if (r[0] == 0xF2)
                    {
                        // r[1] holds the payload length and the payload starts at r[2]. For this
                        // file that gives payloads of 12, 12 and 5 bytes.
                        FlashedLines.Add(r.Skip(2).Take(r[1]).ToArray());
                        USB.USBDriver.Queue(new byte[] { 0xF3, 1, 0 });
                    }
                    else if (r[0] == 0xF4)
                    {
                        USB.USBDriver.Queue(new byte[] { 0xF5, 1, 0 });
                    }
                }
                Module.Pump(5);
            }
            // The file is deleted before asserting, so it is removed on timeouts too.
            File.Delete(path);
            Assert.False(completed.IsEmpty, "no completion status");
            // Single also fails the test if more than one completion status was reported.
            return (Status)completed.Single();
        }

        private int Written(byte command)
        {
            // Counts only from the latest Update's mark, so in a test with two runs each assertion
            // sees only its own run.
            return Module.WrittenSince(Mark).Count(r => r[0] == command);
        }

        [Fact]
        public void UpdateFlashesTheFileLineByLineAndStartsTheApp()
        {
            Assert.Equal(Status.NoError, Update(Encoding.ASCII.GetBytes("%Module,2.00\r\n"), true));

            Assert.Equal(Pufx, FlashedLines.SelectMany(l => l));
            // The 29-byte file splits after each " !" into 12, 12 and 5 bytes, and the header line
            // is flashed along with the data.
            Assert.Equal(3, FlashedLines.Count);
            Assert.Equal(1, Written(0xF0));
            Assert.Equal(1, Written(0xF4));
        }

        [Fact]
        public void HeaderWithoutAVersionOrTooShortIsAnInvalidTarget()
        {
            Assert.Equal(Status.InvalidTarget, Update(Encoding.ASCII.GetBytes("%Module\r\n"), true));
            Assert.Equal(0, Written(0xF0));

            Assert.Equal(Status.InvalidTarget, Update(new byte[] { 0x25, 0x0D }, true));
            Assert.Equal(0, Written(0xF0));
        }

        [Fact]
        public void UnansweredEraseFailsTheUpdate()
        {
            // Because 0xF0 is never answered, the update ends with FailedChipErase before any 0xF2
            // line is flashed.
            Assert.Equal(Status.FailedChipErase, Update(Encoding.ASCII.GetBytes("%Module,2.00\r\n"), false));
            Assert.Empty(FlashedLines);
        }
    }
}
