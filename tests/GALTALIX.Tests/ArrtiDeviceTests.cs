using System.Collections.Concurrent;
using System.Linq;
using Arrti;
using Xunit;
using Keys = Arrti.ArrtiDevice.IUOKeys;
using Mod = Arrti.ArrtiDevice.ArrtiModules;
using VsAction = Arrti.ArrtiDevice.VehicleSettingActionType;
using VsKey = Arrti.ArrtiDevice.VehicleSettingKey;

namespace GALTALIX.Tests
{
    public class ArrtiDeviceTests : LinkTest
    {
        private readonly ConcurrentQueue<Mod> Updates = new ConcurrentQueue<Mod>();

        /// <summary>
        /// An Arrti frame: AA 55 major minor length payload.
        /// </summary>
        private static byte[] Frame(byte major, byte minor, params byte[] payload)
        {
            return new byte[] { 0xAA, 0x55, major, minor, (byte)payload.Length }.Concat(payload).ToArray();
        }

        /// <summary>
        /// The frames written since the mark, each cut to its length.
        /// </summary>
        private static byte[][] FramesSince(int mark)
        {
            return Module.WrittenSince(mark).Select(r => r.Take(r[4] + 5).ToArray()).ToArray();
        }

        private static bool Wrote(int mark, byte major, byte minor, params byte[] payload)
        {
            return Module.Wrote(mark, Frame(major, minor, payload));
        }

        /// <summary>
        /// Plugs the module in and builds the device as MainWindow does; the module reports these
        /// modules in its configuration.
        /// </summary>
        private ArrtiDevice Connected(byte modules)
        {
            Module.Plug(true);
            ArrtiDevice arrti = new ArrtiDevice(mod => Updates.Enqueue(mod));
            Module.Reply(Frame(0x10, 0x08, modules));
            return arrti;
        }

        private static void SetSetting(ArrtiDevice arrti, int key, VsAction action, int setValue = 0)
        {
            ArrtiDevice.VehicleSettingsSetItem item;
            item.Key = key;
            item.action = action;
            item.setValue = setValue;
            arrti.SetValue(Mod.VehicleSettings, (int)VsKey.SetSetting, item);
        }

        /// <summary>
        /// The vehicle settings module with the protocol of this bit, its capability reply given.
        /// </summary>
        private ArrtiDevice VehicleSettings(byte protocolBit, byte major, params byte[] capabilities)
        {
            int mark = Module.Mark();
            ArrtiDevice arrti = Connected(0x04);
            Assert.True(Wrote(mark, 0x70, 0x01));
            Module.Reply(Frame(0x70, 0x02, protocolBit));
            Assert.True(Wrote(mark, major, 0xF0));
            Module.Reply(Frame(major, 0xF1, capabilities));
            return arrti;
        }

        private static ArrtiDevice.VehicleSettingsSubMenuItem SubMenuItem(ArrtiDevice arrti, int topMenu, string name)
        {
            return ((ArrtiDevice.VehicleSettingsSubMenuItem[])arrti.GetValue(Mod.VehicleSettings, (int)VsKey.GetSubMenu, topMenu)).Single(i => i.Name == name);
        }

        [Fact]
        public void MasterControlPingsIdentifiesAndCreatesModules()
        {
            Module.Plug(true);
            int mark = Module.Mark();
            ArrtiDevice arrti = new ArrtiDevice(mod => Updates.Enqueue(mod));
            Module.Until(() => Wrote(mark, 0x10, 0x03));

            byte[] identity = new byte[40];
            "Module".Select(c => (byte)c).ToArray().CopyTo(identity, 0);
            new byte[] { 1, 2, 3, 4, 5, 6, 3, 0 }.CopyTo(identity, 16);
            for (int i = 0; i < 16; i++)
            {
                identity[24 + i] = (byte)(0xA0 + i);
            }
            Module.Reply(Frame(0x10, 0x02, identity));
            Assert.Equal("Module", arrti.GetProductName());
            Assert.Equal("01.02.03", arrti.GetProductSoftwareVersion());
            Assert.Equal("04.05.06", arrti.GetArrtiVersion());
            Assert.Equal("03.00", arrti.GetHardwareVersion());
            Assert.Equal("A0A1A2A3A4A5A6A7A8A9AAABACADAEAF", arrti.GetSerialNumber());
            Assert.True(Wrote(mark, 0x10, 0x07));
            Assert.Contains(Mod.MasterControl, Updates);

            Module.Reply(Frame(0x10, 0x08, 0xA6));
            Assert.Equal(new[] { Mod.InterfaceUserOptions, Mod.VehicleSettings, Mod.Infotainment, Mod.HVAC }, arrti.GetAvailableConfigs());
            Assert.True(Wrote(mark, 0x90, 0x01));
            Assert.True(Wrote(mark, 0x70, 0x01));
            Assert.True(Wrote(mark, 0x40, 0xFE));
            Assert.True(Wrote(mark, 0x20, 0xFE));

            Module.Plug(false);
            Assert.Equal("", arrti.GetProductName());
            Assert.Equal("", arrti.GetProductSoftwareVersion());
            Assert.Equal("", arrti.GetHardwareVersion());
            Assert.Equal("", arrti.GetSerialNumber());
            Assert.Null(arrti.GetAvailableConfigs());
        }

        [Fact]
        public void InterfaceUserOptionsReadsAndWritesOptions()
        {
            ArrtiDevice arrti = Connected(0x02);
            int mark = Module.Mark();

            // Latched, pulsed, Pioneer and chime; fade and HVAC control.
            Module.Reply(Frame(0x90, 0x02, 0xC5, 0x03));
            foreach (byte request in new byte[] { 0x0A, 0x07, 0x0D, 0x04, 0x10, 0x13 })
            {
                Assert.True(Wrote(mark, 0x90, request));
            }
            Assert.True((bool)arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.PionnerPBLogicAvail));
            Assert.True((bool)arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.ChimeVolumeAvail));
            Assert.True((bool)arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.RealTimeFadeAvail));
            Assert.True((bool)arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.HvacControlAvail));
            Assert.Equal(new[] { ArrtiDevice.IUOProg12VOutModeValues.None, ArrtiDevice.IUOProg12VOutModeValues.Latched, ArrtiDevice.IUOProg12VOutModeValues.Pulsed },
                arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetAllAvailableProg12VOutModes));

            Module.Reply(Frame(0x90, 0x05, 2));
            Module.Reply(Frame(0x90, 0x0B, 25));
            Module.Reply(Frame(0x90, 0x08, 1));
            Module.Reply(Frame(0x90, 0x0E, 1));
            Module.Reply(Frame(0x90, 0x11, 1));
            Module.Reply(Frame(0x90, 0x14, 1));
            Assert.Equal(ArrtiDevice.IUOProg12VOutModeValues.Pulsed, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetProg12VOut));
            Assert.Equal(2.5, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetSwcPulseTime));
            Assert.Equal(true, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetPioneerPBMode));
            Assert.Equal(ArrtiDevice.IUOChimeVolumeValues.High, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetChimeVolume));
            Assert.Equal(true, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetRealTimeFade));
            Assert.Equal(true, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetHvacControl));

            // The values as the page passes them: a boxed enum, bools, a double, a bool?.
            mark = Module.Mark();
            arrti.SetValue(Mod.InterfaceUserOptions, (int)Keys.SetProg12VOut, ArrtiDevice.IUOProg12VOutModeValues.Latched);
            arrti.SetValue(Mod.InterfaceUserOptions, (int)Keys.SetPioneerPBMode, false);
            arrti.SetValue(Mod.InterfaceUserOptions, (int)Keys.SetSwcPulseTime, 1.5);
            arrti.SetValue(Mod.InterfaceUserOptions, (int)Keys.SetChimeVolume, ArrtiDevice.IUOChimeVolumeValues.Normal);
            arrti.SetValue(Mod.InterfaceUserOptions, (int)Keys.SetRealTimeFade, (bool?)true);
            arrti.SetValue(Mod.InterfaceUserOptions, (int)Keys.SetHvacControl, (bool?)false);
            Assert.Equal(new[] { Frame(0x90, 0x03, 1), Frame(0x90, 0x06, 0), Frame(0x90, 0x09, 15), Frame(0x90, 0x0C, 0), Frame(0x90, 0x0F, 1), Frame(0x90, 0x12, 0) }, FramesSince(mark));

            // Every 12 V output mode, Alpine footbrake among them, in the order of the enum.
            Module.Reply(Frame(0x90, 0x02, 0xFA, 0x00));
            Assert.Equal((ArrtiDevice.IUOProg12VOutModeValues[])System.Enum.GetValues(typeof(ArrtiDevice.IUOProg12VOutModeValues)),
                arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetAllAvailableProg12VOutModes));
        }

        [Fact]
        public void VehicleSettingsCh41ReadsAndWritesSettings()
        {
            // Language and the clock group; tilt mirrors; the trailer settings.
            int start = Module.Mark();
            ArrtiDevice arrti = VehicleSettings(0x20, 0x73, 0xA0, 0x10, 0, 0, 0, 0, 0, 0, 0x04, 0);
            Assert.True(Wrote(start, 0x73, 0x02));
            Assert.True(Wrote(start, 0x73, 0x98));

            Module.Reply(Frame(0x73, 0x03, 1));
            ArrtiDevice.VehicleSettingsTopMenuItem[] top = (ArrtiDevice.VehicleSettingsTopMenuItem[])arrti.GetValue(Mod.VehicleSettings, (int)VsKey.GetTopMenu);
            Assert.Equal(new[] { "Display", "Safety & Driving Assistance", "Trailer Settings" }, top.Select(t => t.Name));
            Assert.Equal("Spanish", SubMenuItem(arrti, top[0].Key, "Language").CurrentValueStr);
            Assert.Equal(new[] { "1", "2", "3", "4" }, SubMenuItem(arrti, top[2].Key, "Trailer Selection").StrValues);

            int mark = Module.Mark();
            SetSetting(arrti, SubMenuItem(arrti, top[0].Key, "Clock Hour").Key, VsAction.Increment);
            SetSetting(arrti, SubMenuItem(arrti, top[0].Key, "Clock Hour").Key, VsAction.Decrement);
            SetSetting(arrti, SubMenuItem(arrti, top[1].Key, "Tilt Side Mirrors in Reverse").Key, VsAction.Toggle);
            SetSetting(arrti, SubMenuItem(arrti, top[0].Key, "Language").Key, VsAction.SetValue, 2);
            Assert.Equal(new[] { Frame(0x73, 0x88, 1), Frame(0x73, 0x88, 0), Frame(0x73, 0x10, 1), Frame(0x73, 0x01, 2) }, FramesSince(mark));
        }

        [Fact]
        public void VehicleSettingsCh41SendsTheValueOfANumericListAndThePositionOfAStringList()
        {
            ArrtiDevice arrti = VehicleSettings(0x20, 0x73, 0, 0, 0, 0, 0, 0, 0, 0, 0x04, 0);
            int trailer = ((ArrtiDevice.VehicleSettingsTopMenuItem[])arrti.GetValue(Mod.VehicleSettings, (int)VsKey.GetTopMenu)).Single().Key;
            int mark = Module.Mark();

            // Positions in the page's lists: "4" and "1" of Trailer Selection, the last brake setting.
            SetSetting(arrti, SubMenuItem(arrti, trailer, "Trailer Selection").Key, VsAction.SetValue, 3);
            SetSetting(arrti, SubMenuItem(arrti, trailer, "Trailer Selection").Key, VsAction.SetValue, 0);
            SetSetting(arrti, SubMenuItem(arrti, trailer, "Trailer Brake Setting").Key, VsAction.SetValue, 3);
            Assert.Equal(new[] { Frame(0x73, 0x97, 4), Frame(0x73, 0x97, 1), Frame(0x73, 0x9A, 3) }, FramesSince(mark));
        }

        [Fact]
        public void VehicleSettingsBm21StepsThroughValueLists()
        {
            // Consumption and distance units.
            int start = Module.Mark();
            ArrtiDevice arrti = VehicleSettings(0x10, 0x74, 0, 0xC0, 0, 0, 0);
            Assert.True(Wrote(start, 0x74, 0x1A));
            Assert.True(Wrote(start, 0x74, 0x1D));

            Module.Reply(Frame(0x74, 0x1B, 3));
            ArrtiDevice.VehicleSettingsTopMenuItem[] top = (ArrtiDevice.VehicleSettingsTopMenuItem[])arrti.GetValue(Mod.VehicleSettings, (int)VsKey.GetTopMenu);
            Assert.Equal("Display", top.Single().Name);
            Assert.Equal("MPG US", SubMenuItem(arrti, top[0].Key, "Consumption Units").CurrentValueStr);

            int mark = Module.Mark();
            SetSetting(arrti, SubMenuItem(arrti, top[0].Key, "Consumption Units").Key, VsAction.Increment);
            SetSetting(arrti, SubMenuItem(arrti, top[0].Key, "Consumption Units").Key, VsAction.Decrement);
            SetSetting(arrti, SubMenuItem(arrti, top[0].Key, "Distance Units").Key, VsAction.Increment);
            Assert.Equal(new[] { Frame(0x74, 0x19, 2), Frame(0x74, 0x1C, 1) }, FramesSince(mark));
        }

        [Fact]
        public void VehicleSettingsTy11StepsThroughValuesAndToggles()
        {
            // Door lock, remote 2 press unlock and headlamp sensitivity.
            int start = Module.Mark();
            ArrtiDevice arrti = VehicleSettings(0x02, 0x77, 0xA2, 0);
            Assert.True(Wrote(start, 0x77, 0x02));
            Assert.True(Wrote(start, 0x77, 0x14));

            Module.Reply(Frame(0x77, 0x03, 2));
            Module.Reply(Frame(0x77, 0x15, 1));
            ArrtiDevice.VehicleSettingsTopMenuItem[] top = (ArrtiDevice.VehicleSettingsTopMenuItem[])arrti.GetValue(Mod.VehicleSettings, (int)VsKey.GetTopMenu);
            Assert.Equal("Shift From P", SubMenuItem(arrti, top.Single().Key, "Automatic Door Lock").CurrentValueStr);
            Assert.Equal("1", SubMenuItem(arrti, top.Single().Key, "Headlamp Sensitivity").CurrentValueStr);

            int mark = Module.Mark();
            SetSetting(arrti, SubMenuItem(arrti, top.Single().Key, "Automatic Door Lock").Key, VsAction.Increment);
            SetSetting(arrti, SubMenuItem(arrti, top.Single().Key, "Automatic Door Lock").Key, VsAction.Decrement);
            SetSetting(arrti, SubMenuItem(arrti, top.Single().Key, "Remote 2 Press Unlock").Key, VsAction.Toggle);
            SetSetting(arrti, SubMenuItem(arrti, top.Single().Key, "Headlamp Sensitivity").Key, VsAction.Increment);
            Assert.Equal(new[] { Frame(0x77, 0x01, 1), Frame(0x77, 0x07, 1), Frame(0x77, 0x13, 2) }, FramesSince(mark));
        }

        [Fact]
        public void VehicleSettingsTy11DecrementStopsANumberAtItsMin()
        {
            // Headlamp sensitivity, 1 to 5, at 2 and then at 1.
            ArrtiDevice arrti = VehicleSettings(0x02, 0x77, 0x02, 0);
            int display = ((ArrtiDevice.VehicleSettingsTopMenuItem[])arrti.GetValue(Mod.VehicleSettings, (int)VsKey.GetTopMenu)).Single().Key;
            int headlamp = SubMenuItem(arrti, display, "Headlamp Sensitivity").Key;
            Module.Reply(Frame(0x77, 0x15, 2));
            int mark = Module.Mark();

            SetSetting(arrti, headlamp, VsAction.Decrement);
            Module.Reply(Frame(0x77, 0x15, 1));
            SetSetting(arrti, headlamp, VsAction.Decrement);

            Assert.Equal(new[] { Frame(0x77, 0x13, 1) }, FramesSince(mark).Where(f => f[2] == 0x77));
        }

        [Fact]
        public void VehicleSettingsFd21StepsThroughValueLists()
        {
            int start = Module.Mark();
            ArrtiDevice arrti = VehicleSettings(0x04, 0x76, 0xC0);
            Assert.True(Wrote(start, 0x76, 0x02));
            Assert.True(Wrote(start, 0x76, 0x05));

            Module.Reply(Frame(0x76, 0x06, 1));
            ArrtiDevice.VehicleSettingsTopMenuItem[] top = (ArrtiDevice.VehicleSettingsTopMenuItem[])arrti.GetValue(Mod.VehicleSettings, (int)VsKey.GetTopMenu);
            Assert.Equal("Metric", SubMenuItem(arrti, top.Single().Key, "Units").CurrentValueStr);

            int mark = Module.Mark();
            SetSetting(arrti, SubMenuItem(arrti, top.Single().Key, "Units").Key, VsAction.Increment);
            SetSetting(arrti, SubMenuItem(arrti, top.Single().Key, "Units").Key, VsAction.Decrement);
            SetSetting(arrti, SubMenuItem(arrti, top.Single().Key, "Language").Key, VsAction.Increment);
            Assert.Equal(new[] { Frame(0x76, 0x04, 0), Frame(0x76, 0x01, 1) }, FramesSince(mark));
        }

        [Fact]
        public void HvacReadsCapabilitiesAndValuesAndWritesSettings()
        {
            int mark = Module.Mark();
            ArrtiDevice arrti = Connected(0x80);
            Assert.True(Wrote(mark, 0x20, 0xFE));

            // Dual zone with driver and passenger temperature and fan speed; AC; front fan max 7.
            byte[] capabilities = new byte[25];
            capabilities[0] = 0xD2;
            capabilities[1] = 0x40;
            capabilities[9] = 7;
            mark = Module.Mark();
            Module.Reply(Frame(0x20, 0xFF, capabilities));
            foreach (byte request in new byte[] { 0x05, 0x06, 0x0B, 0x11 })
            {
                Assert.True(Wrote(mark, 0x20, request));
            }
            Assert.False(Wrote(mark, 0x20, 0x14));
            Assert.Equal(7, arrti.GetValue(Mod.HVAC, (int)ArrtiDevice.HvacKeys.FrontFanSpeedMaxGet));

            Module.Reply(Frame(0x20, 0x07, 72));
            Module.Reply(Frame(0x20, 0x12, 1));
            Assert.Equal(72, arrti.GetValue(Mod.HVAC, (int)ArrtiDevice.HvacKeys.DriverTempGet));
            Assert.Equal(true, arrti.GetValue(Mod.HVAC, (int)ArrtiDevice.HvacKeys.AcModeGet));

            mark = Module.Mark();
            arrti.SetValue(Mod.HVAC, (int)ArrtiDevice.HvacKeys.DriverTempSet, 70);
            arrti.SetValue(Mod.HVAC, (int)ArrtiDevice.HvacKeys.AcModeToggle, null);
            Assert.Equal(new[] { Frame(0x20, 0x03, 70), Frame(0x20, 0x10) }, FramesSince(mark));
        }

        [Fact]
        public void InfotainmentRequestsValuesFromItsTimerAndWritesSettings()
        {
            int start = Module.Mark();
            ArrtiDevice arrti = Connected(0x20);
            Assert.True(Wrote(start, 0x40, 0xFE));

            // Amp gain and fade, surround mode; gain at most 30.
            byte[] capabilities = new byte[19];
            capabilities[2] = 0xA0;
            capabilities[6] = 30;
            capabilities[12] = 0x80;
            int mark = Module.Mark();
            Module.Reply(Frame(0x40, 0xFF, capabilities));
            Assert.False(Wrote(mark, 0x40, 0x16));
            Module.Until(() => Wrote(mark, 0x40, 0x16) && Wrote(mark, 0x40, 0x19) && Wrote(mark, 0x40, 0x13));
            Assert.Equal(30, arrti.GetValue(Mod.Infotainment, (int)ArrtiDevice.InfotainmentKeys.AmpMaxGain));

            Module.Reply(Frame(0x40, 0x17, 12));
            Module.Reply(Frame(0x40, 0x14, 3));
            Assert.Equal(12, arrti.GetValue(Mod.Infotainment, (int)ArrtiDevice.InfotainmentKeys.GetAmpGain));
            Assert.Equal(ArrtiDevice.InfotainmentSurroundModeValues.Driver, arrti.GetValue(Mod.Infotainment, (int)ArrtiDevice.InfotainmentKeys.GetSurrundMode));

            mark = Module.Mark();
            arrti.SetValue(Mod.Infotainment, (int)ArrtiDevice.InfotainmentKeys.SetAmpGain, 20);
            Assert.True(Wrote(mark, 0x40, 0x15, 20));
        }

        [Fact]
        public void FramesOfAnotherMajorOrWithoutSyncChangeNothing()
        {
            ArrtiDevice arrti = Connected(0x02);
            int updates = Updates.Count;

            Module.Reply(0xAB, 0x55, 0x90, 0x05, 0x01, 0x02);
            Module.Reply(0xAA, 0x55, 0x91, 0x05, 0x01, 0x02);

            Assert.Equal(ArrtiDevice.IUOProg12VOutModeValues.None, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetProg12VOut));
            Assert.Equal(updates, Updates.Count);
        }

        [Fact]
        public void ModuleFramesBeforeTheModuleExistsAreDropped()
        {
            Module.Plug(true);
            ArrtiDevice arrti = new ArrtiDevice(mod => Updates.Enqueue(mod));

            Module.Reply(Frame(0x90, 0x05, 2));
            Module.Reply(Frame(0x20, 0x07, 72));
            Assert.Null(arrti.GetValue(Mod.HVAC, (int)ArrtiDevice.HvacKeys.DriverTempGet));
            Assert.Empty(Updates);

            Module.Reply(Frame(0x10, 0x08, 0x02));
            Assert.Equal(ArrtiDevice.IUOProg12VOutModeValues.None, arrti.GetValue(Mod.InterfaceUserOptions, (int)Keys.GetProg12VOut));
        }
    }
}
