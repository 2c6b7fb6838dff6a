/*
 * Tests GGPDevice discovery against replies injected through Module. The device first asks which
 * groups exist, then reads each setting of an offered group one request at a time, with each reply
 * triggering the next request. From the flags and bitmaps it builds named groups, settings and
 * value options. The tests check that request order, the parsed settings, how writes are framed,
 * clearing on disconnect, that malformed or non-0xA0 frames are ignored, and that a value with no
 * matching option falls back to the current one.
 */
using System.Linq;
using GGP;
using Xunit;

namespace GALTALIX.Tests
{
    public class GgpDeviceTests : LinkTest
    {
        // Replies: A0, command high, command low, 0, flags, value, then the status/command bitmap.
        private static readonly byte[] CameraGroupAvailable = { 0xA0, 0x00, 0x01, 0, 0, 0, 0x80 };
        private static readonly byte[] VehicleGroupAvailable = { 0xA0, 0x00, 0x01, 0, 0, 0, 0x40 };
        // Blindspot: readable and writable, at 7; Double Tap Turn Signal (bits 8, 0) and Off (bits 15, 7).
        private static readonly byte[] BlindspotSetting = { 0xA0, 0x10, 0x00, 0, 0xC0, 7, 0x81, 0x81 };

        /// <summary>
        /// The GGP frames written since the mark; Arrti devices of earlier tests may still ping.
        /// </summary>
        private static byte[][] GgpWrittenSince(int mark)
        {
            return Module.WrittenSince(mark).Where(r => r[0] == 0xA0).ToArray();
        }

        /// <summary>
        /// A GGPDevice built, then the module plugged in and found.
        /// </summary>
        private static GGPDevice Connected()
        {
            // Built before the plug, so the device already exists when the connection is found.
            GGPDevice ggp = new GGPDevice();
            Module.Plug(true);
            return ggp;
        }

        [Fact]
        public void GgpFindsGroupsReadsSettingsOneByOneAndWritesOne()
        {
            int mark = Module.Mark();
            GGPDevice ggp = Connected();
            int updates = 0;
            ggp.AddDelegate(() => updates++);
            // Finding the module makes the device ask for the group list with 0xA0 0x00 0x01 0x01.
            Assert.True(Module.Wrote(mark, 0xA0, 0x00, 0x01, 0x01));

            mark = Module.Mark();
            Module.Reply(CameraGroupAvailable);
            // Bitmap 0x80 offers the camera group, so only its first setting, 0x10 0x00, is
            // requested. The next setting waits for this one's reply.
            Assert.True(Module.Wrote(mark, 0xA0, 0x10, 0x00, 0x01));
            Assert.False(Module.Wrote(mark, 0xA0, 0x10, 0x01, 0x01));

            mark = Module.Mark();
            Module.Reply(BlindspotSetting);
            Assert.True(Module.Wrote(mark, 0xA0, 0x10, 0x01, 0x01));

            // Front Camera: readable only, at Off, only Off reported.
            mark = Module.Mark();
            Module.Reply(0xA0, 0x10, 0x01, 0, 0x80, 0, 0x00, 0x80);
            // No GGP request follows the second setting's reply, so in this test the camera group
            // holds exactly these two settings.
            Assert.Empty(GgpWrittenSince(mark));

            GGPDevice.GGP_Available_Groups group = ggp.GetAvailableGroups().Single();
            Assert.Equal("Camera Settings", group.name);
            GGPDevice.GGP_Setting[] settings = ggp.GetSettings(group.key).ToArray();
            Assert.Equal(new[] { "Blindspot", "Front Camera" }, settings.Select(s => s.name));
            // Flags 0xC0 make Blindspot settable, while 0x80 leaves Front Camera read-only.
            Assert.Equal(new[] { true, false }, settings.Select(s => s.settable));
            Assert.Equal(new[] { 7, 0 }, settings.Select(s => s.currentValue));
            Assert.Equal(new[] { "Double Tap Turn Signal", "Off" }, settings[0].values.Select(v => v.name));
            Assert.Equal(new[] { 7, 0 }, settings[0].values.Select(v => v.key));
            Assert.Equal(new[] { "Off" }, settings[1].values.Select(v => v.name));

            mark = Module.Mark();
            ggp.SetSetting(group.key, settings[0].key, 0);
            // A write uses command byte 0x02, with the value in the byte after it, here 0 for Off.
            Assert.Equal(new byte[] { 0xA0, 0x10, 0x00, 0x02, 0x00, 0x00 }, GgpWrittenSince(mark).Single().Take(6));

            Assert.Equal(0, updates);
            Module.Pump(1200);
            // Neither the reads nor the write call the update delegate. It is called once only
            // after the dispatcher has been pumped for 1200 ms.
            Assert.Equal(1, updates);
        }

        [Fact]
        public void DisconnectEmptiesGroupsAndSettings()
        {
            GGPDevice ggp = Connected();
            Module.Reply(CameraGroupAvailable);
            Module.Reply(BlindspotSetting);
            Assert.Single(ggp.GetSettings(0));

            Module.Plug(false);

            // Unplugging clears both lists without any GGP frame arriving.
            Assert.Empty(ggp.GetAvailableGroups());
            Assert.Empty(ggp.GetSettings(0));
        }

        [Fact]
        public void AckAndFramesWithoutA0AdvanceNothing()
        {
            GGPDevice ggp = Connected();
            int mark = Module.Mark();

            // A first byte of 0xA1 is not taken as a GGP reply, so no group is added and no
            // request follows.
            Module.Reply(0xA1, 0x00, 0x01, 0, 0, 0, 0x80);
            Assert.Empty(ggp.GetAvailableGroups());
            Assert.Empty(GgpWrittenSince(mark));

            Module.Reply(CameraGroupAvailable);
            mark = Module.Mark();
            // A three-byte 0xA0 frame with an unknown command triggers no request.
            Module.Reply(0xA0, 0xFF, 0xFF);
            Assert.Empty(GgpWrittenSince(mark));
        }

        [Fact]
        public void SetSettingToAValueNoOptionHasSendsThePreviousValue()
        {
            GGPDevice ggp = Connected();
            Module.Reply(CameraGroupAvailable);
            Module.Reply(BlindspotSetting);
            int mark = Module.Mark();

            // Group key 0 and setting key 0 are the camera group and Blindspot, as the 0x10 0x00
            // frame shows. 99 matches neither option key 7 nor 0, so the current value 7 is sent
            // instead.
            ggp.SetSetting(0, 0, 99);

            Assert.True(Module.Wrote(mark, 0xA0, 0x10, 0x00, 0x02, 7));
        }

        [Fact]
        public void TiltMirrorsPassengerIsOfferedByItsOwnBit()
        {
            GGPDevice ggp = Connected();
            Module.Reply(VehicleGroupAvailable);

            // Tilt Mirrors in Reverse, readable, with only status bit 15 set.
            Module.Reply(0xA0, 0x40, 0x11, 0, 0x80, 4, 0x00, 0x80);

            int group = ggp.GetAvailableGroups().Single().key;
            GGPDevice.GGP_Setting tilt = ggp.GetSettings(group).Single(s => s.name == "Tilt Mirrors in Reverse");
            // Only status bit 15 is set, and that bit alone yields the Passenger option.
            Assert.Equal(new[] { "Passenger" }, tilt.values.Select(v => v.name));
        }
    }
}
