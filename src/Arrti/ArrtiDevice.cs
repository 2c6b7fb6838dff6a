using System;
using System.Collections.Generic;
using System.Linq;

namespace Arrti
{
    /// <summary>
    /// Represent the arrti device comm protocol, manages updates from lower levels
    /// </summary>
    public class ArrtiDevice
    {
        /// <summary>
        /// Delegate for update calls from the arrti comm. 
        /// </summary>
        /// <param name="mod"></param>
        public delegate void ArrtiUpdate(ArrtiModules mod);

        /// <summary>
        /// Supported Arrti modules
        /// </summary>
        public enum ArrtiModules
        {
            /// <summary>
            /// MasterControl is the member UiUpdate receives for connection changes and for master
            /// replies, since UsbUpdate starts with it and only changes it when a module case runs.
            /// </summary>
            MasterControl = 0,
            InterfaceUserOptions,
            Infotainment,
            HVAC,
            VehicleSettings,
            /// <summary>
            /// SWC, Diagnostics and DriverAssistance can be listed as available, but no handler
            /// class backs them, so GetValue returns null and SetValue does nothing for them, and
            /// their packets never trigger a UI call.
            /// </summary>
            SWC,
            Diagnostics,
            DriverAssistance
        }

        /// <summary>
        /// Available MODULE keys
        /// </summary>
        public Dictionary<ArrtiModules, string> ArrtiModulesDict = new Dictionary<ArrtiModules, string>
        {
            {ArrtiModules.MasterControl,"Master Control"},
            {ArrtiModules.InterfaceUserOptions,"Interface User Options"},
            {ArrtiModules.Infotainment,"Infotainment"},
            {ArrtiModules.HVAC,"HVAC"},
            {ArrtiModules.VehicleSettings,"Vehicle Settings"},
            {ArrtiModules.SWC,"SWC"},
            {ArrtiModules.Diagnostics,"Diagnostics"},
            {ArrtiModules.DriverAssistance,"Driver Assistance"}
        };

        /// <summary>
        /// Front fan direction modes
        /// </summary>
        public enum HvacFrontFanModes
        {
            /// <summary>
            /// FrontFanModeGet casts the cached reply byte to this enum, so a device byte above 4
            /// comes back as an unnamed enum value rather than failing. FrontFanModeSet sends the
            /// caller's int as the byte, so the member numbers here are what the device receives.
            /// </summary>
            Front = 0,
            FrontFloor,
            Floor,
            FloorDefrost,
            Defrost
        }

        /// <summary>
        /// Rear fan direction modes
        /// </summary>
        public enum HvacRearFanModes
        {
            /// <summary>
            /// RearFanModeGet casts the cached byte the same way: 0 is Floor, 1 FloorRoof, 2 Roof,
            /// and any larger byte comes back as an unnamed value. RearFanModeSet sends the
            /// caller's int unchanged as one byte.
            /// </summary>
            Floor = 0,
            FloorRoof,
            Roof
        }

        /// <summary>
        /// Get and set keys for the HVAC module
        /// </summary>
        public enum HvacKeys
        {
            /// <summary>
            /// Callers pass these as int through ArrtiDevice.GetValue and SetValue, which cast them
            /// back to this enum; inserting or reordering members shifts every later number callers
            /// depend on. A Get key given to SetValue, or a Set key given to GetValue, matches no
            /// case and does nothing or returns null.
            /// </summary>
            DriverTempInc = 0,
            DriverTempDec,
            PassengerTempInc,
            PassengerTempDec,
            /// <summary>
            /// Set keys take a boxed int value that is truncated to one byte before sending; Inc,
            /// Dec and Toggle keys ignore the value argument entirely.
            /// </summary>
            DriverTempSet,
            PassengerTempSet,
            DriverTempGet,
            PassengerTempGet,
            FrontFanSpeedInc,
            FrontFanSpeedDec,
            FrontFanSpeedSet,
            FrontFanSpeedGet,
            /// <summary>
            /// FrontFanModeGet returns an HvacFrontFanModes value, not an int, and the bool state
            /// keys return bool, so callers must unbox the exact type each key produces.
            /// </summary>
            FrontFanModeGet,
            FrontFanModeSet,
            AcModeGet,
            AcModeToggle,
            MaxAcModeGet,
            MaxAcModeToggle,
            RecircModeGet,
            RecircModeToggle,
            FrontAutoModeGet,
            FrontAutoModeToggle,
            FrontDefrostModeGet,
            FrontDefrostModeToggle,
            RearDefrostModeGet,
            RearDefrostModeToggle,
            FrontClimatePowerGet,
            FrontClimatePowerToggle,
            SyncTempModeGet,
            SyncTempModeToggle,
            DriverHeatedSeatModeGet,
            DriverHeatedSeatModeInc,
            PassengerHeatedSeatModeGet,
            PassengerHeatedSeatModeInc,
            DriverCooledSeatModeGet,
            DriverCooledSeatModeInc,
            PassengerCooledSeatModeGet,
            PassengerCooledSeatModeInc,
            RearClimateLockModeGet,
            RearClimateLockModeToggle,
            RearClimatePowerGet,
            RearClimatePowerToggle,
            RearTempInc,
            RearTempDec,
            RearTempSet,
            RearTempGet,
            RearFanSpeedInc,
            RearFanSpeedDec,
            RearFanSpeedSet,
            RearFanSpeedGet,
            RearFanModeGet,
            RearFanModeSet,
            RearAutoModeGet,
            RearAutoModeToggle,
            ExternalTempGet,
            HeatedWheelModeGet,
            HeatedWheelModeToggle,
            /// <summary>
            /// Keys from here on answer from the feature bitmap and limits decoded from the 0xFF
            /// feature reply; before that reply arrives every flag reads false and every limit 0.
            /// </summary>
            DualZoneAvail,
            DriverTempReqAvail,
            DriverTempSetAvail,
            PassengerTempReqAvail,
            PassengerTempSetAvail,
            FrontTempIncrementAvail,
            FrontFanSpeedReqAvail,
            FrontFanSpeedSetAvail,
            FrontFanSpeedIncAvail,
            FrontAcReqAvail,
            FrontAcToggleAvail,
            FrontMaxAcReqAvail,
            FrontMaxAcToggleAvail,
            FrontAutoClimateReqAvail,
            FrontAutoClimateToggleAvail,
            FrontRecircReqAvail,
            FrontRecircToggleAvail,
            FrontHvacPowerReqAvail,
            FrontHvacPowerToggleAvail,
            FrontDefrostReqAvail,
            FrontDefrostToggleAvail,
            RearDefrostReqAvail,
            RearDefrostToggleAvail,
            SyncTempReqAvail,
            SyncTempToggleAvail,
            ExternalTempAvail,
            FrontFanModeReqAvail,
            FrontFanModeSetAvail,
            FrontFanDirectionFrontAvail,
            FrontFanDirectionFrontFloorAvail,
            FrontFanDirectionFloorAvail,
            FrontFanDirectionFloorDefrostAvail,
            FrontFanDirectionDefrostAvail,
            /// <summary>
            /// Max and min keys return the limit bytes from the feature reply widened to int; they
            /// stay 0 until that reply has been decoded.
            /// </summary>
            FrontFanSpeedMaxGet,
            FrontFanSpeedMinGet,
            FrontTempMaxGet,
            FrontTempMinGet,
            DriverHeatedSeatReqAvail,
            DriverHeatedSeatIncAvail,
            PassengerHeatedSeatReqAvail,
            PassengerHeatedSeatIncAvail,
            DriverCooledSeatReqAvail,
            DriverCooledSeatIncAvail,
            PassengerCooledSeatReqAvail,
            PassengerCooledSeatIncAvail,
            /// <summary>
            /// HeatedSeatMaxGet and CooledSeatMaxGet return the two nibbles of one reply byte, so
            /// each lies between 0 and 15.
            /// </summary>
            HeatedSeatMaxGet,
            CooledSeatMaxGet,
            RearHvacAvail,
            RearTempReqAvail,
            RearTempSetAvail,
            RearTempIncAvail,
            RearFanSpeedReqAvail,
            RearFanSpeedSetAvail,
            RearFanSpeedIncAvail,
            RearLockUnlockReqAvail,
            RearLockUnlockToggleAvail,
            RearPowerReqAvail,
            RearPowerToggleAvail,
            RearFanModeReqAvail,
            RearFanModeSetAvail,
            HeatedWheelReqAvail,
            HeatedWheelToggleAvail,
            RearFanDirectionFloorAvail,
            RearFanDirectionFloorRoofAvail,
            RearFanDirectionRoofAvail,
            RearAutoClimateReqAvail,
            RearAutoClimateSetAvail,
            RearFanSpeedMaxGet,
            RearFanSpeedMinGet,
            RearTempMaxGet,
            RearTempMinGet
        }

        /// <summary>
        /// Get and set keys for the infotainment module
        /// </summary>
        public enum InfotainmentKeys
        {
            /// <summary>
            /// GetSurrundMode returns an InfotainmentSurroundModeValues value while the amp Get
            /// keys return int; Set keys expect a boxed int that is sent as one byte.
            /// </summary>
            GetSurrundMode = 0,
            SetSurroundMode,
            GetAmpGain,
            SetAmpGain,
            GetAmpFade,
            SetAmpFade,
            GetAmpBalance,
            SetAmpBalance,
            GetAmpTreble,
            SetAmpTreble,
            GetAmpMid,
            SetAmpMid,
            GetAmpBass,
            SetAmpBass,
            /// <summary>
            /// Availability keys come from the 0xFF feature reply and stay false until it has been
            /// decoded.
            /// </summary>
            AmpGainReqAvail,
            AmpGainSetAvail,
            AmpFadeReqAvail,
            AmpFadeSetAvail,
            AmpBalReqAvail,
            AmpBalSetAvail,
            AmpTrebleReqAvail,
            AmpTrebleSetAvail,
            AmpMidReqAvail,
            AmpMidSetAvail,
            AmpBassReqAvail,
            AmpBassSetAvail,
            /// <summary>
            /// The AmpMax keys return maxima that Rx stores only when the matching request or set
            /// flag is on; for other controls they stay 0, or keep a value from an earlier feature
            /// reply.
            /// </summary>
            AmpMaxGain,
            AmpMaxFade,
            AmpMaxBalance,
            AmpMaxTreble,
            AmpMaxMid,
            AmpMaxBass,
            SurroundModeReqAvail,
            SurroundModeSetAvail,
            SurroundModeOnOffAvail,
            SurroundModeDriverAvail,
            SurroundModePassengerAvail,
            SurroundModeRearAvail,
            SurroundModeAllAvail
        }

        /// <summary>
        /// Possible surround mode values
        /// </summary>
        public enum InfotainmentSurroundModeValues
        {
            /// <summary>
            /// GetSurrundMode casts the cached byte to this enum and SetSurroundMode sends the
            /// caller's int as one byte, so these member numbers are the device's values.
            /// </summary>
            Off = 0,
            On,
            All,
            Driver,
            Passenger,
            Rear
        }

        /// <summary>
        /// Get and set keys for the interface user options module
        /// </summary>
        public enum IUOKeys
        {
            /// <summary>
            /// Get keys return different types: GetProg12VOut an IUOProg12VOutModeValues,
            /// GetPioneerPBMode a bool, GetSwcPulseTime a double in seconds, GetChimeVolume an
            /// IUOChimeVolumeValues, and the fade and HVAC control keys bools.
            /// </summary>
            GetProg12VOut = 0,
            /// <summary>
            /// SetProg12VOut and SetChimeVolume expect a boxed int, SetPioneerPBMode,
            /// SetRealTimeFade and SetHvacControl a bool, and SetSwcPulseTime a double; a different
            /// boxed type fails the unboxing inside SetValue's try block and nothing is sent.
            /// </summary>
            SetProg12VOut,
            GetPioneerPBMode,
            SetPioneerPBMode,
            GetSwcPulseTime,
            SetSwcPulseTime,
            GetChimeVolume,
            SetChimeVolume,
            GetRealTimeFade,
            SetRealTimeFade,
            GetHvacControl,
            SetHvacControl,
            /// <summary>
            /// Availability keys read flags from the feature reply; each reply clears them all
            /// before applying its bits, so a feature the device stops reporting reads false
            /// afterwards.
            /// </summary>
            Prog12VOutLatchedOutputAvail,
            Prog12VOutPulsedOutputAvail,
            Prog12VOutFootBrakeOutputAvail,
            Prog12VOutDoorOutputAvail,
            Prog12VOutAlpineFootBrakeAvail,
            PionnerPBLogicAvail,
            Prog12VOutTrunkOutputAvail,
            ChimeVolumeAvail,
            RealTimeFadeAvail,
            HvacControlAvail,
            /// <summary>
            /// GetAllAvailableProg12VOutModes returns an array rather than a flag: None followed by
            /// every mode whose availability flag is set.
            /// </summary>
            GetAllAvailableProg12VOutModes
        }

        /// <summary>
        /// Enum of the 12v modes
        /// </summary>
        public enum IUOProg12VOutModeValues
        {
            /// <summary>
            /// GetProg12VOut casts the cached byte to this enum, and GetAllAvailableProg12VOutModes
            /// lists available modes in this member order after None.
            /// </summary>
            None = 0,
            Latched,
            Pulsed,
            Footbrake,
            Door,
            Alpine,
            Trunk,
        }

        /// <summary>
        /// Enum of the Chime volume levels
        /// </summary>
        public enum IUOChimeVolumeValues
        {
            /// <summary>
            /// GetChimeVolume casts the cached byte; a byte above 1 comes back as an unnamed value.
            /// </summary>
            Normal = 0,
            High
        }

        /// <summary>
        /// Actions that can be applied to a vehicle setting
        /// </summary>
        public enum VehicleSettingActionType
        {
            /// <summary>
            /// Each protocol's SendNewValue acts only where the action fits the setting's
            /// VehicleSettingSettingType; Toggle on an IncrementDecrement setting, for example,
            /// sends nothing. SetValue is acted on only by the CH41 handler.
            /// </summary>
            Increment = 0,
            Decrement,
            Toggle,
            SetValue
        }

        /// <summary>
        /// Get and set keys for the vehicle settings module
        /// </summary>
        public enum VehicleSettingKey
        {
            /// <summary>
            /// GetTopMenu and GetSubMenu are read keys and SetSetting is the only write key; which
            /// protocol handler answers is chosen by the reported protocol, not by this key.
            /// </summary>
            GetTopMenu = 0,
            GetSubMenu,
            SetSetting
        }

        /// <summary>
        /// How a vehicle setting is changed
        /// </summary>
        public enum VehicleSettingSettingType
        {
            /// <summary>
            /// Decides how a setting can be changed and, through the Setting constructors, how it
            /// is shown: a setting built with a value list shows its strings for every type except
            /// Toggle.
            /// </summary>
            IncrementDecrement = 0,
            IncrementOnly,
            SetValue,
            Toggle,
            PopUp
        }

        /// <summary>
        /// Vehicle setting protocols reported by the device
        /// </summary>
        public enum VehicleSettingType
        {
            /// <summary>
            /// ParseGenericVsRx picks one of these from the protocol reply. VsType starts as GM51,
            /// the zero value, which has no handler, so vehicle settings return null and ignore
            /// writes until a reply names a handled protocol.
            /// </summary>
            GM51 = 0,
            GM41,
            CH41,
            BM21,
            BM11,
            FD21,
            TY11
        }

        /// <summary>
        /// Passed with a SetSetting call to change a vehicle setting
        /// </summary>
        public struct VehicleSettingsSetItem
        {
            /// <summary>
            /// Key is the protocol's item key, a member of the CH41, BM21, TY11 or FD21 item enum,
            /// not a position in a menu list.
            /// </summary>
            public int Key;
            /// <summary>
            /// The action must fit the setting's type, or the handler sends nothing.
            /// </summary>
            public VehicleSettingActionType action;
            /// <summary>
            /// Read only by the CH41 handler with the SetValue action, as the position in the sub
            /// menu's StrValues list.
            /// </summary>
            public int setValue;
        }

        /// <summary>
        /// One entry of a vehicle settings sub menu
        /// </summary>
        public struct VehicleSettingsSubMenuItem
        {
            /// <summary>
            /// Key is the setting's item key, the value to put back into VehicleSettingsSetItem.Key
            /// when changing it.
            /// </summary>
            public int Key;
            public string Name;
            /// <summary>
            /// For list settings this is the current list string; for toggles and numeric settings
            /// it is the number as decimal text.
            /// </summary>
            public string CurrentValueStr;
            /// <summary>
            /// Only the CH41 handler fills StrValues; the other protocols leave it null.
            /// </summary>
            public string[] StrValues;
            /// <summary>
            /// Raw byte from the last value reply; for list settings it is the index into
            /// StrValues.
            /// </summary>
            public int CurrentValue;
            public VehicleSettingSettingType Type;
        }

        /// <summary>
        /// One entry of the vehicle settings top menu
        /// </summary>
        public struct VehicleSettingsTopMenuItem
        {
            /// <summary>
            /// Key is the menu enum value to pass back as the arg of a GetSubMenu call.
            /// </summary>
            public int Key;
            public string Name;
        }

        /// <summary>
        /// Reference to the master control module class
        /// </summary>
        private ArrtiMasterControl MasterControl;

        /// <summary>
        /// Delegate for update calls to the parent UI
        /// </summary>
        private ArrtiUpdate UiUpdate;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="update"></param>
        public ArrtiDevice(ArrtiUpdate update)
        {
            // UiUpdate starts null, so += just stores the caller's delegate; passing null leaves
            // it null and no UI calls are ever made.
            UiUpdate += update;

            // Delegates are immutable, so the master control receives the delegate as it is at
            // this moment; a later change to this field would not reach it.
            MasterControl = new ArrtiMasterControl(UiUpdate);
        }

        /// <summary>
        /// **NOT CURRENTLY WORKING**
        /// This method should return the major firmware version of the arrti
        /// </summary>
        public void GetVersion()
        {

        }

        /// <summary>
        /// Return a list of available modules
        /// </summary>
        /// <returns></returns>
        public ArrtiModules[] GetAvailableConfigs()
        {
            //made sure the device has been connected
            if (MasterControl != null && USB.UsbComm.IsConnected())
            {
                // Null until the master has decoded a module configuration reply, even while
                // connected.
                return MasterControl.GetAvailableModules();
            }
            // Null also when not connected, so callers must check for null before iterating.
            return null;
        }

        /// <summary>
        /// Get a return value from a chosen arrti module
        /// </summary>
        /// <param name="module">Specifies which module</param>
        /// <param name="key">Specifies whichget key in that module class's enum</param>
        /// <returns></returns>
        public object GetValue(ArrtiModules module, int key)
        {
            // Forwards with a null arg; the int key is cast to the module's key enum further down,
            // so it must be a member number of that enum or the result is null.
            return MasterControl.GetValue(module, key, null);
        }

        /// <summary>
        /// Used to pass additional data to a get value call
        /// </summary>
        /// <param name="module"> specifies which module </param>
        /// <param name="key">Specifies which get key in that module class's enum</param>
        /// <param name="arg"></param>
        /// <returns></returns>
        public object GetValue(ArrtiModules module, int key, object arg)
        {
            // arg is used only by the vehicle settings handlers, as the top menu key for
            // GetSubMenu; the HVAC, infotainment and interface user options handlers ignore it.
            return MasterControl.GetValue(module, key, arg);
        }

        /// <summary>
        /// Set a number or non value to an arrti module
        /// </summary>
        /// <param name="module">specifies which module</param>
        /// <param name="key">Specifies which set key in the module class's enum</param>
        /// <param name="value">Specifies what value you are sending to the module</param>
        public void SetValue(ArrtiModules module, int key, object value)
        {
            // Sends a command or, for MasterControl with key 1, restarts the ping timer. Nothing
            // is cached on the way out, so a new value shows in GetValue only once the device
            // sends a reply that Rx decodes.
            MasterControl.SetValue(module, key, value);
        }

        /// <summary>
        /// Returns the product name of the arrti device
        /// </summary>
        /// <returns></returns>
        public string GetProductName()
        {
            // Null before the first identity reply and empty after a disconnect, so callers should
            // treat both as unknown.
            return MasterControl.GetProductName();
        }

        /// <summary>
        /// Gets the product firmware version
        /// </summary>
        /// <returns></returns>
        public string GetProductSoftwareVersion()
        {
            // Three bytes taken from the identity reply, or null before it and after a disconnect.
            byte[] version = MasterControl.GetProductSoftwareVersion();
            if (version != null)
            {
                // Each byte prints as at least two decimal digits: bytes 1, 4 and 12 give
                // "01.04.12", while a byte of 123 prints all three digits.
                return String.Format("{0:D2}.{1:D2}.{2:D2}", version[0], version[1], version[2]);
            }
            else
            {
                // Callers get an empty string, not null, when no identity is known.
                return "";
            }
        }

        /// <summary>
        /// Gets the arrti firmware version
        /// </summary>
        /// <returns></returns>
        public string GetArrtiVersion()
        {
            // Same rule as the product version, but from identity bytes 24 to 26.
            byte[] version = MasterControl.GetArrtiVersion();
            if (version != null)
            {
                // Bytes 2, 0 and 7 format as "02.00.07".
                return String.Format("{0:D2}.{1:D2}.{2:D2}", version[0], version[1], version[2]);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the hardware version of the arrti device
        /// </summary>
        /// <returns></returns>
        public string GetHardwareVersion()
        {
            // Only two bytes exist for hardware, so indexes 0 and 1 are the whole array.
            byte[] version = MasterControl.GetHardwareVersion();
            if (version != null)
            {
                // Bytes 3 and 1 give "03.01".
                return String.Format("{0:D2}.{1:D2}", version[0], version[1]);
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// Returns the arrti devices serial Number
        /// </summary>
        /// <returns></returns>
        public string GetSerialNumber()
        {
            // 32 hex digits built from the identity reply, or empty before it and after a
            // disconnect; never null, since the field starts empty.
            return MasterControl.GetSerialNumber();
        }

        /// <summary>
        /// Returns if the arrti device is connected
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // Reports the USB link state only, not whether the identity or configuration replies
            // have arrived.
            return MasterControl.IsConnected();
        }

        /// <summary>
        /// Represent the Arrti master control module
        /// </summary>
        class ArrtiMasterControl : Base.ArrtiBase
        {
            /// <summary>
            /// Reference module classes for supported modules
            /// </summary>
            private struct ArrtiModulesObj
            {
                /// <summary>
                /// Each field stays null until the module configuration reply sets its bit.
                /// GetValue, SetValue and UsbUpdate check for null, so packets and calls for absent
                /// modules are dropped silently.
                /// </summary>
                public ArrtiInfotainment Infotainment;
                public ArrtiHvac Hvac;
                public ArrtiVehicleSettings VehicleSettings;
                public ArrtiInterfaceUserOptions InterfaceUserOptions;
            }

            /// <summary>
            /// Delegate for update calls to the parent
            /// </summary>
            private ArrtiDevice.ArrtiUpdate UiUpdate = null;

            /// <summary>
            /// Timer to handle pinging the arrti device
            /// </summary>
            private System.Windows.Threading.DispatcherTimer PingTimer;

            /// <summary>
            /// Array that holds the modules that are connected to the device
            /// </summary>
            private ArrtiModules[] AvailableModules;

            /// <summary>
            /// Holds the instances of the module classes that are connected to the device
            /// </summary>
            private ArrtiModulesObj Modules;

            /// <summary>
            /// Set to 1 by the identity reply and then to the status byte of each master module
            /// reply; UsbUpdate resets it to 0 on disconnect. The only reader is the change test in
            /// Rx.
            /// </summary>
            private byte ArrtiStatus;
            /// <summary>
            /// ProductName starts null and becomes empty on disconnect; each identity reply
            /// rebuilds it.
            /// </summary>
            private string ProductName;
            private byte[] ProductSoftwareVersion;
            private byte[] ArrtiVersion;
            /// <summary>
            /// SerialNumber starts empty, unlike ProductName, so GetSerialNumber never returns
            /// null.
            /// </summary>
            private string SerialNumber = "";
            private byte[] HardwareVersion;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="update">Delegate for updates to SELRODEX UI</param>
            public ArrtiMasterControl(ArrtiDevice.ArrtiUpdate update)
            {
                // AvailableModules stays null until a module configuration reply arrives, and
                // GetAvailableModules hands out that null.
                AvailableModules = null;
                UiUpdate = update;
                // The UsbComm created here is not kept in a field; UsbUpdate is given to it as the
                // handler for connection-state and data packets.
                new USB.UsbComm(UsbUpdate);

                // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it,
                // so the pings run on that thread.
                PingTimer = new System.Windows.Threading.DispatcherTimer();
                // Pings repeat every 750 ms for as long as the timer runs; Rx stops it when the
                // identity reply arrives.
                PingTimer.Interval = TimeSpan.FromMilliseconds(750);
                PingTimer.Tick += (s, ev) =>
                {
                    // Sends major 16 (0x10, the master control major that UsbUpdate routes to Rx)
                    // with minor 3 and no payload.
                    Send(16, 3, null, 0);
                };
                // If the device is not connected yet, the timer waits for a Connection_State
                // packet with a non-zero first byte, which starts it in UsbUpdate.
                if (USB.UsbComm.IsConnected())
                {
                    PingTimer.Start();
                }
            }

            /// <summary>
            /// Returns an array of the available and connected modules
            /// </summary>
            /// <returns></returns>
            public ArrtiModules[] GetAvailableModules()
            {
                // Returns the array itself; each new configuration reply replaces it with a new
                // array rather than changing the old one.
                return AvailableModules;
            }

            /// <summary>
            /// Handles updates from the USB module
            /// </summary>
            /// <param name="type">Update type</param>
            /// <param name="inData">Data from usb module</param>
            private void UsbUpdate(byte type, byte[] inData)
            {
                // Stays false for connection packets, which notify the UI unconditionally, and for
                // data packets whose handler is missing or reports no change.
                bool update = false;     //flag to tell if an update happened
                // Stays MasterControl for connection changes and master replies; the module cases
                // overwrite it.
                ArrtiModules module = ArrtiModules.MasterControl;

                //disconnect
                if (type == (byte)USB.Usb_Packets.Connection_State)
                {
                    // A non-zero first byte means connected, and pinging starts until the next
                    // identity reply stops it.
                    if (inData[0] > 0)
                    {
                        PingTimer.Start();
                    }
                    else
                    {
                        // Only identity data is cleared; AvailableModules and the module handler
                        // instances keep their values until a new configuration reply replaces
                        // them.
                        ArrtiStatus = 0;
                        ProductSoftwareVersion = null;
                        ProductName = "";
                        ArrtiVersion = null;
                        SerialNumber = "";
                        HardwareVersion = null;
                    }

                    // The UI hears about every connection packet, connected or not, always with
                    // MasterControl as the module.
                    if (UiUpdate != null)
                    {
                        UiUpdate(module);
                    }
                }
                //rx
                else if (type == (byte)USB.UsbComm.UsbMsgType.DAT)
                {
                    // Packets without the 0xAA 0x55 header are ignored with no UI call; every
                    // handler reads the major command at index 2, the minor at index 3 and payload
                    // from index 5.
                    if (inData[0] == 0xAA && inData[1] == 0x55)
                    {
                        // The major byte selects the handler; a byte with no case leaves update
                        // false, so the packet is dropped with no UI call.
                        switch (inData[2])
                        {
                            //** MASTER CONTROL **
                            case 0x10:
                                module = ArrtiModules.MasterControl;
                                // Master replies go to this class's own Rx, which has no try
                                // block, so a packet too short for the identity layout throws out
                                // of UsbUpdate.
                                update = Rx(inData);
                                break;
                            // ** HVAC **
                            case ArrtiHvac.MAJOR_CMD:
                                // An HVAC packet that arrives before a configuration reply has
                                // created the handler is dropped.
                                if (Modules.Hvac != null)
                                {
                                    module = ArrtiModules.HVAC;
                                    update = Modules.Hvac.Rx(inData);
                                }
                                break;
                            // ** DRIVER ASSIST **
                            case 0x30:
                                // Driver assistance, SWC and diagnostics packets are only
                                // labelled: update stays false, so no UI call follows.
                                module = ArrtiModules.DriverAssistance;
                                break;
                            // ** INFO **
                            case ArrtiInfotainment.MAJOR_CMD:
                                if (Modules.Infotainment != null)
                                {
                                    module = ArrtiModules.Infotainment;
                                    update = Modules.Infotainment.Rx(inData);
                                }
                                break;
                            // ** SWC **
                            case 0x50:
                                module = ArrtiModules.SWC;
                                break;
                            // ** DIAGNOSTICS **
                            case 0x60:
                                module = ArrtiModules.Diagnostics;
                                break;
                            // ** VEHICLE SETTINGS **
                            case 0x70:
                            // The eleven majors 0x70 to 0x7A all go to the vehicle settings
                            // handler, which switches on the same byte again to reach the protocol
                            // handler.
                            case 0x71:
                            case 0x72:
                            case 0x73:
                            case 0x74:
                            case 0x75:
                            case 0x76:
                            case 0x77:
                            case 0x78:
                            case 0x79:
                            case 0x7A:
                                if (Modules.VehicleSettings != null)
                                {
                                    module = ArrtiModules.VehicleSettings;
                                    update = Modules.VehicleSettings.Rx(inData);
                                }
                                break;
                            // ** INTERFACE USER OPTIONS
                            case ArrtiInterfaceUserOptions.MAJOR_CMD:
                                if (Modules.InterfaceUserOptions != null)
                                {
                                    module = ArrtiModules.InterfaceUserOptions;
                                    update = Modules.InterfaceUserOptions.Rx(inData);
                                }
                                break;
                        }
                        // The UI is told only when the chosen handler returned true, with the
                        // module that case set.
                        if ((UiUpdate != null) && (update))
                        {
                            UiUpdate(module);
                        }
                    }
                }
            }

            /// <summary>
            /// Handles rx data from the Arrti device
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public bool Rx(byte[] data)
            {
                // Starts true, so every handled minor notifies the UI unless its case clears the
                // flag; the default case clears it for unknown minors.
                bool update = true; //flag to tell if a update happened
                //get the minor command
                byte min = data[3];
                // Minors handled: 0x04 acknowledgement, 0x02 identity, 0x06 master status, 0x08
                // module configuration and 0x0A ping.
                switch (min)
                {
                    //ACK
                    case 0x04:
                        // An acknowledgement changes no state and does not reach the UI.
                        update = false;
                        break;
                    //Identity Reply
                    case 0x02:
                        // Identity has arrived, so the repeating ping stops.
                        PingTimer.Stop();
                        //turn the status of the device ON
                        ArrtiStatus = 1;
                        // Rebuilt from empty so a shorter name does not keep characters from the
                        // previous one.
                        ProductName = "";
                        //create a string that is the product name
                        for (int i = 0; i < 16; i++)
                        {
                            // Only printable ASCII from 32 to 126 is kept, so padding such as zero
                            // bytes is dropped: 'A', 'B', 0, 0 gives "AB". The name can be shorter
                            // than 16 characters but never longer.
                            if (data[5 + i] >= 32 && data[5 + i] <= 126)
                            {
                                ProductName += Convert.ToChar(data[5 + i]);
                            }
                        }

                        //create the arrti, product and board version bytes
                        ProductSoftwareVersion = new byte[3];
                        // Fixed layout: bytes 5 to 20 name, 21 to 23 product software version, 24
                        // to 26 ARRTI version, 27 and 28 hardware version, and 29 to 44 serial,
                        // formatted below as 32 upper-case hex digits, two per byte, so 0x0A, 0xFF
                        // starts "0AFF". The packet must therefore hold at least 45 bytes.
                        ProductSoftwareVersion[0] = data[21];
                        ProductSoftwareVersion[1] = data[22];
                        ProductSoftwareVersion[2] = data[23];

                        ArrtiVersion = new byte[3];
                        ArrtiVersion[0] = data[24];
                        ArrtiVersion[1] = data[25];
                        ArrtiVersion[2] = data[26];

                        HardwareVersion = new byte[2];
                        HardwareVersion[0] = data[27];
                        HardwareVersion[1] = data[28];

                        //create the serial number string
                        SerialNumber = string.Format("{0:X02}{1:X02}{2:X02}{3:X02}{4:X02}{5:X02}{6:X02}{7:X02}{8:X02}{9:X02}{10:X02}{11:X02}{12:X02}{13:X02}{14:X02}{15:X02}",
                            data[29], data[30], data[31], data[32], data[33], data[34], data[35], data[36], data[37], data[38], data[39],
                            data[40], data[41], data[42], data[43], data[44]);

                        //write identity info to log file
                        Logging.LogFile.WriteToLog(string.Format("ARRTI: {0} V{1}.{2}.{3} R{4}.{5} SN {6}", ProductName,
                            ProductSoftwareVersion[0], ProductSoftwareVersion[1], ProductSoftwareVersion[2],
                            HardwareVersion[0], HardwareVersion[1], SerialNumber));
                        // The log prints version bytes without zero padding, unlike the getters,
                        // so 3 and 12 appear as "3.12" here and "03.12" from GetArrtiVersion.
                        Logging.LogFile.WriteToLog(string.Format("ARRTI: ARRTI Version {0}.{1}.{2}", ArrtiVersion[0], ArrtiVersion[1], ArrtiVersion[2]));

                        //request status after identity
                        PingTimer.Stop();
                        // Requests master status right after identity; master module replies are
                        // handled in case 0x06.
                        Send(0x10, 0x07, null, 0);
                        break;
                    //Master Module Reply
                    case 0x06:
                        //send ack
                        Send(0x10, 0x01, null, 0);
                        // Every master module reply is acknowledged, but the UI is told only when
                        // the status byte differs from the stored one: after identity sets 1, a
                        // reply of 1 causes no notification and a reply of 0 causes one.
                        if (ArrtiStatus == data[5])
                        {
                            update = false;
                        }
                        // Stored after the comparison so the next reply is compared with this one.
                        ArrtiStatus = data[5];
                        break;
                    //Module Configuration
                    case 0x08:
                        //create list of the available modules
                        System.Collections.Generic.List<ArrtiModules> tempModules = new System.Collections.Generic.List<ArrtiModules>();
                        //check each bit and add the module to the list. also create instances of the supported classes
                        if ((data[5] & 0x02) == 0x02)
                        {
                            // Each set bit creates a fresh handler whose constructor sends that
                            // module's own feature request at once; a repeated configuration reply
                            // therefore replaces the handler and discards its cached values.
                            Modules.InterfaceUserOptions = new ArrtiInterfaceUserOptions();
                            tempModules.Add(ArrtiModules.InterfaceUserOptions);
                            Logging.LogFile.WriteToLog("ARRTI: Interface User Options Available");
                        }
                        // A clear bit does not null an existing handler: the module drops out of
                        // AvailableModules, but GetValue, SetValue and UsbUpdate still reach the
                        // old handler.
                        if ((data[5] & 0x04) == 0x04)
                        {
                            Modules.VehicleSettings = new ArrtiVehicleSettings();
                            tempModules.Add(ArrtiModules.VehicleSettings);
                            Logging.LogFile.WriteToLog("ARRTI: Vehicle Settings Available");
                        }
                        if ((data[5] & 0x08) == 0x08)
                        {
                            // Diagnostics, SWC and driver assistance are listed as available but
                            // get no handler object.
                            tempModules.Add(ArrtiModules.Diagnostics);
                            Logging.LogFile.WriteToLog("ARRTI: Diagnostics Available");
                        }
                        if ((data[5] & 0x10) == 0x10)
                        {
                            tempModules.Add(ArrtiModules.SWC);
                            Logging.LogFile.WriteToLog("ARRTI: SWC Available");
                        }
                        if ((data[5] & 0x20) == 0x20)
                        {
                            Modules.Infotainment = new ArrtiInfotainment();
                            tempModules.Add(ArrtiModules.Infotainment);
                            Logging.LogFile.WriteToLog("ARRTI: Infotainment Available");
                        }
                        if ((data[5] & 0x40) == 0x40)
                        {
                            tempModules.Add(ArrtiModules.DriverAssistance);
                            Logging.LogFile.WriteToLog("ARRTI: Driver Assistance Available");
                        }
                        if ((data[5] & 0x80) == 0x80)
                        {
                            Modules.Hvac = new ArrtiHvac();
                            tempModules.Add(ArrtiModules.HVAC);
                            Logging.LogFile.WriteToLog("ARRTI: HVAC Available");
                        }
                        // The list follows the order of the bit tests, low bit first: 0xA2 (bits
                        // 0x80, 0x20, 0x02) gives Interface User Options, Infotainment, HVAC. Bit
                        // 0x01 is never tested, and MasterControl is never listed.
                        AvailableModules = tempModules.ToArray();
                        break;
                    //Ping
                    case 0x0A:
                        // A ping reply starts the timer again, so pings resume until the next
                        // identity reply stops them.
                        PingTimer.Start();
                        break;
                    default:
                        // Unknown minors are dropped without a UI call.
                        update = false;
                        break;
                }
                return update;
            }

            /// <summary>
            /// Handles get requests for the module classes
            /// </summary>
            /// <param name="module">Module key value for the modules UiUpdate enum</param>
            /// <param name="key">Actual key for the method</param>
            /// <param name="arg">Used when the key needs data as an arg for understanding what value to return</param>
            /// <returns></returns>
            public object GetValue(ArrtiModules module, int key, object arg)
            {
                // Null for modules without a handler yet, and for MasterControl, SWC, diagnostics
                // and driver assistance, which have no case.
                object val = null;
                switch (module)
                {
                    case ArrtiModules.Infotainment:
                        if (Modules.Infotainment != null)
                        {
                            // The int key is cast unchecked to the module's enum; a number outside
                            // it matches no case in the handler, which returns null.
                            val = Modules.Infotainment.GetValue((ArrtiDevice.InfotainmentKeys)key, arg);
                        }
                        break;
                    case ArrtiModules.HVAC:
                        if (Modules.Hvac != null)
                        {
                            val = Modules.Hvac.GetValue((ArrtiDevice.HvacKeys)key, arg);
                        }
                        break;
                    case ArrtiModules.VehicleSettings:
                        if (Modules.VehicleSettings != null)
                        {
                            val = Modules.VehicleSettings.GetValue((ArrtiDevice.VehicleSettingKey)key, arg);
                        }
                        break;
                    case ArrtiModules.InterfaceUserOptions:
                        if (Modules.InterfaceUserOptions != null)
                        {
                            val = Modules.InterfaceUserOptions.GetValue((ArrtiDevice.IUOKeys)key, arg);
                        }
                        break;
                }
                return val;
            }

            /// <summary>
            /// Hanles setting a value to the module classes
            /// </summary>
            /// <param name="module">Module key value from the UiUpdate enum</param>
            /// <param name="key">Key for the method to be called</param>
            /// <param name="value">Used to pass actual setting data. type object to pass any type</param>
            public void SetValue(ArrtiModules module, int key, object value)
            {
                // Writes for modules without a handler, and for SWC, diagnostics and driver
                // assistance, are dropped without any message.
                switch (module)
                {
                    case ArrtiModules.Infotainment:
                        if (Modules.Infotainment != null)
                        {
                            Modules.Infotainment.SetValue((ArrtiDevice.InfotainmentKeys)key, value);
                        }
                        break;
                    case ArrtiModules.HVAC:
                        if (Modules.Hvac != null)
                        {
                            Modules.Hvac.SetValue((ArrtiDevice.HvacKeys)key, value);
                        }
                        break;
                    case ArrtiModules.VehicleSettings:
                        if (Modules.VehicleSettings != null)
                        {
                            Modules.VehicleSettings.SetValue((ArrtiDevice.VehicleSettingKey)key, value);
                        }
                        break;
                    case ArrtiModules.InterfaceUserOptions:
                        if (Modules.InterfaceUserOptions != null)
                        {
                            Modules.InterfaceUserOptions.SetValue((ArrtiDevice.IUOKeys)key, value);
                        }
                        break;
                    // For MasterControl only key 1 does anything; every other key is ignored.
                    case ArrtiModules.MasterControl:
                        //restart pinging the device
                        if (key == 1)
                        {
                            // Restarting the timer resumes pings every 750 ms until Rx stops them
                            // on the next identity reply.
                            PingTimer.Start();
                        }
                        break;
                }
            }

            /// <summary>
            /// Return the product name string 
            /// </summary>
            /// <returns></returns>
            public string GetProductName()
            {
                return ProductName;
            }

            /// <summary>
            /// Return software version bytes
            /// </summary>
            /// <returns></returns>
            public byte[] GetProductSoftwareVersion()
            {
                // Returns the stored array itself, so a caller that writes into it changes what
                // later calls and GetProductSoftwareVersion see.
                return ProductSoftwareVersion;
            }

            /// <summary>
            /// Return arrti version bytes
            /// </summary>
            public byte[] GetArrtiVersion()
            {
                return ArrtiVersion;
            }

            /// <summary>
            /// Return hardware version bytes
            /// </summary>
            public byte[] GetHardwareVersion()
            {
                return HardwareVersion;
            }

            /// <summary>
            /// Return Serial NUmber string
            /// </summary>
            public string GetSerialNumber()
            {
                return SerialNumber;
            }

            /// <summary>
            /// Returns connection status
            /// </summary>
            public bool IsConnected()
            {
                // Asks the USB layer directly rather than tracking any state here.
                return USB.UsbComm.IsConnected();
            }

        }

        /// <summary>
        /// Represents the Arrti HVAC module
        /// </summary>
        class ArrtiHvac : Base.ArrtiBase
        {
            /// <summary>
            /// HVAC module major command
            /// </summary>
            public const byte MAJOR_CMD = 0x20;

            /// <summary>
            /// Structure to represent the get and set functions that are available
            /// </summary>
            public struct AvailableSettings
            {
                /// <summary>
                /// Each flag is one bit of the 0xFF feature reply; all stay false until that reply,
                /// and the Req flags decide which value requests Rx sends afterwards.
                /// </summary>
                public bool DualZone;
                public bool DriverTempReq;
                public bool DriverTempSet;
                public bool PassTempReq;
                public bool PassTempSet;
                public bool FrontTempInc;
                public bool FrontFanSpeedReq;
                public bool FrontFanSpeedSet;
                public bool FrontFanSpeedInc;
                public bool FrontAcReq;
                public bool FrontAcToggle;
                public bool FrontAcMaxReq;
                public bool FrontAcMaxToggle;
                public bool FrontAcAutoReq;
                public bool FrontAcAutoToggle;
                public bool FrontRecircReq;
                public bool FrontRecircToggle;
                public bool FrontHvacPowerReq;
                public bool FrontHvacPowerToggle;
                public bool FrontDefrostReq;
                public bool FrontDefrostToggle;
                public bool RearDefrostReq;
                public bool RearDefrostToggle;
                public bool SyncTempReq;
                public bool SyncTempToggle;
                public bool ExtTempReq;
                public bool FrontFanModeReq;
                public bool FrontFanModeSet;
                public bool FrontFanDirectionFront;
                public bool FrontFanDirectionFrontFloor;
                public bool FrontFanDirectionFloor;
                public bool FrontFanDirectionFloorDefrost;
                public bool FrontFanDirectionDefrost;
                public bool DriverHeatedSeatReq;
                public bool DriverHeatedSeatInc;
                public bool DriverCooledSeatReq;
                public bool DriverCooledSeatInc;
                public bool PassengerHeatedSeatReq;
                public bool PassengerHeatedSeatInc;
                public bool PassengerCooledSeatReq;
                public bool PassengerCooledSeatInc;
                /// <summary>
                /// RearHvac gates every rear value request in Rx: a rear Req flag alone sends
                /// nothing unless this flag is also set.
                /// </summary>
                public bool RearHvac;
                public bool RearTempReq;
                public bool RearTempSet;
                public bool RearTempInc;
                public bool RearFanSpeedReq;
                public bool RearFanSpeedSet;
                public bool RearFanSpeedInc;
                public bool RearLockUnlockReq;
                public bool RearLockUnlockToggle;
                public bool RearPowerStatusReq;
                public bool RearPowerStatusToggle;
                public bool RearFanModeReq;
                public bool RearFanModeSet;
                public bool HeatedWheelReq;
                public bool HeatedWheelToggle;
                public bool RearFanDirFloor;
                public bool RearFanDirFloorRoof;
                public bool RearFanDirRoof;
                public bool RearAutoClimateReq;
                public bool RearAutoClimateSet;
            }

            /// <summary>
            /// Reference to the structure
            /// </summary>
            private AvailableSettings SettingsAvail;

            /// <summary>
            /// Holds passed or requested data from the device over CAN
            /// </summary>
            private byte DriverTemp;
            /// <summary>
            /// Byte states keep the raw reply byte; temperatures and fan speeds are neither scaled
            /// nor checked against the limits.
            /// </summary>
            private byte PassTemp;
            private byte FrontFanSpeed;
            private byte FrontFanMode;
            /// <summary>
            /// Bool states are true for any non-zero reply byte.
            /// </summary>
            private bool AcOn;
            private bool MaxAcOn;
            private bool RecircOn;
            private bool FrontAutoOn;
            private bool FrontDefrost;
            private bool RearDefrost;
            private bool FrontClimatePower;
            private bool SyncTemp;
            private byte DriverHeatedSeatMode;
            private byte DriverCooledSeatMode;
            private byte PassHeatedSeatMode;
            private byte PassCooledSeatMode;
            private bool RearClimateLock;
            private bool RearClimatePower;
            private byte RearTemp;
            private byte RearFanSpeed;
            private byte RearFanMode;
            private bool RearAuto;
            private byte ExternalTemp;
            private bool HeatedWheelMode;

            /// <summary>
            /// Hold max and min sets that are below in the Rx method
            /// </summary>
            public byte FrontMaxFanSpeed;
            public byte FrontMinFanSpeed;
            public byte FrontMaxTemp;
            public byte FrontMinTemp;
            /// <summary>
            /// HeatedSeatIncrements and CooledSeatIncrements come from the high and low nibble of
            /// one feature reply byte.
            /// </summary>
            public byte HeatedSeatIncrements;
            public byte CooledSeatIncrements;
            /// <summary>
            /// Rear limits come from bytes 26 to 29 of the feature reply and, unlike the front
            /// limits, are not logged.
            /// </summary>
            public byte RearMaxFanSpeed;
            public byte RearMinFanSpeed;
            public byte RearMaxTemp;
            public byte RearMinTemp;

            /// <summary>
            /// Constructor
            /// </summary>
            public ArrtiHvac()
            {
                // Asks for the feature bitmap as soon as the handler exists; the 0xFF reply in Rx
                // then requests each value the bitmap marks as requestable.
                Send(MAJOR_CMD, 0xFE, null, 0);
            }

            /// <summary>
            /// Rx command from the arrti device for this module
            /// </summary>
            /// <param name="data">Rx data buffer from the Arrti Device</param>
            /// <returns></returns>
            public bool Rx(byte[] data)
            {
                // True for every minor, including ones no case handles, so any HVAC packet reaches
                // the UI unless decoding throws.
                bool update = true;

                byte min = data[3];
                // A short packet throws inside the try; fields written before the bad index keep
                // their new values, and the method returns false.
                try
                {
                    switch (min)
                    {
                        case 0xFF:
                            // Feature bitmap: bytes 5, 6, 9, 11, 12, 21, 23, 24 and 25 are read
                            // bit by bit from the highest bit down, and bytes 7, 8, 10, 13 and 18
                            // to 20 are skipped. Byte 5 holds dual zone, driver and passenger
                            // temperature, front temperature increment and two front fan speed
                            // flags; every flag is logged as it is decoded.
                            SettingsAvail.DualZone = ((data[5] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Dual Zone " + SettingsAvail.DualZone.ToString());
                            SettingsAvail.DriverTempReq = ((data[5] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Driver Temp REQ " + SettingsAvail.DriverTempReq.ToString());
                            SettingsAvail.DriverTempSet = ((data[5] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Driver Temp Set " + SettingsAvail.DriverTempSet.ToString());
                            SettingsAvail.PassTempReq = ((data[5] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Pass Temp REQ " + SettingsAvail.PassTempReq.ToString());
                            SettingsAvail.PassTempSet = ((data[5] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Pass Temp Set " + SettingsAvail.PassTempSet.ToString());
                            SettingsAvail.FrontTempInc = ((data[5] & 0x04) == 0x04);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Temp Inc " + SettingsAvail.FrontTempInc.ToString());
                            SettingsAvail.FrontFanSpeedReq = ((data[5] & 0x02) == 0x02);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Speed Req " + SettingsAvail.FrontFanSpeedReq.ToString());
                            SettingsAvail.FrontFanSpeedSet = ((data[5] & 0x01) == 0x01);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Speed Set " + SettingsAvail.FrontFanSpeedSet.ToString());
                            // Byte 6 supplies five flags from its top bits, 0x80 down to 0x08; its
                            // low three bits are not read.
                            SettingsAvail.FrontFanSpeedInc = ((data[6] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Speed Inc " + SettingsAvail.FrontFanSpeedInc.ToString());
                            SettingsAvail.FrontAcReq = ((data[6] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Font AC REQ " + SettingsAvail.FrontAcReq.ToString());
                            SettingsAvail.FrontAcToggle = ((data[6] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Ac Toggle " + SettingsAvail.FrontAcToggle.ToString());
                            SettingsAvail.FrontAcMaxReq = ((data[6] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Ac Max REQ " + SettingsAvail.FrontAcMaxReq.ToString());
                            SettingsAvail.FrontAcMaxToggle = ((data[6] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Ac MAx Toggle " + SettingsAvail.FrontAcMaxToggle.ToString());
                            // Byte 9 supplies six flags, auto and recirculation and HVAC power,
                            // from 0x80 down to 0x04.
                            SettingsAvail.FrontAcAutoReq = ((data[9] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front AC Auto REQ " + SettingsAvail.FrontAcAutoReq.ToString());
                            SettingsAvail.FrontAcAutoToggle = ((data[9] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front AC Auto Toggle " + SettingsAvail.FrontAcAutoToggle.ToString());
                            SettingsAvail.FrontRecircReq = ((data[9] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Recirc REQ " + SettingsAvail.FrontRecircReq.ToString());
                            SettingsAvail.FrontRecircToggle = ((data[9] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Recirc Toggle " + SettingsAvail.FrontRecircToggle.ToString());
                            SettingsAvail.FrontHvacPowerReq = ((data[9] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front HVAC Power REQ " + SettingsAvail.FrontHvacPowerReq.ToString());
                            SettingsAvail.FrontHvacPowerToggle = ((data[9] & 0x04) == 0x04);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front HVAC Power Toggle " + SettingsAvail.FrontHvacPowerToggle.ToString());
                            // Byte 11 carries the defrost, sync and external temperature flags
                            // from 0x80 down to 0x02.
                            SettingsAvail.FrontDefrostReq = ((data[11] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Defrost REQ " + SettingsAvail.FrontDefrostReq.ToString());
                            SettingsAvail.FrontDefrostToggle = ((data[11] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Defrost Toggle " + SettingsAvail.FrontDefrostToggle.ToString());
                            SettingsAvail.RearDefrostReq = ((data[11] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Defrost REQ " + SettingsAvail.RearDefrostReq.ToString());
                            SettingsAvail.RearDefrostToggle = ((data[11] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Defrost Toggle " + SettingsAvail.RearDefrostToggle.ToString());
                            SettingsAvail.SyncTempReq = ((data[11] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Sync Temp REQ " + SettingsAvail.SyncTempReq.ToString());
                            SettingsAvail.SyncTempToggle = ((data[11] & 0x04) == 0x04);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Sync Temp Toggle " + SettingsAvail.SyncTempToggle.ToString());
                            SettingsAvail.ExtTempReq = ((data[11] & 0x02) == 0x02);
                            Logging.LogFile.WriteToLog("Arrti HVAC: External Temp REQ " + SettingsAvail.ExtTempReq.ToString());
                            // Byte 12 carries the front fan mode flags and the five allowed front
                            // directions, one bit per HvacFrontFanModes member in the same order.
                            SettingsAvail.FrontFanModeReq = ((data[12] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Mode REQ " + SettingsAvail.FrontFanModeReq.ToString());
                            SettingsAvail.FrontFanModeSet = ((data[12] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Mode Set " + SettingsAvail.FrontFanModeSet.ToString());
                            SettingsAvail.FrontFanDirectionFront = ((data[12] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Dir Front " + SettingsAvail.FrontFanDirectionFront.ToString());
                            SettingsAvail.FrontFanDirectionFrontFloor = ((data[12] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Dir Front/Floor " + SettingsAvail.FrontFanDirectionFrontFloor.ToString());
                            SettingsAvail.FrontFanDirectionFloor = ((data[12] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Dir Fllor " + SettingsAvail.FrontFanDirectionFloor.ToString());
                            SettingsAvail.FrontFanDirectionFloorDefrost = ((data[12] & 0x04) == 0x04);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Dir Floor/Defrost " + SettingsAvail.FrontFanDirectionFloorDefrost.ToString());
                            SettingsAvail.FrontFanDirectionDefrost = ((data[12] & 0x02) == 0x02);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Fan Dir Defrost " + SettingsAvail.FrontFanDirectionDefrost.ToString());
                            // Bytes 14 to 17 are the front limits, stored raw; they are not
                            // checked against each other, so a max below its min is kept as sent.
                            FrontMaxFanSpeed = data[14];
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Max Fan Speed " + FrontMaxFanSpeed);
                            FrontMinFanSpeed = data[15];
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Min Fan Speed " + FrontMinFanSpeed);
                            FrontMaxTemp = data[16];
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Max Temp " + FrontMaxTemp);
                            FrontMinTemp = data[17];
                            Logging.LogFile.WriteToLog("Arrti HVAC: Front Min Temp " + FrontMinTemp);
                            // Byte 21 uses all eight bits for the driver and passenger heated and
                            // cooled seat flags.
                            SettingsAvail.DriverHeatedSeatReq = ((data[21] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Driver heated seat REQ " + SettingsAvail.DriverHeatedSeatReq.ToString());
                            SettingsAvail.DriverHeatedSeatInc = ((data[21] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Driver heated seat inc " + SettingsAvail.DriverHeatedSeatInc.ToString());
                            SettingsAvail.DriverCooledSeatReq = ((data[21] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Driver cooled seat REQ" + SettingsAvail.DriverCooledSeatReq.ToString());
                            SettingsAvail.DriverCooledSeatInc = ((data[21] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Driver cooled seat inc " + SettingsAvail.DriverCooledSeatInc.ToString());
                            SettingsAvail.PassengerHeatedSeatReq = ((data[21] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Pass heated seat REQ " + SettingsAvail.PassengerHeatedSeatReq.ToString());
                            SettingsAvail.PassengerHeatedSeatInc = ((data[21] & 0x04) == 0x04);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Pass heated seat inc " + SettingsAvail.PassengerHeatedSeatInc.ToString());
                            SettingsAvail.PassengerCooledSeatReq = ((data[21] & 0x02) == 0x02);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Pass cooled seat REQ " + SettingsAvail.PassengerCooledSeatReq.ToString());
                            SettingsAvail.PassengerCooledSeatInc = ((data[21] & 0x01) == 0x01);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Pass cooled seat inc " + SettingsAvail.PassengerCooledSeatInc.ToString());
                            // Byte 22 splits into two counts: 0x32 gives 3 heated and 2 cooled
                            // increments.
                            HeatedSeatIncrements = (byte)((data[22] & 0xF0) >> 4);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Heated seat increments " + HeatedSeatIncrements);
                            CooledSeatIncrements = (byte)(data[22] & 0x0F);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Cooled seat increments " + CooledSeatIncrements);
                            // Byte 23 bits 0x80 to 0x02 cover rear HVAC presence and rear
                            // temperature and fan speed flags.
                            SettingsAvail.RearHvac = ((data[23] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear HVAC " + SettingsAvail.RearHvac.ToString());
                            SettingsAvail.RearTempReq = ((data[23] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Temp REQ " + SettingsAvail.RearTempReq.ToString());
                            SettingsAvail.RearTempSet = ((data[23] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Temp Set " + SettingsAvail.RearTempSet.ToString());
                            SettingsAvail.RearTempInc = ((data[23] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Temp Inc " + SettingsAvail.RearTempInc.ToString());
                            SettingsAvail.RearFanSpeedReq = ((data[23] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Speed Req " + SettingsAvail.RearFanSpeedReq.ToString());
                            SettingsAvail.RearFanSpeedSet = ((data[23] & 0x04) == 0x04);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Speed Set " + SettingsAvail.RearFanSpeedSet.ToString());
                            SettingsAvail.RearFanSpeedInc = ((data[23] & 0x02) == 0x02);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Speed Inc " + SettingsAvail.RearFanSpeedInc.ToString());
                            // Byte 24 uses all eight bits for rear lock, rear power, rear fan mode
                            // and heated wheel flags.
                            SettingsAvail.RearLockUnlockReq = ((data[24] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Lock/Unlock REQ " + SettingsAvail.RearLockUnlockReq.ToString());
                            SettingsAvail.RearLockUnlockToggle = ((data[24] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Lock/Unlock Toggle " + SettingsAvail.RearLockUnlockToggle.ToString());
                            SettingsAvail.RearPowerStatusReq = ((data[24] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Power Status REQ " + SettingsAvail.RearPowerStatusReq.ToString());
                            SettingsAvail.RearPowerStatusToggle = ((data[24] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Power Status Toggle " + SettingsAvail.RearPowerStatusToggle.ToString());
                            SettingsAvail.RearFanModeReq = ((data[24] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Mode REQ " + SettingsAvail.RearFanModeReq.ToString());
                            SettingsAvail.RearFanModeSet = ((data[24] & 0x04) == 0x04);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Mode Set " + SettingsAvail.RearFanModeSet.ToString());
                            SettingsAvail.HeatedWheelReq = ((data[24] & 0x02) == 0x02);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Heated Wheel REQ " + SettingsAvail.HeatedWheelReq.ToString());
                            SettingsAvail.HeatedWheelToggle = ((data[24] & 0x01) == 0x01);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Heated Wheel Toggle " + SettingsAvail.HeatedWheelToggle.ToString());
                            // Byte 25 bits 0x80 to 0x08 give the three rear directions, matching
                            // HvacRearFanModes, and the rear auto flags.
                            SettingsAvail.RearFanDirFloor = ((data[25] & 0x80) == 0x80);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Dir Floor " + SettingsAvail.RearFanDirFloor.ToString());
                            SettingsAvail.RearFanDirFloorRoof = ((data[25] & 0x40) == 0x40);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Dir Floor/Roof " + SettingsAvail.RearFanDirFloorRoof.ToString());
                            SettingsAvail.RearFanDirRoof = ((data[25] & 0x20) == 0x20);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Fan Dir Roof " + SettingsAvail.RearFanDirRoof.ToString());
                            SettingsAvail.RearAutoClimateReq = ((data[25] & 0x10) == 0x10);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Auto Climate REQ " + SettingsAvail.RearAutoClimateReq.ToString());
                            SettingsAvail.RearAutoClimateSet = ((data[25] & 0x08) == 0x08);
                            Logging.LogFile.WriteToLog("Arrti HVAC: Rear Auto Climate Set " + SettingsAvail.RearAutoClimateSet.ToString());
                            // Byte 29 is the last one read, so a feature reply must hold at least
                            // 30 bytes or decoding stops in the catch.
                            RearMaxFanSpeed = data[26];
                            RearMinFanSpeed = data[27];
                            RearMaxTemp = data[28];
                            RearMinTemp = data[29];
                            //request the availble fields
                            if (SettingsAvail.DriverTempReq)
                            {
                                // From here one request goes out for each value whose Req flag is
                                // set; Set, Inc and Toggle flags send nothing. The requests are
                                // sent back to back with no delay.
                                Send(MAJOR_CMD, 0x05, null, 0);
                            }
                            if (SettingsAvail.FrontFanSpeedReq)
                            {
                                Send(MAJOR_CMD, 0x0B, null, 0);
                            }
                            if (SettingsAvail.FrontAcReq)
                            {
                                Send(MAJOR_CMD, 0x11, null, 0);
                            }
                            if (SettingsAvail.FrontAcMaxReq)
                            {
                                Send(MAJOR_CMD, 0x14, null, 0);
                            }
                            if (SettingsAvail.FrontAcAutoReq)
                            {
                                Send(MAJOR_CMD, 0x1A, null, 0);
                            }
                            if (SettingsAvail.FrontRecircReq)
                            {
                                Send(MAJOR_CMD, 0x17, null, 0);
                            }
                            if (SettingsAvail.FrontHvacPowerReq)
                            {
                                Send(MAJOR_CMD, 0x23, null, 0);
                            }
                            if (SettingsAvail.FrontDefrostReq)
                            {
                                Send(MAJOR_CMD, 0x1D, null, 0);
                            }
                            if (SettingsAvail.RearDefrostReq)
                            {
                                Send(MAJOR_CMD, 0x20, null, 0);
                            }
                            if (SettingsAvail.ExtTempReq)
                            {
                                Send(MAJOR_CMD, 0x4B, null, 0);
                            }
                            if (SettingsAvail.FrontFanModeReq)
                            {
                                Send(MAJOR_CMD, 0x0E, null, 0);
                            }
                            if (SettingsAvail.DriverHeatedSeatReq)
                            {
                                Send(MAJOR_CMD, 0x2C, null, 0);
                            }
                            if (SettingsAvail.DriverCooledSeatReq)
                            {
                                Send(MAJOR_CMD, 0x32, null, 0);
                            }
                            if (SettingsAvail.PassengerHeatedSeatReq)
                            {
                                Send(MAJOR_CMD, 0x2F, null, 0);
                            }
                            if (SettingsAvail.PassengerCooledSeatReq)
                            {
                                Send(MAJOR_CMD, 0x35, null, 0);
                            }
                            if (SettingsAvail.HeatedWheelReq)
                            {
                                Send(MAJOR_CMD, 0x4E, null, 0);
                            }
                            // Passenger temperature and sync requests need DualZone as well as
                            // their own flag.
                            if (SettingsAvail.DualZone)
                            {
                                if (SettingsAvail.PassTempReq)
                                {
                                    Send(MAJOR_CMD, 0x06, null, 0);
                                }
                                if (SettingsAvail.SyncTempReq)
                                {
                                    Send(MAJOR_CMD, 0x29, null, 0);
                                }  
                            }
                            // Rear requests need RearHvac as well as their own flag.
                            if (SettingsAvail.RearHvac)
                            {
                                if (SettingsAvail.RearTempReq)
                                {
                                    Send(MAJOR_CMD, 0x3F, null, 0);
                                }
                                if (SettingsAvail.RearFanSpeedReq)
                                {
                                    Send(MAJOR_CMD, 0x43, null, 0);
                                }
                                if (SettingsAvail.RearLockUnlockReq)
                                {
                                    Send(MAJOR_CMD, 0x38, null, 0);
                                }
                                if (SettingsAvail.RearPowerStatusReq)
                                {
                                    Send(MAJOR_CMD, 0x3B, null, 0);
                                }
                                if (SettingsAvail.RearFanModeReq)
                                {
                                    Send(MAJOR_CMD, 0x46, null, 0);
                                }
                                if (SettingsAvail.RearAutoClimateReq)
                                {
                                    Send(MAJOR_CMD, 0x49, null, 0);
                                }
                            }
                            break;
                        // driver temp
                        case 0x07:
                            // Value replies store data[5] as is and overwrite the previous value
                            // whether or not it changed.
                            DriverTemp = data[5];
                            break;
                        //passenger temp
                        case 0x08:
                            PassTemp = data[5];
                            break;
                        // front fan speed
                        case 0x0C:
                            FrontFanSpeed = data[5];
                            break;
                        // front fan mode
                        case 0x0F:
                            FrontFanMode = data[5];
                            break;
                        // From here bool states take any non-zero byte as on.
                        case 0x12:
                            AcOn = data[5] > 0;
                            break;
                        case 0x15:
                            MaxAcOn = data[5] > 0;
                            break;
                        case 0x18:
                            RecircOn = data[5] > 0;
                            break;
                        case 0x1B:
                            FrontAutoOn = data[5] > 0;
                            break;
                        case 0x1E:
                            FrontDefrost = data[5] > 0;
                            break;
                        case 0x21:
                            RearDefrost = data[5] > 0;
                            break;
                        case 0x24:
                            FrontClimatePower = data[5] > 0;
                            break;
                        case 0x2A:
                            SyncTemp = data[5] > 0;
                            break;
                        case 0x2D:
                            DriverHeatedSeatMode = data[5];
                            break;
                        case 0x30:
                            PassHeatedSeatMode = data[5];
                            break;
                        case 0x33:
                            DriverCooledSeatMode = data[5];
                            break;
                        case 0x36:
                            PassCooledSeatMode = data[5];
                            break;
                        case 0x39:
                            RearClimateLock = data[5] > 0;
                            break;
                        case 0x3C:
                            RearClimatePower = data[5] > 0;
                            break;
                        case 0x40:
                            RearTemp = data[5];
                            break;
                        case 0x44:
                            RearFanSpeed = data[5];
                            break;
                        case 0x47:
                            RearFanMode = data[5];
                            break;
                        case 0x4A:
                            RearAuto = data[5] > 0;
                            break;
                        case 0x4C:
                            ExternalTemp = data[5];
                            break;
                        case 0x4F:
                            HeatedWheelMode = data[5] > 0;
                            break;
                    }
                }
                catch (Exception E)
                {
                    // The exception text is not printed, and the packet is reported as causing no
                    // update.
                    Console.WriteLine("HVAC rx exception");
                    update = false;
                }
                return update;
            }

            /// <summary>
            /// Used to handle get calls from the arrti class above
            /// </summary>
            /// <param name="key">Key for the method</param>
            /// <param name="arg">Used to pass any extra data</param>
            /// <returns></returns>
            public object GetValue(HvacKeys key, object arg)
            {
                // Null for keys with no case, which covers every Inc, Dec, Set and Toggle key.
                object val = null;
                try
                {
                    switch (key)
                    {
                        case HvacKeys.DriverTempGet:
                            // Byte fields are widened to int, so callers unbox int for numbers and
                            // bool for flags.
                            val = (int)DriverTemp;
                            break;
                        case HvacKeys.PassengerTempGet:
                            val = (int)PassTemp;
                            break;
                        case HvacKeys.FrontFanSpeedGet:
                            val = (int)FrontFanSpeed;
                            break;
                        case HvacKeys.FrontFanModeGet:
                            // Mode keys return enums rather than ints.
                            val = (HvacFrontFanModes)FrontFanMode;
                            break;
                        case HvacKeys.AcModeGet:
                            val = AcOn;
                            break;
                        case HvacKeys.MaxAcModeGet:
                            val = MaxAcOn;
                            break;
                        case HvacKeys.RecircModeGet:
                            val = RecircOn;
                            break;
                        case HvacKeys.FrontAutoModeGet:
                            val = FrontAutoOn;
                            break;
                        case HvacKeys.FrontDefrostModeGet:
                            val = FrontDefrost;
                            break;
                        case HvacKeys.RearDefrostModeGet:
                            val = RearDefrost;
                            break;
                        case HvacKeys.FrontClimatePowerGet:
                            val = FrontClimatePower;
                            break;
                        case HvacKeys.SyncTempModeGet:
                            val = SyncTemp;
                            break;
                        case HvacKeys.DriverHeatedSeatModeGet:
                            val = (int)DriverHeatedSeatMode;
                            break;
                        case HvacKeys.PassengerHeatedSeatModeGet:
                            val = (int)PassHeatedSeatMode;
                            break;
                        case HvacKeys.DriverCooledSeatModeGet:
                            val = (int)DriverCooledSeatMode;
                            break;
                        case HvacKeys.PassengerCooledSeatModeGet:
                            val = (int)PassCooledSeatMode;
                            break;
                        case HvacKeys.RearClimateLockModeGet:
                            val = RearClimateLock;
                            break;
                        case HvacKeys.RearClimatePowerGet:
                            val = RearClimatePower;
                            break;
                        case HvacKeys.RearTempGet:
                            val = (int)RearTemp;
                            break;
                        case HvacKeys.RearFanSpeedGet:
                            val = (int)RearFanSpeed;
                            break;
                        case HvacKeys.RearFanModeGet:
                            val = (HvacRearFanModes)RearFanMode;
                            break;
                        case HvacKeys.RearAutoModeGet:
                            val = RearAuto;
                            break;
                        case HvacKeys.ExternalTempGet:
                            val = (int)ExternalTemp;
                            break;
                        case HvacKeys.HeatedWheelModeGet:
                            val = HeatedWheelMode;
                            break;
                        // From here keys report availability flags and limits decoded from the
                        // feature reply.
                        case HvacKeys.DualZoneAvail:
                            val = SettingsAvail.DualZone;
                            break;
                        case HvacKeys.DriverTempReqAvail:
                            val = SettingsAvail.DriverTempReq;
                            break;
                        case HvacKeys.DriverTempSetAvail:
                            val = SettingsAvail.DriverTempSet;
                            break;
                        case HvacKeys.PassengerTempReqAvail:
                            val = SettingsAvail.PassTempReq;
                            break;
                        case HvacKeys.PassengerTempSetAvail:
                            val = SettingsAvail.PassTempSet;
                            break;
                        case HvacKeys.FrontTempIncrementAvail:
                            val = SettingsAvail.FrontTempInc;
                            break;
                        case HvacKeys.FrontFanSpeedReqAvail:
                            val = SettingsAvail.FrontFanSpeedReq;
                            break;
                        case HvacKeys.FrontFanSpeedSetAvail:
                            val = SettingsAvail.FrontFanSpeedSet;
                            break;
                        case HvacKeys.FrontFanSpeedIncAvail:
                            val = SettingsAvail.FrontFanSpeedInc;
                            break;
                        case HvacKeys.FrontAcReqAvail:
                            val = SettingsAvail.FrontAcReq;
                            break;
                        case HvacKeys.FrontAcToggleAvail:
                            val = SettingsAvail.FrontAcToggle;
                            break;
                        case HvacKeys.FrontMaxAcReqAvail:
                            val = SettingsAvail.FrontAcMaxReq;
                            break;
                        case HvacKeys.FrontMaxAcToggleAvail:
                            val = SettingsAvail.FrontAcMaxToggle;
                            break;
                        case HvacKeys.FrontAutoClimateReqAvail:
                            val = SettingsAvail.FrontAcAutoReq;
                            break;
                        case HvacKeys.FrontAutoClimateToggleAvail:
                            val = SettingsAvail.FrontAcAutoToggle;
                            break;
                        case HvacKeys.FrontRecircReqAvail:
                            val = SettingsAvail.FrontRecircReq;
                            break;
                        case HvacKeys.FrontRecircToggleAvail:
                            val = SettingsAvail.FrontRecircToggle;
                            break;
                        case HvacKeys.FrontHvacPowerReqAvail:
                            val = SettingsAvail.FrontHvacPowerReq;
                            break;
                        case HvacKeys.FrontHvacPowerToggleAvail:
                            val = SettingsAvail.FrontHvacPowerToggle;
                            break;
                        case HvacKeys.FrontDefrostReqAvail:
                            val = SettingsAvail.FrontDefrostReq;
                            break;
                        case HvacKeys.FrontDefrostToggleAvail:
                            val = SettingsAvail.FrontDefrostToggle;
                            break;
                        case HvacKeys.RearDefrostReqAvail:
                            val = SettingsAvail.RearDefrostReq;
                            break;
                        case HvacKeys.RearDefrostToggleAvail:
                            val = SettingsAvail.RearDefrostToggle;
                            break;
                        case HvacKeys.SyncTempReqAvail:
                            val = SettingsAvail.SyncTempReq;
                            break;
                        case HvacKeys.SyncTempToggleAvail:
                            val = SettingsAvail.SyncTempToggle;
                            break;
                        case HvacKeys.ExternalTempAvail:
                            val = SettingsAvail.ExtTempReq;
                            break;
                        case HvacKeys.FrontFanModeReqAvail:
                            val = SettingsAvail.FrontFanModeReq;
                            break;
                        case HvacKeys.FrontFanModeSetAvail:
                            val = SettingsAvail.FrontFanModeSet;
                            break;
                        case HvacKeys.FrontFanDirectionFrontAvail:
                            val = SettingsAvail.FrontFanDirectionFront;
                            break;
                        case HvacKeys.FrontFanDirectionFrontFloorAvail:
                            val = SettingsAvail.FrontFanDirectionFrontFloor;
                            break;
                        case HvacKeys.FrontFanDirectionFloorAvail:
                            val = SettingsAvail.FrontFanDirectionFloor;
                            break;
                        case HvacKeys.FrontFanDirectionFloorDefrostAvail:
                            val = SettingsAvail.FrontFanDirectionFloorDefrost;
                            break;
                        case HvacKeys.FrontFanDirectionDefrostAvail:
                            val = SettingsAvail.FrontFanDirectionDefrost;
                            break;
                        // Limits are widened to int like the values.
                        case HvacKeys.FrontFanSpeedMaxGet:
                            val = (int)FrontMaxFanSpeed;
                            break;
                        case HvacKeys.FrontFanSpeedMinGet:
                            val = (int)FrontMinFanSpeed;
                            break;
                        case HvacKeys.FrontTempMaxGet:
                            val = (int)FrontMaxTemp;
                            break;
                        case HvacKeys.FrontTempMinGet:
                            val = (int)FrontMinTemp;
                            break;
                        case HvacKeys.DriverHeatedSeatReqAvail:
                            val = SettingsAvail.DriverHeatedSeatReq;
                            break;
                        case HvacKeys.DriverHeatedSeatIncAvail:
                            val = SettingsAvail.DriverHeatedSeatInc;
                            break;
                        case HvacKeys.PassengerHeatedSeatReqAvail:
                            val = SettingsAvail.PassengerHeatedSeatReq;
                            break;
                        case HvacKeys.PassengerHeatedSeatIncAvail:
                            val = SettingsAvail.PassengerHeatedSeatInc;
                            break;
                        case HvacKeys.DriverCooledSeatReqAvail:
                            val = SettingsAvail.DriverCooledSeatReq;
                            break;
                        case HvacKeys.DriverCooledSeatIncAvail:
                            val = SettingsAvail.DriverCooledSeatInc;
                            break;
                        case HvacKeys.PassengerCooledSeatReqAvail:
                            val = SettingsAvail.PassengerCooledSeatReq;
                            break;
                        case HvacKeys.PassengerCooledSeatIncAvail:
                            val = SettingsAvail.PassengerCooledSeatInc;
                            break;
                        // Seat maxima are the increment counts, one nibble each from the feature
                        // reply.
                        case HvacKeys.HeatedSeatMaxGet:
                            val = (int)HeatedSeatIncrements;
                            break;
                        case HvacKeys.CooledSeatMaxGet:
                            val = (int)CooledSeatIncrements;
                            break;
                        case HvacKeys.RearHvacAvail:
                            val = SettingsAvail.RearHvac;
                            break;
                        case HvacKeys.RearTempReqAvail:
                            val = SettingsAvail.RearTempReq;
                            break;
                        case HvacKeys.RearTempSetAvail:
                            val = SettingsAvail.RearTempSet;
                            break;
                        case HvacKeys.RearTempIncAvail:
                            val = SettingsAvail.RearTempInc;
                            break;
                        case HvacKeys.RearFanSpeedReqAvail:
                            val = SettingsAvail.RearFanSpeedReq;
                            break;
                        case HvacKeys.RearFanSpeedSetAvail:
                            val = SettingsAvail.RearFanSpeedSet;
                            break;
                        case HvacKeys.RearFanSpeedIncAvail:
                            val = SettingsAvail.RearFanSpeedInc;
                            break;
                        case HvacKeys.RearLockUnlockReqAvail:
                            val = SettingsAvail.RearLockUnlockReq;
                            break;
                        case HvacKeys.RearLockUnlockToggleAvail:
                            val = SettingsAvail.RearLockUnlockToggle;
                            break;
                        case HvacKeys.RearPowerReqAvail:
                            val = SettingsAvail.RearPowerStatusReq;
                            break;
                        case HvacKeys.RearPowerToggleAvail:
                            val = SettingsAvail.RearPowerStatusToggle;
                            break;
                        case HvacKeys.RearFanModeReqAvail:
                            val = SettingsAvail.RearFanModeReq;
                            break;
                        case HvacKeys.RearFanModeSetAvail:
                            val = SettingsAvail.RearFanModeSet;
                            break;
                        case HvacKeys.HeatedWheelReqAvail:
                            val = SettingsAvail.HeatedWheelReq;
                            break;
                        case HvacKeys.HeatedWheelToggleAvail:
                            val = SettingsAvail.HeatedWheelToggle;
                            break;
                        case HvacKeys.RearFanDirectionFloorAvail:
                            val = SettingsAvail.RearFanDirFloor;
                            break;
                        case HvacKeys.RearFanDirectionFloorRoofAvail:
                            val = SettingsAvail.RearFanDirFloorRoof;
                            break;
                        case HvacKeys.RearFanDirectionRoofAvail:
                            val = SettingsAvail.RearFanDirRoof;
                            break;
                        case HvacKeys.RearAutoClimateReqAvail:
                            val = SettingsAvail.RearAutoClimateReq;
                            break;
                        case HvacKeys.RearAutoClimateSetAvail:
                            val = SettingsAvail.RearAutoClimateSet;
                            break;
                        case HvacKeys.RearFanSpeedMaxGet:
                            val = (int)RearMaxFanSpeed;
                            break;
                        case HvacKeys.RearFanSpeedMinGet:
                            val = (int)RearMinFanSpeed;
                            break;
                        case HvacKeys.RearTempMaxGet:
                            val = (int)RearMaxTemp;
                            break;
                        case HvacKeys.RearTempMinGet:
                            val = (int)RearMinTemp;
                            break;
                    }
                }
                catch (Exception e)
                {
                }
                return val;
            }

            /// <summary>
            /// Used to handle set command from the parent method
            /// </summary>
            /// <param name="key">Key for the method value</param>
            /// <param name="value">Holds any data being passed to be set along with the key</param>
            public void SetValue(HvacKeys key, object value)
            {
                // The whole command runs inside the try: a value that is not a boxed int throws
                // when unboxed, and the command is dropped without any message.
                try
                {
                    // One byte buffer serves all single-byte commands; toggles and seat increments
                    // send no payload.
                    byte[] data = new byte[1];
                    switch (key)
                    {
                        case HvacKeys.DriverTempInc:
                            // Increase and decrease share one minor command per control and differ
                            // only by payload: 1 for up, 0 for down.
                            data[0] = 0x01;
                            Send(MAJOR_CMD, 0x01, data, 1);
                            break;
                        case HvacKeys.DriverTempDec:
                            data[0] = 0x00;
                            Send(MAJOR_CMD, 0x01, data, 1);
                            break;
                        case HvacKeys.PassengerTempInc:
                            data[0] = 0x01;
                            Send(MAJOR_CMD, 0x02, data, 1);
                            break;
                        case HvacKeys.PassengerTempDec:
                            data[0] = 0x00;
                            Send(MAJOR_CMD, 0x02, data, 1);
                            break;
                        case HvacKeys.DriverTempSet:
                            // value is unboxed as int and then truncated to a byte in the default
                            // unchecked context, so 300 goes out as 44 and -1 as 255.
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x03, data, 1);
                            break;
                        case HvacKeys.PassengerTempSet:
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x04, data, 1);
                            break;
                        case HvacKeys.FrontFanSpeedInc:
                            data[0] = 0x01;
                            Send(MAJOR_CMD, 0x09, data, 1);
                            break;
                        case HvacKeys.FrontFanSpeedDec:
                            data[0] = 0x00;
                            Send(MAJOR_CMD, 0x09, data, 1);
                            break;
                        case HvacKeys.FrontFanSpeedSet:
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x0A, data, 1);
                            break;
                        case HvacKeys.FrontFanModeSet:
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x0D, data, 1);
                            break;
                        // Toggles send no payload, so the new state is whatever the device
                        // decides; the cached bool changes only when a reply arrives.
                        case HvacKeys.AcModeToggle:
                            Send(MAJOR_CMD, 0x10, null, 0);
                            break;
                        case HvacKeys.MaxAcModeToggle:
                            Send(MAJOR_CMD, 0x13, null, 0);
                            break;
                        case HvacKeys.RecircModeToggle:
                            Send(MAJOR_CMD, 0x16, null, 0);
                            break;
                        case HvacKeys.FrontAutoModeToggle:
                            Send(MAJOR_CMD, 0x19, null, 0);
                            break;
                        case HvacKeys.FrontDefrostModeToggle:
                            Send(MAJOR_CMD, 0x1C, null, 0);
                            break;
                        case HvacKeys.RearDefrostModeToggle:
                            Send(MAJOR_CMD, 0x1F, null, 0);
                            break;
                        case HvacKeys.FrontClimatePowerToggle:
                            Send(MAJOR_CMD, 0x22, null, 0);
                            break;
                        case HvacKeys.SyncTempModeToggle:
                            Send(MAJOR_CMD, 0x28, null, 0);
                            break;
                        // Seat modes have only an increase command, with no payload.
                        case HvacKeys.DriverHeatedSeatModeInc:
                            Send(MAJOR_CMD, 0x2B, null, 0);
                            break;
                        case HvacKeys.PassengerHeatedSeatModeInc:
                            Send(MAJOR_CMD, 0x2E, null, 0);
                            break;
                        case HvacKeys.DriverCooledSeatModeInc:
                            Send(MAJOR_CMD, 0x31, null, 0);
                            break;
                        case HvacKeys.PassengerCooledSeatModeInc:
                            Send(MAJOR_CMD, 0x34, null, 0);
                            break;
                        case HvacKeys.RearClimateLockModeToggle:
                            Send(MAJOR_CMD, 0x37, null, 0);
                            break;
                        case HvacKeys.RearClimatePowerToggle:
                            Send(MAJOR_CMD, 0x3A, null, 0);
                            break;
                        case HvacKeys.RearTempInc:
                            data[0] = 0x01;
                            Send(MAJOR_CMD, 0x3D, data, 1);
                            break;
                        case HvacKeys.RearTempDec:
                            data[0] = 0x00;
                            Send(MAJOR_CMD, 0x3D, data, 1);
                            break;
                        // Rear temperature set follows the same int-to-byte rule as the front set
                        // commands.
                        case HvacKeys.RearTempSet:
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x3E, data, 1);
                            break;
                        case HvacKeys.RearFanSpeedInc:
                            data[0] = 0x01;
                            Send(MAJOR_CMD, 0x41, data, 1);
                            break;
                        case HvacKeys.RearFanSpeedDec:
                            data[0] = 0x00;
                            Send(MAJOR_CMD, 0x41, data, 1);
                            break;
                        case HvacKeys.RearFanSpeedSet:
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x42, data, 1);
                            break;
                        case HvacKeys.RearFanModeSet:
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x45, data, 1);
                            break;
                        // The rear auto and heated wheel toggles take no payload either.
                        case HvacKeys.RearAutoModeToggle:
                            Send(MAJOR_CMD, 0x48, null, 0);
                            break;
                        case HvacKeys.HeatedWheelModeToggle:
                            Send(MAJOR_CMD, 0x4D, null, 0);
                            break;
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Represents the Arrti Infotainment module
        /// </summary>
        class ArrtiInfotainment : Base.ArrtiBase
        {
            /// <summary>
            /// Major command for infotainment module
            /// </summary>
            public const byte MAJOR_CMD = 0x40;

            /// <summary>
            /// Possible values for the mode byte
            /// </summary>
            private enum InfotainmentModeValues
            {
                Off = 0,
                Bluetooth,
                Satellite,
                Telematics,
                RearSeatEntertainment,
                DigitalAmp,
            }

            /// <summary>
            /// Structure to represent all possible things availble for this module
            /// </summary>
            public struct AvailableSettings
            {
                /// <summary>
                /// Flags from the 0xFF feature reply, all false until it arrives; the four text
                /// line lengths are raw bytes from the same reply.
                /// </summary>
                public bool TelematicsReq;
                public bool TelematicsSet;
                public bool SatelliteReq;
                public bool SatelliteSet;
                public bool BluetoothReq;
                public bool BluetoothSet;
                public bool BluetoothStreaming;
                public bool RearSeatReq;
                public bool RearSeatSet;
                public bool DigitalAmpVolumeReq;
                public bool DigitalAmpVolumeSet;
                public bool DigitalAmpFadeReq;
                public bool DigitalAmpFadeSet;
                public bool DigitalAmpBalanceReq;
                public bool DigitalAmpBalanceSet;
                public bool DigitalAmpTrebleReq;
                public bool DigitalAmpTrebleSet;
                public bool DigitalAmpMidRangeReq;
                public bool DigitalAmpMidRangeSet;
                public bool DigitalAmpBassReq;
                public bool DigitalAmpBassSet;
                public bool SurroundModeReq;
                public bool SurroundModeSet;
                public bool SurroundModeEnable;
                public bool SurroundModeDriver;
                public bool SurroundModePassanger;
                public bool SurroundModeRear;
                public bool SurroundModeAll;
                public byte TextLine1Length;
                public byte TextLine2Length;
                public byte TextLine3Length;
                public byte TextLine4Length;
                public bool ButtonControl;
            }

            /// <summary>
            /// Reference to the above structure
            /// </summary>
            private AvailableSettings SettingsAvail;

            /// <summary>
            /// Holds data requested or sent from the Arrti device
            /// </summary>
            private byte InfotainmentMode;
            /// <summary>
            /// Text lines start empty and are replaced whole by each text reply.
            /// </summary>
            private string TextLine1 = "";
            private string TextLine2 = "";
            private string TextLine3 = "";
            private string TextLine4 = "";
            private byte BluetoothMode;
            private byte SatMode;
            private byte TelematicsMode;
            private byte SurroundMode;
            private byte AmpVolume;
            /// <summary>
            /// Each maximum is filled from the feature reply only when its control is flagged as
            /// requestable or settable.
            /// </summary>
            private byte AmpVolumeMax;
            private byte AmpFade;
            private byte AmpFadeMax;
            private byte AmpBalance;
            private byte AmpBalanceMax;
            private byte AmpTreble;
            private byte AmpTrebleMax;
            private byte AmpMids;
            private byte AmpMidsMax;
            private byte AmpBass;
            private byte AmpBassMax;

            /// <summary>
            /// Holds data for pingin the arrti specifically for infotainment 
            /// </summary>
            private System.Timers.Timer _timer = null;

            /// <summary>
            /// Constructor
            /// </summary>
            public ArrtiInfotainment()
            {
                // Requests the feature bitmap; the value requests follow two seconds after the
                // 0xFF reply, from a timer.
                Send(MAJOR_CMD, 0xFE, null, 0);
            }

            /// <summary>
            /// Rx data from arrti device
            /// </summary>
            /// <param name="data">Data buffer from arrti</param>
            /// <returns></returns>
            public bool Rx(byte[] data)
            {
                // True for every minor, handled or not; only an exception outside the text cases
                // makes it false.
                bool ret = true;
                byte inCmd = data[3];
                try
                {
                    switch (inCmd)
                    {
                        case 0xFF:
                            // Byte 5 bits 0x80 to 0x02 cover telematics, satellite and bluetooth,
                            // byte 6 rear seat, bytes 7 and 8 the amp controls, byte 17 surround
                            // and byte 19 button control.
                            SettingsAvail.TelematicsReq = (((data[5] & 0x80) == 0x80) ? true : false);
                            SettingsAvail.TelematicsSet = (((data[5] & 0x40) == 0x40) ? true : false);
                            SettingsAvail.SatelliteReq = (((data[5] & 0x20) == 0x20) ? true : false);
                            SettingsAvail.SatelliteSet = (((data[5] & 0x10) == 0x10) ? true : false);
                            SettingsAvail.BluetoothReq = (((data[5] & 0x08) == 0x08) ? true : false);
                            SettingsAvail.BluetoothSet = (((data[5] & 0x04) == 0x04) ? true : false);
                            SettingsAvail.BluetoothStreaming = (((data[5] & 0x02) == 0x02) ? true : false);
                            SettingsAvail.RearSeatReq = (((data[6] & 0x80) == 0x80) ? true : false);
                            SettingsAvail.RearSeatSet = (((data[6] & 0x40) == 0x40) ? true : false);
                            SettingsAvail.DigitalAmpVolumeReq = (((data[7] & 0x80) == 0x80) ? true : false);
                            SettingsAvail.DigitalAmpVolumeSet = (((data[7] & 0x40) == 0x40) ? true : false);
                            SettingsAvail.DigitalAmpFadeReq = (((data[7] & 0x20) == 0x20) ? true : false);
                            SettingsAvail.DigitalAmpFadeSet = (((data[7] & 0x10) == 0x10) ? true : false);
                            SettingsAvail.DigitalAmpBalanceReq = (((data[7] & 0x08) == 0x08) ? true : false);
                            SettingsAvail.DigitalAmpBalanceSet = (((data[7] & 0x04) == 0x04) ? true : false);
                            SettingsAvail.DigitalAmpTrebleReq = (((data[7] & 0x02) == 0x02) ? true : false);
                            SettingsAvail.DigitalAmpTrebleSet = (((data[7] & 0x01) == 0x01) ? true : false);
                            SettingsAvail.DigitalAmpMidRangeReq = (((data[8] & 0x80) == 0x80) ? true : false);
                            SettingsAvail.DigitalAmpMidRangeSet = (((data[8] & 0x40) == 0x40) ? true : false);
                            SettingsAvail.DigitalAmpBassReq = (((data[8] & 0x20) == 0x20) ? true : false);
                            SettingsAvail.DigitalAmpBassSet = (((data[8] & 0x10) == 0x10) ? true : false);
                            SettingsAvail.SurroundModeReq = (((data[17] & 0x80) == 0x80) ? true : false);
                            SettingsAvail.SurroundModeSet = (((data[17] & 0x40) == 0x40) ? true : false);
                            SettingsAvail.SurroundModeEnable = (((data[17] & 0x20) == 0x20) ? true : false);
                            SettingsAvail.SurroundModeDriver = (((data[17] & 0x10) == 0x10) ? true : false);
                            SettingsAvail.SurroundModePassanger = (((data[17] & 0x08) == 0x08) ? true : false);
                            SettingsAvail.SurroundModeRear = (((data[17] & 0x04) == 0x04) ? true : false);
                            SettingsAvail.SurroundModeAll = (((data[17] & 0x02) == 0x02) ? true : false);
                            SettingsAvail.ButtonControl = (((data[19] & 0x80) == 0x80) ? true : false);
                            SettingsAvail.TextLine1Length = data[20];
                            SettingsAvail.TextLine2Length = data[21];
                            SettingsAvail.TextLine3Length = data[22];
                            SettingsAvail.TextLine4Length = data[23];
                            //get the maxs
                            if (SettingsAvail.DigitalAmpVolumeReq || SettingsAvail.DigitalAmpVolumeSet)
                            {
                                // Amp maxima sit in bytes 11 to 16 in the order volume, fade,
                                // balance, treble, mid, bass; a maximum is updated only when its
                                // control is requestable or settable, otherwise the previous
                                // value, 0 at first, stays.
                                AmpVolumeMax = data[11];

                            }
                            if (SettingsAvail.DigitalAmpFadeReq || SettingsAvail.DigitalAmpFadeSet)
                            {
                                AmpFadeMax = data[12];

                            }
                            if (SettingsAvail.DigitalAmpBalanceReq || SettingsAvail.DigitalAmpBalanceSet)
                            {
                                AmpBalanceMax = data[13];

                            }
                            if (SettingsAvail.DigitalAmpTrebleReq || SettingsAvail.DigitalAmpTrebleSet)
                            {
                                AmpTrebleMax = data[14];

                            }
                            if (SettingsAvail.DigitalAmpMidRangeReq || SettingsAvail.DigitalAmpMidRangeSet)
                            {
                                AmpMidsMax = data[15];

                            }
                            if (SettingsAvail.DigitalAmpBassReq || SettingsAvail.DigitalAmpBassSet)
                            {
                                AmpBassMax = data[16];

                            }
                            // Value requests are not sent here but from a timer two seconds later.
                            Start();
                            break;
                        // infotainment mode
                        case 0x03:
                            InfotainmentMode = data[5];
                            break;
                        case 0x05:
                            try
                            {
                                // Byte 4 gives the text length, and the bytes from index 5 are
                                // decoded with Encoding.Default. A length running past the end of
                                // the buffer throws, and the line is set to empty.
                                TextLine1 = System.Text.Encoding.Default.GetString(data, 5, data[4]);
                            }
                            catch (Exception E)
                            {
                                TextLine1 = "";
                            }

                            break;
                        case 0x06:
                            try
                            {
                                TextLine2 = System.Text.Encoding.Default.GetString(data, 5, data[4]);
                            }
                            catch (Exception E)
                            {
                                TextLine2 = "";
                            }
                            break;
                        case 0x07:
                            try
                            {
                                TextLine3 = System.Text.Encoding.Default.GetString(data, 5, data[4]);
                            }
                            catch (Exception E)
                            {
                                TextLine3 = "";
                            }
                            break;
                        case 0x08:
                            try
                            {
                                TextLine4 = System.Text.Encoding.Default.GetString(data, 5, data[4]);
                            }
                            catch (Exception E)
                            {
                                TextLine4 = "";
                            }
                            break;
                        case 0x0C:
                            // Mode and amp replies store data[5] unchanged.
                            BluetoothMode = data[5];
                            break;
                        case 0x0E:
                            SatMode = data[5];
                            break;
                        case 0x11:
                            TelematicsMode = data[5];
                            break;
                        case 0x14:
                            SurroundMode = data[5];
                            break;
                        case 0x17:
                            AmpVolume = data[5];
                            break;
                        case 0x1A:
                            AmpFade = data[5];
                            break;
                        case 0x1D:
                            AmpBalance = data[5];
                            break;
                        case 0x20:
                            AmpTreble = data[5];
                            break;
                        case 0x23:
                            AmpMids = data[5];
                            break;
                        case 0x26:
                            AmpBass = data[5];
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Only failures outside the text cases land here, such as a feature reply
                    // shorter than 24 bytes.
                    Console.WriteLine("Infotainment rx exception");
                    ret = false;
                }
                return ret;
            }

            /// <summary>
            /// Used to handle get commands from the above class
            /// Uses the key bytes and sometimes an argument object
            /// </summary>
            /// <param name="key"> Method key</param>
            /// <param name="arg">extra data if needed</param>
            /// <returns></returns>
            public object GetValue(InfotainmentKeys key, object arg)
            {
                // Null for set keys and for numbers outside the enum.
                object val = null;
                try
                {
                    switch (key)
                    {
                        case InfotainmentKeys.GetSurrundMode:
                            // Surround mode comes back as an enum; the amp values come back as
                            // int.
                            val = (InfotainmentSurroundModeValues)SurroundMode;
                            break;
                        case ArrtiDevice.InfotainmentKeys.GetAmpGain:
                            val = (int)AmpVolume;
                            break;
                        case ArrtiDevice.InfotainmentKeys.GetAmpFade:
                            val = (int)AmpFade;
                            break;
                        case ArrtiDevice.InfotainmentKeys.GetAmpBalance:
                            val = (int)AmpBalance;
                            break;
                        case ArrtiDevice.InfotainmentKeys.GetAmpTreble:
                            val = (int)AmpTreble;
                            break;
                        case ArrtiDevice.InfotainmentKeys.GetAmpMid:
                            val = (int)AmpMids;
                            break;
                        case ArrtiDevice.InfotainmentKeys.GetAmpBass:
                            val = (int)AmpBass;
                            break;
                        // Availability keys read the feature flags, false until the 0xFF reply.
                        case ArrtiDevice.InfotainmentKeys.AmpGainReqAvail:
                            val = SettingsAvail.DigitalAmpVolumeReq;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpGainSetAvail:
                            val = SettingsAvail.DigitalAmpVolumeSet;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpFadeReqAvail:
                            val = SettingsAvail.DigitalAmpFadeReq;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpFadeSetAvail:
                            val = SettingsAvail.DigitalAmpFadeSet;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpBalReqAvail:
                            val = SettingsAvail.DigitalAmpBalanceReq;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpBalSetAvail:
                            val = SettingsAvail.DigitalAmpBalanceSet;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpTrebleReqAvail:
                            val = SettingsAvail.DigitalAmpTrebleReq;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpTrebleSetAvail:
                            val = SettingsAvail.DigitalAmpTrebleSet;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpMidReqAvail:
                            val = SettingsAvail.DigitalAmpMidRangeReq;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpMidSetAvail:
                            val = SettingsAvail.DigitalAmpMidRangeSet;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpBassReqAvail:
                            val = SettingsAvail.DigitalAmpBassReq;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpBassSetAvail:
                            val = SettingsAvail.DigitalAmpBassSet;
                            break;
                        // Maxima are widened to int and stay 0 for controls the device did not
                        // flag.
                        case ArrtiDevice.InfotainmentKeys.AmpMaxGain:
                            val = (int)AmpVolumeMax;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpMaxFade:
                            val = (int)AmpFadeMax;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpMaxBalance:
                            val = (int)AmpBalanceMax;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpMaxTreble:
                            val = (int)AmpTrebleMax;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpMaxMid:
                            val = (int)AmpMidsMax;
                            break;
                        case ArrtiDevice.InfotainmentKeys.AmpMaxBass:
                            val = (int)AmpBassMax;
                            break;
                        case ArrtiDevice.InfotainmentKeys.SurroundModeReqAvail:
                            val = SettingsAvail.SurroundModeReq;
                            break;
                        case ArrtiDevice.InfotainmentKeys.SurroundModeSetAvail:
                            val = SettingsAvail.SurroundModeSet;
                            break;
                        case ArrtiDevice.InfotainmentKeys.SurroundModeOnOffAvail:
                            val = SettingsAvail.SurroundModeEnable;
                            break;
                        case ArrtiDevice.InfotainmentKeys.SurroundModeDriverAvail:
                            val = SettingsAvail.SurroundModeDriver;
                            break;
                        case ArrtiDevice.InfotainmentKeys.SurroundModePassengerAvail:
                            val = SettingsAvail.SurroundModePassanger;
                            break;
                        case ArrtiDevice.InfotainmentKeys.SurroundModeRearAvail:
                            val = SettingsAvail.SurroundModeRear;
                            break;
                        case ArrtiDevice.InfotainmentKeys.SurroundModeAllAvail:
                            val = SettingsAvail.SurroundModeAll;
                            break;
                    }
                }
                catch (Exception E)
                {
                }
                return val;
            }

            /// <summary>
            /// Handle set calls from the arrti class above
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="value">Used to send any extra data as needed</param>
            public void SetValue(InfotainmentKeys key, object value)
            {
                // An unboxing failure inside the try drops the command without any message.
                try
                {
                    byte[] data;
                    switch (key)
                    {
                        case InfotainmentKeys.SetSurroundMode:
                            data = new byte[1];
                            // Each set sends one byte: the unboxed int truncated, so 256 sends 0.
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x12, data, 1);
                            break;
                        case InfotainmentKeys.SetAmpGain:
                            data = new byte[1];
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x15, data, 1);
                            break;
                        case InfotainmentKeys.SetAmpFade:
                            data = new byte[1];
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x18, data, 1);
                            break;
                        case InfotainmentKeys.SetAmpBalance:
                            data = new byte[1];
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x1B, data, 1);
                            break;
                        case InfotainmentKeys.SetAmpTreble:
                            data = new byte[1];
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x1E, data, 1);
                            break;
                        case InfotainmentKeys.SetAmpMid:
                            data = new byte[1];
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x21, data, 1);
                            break;
                        case InfotainmentKeys.SetAmpBass:
                            data = new byte[1];
                            data[0] = (byte)((int)value);
                            Send(MAJOR_CMD, 0x24, data, 1);
                            break;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Startup timer for reading device get out instead of keep sending which causes issue with the device
            /// Hack fix due to the arrti device not receiving all Get requests if you send to many in a small period
            /// </summary>
            private void Start()
            {
                // Fires once after 2000 ms: the handler disposes the timer that fired.
                // System.Timers.Timer raises Elapsed on a thread pool thread, so these sends do not
                // run on the UI thread.
                _timer = new System.Timers.Timer(2000);
                // Each 0xFF reply creates a new timer and overwrites _timer; an earlier timer
                // still fires and disposes itself, so two feature replies close together send the
                // value requests twice.
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
                _timer.Enabled = true;
            }

            /// <summary>
            /// Sends the rest of the Get commands after a brief time
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                //send the rest of the config
                if (SettingsAvail.DigitalAmpVolumeReq || SettingsAvail.DigitalAmpVolumeSet)
                {
                    // Requests go only to amp controls flagged as requestable or settable; the
                    // flags are read when the timer fires, so a later feature reply's flags are
                    // the ones used.
                    Send(MAJOR_CMD, 0x16, null, 0);
                }
                if (SettingsAvail.DigitalAmpFadeReq || SettingsAvail.DigitalAmpFadeSet)
                {
                    Send(MAJOR_CMD, 0x19, null, 0);
                }
                if (SettingsAvail.DigitalAmpBalanceReq || SettingsAvail.DigitalAmpBalanceSet)
                {
                    Send(MAJOR_CMD, 0x1C, null, 0);
                }
                if (SettingsAvail.DigitalAmpTrebleReq || SettingsAvail.DigitalAmpTrebleSet)
                {
                    Send(MAJOR_CMD, 0x1F, null, 0);
                }
                if (SettingsAvail.DigitalAmpMidRangeReq || SettingsAvail.DigitalAmpMidRangeSet)
                {
                    Send(MAJOR_CMD, 0x22, null, 0);
                }
                if (SettingsAvail.DigitalAmpBassReq || SettingsAvail.DigitalAmpBassSet)
                {
                    Send(MAJOR_CMD, 0x25, null, 0);
                }
                if (SettingsAvail.SurroundModeReq || SettingsAvail.SurroundModeSet || SettingsAvail.SurroundModeEnable ||
                                SettingsAvail.SurroundModeDriver || SettingsAvail.SurroundModePassanger || SettingsAvail.SurroundModeRear ||
                                SettingsAvail.SurroundModeAll)
                {
                    // One surround request covers all seven surround flags: any of them set sends
                    // it.
                    Send(MAJOR_CMD, 0x13, null, 0);
                }
                ((System.Timers.Timer)sender).Dispose();
            }
        }

        /// <summary>
        /// Represents the ARRTI Interface User options module
        /// </summary>
        class ArrtiInterfaceUserOptions : Base.ArrtiBase
        {
            /// <summary>
            /// Major cmd for this class
            /// </summary>
            public const byte MAJOR_CMD = 0x90;

            /// <summary>
            /// Structure to handle the features available from the arrti device
            /// </summary>
            private struct AvailableSettings
            {
                /// <summary>
                /// Flags from the features reply; every such reply clears them all before applying
                /// its bits.
                /// </summary>
                public bool Latched;
                public bool Pulsed;
                public bool Footbrake;
                public bool Door;
                public bool Alpine;
                public bool Trunk;
                public bool PioneerPb;
                public bool ChimeVolume;
                public bool RealTimeFade;
                public bool HvacControl;
            }

            /// <summary>
            /// Reference struct
            /// </summary>
            private AvailableSettings Settings;

            /// <summary>
            /// Data requested from arrti device
            /// </summary>
            private byte Prog12VOutMode;
            /// <summary>
            /// Prog12VOutPulseTime holds tenths of a second: 25 is read back as 2.5.
            /// </summary>
            private byte Prog12VOutPulseTime;
            private byte PioneerPbMode;
            private byte ChimeVol;
            private bool RealTimeFade;
            private bool HvacControl;

            /// <summary>
            /// Constructor send Request features from device
            /// </summary>
            public ArrtiInterfaceUserOptions()
            {
                // Requests the features that Rx decodes under minor 0x02.
                Send(MAJOR_CMD, 0x01, null, 0);
            }

            /// <summary>
            /// Handles UI rx data from the arrti device
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public bool Rx(byte[] data)
            {
                // Returns true for every minor, so each IUO packet reaches the UI, even one that
                // matches no case.
                bool ret = true;
                byte inCmd = data[3];
                switch (inCmd)
                {
                    case 0x02:
                        // All flags are cleared first so a feature missing from a later reply is
                        // also dropped here.
                        Settings.Latched = false;
                        Settings.Pulsed = false;
                        Settings.Footbrake = false;
                        Settings.Door = false;
                        Settings.Alpine = false;
                        Settings.Trunk = false;
                        Settings.PioneerPb = false;
                        Settings.ChimeVolume = false;
                        Settings.RealTimeFade = false;
                        Settings.HvacControl = false;
                        try
                        {
                            // Byte 5 bits: 0x80 latched, 0x40 pulsed, 0x20 footbrake, 0x10 door,
                            // 0x08 Alpine, 0x04 Pioneer, 0x02 trunk, 0x01 chime. The bits are
                            // tested out of order, but each sets only its own flag.
                            if ((data[5] & 0x02) == 0x02)
                            {
                                Settings.Trunk = true;
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Trunk Available");
                            }
                            if ((data[5] & 0x08) == 0x08)
                            {
                                Settings.Alpine = true;
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Alpine FB Available");
                            }
                            if ((data[5] & 0x10) == 0x10)
                            {
                                Settings.Door = true;
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Door Available");
                            }
                            if ((data[5] & 0x40) == 0x40)
                            {
                                Settings.Pulsed = true;
                                // The pulsed, Pioneer and chime features each trigger a request
                                // for their current value as soon as they are seen.
                                Send(MAJOR_CMD, 0x0A, null, 0);
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Pulsed Available");
                            }
                            if ((data[5] & 0x80) == 0x80)
                            {
                                Settings.Latched = true;
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Latched Available");
                            }
                            if ((data[5] & 0x20) == 0x20)
                            {
                                Settings.Footbrake = true;
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Footbrake Available");
                            }
                            if ((data[5] & 0x04) == 0x04)
                            {
                                Settings.PioneerPb = true;
                                Send(MAJOR_CMD, 0x07, null, 0);
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Pioneer PB Available");
                            }
                            if ((data[5] & 0x01) == 0x01)
                            {
                                Settings.ChimeVolume = true;
                                Send(MAJOR_CMD, 0x0D, null, 0);
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Chime Available");
                            }
                            // The 12 V output mode request goes out whatever the bits say.
                            Send(MAJOR_CMD, 0x04, null, 0);
                            if (!Settings.Pulsed)
                            {
                                // Only a console message; nothing else depends on it.
                                Console.WriteLine("No pulsed");
                            }
                            // Byte 6 bit 0x01 is real-time fade and 0x02 HVAC control; each also
                            // requests its current value.
                            if ((data[6] & 0x01) > 0)
                            {
                                Settings.RealTimeFade = true;
                                Send(MAJOR_CMD, 0x10, null, 0);
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: Real time fade Available");
                            }
                            if ((data[6] & 0x02) > 0)
                            {
                                Settings.HvacControl = true;
                                Send(MAJOR_CMD, 0x13, null, 0);
                                Logging.LogFile.WriteToLog("ARRTI_InterfaceUserOptions: HVAC control Available");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A short packet stops decoding at the bad index: flags set before it
                            // stay, later ones stay false, and Rx still returns true.
                            Console.WriteLine(ex.Message);
                        }
                        break;
                    case 0x05:
                        // Value replies keep the raw byte; conversion to enums, bools or seconds
                        // happens in GetValue.
                        Prog12VOutMode = data[5];
                        break;
                    case 0x08:
                        PioneerPbMode = data[5];
                        break;
                    case 0x0B:
                        Prog12VOutPulseTime = data[5];
                        break;
                    case 0x0E:
                        ChimeVol = data[5];
                        break;
                    case 0x11:
                        RealTimeFade = data[5] > 0;
                        break;
                    case 0x14:
                        HvacControl = data[5] > 0;
                        break;
                }
                return ret;
            }

            /// <summary>
            /// Handles get requests from other classes above
            /// </summary>
            /// <param name="key">method key</param>
            /// <param name="arg">additional data</param>
            /// <returns></returns>
            public object GetValue(IUOKeys key, object arg)
            {
                object val = null;
                try
                {
                    switch (key)
                    {
                        case IUOKeys.GetProg12VOut:
                            // The mode byte is cast to the enum; a byte outside 0 to 6 comes back
                            // as an unnamed value.
                            val = (IUOProg12VOutModeValues)Prog12VOutMode;
                            break;
                        case IUOKeys.GetPioneerPBMode:
                            // Any non-zero Pioneer byte reads as true.
                            val = (PioneerPbMode > 0 ? true : false);
                            break;
                        case IUOKeys.GetSwcPulseTime:
                            // The pulse byte is divided by ten: 15 returns 1.5 as a double.
                            val = ConvertSwcPulseTime(Prog12VOutPulseTime);
                            break;
                        case IUOKeys.GetChimeVolume:
                            val = (IUOChimeVolumeValues)ChimeVol;
                            break;
                        case IUOKeys.GetRealTimeFade:
                            val = RealTimeFade;
                            break;
                        case IUOKeys.GetHvacControl:
                            val = HvacControl;
                            break;
                        case IUOKeys.Prog12VOutLatchedOutputAvail:
                            val = Settings.Latched;
                            break;
                        case IUOKeys.Prog12VOutPulsedOutputAvail:
                            val = Settings.Pulsed;
                            break;
                        case IUOKeys.Prog12VOutFootBrakeOutputAvail:
                            val = Settings.Footbrake;
                            break;
                        case IUOKeys.Prog12VOutDoorOutputAvail:
                            val = Settings.Door;
                            break;
                        case IUOKeys.Prog12VOutAlpineFootBrakeAvail:
                            val = Settings.Alpine;
                            break;
                        case IUOKeys.PionnerPBLogicAvail:
                            val = Settings.PioneerPb;
                            break;
                        case IUOKeys.Prog12VOutTrunkOutputAvail:
                            val = Settings.Trunk;
                            break;
                        case IUOKeys.ChimeVolumeAvail:
                            val = Settings.ChimeVolume;
                            break;
                        case IUOKeys.GetAllAvailableProg12VOutModes:
                            // A fresh array is built on each call: with latched and door available
                            // it is {None, Latched, Door}; None is listed even when no mode is
                            // available.
                            System.Collections.Generic.List<IUOProg12VOutModeValues> modes = new System.Collections.Generic.List<IUOProg12VOutModeValues>();
                            modes.Add(IUOProg12VOutModeValues.None);
                            if (Settings.Latched)
                            {
                                modes.Add(IUOProg12VOutModeValues.Latched);
                            }
                            if (Settings.Pulsed)
                            {
                                modes.Add(IUOProg12VOutModeValues.Pulsed);
                            }
                            if (Settings.Footbrake)
                            {
                                modes.Add(IUOProg12VOutModeValues.Footbrake);
                            }
                            if (Settings.Door)
                            {
                                modes.Add(IUOProg12VOutModeValues.Door);
                            }
                            if (Settings.Alpine)
                            {
                                modes.Add(IUOProg12VOutModeValues.Alpine);
                            }
                            if (Settings.Trunk)
                            {
                                modes.Add(IUOProg12VOutModeValues.Trunk);
                            }
                            val = modes.ToArray();
                            break;
                        case IUOKeys.RealTimeFadeAvail:
                            val = Settings.RealTimeFade;
                            break;
                        case IUOKeys.HvacControlAvail:
                            val = Settings.HvacControl;
                            break;
                    }
                }
                catch (Exception e)
                {

                }
                return val;
            }

            /// <summary>
            /// Handles set requests from above classes
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="value">Additional argument data</param>
            public void SetValue(IUOKeys key, object value)
            {
                try
                {
                    byte[] data;
                    switch (key)
                    {
                        case IUOKeys.SetProg12VOut:
                            // value must be a boxed int; that number is the mode byte the device
                            // receives.
                            data = new byte[] { (byte)(int)value };
                            Send(MAJOR_CMD, 0x03, data, 1);
                            break;
                        case IUOKeys.SetPioneerPBMode:
                            // Bools go out as 1 or 0.
                            data = new byte[] { (bool)value ? (byte)1 : (byte)0};
                            Send(MAJOR_CMD, 0x06, data, 1);
                            break;
                        case IUOKeys.SetSwcPulseTime:
                            // value must be a boxed double; 1.5 sends 15.
                            data = new byte[] { ConvertSwcPulseTime((double)value) };
                            Send(MAJOR_CMD, 0x09, data, 1);
                            break;
                        case IUOKeys.SetChimeVolume:
                            data = new byte[] { (byte)(int)value };
                            Send(MAJOR_CMD, 0x0C, data, 1);
                            break;
                        case IUOKeys.SetRealTimeFade:
                            data = new byte[] { (bool)value ? (byte)1 : (byte)0 };
                            Send(MAJOR_CMD, 0x0F, data, 1);
                            break;
                        case IUOKeys.SetHvacControl:
                            data = new byte[] { (bool)value ? (byte)1 : (byte)0 };
                            Send(MAJOR_CMD, 0x12, data, 1);
                            break;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Helper method to convert pulse time to the proper value
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            private double ConvertSwcPulseTime(byte value)
            {
                // Tenths to seconds: bytes 0 to 255 map to 0.0 to 25.5.
                return (value / 10.0);
            }

            /// <summary>
            /// Helper method to convert value to the proper pulse time value
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            private byte ConvertSwcPulseTime(double value)
            {
                // Seconds to tenths, truncating toward zero, so 2.57 becomes 25; the two overloads
                // differ only by parameter type.
                return (byte)(value * 10.0);
            }
        }

        /// <summary>
        /// Describes a single vehicle setting, its menu placement and its commands
        /// </summary>
        private struct Setting
        {
            /// <summary>
            /// MenuKey is an array so one setting can appear in several top menus; CreateTopMenu
            /// and CreateSubMenu walk every entry.
            /// </summary>
            public int[] MenuKey;
            /// <summary>
            /// ItemKey is the protocol's item enum value; BM21, TY11 and FD21 also use it as the
            /// array index, so their tables must list settings in enum order.
            /// </summary>
            public int ItemKey;
            public string Name;
            public VehicleSettingSettingType Type;
            /// <summary>
            /// Raw byte from the last reply; for list settings it indexes Values.
            /// </summary>
            public int CurrentValue;
            public string[] Values;
            /// <summary>
            /// Min and Max are -1 for list settings and the numeric range otherwise.
            /// </summary>
            public int Min;
            public int Max;
            public bool UsesStrings;
            /// <summary>
            /// False until the protocol's feature reply sets the setting's bit; inactive settings
            /// are left out of both menus.
            /// </summary>
            public bool Active;
            /// <summary>
            /// Each setting carries its own set, request and reply minor commands, and Rx matches
            /// replies by ReplyCmd.
            /// </summary>
            public byte SetCmd;
            public byte ReqCmd;
            public byte ReplyCmd;

            /// <summary>
            /// Setting in a single menu with a list of value strings
            /// </summary>
            public Setting(int _ItemKey, int _MenuKey, string _Name, VehicleSettingSettingType _Type, int _CurrentValue, byte _SetCmd, byte _ReqCmd, byte _ReplyCmd, string[] _Values)
                : this(_ItemKey, new int[] { _MenuKey }, _Name, _Type, _CurrentValue, _SetCmd, _ReqCmd, _ReplyCmd, _Values)
            {
            }

            /// <summary>
            /// Setting in several menus with a list of value strings
            /// </summary>
            public Setting(int _ItemKey, int[] _MenuKey, string _Name, VehicleSettingSettingType _Type, int _CurrentValue, byte _SetCmd, byte _ReqCmd, byte _ReplyCmd, string[] _Values)
            {
                MenuKey = _MenuKey;
                ItemKey = _ItemKey;
                Name = _Name;
                Type = _Type;
                CurrentValue = _CurrentValue;
                Values = _Values;
                // List settings have no numeric range.
                Min = -1;
                Max = -1;
                //toggles are shown as on/off, everything else uses the value strings
                UsesStrings = (_Type != VehicleSettingSettingType.Toggle);
                Active = false;
                SetCmd = _SetCmd;
                ReqCmd = _ReqCmd;
                ReplyCmd = _ReplyCmd;
            }

            /// <summary>
            /// Numeric setting in a single menu
            /// </summary>
            public Setting(int _ItemKey, int _MenuKey, string _Name, VehicleSettingSettingType _Type, int _CurrentValue, byte _SetCmd, byte _ReqCmd, byte _ReplyCmd, int _Min, int _Max)
                : this(_ItemKey, new int[] { _MenuKey }, _Name, _Type, _CurrentValue, _SetCmd, _ReqCmd, _ReplyCmd, _Min, _Max)
            {
            }

            /// <summary>
            /// Numeric setting in several menus
            /// </summary>
            public Setting(int _ItemKey, int[] _MenuKey, string _Name, VehicleSettingSettingType _Type, int _CurrentValue, byte _SetCmd, byte _ReqCmd, byte _ReplyCmd, int _Min, int _Max)
            {
                MenuKey = _MenuKey;
                ItemKey = _ItemKey;
                Name = _Name;
                Type = _Type;
                CurrentValue = _CurrentValue;
                // Numeric settings have no value list, so UsesStrings must stay false or
                // CreateSubMenu would index a null array.
                Values = null;
                Min = _Min;
                Max = _Max;
                UsesStrings = false;
                Active = false;
                SetCmd = _SetCmd;
                ReqCmd = _ReqCmd;
                ReplyCmd = _ReplyCmd;
            }
        }

        /// <summary>
        /// Represents the ARRTI vehicle settings module, hands off to the vehicle specific protocol
        /// </summary>
        class ArrtiVehicleSettings : Base.ArrtiBase
        {
            /// <summary>
            /// Major cmd for the generic vehicle settings commands
            /// </summary>
            public const byte MAJOR_CMD = 0x70;

            /// <summary>
            /// Vehicle specific protocol handlers
            /// </summary>
            private ArrtiVehicleSettings_FD21 FD21;
            /// <summary>
            /// One slot per handled protocol; ParseGenericVsRx creates each on demand and none is
            /// set back to null, so a handler from an earlier protocol report stays alive.
            /// </summary>
            private ArrtiVehicleSettings_CH41 CH41;
            private ArrtiVehicleSettings_BM21 BM21;
            private ArrtiVehicleSettings_TY11 TY11;

            /// <summary>
            /// Protocol reported by the device
            /// </summary>
            private VehicleSettingType VsType;

            /// <summary>
            /// Constructor, requests the supported vehicle protocol
            /// </summary>
            public ArrtiVehicleSettings()
            {
                // Asks which protocol the vehicle uses; ParseGenericVsRx reads the answer.
                Send(MAJOR_CMD, 0x01, null, 0);
            }

            /// <summary>
            /// Routes rx data to the matching vehicle protocol
            /// </summary>
            /// <param name="data">Data buffer from arrti</param>
            /// <returns></returns>
            public bool Rx(byte[] data)
            {
                // Starts true, so the generic protocol reply, a missing handler and majors with no
                // case (0x71, 0x72, 0x75, 0x78 to 0x7A) all still notify the UI.
                bool update = true;
                try
                {
                    // Routes on the major byte again, not on VsType, so a packet for any created
                    // protocol handler is decoded even if another protocol is current.
                    switch (data[2])
                    {
                        case MAJOR_CMD:
                            ParseGenericVsRx(data);
                            break;
                        case ArrtiVehicleSettings_CH41.MAJOR_CMD:
                            if (CH41 != null)
                            {
                                update = CH41.Rx(data);
                            }
                            break;
                        case ArrtiVehicleSettings_BM21.MAJOR_CMD:
                            if (BM21 != null)
                            {
                                update = BM21.Rx(data);
                            }
                            break;
                        case ArrtiVehicleSettings_FD21.MAJOR_CMD:
                            if (FD21 != null)
                            {
                                update = FD21.Rx(data);
                            }
                            break;
                        case ArrtiVehicleSettings_TY11.MAJOR_CMD:
                            if (TY11 != null)
                            {
                                update = TY11.Rx(data);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is not printed, and the packet is reported as causing no
                    // update.
                    Console.WriteLine("Vehicle settings rx exception");
                    update = false;
                }
                return update;
            }

            /// <summary>
            /// Handles get requests for the active vehicle protocol
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">Additional data</param>
            /// <returns></returns>
            public object GetValue(VehicleSettingKey key, object arg)
            {
                object val = null;
                try
                {
                    // Reads and writes go to the handler for VsType; GM51, GM41 and BM11 have no
                    // case, so for them GetValue returns null and SetValue does nothing.
                    switch (VsType)
                    {
                        case VehicleSettingType.CH41:
                            if (CH41 != null)
                            {
                                val = CH41.GetValue(key, arg);
                            }
                            break;
                        case VehicleSettingType.BM21:
                            if (BM21 != null)
                            {
                                val = BM21.GetValue(key, arg);
                            }
                            break;
                        case VehicleSettingType.FD21:
                            if (FD21 != null)
                            {
                                val = FD21.GetValue(key, arg);
                            }
                            break;
                        case VehicleSettingType.TY11:
                            if (TY11 != null)
                            {
                                val = TY11.GetValue(key, arg);
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                }
                return val;
            }

            /// <summary>
            /// Handles set requests for the active vehicle protocol
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="value">Additional argument data</param>
            public void SetValue(VehicleSettingKey key, object value)
            {
                try
                {
                    switch (VsType)
                    {
                        case VehicleSettingType.CH41:
                            if (CH41 != null)
                            {
                                CH41.SetValue(key, value);
                            }
                            break;
                        case VehicleSettingType.BM21:
                            if (BM21 != null)
                            {
                                BM21.SetValue(key, value);
                            }
                            break;
                        case VehicleSettingType.FD21:
                            if (FD21 != null)
                            {
                                FD21.SetValue(key, value);
                            }
                            break;
                        case VehicleSettingType.TY11:
                            if (TY11 != null)
                            {
                                TY11.SetValue(key, value);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Reads the protocol reply and creates or refreshes the matching handler
            /// </summary>
            /// <param name="data">Data buffer from arrti</param>
            private void ParseGenericVsRx(byte[] data)
            {
                // Only minor 0x02 carries the protocol bits; every other generic reply is ignored.
                if (data[3] != 0x02)
                {
                    return;
                }

                // The highest set bit wins: 0x30 selects CH41 even though the BM21 bit is also
                // set.
                if ((data[5] & 0x80) > 0)
                {
                    VsType = VehicleSettingType.GM51;
                }
                else if ((data[5] & 0x40) > 0)
                {
                    VsType = VehicleSettingType.GM41;
                }
                else if ((data[5] & 0x20) > 0)
                {
                    VsType = VehicleSettingType.CH41;
                    // A repeated CH41 report keeps the handler and its values but clears the
                    // active flags and asks for the features again.
                    if (CH41 == null)
                    {
                        CH41 = new ArrtiVehicleSettings_CH41();
                    }
                    else
                    {
                        CH41.Refresh();
                    }
                }
                else if ((data[5] & 0x10) > 0)
                {
                    VsType = VehicleSettingType.BM21;
                    if (BM21 == null)
                    {
                        BM21 = new ArrtiVehicleSettings_BM21();
                    }
                    else
                    {
                        BM21.Refresh();
                    }
                }
                else if ((data[5] & 0x08) > 0)
                {
                    // BM11 sets only the type; no handler exists for it.
                    VsType = VehicleSettingType.BM11;
                }
                else if ((data[5] & 0x04) > 0)
                {
                    VsType = VehicleSettingType.FD21;
                    if (FD21 == null)
                    {
                        // FD21 and TY11 are created once; a repeated report leaves the existing
                        // handler as it is, without a refresh.
                        FD21 = new ArrtiVehicleSettings_FD21();
                    }
                }
                else if ((data[5] & 0x02) > 0)
                {
                    VsType = VehicleSettingType.TY11;
                    if (TY11 == null)
                    {
                        TY11 = new ArrtiVehicleSettings_TY11();
                    }
                }
            }
        }

        /// <summary>
        /// Vehicle settings for the CH41 protocol
        /// </summary>
        class ArrtiVehicleSettings_CH41 : Base.ArrtiBase
        {
            /// <summary>
            /// Major cmd for this protocol
            /// </summary>
            public const byte MAJOR_CMD = 0x73;

            /// <summary>
            /// Item keys of the CH41 settings
            /// </summary>
            public enum CH41_ItemKeys
            {
                /// <summary>
                /// Item keys are matched by value through SetSettingsActive, so the CH41 table may
                /// list settings in any order.
                /// </summary>
                Language = 0,
                Units,
                ClockType,
                DistanceUnits,
                TemperatureUnits,
                DisplayTripB,
                ClockHour,
                ClockMinute,
                DateMonth,
                DateDay,
                DateYear,
                ParkSense,
                RearParkSenseVolume,
                FrontParkSenseVolume,
                TiltSideMirrorsReverse,
                RainSensingAutoWipers,
                HillStartAssist,
                BlindSpotAlert,
                ForwardCollisionWarning,
                ForwardCollisionWarningActiveBraking,
                BackupCameraActiveGuidelines,
                BrakeServiceMode,
                AutoParkBrake,
                HeadlightOffDelay,
                HeadlightIlluminationApproach,
                HeadlightsWithWipers,
                AutoDimHighBeams,
                FlashHeadlightsWithLock,
                DaytimeRunningLights,
                SteeringDirectedHeadlights,
                AutoDoorLocks,
                AutoUnlockOnExit,
                SoundHornWithLock,
                SoundHornWithRemoteStart,
                FirstPressKeyFobUnlocks,
                PassiveEntry,
                PersonalSettingsLinkKeyFob,
                PowerLiftGateChime,
                AutoOnDriverHeatedSeatsWithVehicleStart,
                EasyExitSeats,
                EngineOffPowerDelay,
                FlashLightsWithLower,
                SoundHornWithLower,
                DisplaySuspensionMessages,
                TransportMode,
                AeroMode,
                TireJackMode,
                WheelAlignmentMode,
                AutoEntryExitSuspension,
                MirrorDimmer,
                TrailerSelection,
                TrailerBrakeSetting,
                CompassCalibration,
                CompassVariance,
                EasyExitEnterSuspension,
                ElectricParkBrakeServiceMode,
                BackupCameraFixedGuidelines,
                SpeedUnits,
                ConsumptionUnits,
                PressureUnits,
                PowerSteeringMode,
                LaneSenseWarningMode,
                LaneSenseWarningStrength,
                HeadlightSensativity,
                GreetingLights,
                CorneringLights
            }

            /// <summary>
            /// Top menus of the CH41 settings
            /// </summary>
            private enum VsCh41MenuKey
            {
                /// <summary>
                /// Member order is not the display order: CreateTopMenu lists menus in the order
                /// their first active setting appears in the table.
                /// </summary>
                Display = 0,
                SafetyDrivingAssistance,
                Lights,
                DoorsLocks,
                AutoOnComfort,
                EngineOffOptions,
                Suspension,
                ClimateControls,
                TrailerSettings,
                CompassSettings
            }

            /// <summary>
            /// All settings known for this protocol
            /// </summary>
            private Setting[] Settings;

            /// <summary>
            /// Display names of the top menus
            /// </summary>
            private Dictionary<VsCh41MenuKey, string> TopMenuDict = new Dictionary<VsCh41MenuKey, string>
            {
                {VsCh41MenuKey.Display, "Display"},
                {VsCh41MenuKey.SafetyDrivingAssistance, "Safety & Driving Assistance"},
                {VsCh41MenuKey.Lights, "Lights"},
                {VsCh41MenuKey.DoorsLocks, "Doors & Locks"},
                {VsCh41MenuKey.AutoOnComfort, "Auto-On Comfort"},
                {VsCh41MenuKey.EngineOffOptions, "Engine Off Options"},
                {VsCh41MenuKey.Suspension, "Suspension"},
                {VsCh41MenuKey.ClimateControls, "Climate Controls"},
                {VsCh41MenuKey.TrailerSettings, "Trailer Settings"},
                {VsCh41MenuKey.CompassSettings, "Compass Settings"}
            };

            /// <summary>
            /// Constructor, requests the available settings
            /// </summary>
            public ArrtiVehicleSettings_CH41()
            {
                // Requests the available settings; the table is built right after, with every
                // entry inactive.
                Send(MAJOR_CMD, 0xF0, null, 0);
                CreateSettingsArray();
            }

            /// <summary>
            /// Builds the table of settings
            /// </summary>
            private void CreateSettingsArray()
            {
                // Each row holds item key, menu, display name, type, start value, then set,
                // request and reply minor commands, and either a value list or a numeric Min and
                // Max. Rx updates every row whose ReplyCmd matches, so each reply command appears
                // once in the table.
                Settings = new Setting[]
                {
                    new Setting((int)CH41_ItemKeys.Language, (int)VsCh41MenuKey.Display, "Language", VehicleSettingSettingType.SetValue, 0, 0x01, 0x02, 0x03, new string[] { "English", "Spanish", "French" }),
                    new Setting((int)CH41_ItemKeys.Units, (int)VsCh41MenuKey.Display, "Units", VehicleSettingSettingType.SetValue, 0, 0x04, 0x05, 0x06, new string[] { "US", "Metric" }),
                    new Setting((int)CH41_ItemKeys.ParkSense, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Park Sense", VehicleSettingSettingType.SetValue, 0, 0x07, 0x08, 0x09, new string[] { "Sound Only", "Sound & Display" }),
                    new Setting((int)CH41_ItemKeys.RearParkSenseVolume, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Rear Park Sense Volume", VehicleSettingSettingType.SetValue, 0, 0x0A, 0x0B, 0x0C, new string[] { "Low", "Medium", "High" }),
                    new Setting((int)CH41_ItemKeys.FrontParkSenseVolume, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Front Park Sense Volume", VehicleSettingSettingType.SetValue, 0, 0x0D, 0x0E, 0x0F, new string[] { "Low", "Medium", "High" }),
                    new Setting((int)CH41_ItemKeys.TiltSideMirrorsReverse, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Tilt Side Mirrors in Reverse", VehicleSettingSettingType.Toggle, 0, 0x10, 0x11, 0x12, null),
                    new Setting((int)CH41_ItemKeys.RainSensingAutoWipers, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Rain Sensing Auto Wipers", VehicleSettingSettingType.Toggle, 0, 0x13, 0x14, 0x15, null),
                    new Setting((int)CH41_ItemKeys.HillStartAssist, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Hill Start Assist", VehicleSettingSettingType.Toggle, 0, 0x16, 0x17, 0x18, null),
                    new Setting((int)CH41_ItemKeys.HeadlightOffDelay, (int)VsCh41MenuKey.Lights, "Headlight Off Delay", VehicleSettingSettingType.SetValue, 0, 0x19, 0x1A, 0x1B, new string[] { "Off", "30 Sec", "60 Sec", "90 Sec" }),
                    new Setting((int)CH41_ItemKeys.HeadlightIlluminationApproach, (int)VsCh41MenuKey.Lights, "Illumination on Approach", VehicleSettingSettingType.SetValue, 0, 0x1C, 0x1D, 0x1E, new string[] { "Off", "30 Sec", "60 Sec", "90 Sec" }),
                    new Setting((int)CH41_ItemKeys.HeadlightsWithWipers, (int)VsCh41MenuKey.Lights, "Headlights With Wipers", VehicleSettingSettingType.Toggle, 0, 0x1F, 0x20, 0x21, null),
                    new Setting((int)CH41_ItemKeys.AutoDimHighBeams, (int)VsCh41MenuKey.Lights, "Auto Dim Highbeams", VehicleSettingSettingType.Toggle, 0, 0x22, 0x23, 0x24, null),
                    new Setting((int)CH41_ItemKeys.FlashHeadlightsWithLock, (int)VsCh41MenuKey.Lights, "Flash Headlights with Lock", VehicleSettingSettingType.Toggle, 0, 0x25, 0x26, 0x27, null),
                    new Setting((int)CH41_ItemKeys.AutoDoorLocks, (int)VsCh41MenuKey.DoorsLocks, "Auto Door Lock", VehicleSettingSettingType.Toggle, 0, 0x5B, 0x5C, 0x5D, null),
                    new Setting((int)CH41_ItemKeys.AutoUnlockOnExit, (int)VsCh41MenuKey.DoorsLocks, "Auto Unlock on Exit", VehicleSettingSettingType.Toggle, 0, 0x28, 0x29, 0x2A, null),
                    new Setting((int)CH41_ItemKeys.SoundHornWithLock, (int)VsCh41MenuKey.DoorsLocks, "Sound Horn with Lock", VehicleSettingSettingType.SetValue, 0, 0x2B, 0x2C, 0x2D, new string[] { "Off", "On", "On Second Press" }),
                    new Setting((int)CH41_ItemKeys.SoundHornWithRemoteStart, (int)VsCh41MenuKey.DoorsLocks, "Sound Horn with Remote Start", VehicleSettingSettingType.Toggle, 0, 0x2E, 0x2F, 0x30, null),
                    new Setting((int)CH41_ItemKeys.FirstPressKeyFobUnlocks, (int)VsCh41MenuKey.DoorsLocks, "First Press of Key FOB Unlocks", VehicleSettingSettingType.SetValue, 0, 0x31, 0x32, 0x33, new string[] { "Driver Door", "All Doors" }),
                    new Setting((int)CH41_ItemKeys.PassiveEntry, (int)VsCh41MenuKey.DoorsLocks, "Passive Entry", VehicleSettingSettingType.Toggle, 0, 0x34, 0x35, 0x36, null),
                    new Setting((int)CH41_ItemKeys.PersonalSettingsLinkKeyFob, (int)VsCh41MenuKey.DoorsLocks, "Personal Settings Link to Key FOB", VehicleSettingSettingType.Toggle, 0, 0x37, 0x38, 0x39, null),
                    new Setting((int)CH41_ItemKeys.AutoOnDriverHeatedSeatsWithVehicleStart, (int)VsCh41MenuKey.AutoOnComfort, "Auto Heated/Cooled Seats on Vehicle Start", VehicleSettingSettingType.SetValue, 0, 0x3A, 0x3B, 0x3C, new string[] { "Off", "Remote Start", "All" }),
                    new Setting((int)CH41_ItemKeys.EasyExitSeats, (int)VsCh41MenuKey.EngineOffOptions, "Easy Exit Seats", VehicleSettingSettingType.Toggle, 0, 0x3D, 0x3E, 0x3F, null),
                    new Setting((int)CH41_ItemKeys.EngineOffPowerDelay, (int)VsCh41MenuKey.EngineOffOptions, "Engine Off Power Delay", VehicleSettingSettingType.SetValue, 0, 0x40, 0x41, 0x42, new string[] { "Off", "45 Sec", "5 Min", "10 Min" }),
                    new Setting((int)CH41_ItemKeys.FlashLightsWithLower, (int)VsCh41MenuKey.Suspension, "Flash Lights with Lower", VehicleSettingSettingType.Toggle, 0, 0x43, 0x44, 0x45, null),
                    new Setting((int)CH41_ItemKeys.SoundHornWithLower, (int)VsCh41MenuKey.Suspension, "Sound Horn with Lower", VehicleSettingSettingType.Toggle, 0, 0x46, 0x47, 0x48, null),
                    new Setting((int)CH41_ItemKeys.DisplaySuspensionMessages, (int)VsCh41MenuKey.Suspension, "Display Suspension Messages", VehicleSettingSettingType.SetValue, 0, 0x49, 0x4A, 0x4B, new string[] { "Warning", "All" }),
                    new Setting((int)CH41_ItemKeys.TransportMode, (int)VsCh41MenuKey.Suspension, "Transport Mode", VehicleSettingSettingType.Toggle, 0, 0x4C, 0x4D, 0x4E, null),
                    new Setting((int)CH41_ItemKeys.AeroMode, (int)VsCh41MenuKey.Suspension, "Aero Mode", VehicleSettingSettingType.Toggle, 0, 0x4F, 0x50, 0x51, null),
                    new Setting((int)CH41_ItemKeys.TireJackMode, (int)VsCh41MenuKey.Suspension, "Tire Jack Mode", VehicleSettingSettingType.Toggle, 0, 0x52, 0x53, 0x54, null),
                    new Setting((int)CH41_ItemKeys.WheelAlignmentMode, (int)VsCh41MenuKey.Suspension, "Wheel Alignment Mode", VehicleSettingSettingType.Toggle, 0, 0x55, 0x56, 0x57, null),
                    new Setting((int)CH41_ItemKeys.MirrorDimmer, (int)VsCh41MenuKey.ClimateControls, "Mirror Dimmer", VehicleSettingSettingType.Toggle, 0, 0x58, 0x59, 0x5A, null),
                    new Setting((int)CH41_ItemKeys.BlindSpotAlert, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Blind Spot Alert", VehicleSettingSettingType.SetValue, 0, 0x5E, 0x5F, 0x60, new string[] { "Off", "Lights Only", "Lights & Chime" }),
                    new Setting((int)CH41_ItemKeys.SteeringDirectedHeadlights, (int)VsCh41MenuKey.Lights, "Steering Directed Headlights", VehicleSettingSettingType.Toggle, 0, 0x61, 0x62, 0x63, null),
                    new Setting((int)CH41_ItemKeys.DaytimeRunningLights, (int)VsCh41MenuKey.Lights, "Daytime Running Lights", VehicleSettingSettingType.Toggle, 0, 0x64, 0x65, 0x66, null),
                    new Setting((int)CH41_ItemKeys.PowerLiftGateChime, (int)VsCh41MenuKey.DoorsLocks, "Power Lift Gate Chime", VehicleSettingSettingType.Toggle, 0, 0x67, 0x68, 0x69, null),
                    new Setting((int)CH41_ItemKeys.EasyExitEnterSuspension, (int)VsCh41MenuKey.Suspension, "Easy Exit Enter Suspension", VehicleSettingSettingType.Toggle, 0, 0x6A, 0x6B, 0x6C, null),
                    new Setting((int)CH41_ItemKeys.ForwardCollisionWarning, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Forward Collision Warning", VehicleSettingSettingType.SetValue, 0, 0x6D, 0x6E, 0x6F, new string[] { "Far", "Near" }),
                    new Setting((int)CH41_ItemKeys.ForwardCollisionWarningActiveBraking, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Forward Collision Warning Active Braking", VehicleSettingSettingType.Toggle, 0, 0x70, 0x71, 0x72, null),
                    new Setting((int)CH41_ItemKeys.BackupCameraActiveGuidelines, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Backup Camera Active Guidelines", VehicleSettingSettingType.Toggle, 0, 0x73, 0x74, 0x75, null),
                    new Setting((int)CH41_ItemKeys.AutoParkBrake, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Auto Park Brake", VehicleSettingSettingType.Toggle, 0, 0x79, 0x7A, 0x7B, null),
                    new Setting((int)CH41_ItemKeys.ElectricParkBrakeServiceMode, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Electric Park Brake Service Mode", VehicleSettingSettingType.PopUp, 0, 0x76, 0x77, 0x78, new string[] { "", "Park Brake retracted. To reset, press brake and active Park Brake switch.", "Service mode is not available when brake pedal is pressed.", "Service mode is not available. Release Park Brake." }),
                    new Setting((int)CH41_ItemKeys.ClockType, (int)VsCh41MenuKey.Display, "Clock Mode", VehicleSettingSettingType.SetValue, 0, 0x7C, 0x7D, 0x7E, new string[] { "12Hr", "24Hr" }),
                    new Setting((int)CH41_ItemKeys.DistanceUnits, (int)VsCh41MenuKey.Display, "Distance Units", VehicleSettingSettingType.SetValue, 0, 0x7F, 0x80, 0x81, new string[] { "MPH", "l/100Km", "KML" }),
                    new Setting((int)CH41_ItemKeys.TemperatureUnits, (int)VsCh41MenuKey.Display, "Temperature Units", VehicleSettingSettingType.SetValue, 0, 0x82, 0x83, 0x84, new string[] { "F", "C" }),
                    new Setting((int)CH41_ItemKeys.DisplayTripB, (int)VsCh41MenuKey.Display, "Display Trip B", VehicleSettingSettingType.Toggle, 0, 0x85, 0x86, 0x87, null),
                    new Setting((int)CH41_ItemKeys.ClockHour, (int)VsCh41MenuKey.Display, "Clock Hour", VehicleSettingSettingType.IncrementDecrement, 0, 0x88, 0x89, 0x8A, 0, 23),
                    new Setting((int)CH41_ItemKeys.ClockMinute, (int)VsCh41MenuKey.Display, "Clock Minute", VehicleSettingSettingType.IncrementDecrement, 0, 0x8B, 0x8C, 0x8D, 0, 59),
                    new Setting((int)CH41_ItemKeys.DateMonth, (int)VsCh41MenuKey.Display, "Date Month", VehicleSettingSettingType.IncrementDecrement, 0, 0x8E, 0x8F, 0x90, 1, 12),
                    new Setting((int)CH41_ItemKeys.DateDay, (int)VsCh41MenuKey.Display, "Date Day", VehicleSettingSettingType.IncrementDecrement, 0, 0x91, 0x92, 0x93, 0, 31),
                    new Setting((int)CH41_ItemKeys.DateYear, (int)VsCh41MenuKey.Display, "Date Year", VehicleSettingSettingType.IncrementDecrement, 0, 0x94, 0x95, 0x96, 0, 99),
                    new Setting((int)CH41_ItemKeys.TrailerSelection, (int)VsCh41MenuKey.TrailerSettings, "Trailer Selection", VehicleSettingSettingType.SetValue, 0, 0x97, 0x98, 0x99, 1, 4),
                    new Setting((int)CH41_ItemKeys.TrailerBrakeSetting, (int)VsCh41MenuKey.TrailerSettings, "Trailer Brake Setting", VehicleSettingSettingType.SetValue, 0, 0x9A, 0x9B, 0x9C, new string[] { "Light Electric", "Heavy Electric", "Light Electric Over Hydraulic", "Heavy Electric Over Hydraulic" }),
                    new Setting((int)CH41_ItemKeys.BackupCameraFixedGuidelines, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Backup Camera Fixed Guidelines", VehicleSettingSettingType.Toggle, 0, 0x9D, 0x9E, 0x9F, null),
                    new Setting((int)CH41_ItemKeys.CompassCalibration, (int)VsCh41MenuKey.CompassSettings, "Compass Calibration", VehicleSettingSettingType.PopUp, 0, 0xA0, 0xA1, 0xA2, new string[] { "", "Calibration Complete", "Calibration Started" }),
                    new Setting((int)CH41_ItemKeys.CompassVariance, (int)VsCh41MenuKey.CompassSettings, "Compass Variance", VehicleSettingSettingType.IncrementOnly, 0, 0xA3, 0xA4, 0xA5, 1, 15),
                    new Setting((int)CH41_ItemKeys.SpeedUnits, (int)VsCh41MenuKey.Display, "Speed Units", VehicleSettingSettingType.SetValue, 0, 0xA6, 0xA7, 0xA8, new string[] { "MPH", "KPH" }),
                    new Setting((int)CH41_ItemKeys.ConsumptionUnits, (int)VsCh41MenuKey.Display, "Consumption Units", VehicleSettingSettingType.SetValue, 0, 0xA9, 0xAA, 0xAB, new string[] { "US", "UK", "L100", "KML" }),
                    new Setting((int)CH41_ItemKeys.PressureUnits, (int)VsCh41MenuKey.Display, "Pressure Units", VehicleSettingSettingType.SetValue, 0, 0xAC, 0xAD, 0xAE, new string[] { "PSI", "KPA", "BAR" }),
                    new Setting((int)CH41_ItemKeys.PowerSteeringMode, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Power Steering Mode", VehicleSettingSettingType.SetValue, 0, 0xAF, 0xB0, 0xB1, new string[] { "Normal", "Sport", "Comfort" }),
                    new Setting((int)CH41_ItemKeys.LaneSenseWarningMode, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Lane Sense Warning Mode", VehicleSettingSettingType.SetValue, 0, 0xB4, 0xB2, 0xB3, new string[] { "Early", "Medium", "Late" }),
                    new Setting((int)CH41_ItemKeys.LaneSenseWarningStrength, (int)VsCh41MenuKey.SafetyDrivingAssistance, "Lane Sense Warning Strength", VehicleSettingSettingType.SetValue, 0, 0xB7, 0xB5, 0xB6, new string[] { "Low", "Medium", "High" }),
                    new Setting((int)CH41_ItemKeys.HeadlightSensativity, (int)VsCh41MenuKey.Lights, "Headlight Sensativity", VehicleSettingSettingType.SetValue, 0, 0xBA, 0xB8, 0xB9, new string[] { "0", "1", "2" }),
                    new Setting((int)CH41_ItemKeys.GreetingLights, (int)VsCh41MenuKey.Lights, "Greeting Lights", VehicleSettingSettingType.Toggle, 0, 0xBD, 0xBB, 0xBC, null),
                    new Setting((int)CH41_ItemKeys.CorneringLights, (int)VsCh41MenuKey.Lights, "Cornering Lights", VehicleSettingSettingType.Toggle, 0, 0xC0, 0xBE, 0xBF, null)
                };
            }

            /// <summary>
            /// Handles rx data for this protocol
            /// </summary>
            /// <param name="data">Data buffer from arrti</param>
            /// <returns>TRUE if a value changed</returns>
            public bool Rx(byte[] data)
            {
                // False unless a feature reply arrives or a value actually changes, so repeated
                // identical replies do not reach the UI.
                bool update = false;
                byte inCmd = data[3];
                //available settings reply
                if (inCmd == 0xF1)
                {
                    // Each call tests one bit and activates the listed items; one bit can cover
                    // several, such as byte 5 bit 0x20 for the five date and clock items. Bits
                    // only ever switch settings on here; Refresh is what clears them.
                    ActivateIfSet(data[5], 0x80, CH41_ItemKeys.Language);
                    ActivateIfSet(data[5], 0x40, CH41_ItemKeys.Units);
                    ActivateIfSet(data[5], 0x20, CH41_ItemKeys.DateMonth, CH41_ItemKeys.DateDay, CH41_ItemKeys.DateYear, CH41_ItemKeys.ClockHour, CH41_ItemKeys.ClockMinute);
                    ActivateIfSet(data[5], 0x10, CH41_ItemKeys.DistanceUnits);
                    ActivateIfSet(data[5], 0x08, CH41_ItemKeys.TemperatureUnits);
                    ActivateIfSet(data[5], 0x04, CH41_ItemKeys.DisplayTripB);
                    ActivateIfSet(data[5], 0x02, CH41_ItemKeys.ClockType);

                    ActivateIfSet(data[6], 0x80, CH41_ItemKeys.ParkSense);
                    ActivateIfSet(data[6], 0x40, CH41_ItemKeys.RearParkSenseVolume);
                    ActivateIfSet(data[6], 0x20, CH41_ItemKeys.FrontParkSenseVolume);
                    ActivateIfSet(data[6], 0x10, CH41_ItemKeys.TiltSideMirrorsReverse);
                    ActivateIfSet(data[6], 0x08, CH41_ItemKeys.RainSensingAutoWipers);
                    ActivateIfSet(data[6], 0x04, CH41_ItemKeys.HillStartAssist);
                    ActivateIfSet(data[6], 0x02, CH41_ItemKeys.BlindSpotAlert);
                    ActivateIfSet(data[6], 0x01, CH41_ItemKeys.AutoParkBrake);

                    ActivateIfSet(data[7], 0x80, CH41_ItemKeys.HeadlightOffDelay);
                    ActivateIfSet(data[7], 0x40, CH41_ItemKeys.HeadlightIlluminationApproach);
                    ActivateIfSet(data[7], 0x20, CH41_ItemKeys.HeadlightsWithWipers);
                    ActivateIfSet(data[7], 0x10, CH41_ItemKeys.AutoDimHighBeams);
                    ActivateIfSet(data[7], 0x08, CH41_ItemKeys.FlashHeadlightsWithLock);
                    ActivateIfSet(data[7], 0x04, CH41_ItemKeys.DaytimeRunningLights);
                    ActivateIfSet(data[7], 0x02, CH41_ItemKeys.SteeringDirectedHeadlights);

                    ActivateIfSet(data[8], 0x80, CH41_ItemKeys.HeadlightSensativity);
                    ActivateIfSet(data[8], 0x40, CH41_ItemKeys.GreetingLights);
                    ActivateIfSet(data[8], 0x20, CH41_ItemKeys.CorneringLights);

                    ActivateIfSet(data[9], 0x80, CH41_ItemKeys.AutoDoorLocks);
                    ActivateIfSet(data[9], 0x40, CH41_ItemKeys.AutoUnlockOnExit);
                    ActivateIfSet(data[9], 0x20, CH41_ItemKeys.SoundHornWithLock);
                    ActivateIfSet(data[9], 0x10, CH41_ItemKeys.SoundHornWithRemoteStart);
                    ActivateIfSet(data[9], 0x08, CH41_ItemKeys.FirstPressKeyFobUnlocks);
                    ActivateIfSet(data[9], 0x04, CH41_ItemKeys.PassiveEntry);
                    ActivateIfSet(data[9], 0x02, CH41_ItemKeys.PersonalSettingsLinkKeyFob);
                    ActivateIfSet(data[9], 0x01, CH41_ItemKeys.PowerLiftGateChime);

                    ActivateIfSet(data[10], 0x80, CH41_ItemKeys.AutoOnDriverHeatedSeatsWithVehicleStart);

                    ActivateIfSet(data[11], 0x80, CH41_ItemKeys.EasyExitSeats);
                    ActivateIfSet(data[11], 0x40, CH41_ItemKeys.EngineOffPowerDelay);

                    ActivateIfSet(data[12], 0x80, CH41_ItemKeys.FlashLightsWithLower);
                    ActivateIfSet(data[12], 0x40, CH41_ItemKeys.EasyExitEnterSuspension);
                    ActivateIfSet(data[12], 0x20, CH41_ItemKeys.DisplaySuspensionMessages);
                    ActivateIfSet(data[12], 0x10, CH41_ItemKeys.TransportMode);
                    ActivateIfSet(data[12], 0x08, CH41_ItemKeys.AeroMode);
                    ActivateIfSet(data[12], 0x04, CH41_ItemKeys.TireJackMode);
                    ActivateIfSet(data[12], 0x02, CH41_ItemKeys.WheelAlignmentMode);
                    ActivateIfSet(data[12], 0x01, CH41_ItemKeys.SoundHornWithLower);

                    ActivateIfSet(data[13], 0x80, CH41_ItemKeys.MirrorDimmer);
                    ActivateIfSet(data[13], 0x40, CH41_ItemKeys.ForwardCollisionWarning);
                    ActivateIfSet(data[13], 0x20, CH41_ItemKeys.ForwardCollisionWarningActiveBraking);
                    ActivateIfSet(data[13], 0x10, CH41_ItemKeys.BackupCameraActiveGuidelines);
                    ActivateIfSet(data[13], 0x08, CH41_ItemKeys.ElectricParkBrakeServiceMode);
                    ActivateIfSet(data[13], 0x04, CH41_ItemKeys.TrailerSelection, CH41_ItemKeys.TrailerBrakeSetting);
                    ActivateIfSet(data[13], 0x02, CH41_ItemKeys.BackupCameraFixedGuidelines);
                    ActivateIfSet(data[13], 0x01, CH41_ItemKeys.CompassCalibration, CH41_ItemKeys.CompassVariance);

                    ActivateIfSet(data[14], 0x80, CH41_ItemKeys.SpeedUnits);
                    ActivateIfSet(data[14], 0x40, CH41_ItemKeys.ConsumptionUnits);
                    ActivateIfSet(data[14], 0x20, CH41_ItemKeys.PressureUnits);
                    ActivateIfSet(data[14], 0x10, CH41_ItemKeys.PowerSteeringMode);
                    ActivateIfSet(data[14], 0x08, CH41_ItemKeys.LaneSenseWarningMode);
                    ActivateIfSet(data[14], 0x04, CH41_ItemKeys.LaneSenseWarningStrength);

                    // After all bits are applied, one request goes to each active setting,
                    // including ones active from an earlier reply.
                    RequestAllActive();
                    update = true;
                }
                else
                {
                    //value reply for one of the settings
                    for (int i = 0; i < Settings.Length; i++)
                    {
                        // Rows whose reply command differs are skipped, so a reply matching no row
                        // changes nothing and returns false.
                        if (Settings[i].ReplyCmd != inCmd)
                        {
                            continue;
                        }
                        // Calibration replies become a page state instead of being stored raw: 0
                        // shows nothing, 1 complete, 2 started, matching its value strings. From
                        // 0, running 1 gives 2; from 2, running 1 stays 2 and running 0 gives 1;
                        // from 1, any report gives 0.
                        if (Settings[i].ItemKey == (int)CH41_ItemKeys.CompassCalibration)
                        {
                            //calibration reports running/idle, turn it into started/complete; a
                            //repeated running report keeps it started
                            byte running = data[5];
                            if (Settings[i].CurrentValue != 1 && running == 1)
                            {
                                Settings[i].CurrentValue = 2;
                            }
                            else if (Settings[i].CurrentValue == 2 && running == 0)
                            {
                                Settings[i].CurrentValue = 1;
                            }
                            else
                            {
                                Settings[i].CurrentValue = 0;
                            }
                            // Calibration always reports a change, even when the state number
                            // stays the same.
                            update = true;
                        }
                        else if (Settings[i].CurrentValue != data[5])
                        {
                            // Other settings report a change only when the byte differs.
                            Settings[i].CurrentValue = data[5];
                            update = true;
                        }
                    }
                }
                return update;
            }

            /// <summary>
            /// Marks all settings inactive and requests the available settings again
            /// </summary>
            public void Refresh()
            {
                // Called when CH41 is reported again; values stay cached, and only the active
                // flags are cleared until the new feature reply sets them.
                for (int i = 0; i < Settings.Length; i++)
                {
                    Settings[i].Active = false;
                }
                Send(MAJOR_CMD, 0xF0, null, 0);
            }

            /// <summary>
            /// Handles get requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">Top menu key for sub menu requests</param>
            /// <returns></returns>
            public object GetValue(VehicleSettingKey key, object arg)
            {
                object val = null;
                try
                {
                    switch (key)
                    {
                        case VehicleSettingKey.GetSubMenu:
                            // arg must be a boxed int menu key; a number with no active setting
                            // gives an empty array, and a null or wrong type is caught and gives
                            // null.
                            val = CreateSubMenu((VsCh41MenuKey)(int)arg);
                            break;
                        case VehicleSettingKey.GetTopMenu:
                            val = CreateTopMenu();
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("CH41 GetValue Exception");
                }
                return val;
            }

            /// <summary>
            /// Handles set requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">VehicleSettingsSetItem describing the change</param>
            public void SetValue(VehicleSettingKey key, object arg)
            {
                try
                {
                    if (key == VehicleSettingKey.SetSetting)
                    {
                        // arg must be a boxed VehicleSettingsSetItem; anything else throws at the
                        // cast and is caught with a console message.
                        VehicleSettingsSetItem item = (VehicleSettingsSetItem)arg;
                        SendNewValue(item.Key, item.action, item.setValue);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CH41 SetValue Exception");
                }
            }

            /// <summary>
            /// Activates the given settings when the mask bit is set in the flags
            /// </summary>
            private void ActivateIfSet(byte flags, byte mask, params CH41_ItemKeys[] keys)
            {
                // Any bit of the mask counts; the masks passed in are single bits.
                if ((flags & mask) > 0)
                {
                    foreach (CH41_ItemKeys key in keys)
                    {
                        SetSettingsActive(key);
                    }
                }
            }

            /// <summary>
            /// Marks the setting with the given key active
            /// </summary>
            private void SetSettingsActive(CH41_ItemKeys key)
            {
                // Linear search by item key; the first match wins, and a key with no row is
                // ignored.
                for (int i = 0; i < Settings.Length; i++)
                {
                    if ((int)key == Settings[i].ItemKey)
                    {
                        Settings[i].Active = true;
                        return;
                    }
                }
            }

            /// <summary>
            /// Requests the current value of every active setting
            /// </summary>
            private void RequestAllActive()
            {
                // Sends one request per active setting back to back; the replies come in through
                // Rx.
                foreach (Setting setting in Settings)
                {
                    if (setting.Active)
                    {
                        Send(MAJOR_CMD, setting.ReqCmd, null, 0);
                    }
                }
            }

            /// <summary>
            /// Builds the list of top menus that hold active settings
            /// </summary>
            private VehicleSettingsTopMenuItem[] CreateTopMenu()
            {
                // added keeps each menu listed once however many active settings it holds.
                List<VsCh41MenuKey> added = new List<VsCh41MenuKey>();
                List<VehicleSettingsTopMenuItem> items = new List<VehicleSettingsTopMenuItem>();
                foreach (Setting setting in Settings)
                {
                    if (!setting.Active)
                    {
                        continue;
                    }
                    foreach (int menuKey in setting.MenuKey)
                    {
                        VsCh41MenuKey menu = (VsCh41MenuKey)menuKey;
                        if (!added.Contains(menu))
                        {
                            added.Add(menu);
                            VehicleSettingsTopMenuItem item = new VehicleSettingsTopMenuItem();
                            item.Key = menuKey;
                            // Every menu key used in the table has a name here; a missing one
                            // would throw, and GetValue would return null.
                            item.Name = TopMenuDict[menu];
                            items.Add(item);
                        }
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Builds the active settings of a top menu
            /// </summary>
            private VehicleSettingsSubMenuItem[] CreateSubMenu(VsCh41MenuKey topMenu)
            {
                List<VehicleSettingsSubMenuItem> items = new List<VehicleSettingsSubMenuItem>();
                foreach (Setting setting in Settings)
                {
                    foreach (int menuKey in setting.MenuKey)
                    {
                        // Each setting in the table has one menu key, so it appears at most once
                        // per sub menu.
                        if (!setting.Active || menuKey != (int)topMenu)
                        {
                            continue;
                        }
                        VehicleSettingsSubMenuItem item = new VehicleSettingsSubMenuItem();
                        item.Key = setting.ItemKey;
                        item.Name = setting.Name;
                        item.CurrentValue = setting.CurrentValue;
                        if (setting.UsesStrings)
                        {
                            // List settings, pop-ups included, show Values[CurrentValue]; a reply
                            // byte beyond the list throws here, and GetValue then returns null for
                            // the whole sub menu.
                            item.CurrentValueStr = setting.Values[setting.CurrentValue];
                            item.StrValues = setting.Values;
                        }
                        else
                        {
                            item.CurrentValueStr = Convert.ToString(setting.CurrentValue);
                            // A settable number with a range gets one string per value: trailer
                            // selection 1 to 4 gives "1" to "4", and index i in this list is the
                            // setValue SendNewValue expects.
                            if (setting.Type == VehicleSettingSettingType.SetValue && setting.Max > setting.Min)
                            {
                                //list every number in the range
                                item.StrValues = new string[setting.Max - setting.Min + 1];
                                for (int i = 0; i < item.StrValues.Length; i++)
                                {
                                    item.StrValues[i] = Convert.ToString(setting.Min + i);
                                }
                            }
                            else
                            {
                                // Toggles, stepped numbers and increment-only numbers get a single
                                // entry, the current value.
                                item.StrValues = new string[] { item.CurrentValueStr };
                            }
                        }
                        item.Type = setting.Type;
                        items.Add(item);
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Sends a new value for a setting based on the requested action
            /// </summary>
            /// <param name="key">Item key of the setting</param>
            /// <param name="action">Requested change</param>
            /// <param name="setValue">Value used with the SetValue action</param>
            private void SendNewValue(int key, VehicleSettingActionType action, int setValue)
            {
                // Finds the row by item key; an action that does not fit the row's type sends
                // nothing.
                foreach (Setting setting in Settings)
                {
                    if (setting.ItemKey != key)
                    {
                        continue;
                    }
                    byte[] data = new byte[1];
                    if (setting.Type == VehicleSettingSettingType.IncrementDecrement &&
                        (action == VehicleSettingActionType.Increment || action == VehicleSettingActionType.Decrement))
                    {
                        bool send = false;
                        if (action == VehicleSettingActionType.Decrement)
                        {
                            if (setting.UsesStrings)
                            {
                                // List values stop at index 0 going down and at the last string
                                // going up; the new index is sent directly.
                                if (setting.CurrentValue > 0)
                                {
                                    data[0] = (byte)(setting.CurrentValue - 1);
                                    send = true;
                                }
                            }
                            else
                            {
                                //numeric values are stepped by the device, 0 = down
                                data[0] = 0;
                                send = true;
                            }
                        }
                        else
                        {
                            if (setting.UsesStrings)
                            {
                                if (setting.CurrentValue < setting.Values.Length - 1)
                                {
                                    data[0] = (byte)(setting.CurrentValue + 1);
                                    send = true;
                                }
                            }
                            else
                            {
                                //numeric values are stepped by the device, 1 = up
                                data[0] = 1;
                                send = true;
                            }
                        }
                        if (send)
                        {
                            Send(MAJOR_CMD, setting.SetCmd, data, 1);
                        }
                    }
                    else if ((setting.Type == VehicleSettingSettingType.Toggle || setting.Type == VehicleSettingSettingType.PopUp) &&
                        action == VehicleSettingActionType.Toggle)
                    {
                        // The park brake service pop-up always sends 1; other toggles and the
                        // calibration pop-up send the opposite of the cached value, 0 if it is
                        // non-zero and 1 otherwise.
                        if (setting.ItemKey == (int)CH41_ItemKeys.ElectricParkBrakeServiceMode)
                        {
                            data[0] = 1;
                        }
                        else
                        {
                            data[0] = setting.CurrentValue > 0 ? (byte)0 : (byte)1;
                        }
                        Send(MAJOR_CMD, setting.SetCmd, data, 1);
                    }
                    else if (setting.Type == VehicleSettingSettingType.IncrementOnly && action == VehicleSettingActionType.Increment)
                    {
                        // Increment-only settings such as compass variance always send 1 and leave
                        // stepping to the device.
                        data[0] = 1;
                        Send(MAJOR_CMD, setting.SetCmd, data, 1);
                    }
                    else if (setting.Type == VehicleSettingSettingType.SetValue && action == VehicleSettingActionType.SetValue)
                    {
                        // setValue is the position in the page's list: a value list sends it as
                        // is, a numeric setting the number at it, so "4" of trailer selection is 4.
                        data[0] = (byte)(setting.UsesStrings ? setValue : setting.Min + setValue);
                        Send(MAJOR_CMD, setting.SetCmd, data, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Vehicle settings for the BM21 protocol
        /// </summary>
        class ArrtiVehicleSettings_BM21 : Base.ArrtiBase
        {
            /// <summary>
            /// Major cmd for this protocol
            /// </summary>
            public const byte MAJOR_CMD = 0x74;

            /// <summary>
            /// Item keys of the BM21 settings
            /// </summary>
            public enum BM21_ItemKeys
            {
                /// <summary>
                /// Member numbers double as indexes into Settings, so the table must list the
                /// settings in this order.
                /// </summary>
                Distance = 0,
                Langauge,
                Consumption,
                Temperature,
                TimeFormat
            }

            /// <summary>
            /// Top menus of the BM21 settings
            /// </summary>
            private enum VsBm21MenuKey
            {
                DisplaySettings = 0
            }

            /// <summary>
            /// All settings known for this protocol
            /// </summary>
            private Setting[] Settings;

            /// <summary>
            /// Display names of the top menus
            /// </summary>
            private Dictionary<VsBm21MenuKey, string> TopMenuDict = new Dictionary<VsBm21MenuKey, string>
            {
                {VsBm21MenuKey.DisplaySettings, "Display"}
            };

            /// <summary>
            /// Constructor, requests the available settings
            /// </summary>
            public ArrtiVehicleSettings_BM21()
            {
                Send(MAJOR_CMD, 0xF0, null, 0);
                CreateSettingsArray();
            }

            /// <summary>
            /// Builds the table of settings
            /// </summary>
            private void CreateSettingsArray()
            {
                // Every BM21 setting is a stepped list; none uses a numeric range or a toggle.
                Settings = new Setting[]
                {
                    new Setting((int)BM21_ItemKeys.Distance, (int)VsBm21MenuKey.DisplaySettings, "Distance Units", VehicleSettingSettingType.IncrementDecrement, 0, 0x1C, 0x1D, 0x1E, new string[] { "KM", "Miles" }),
                    new Setting((int)BM21_ItemKeys.Langauge, (int)VsBm21MenuKey.DisplaySettings, "Language", VehicleSettingSettingType.IncrementDecrement, 0, 0x40, 0x41, 0x42, new string[] { "Deutsch", "Enligsh UK", "English US", "Espanol", "Italiano", "Francais", "Japanese" }),
                    new Setting((int)BM21_ItemKeys.Consumption, (int)VsBm21MenuKey.DisplaySettings, "Consumption Units", VehicleSettingSettingType.IncrementDecrement, 0, 0x19, 0x1A, 0x1B, new string[] { "L/100KM", "KM/L", "MPG UK", "MPG US" }),
                    new Setting((int)BM21_ItemKeys.Temperature, (int)VsBm21MenuKey.DisplaySettings, "Temperature Units", VehicleSettingSettingType.IncrementDecrement, 0, 0x1F, 0x20, 0x21, new string[] { "C", "F" }),
                    new Setting((int)BM21_ItemKeys.TimeFormat, (int)VsBm21MenuKey.DisplaySettings, "Time Format", VehicleSettingSettingType.IncrementDecrement, 0, 0x3D, 0x3E, 0x3F, new string[] { "12Hr", "24Hr" })
                };
            }

            /// <summary>
            /// Handles rx data for this protocol
            /// </summary>
            /// <param name="data">Data buffer from arrti</param>
            /// <returns>TRUE if a value changed</returns>
            public bool Rx(byte[] data)
            {
                bool update = false;
                byte inCmd = data[3];
                //available settings reply
                if (inCmd == 0xF1)
                {
                    // Feature bits: byte 6 0x80 consumption, 0x40 distance, 0x10 temperature and
                    // 0x08 language, and byte 9 0x10 time format; each activation sends that
                    // setting's request at once.
                    if ((data[6] & 0x80) > 0)
                    {
                        ActivateSetting((int)BM21_ItemKeys.Consumption);
                    }
                    if ((data[6] & 0x40) > 0)
                    {
                        ActivateSetting((int)BM21_ItemKeys.Distance);
                    }
                    if ((data[6] & 0x10) > 0)
                    {
                        ActivateSetting((int)BM21_ItemKeys.Temperature);
                    }
                    if ((data[6] & 0x08) > 0)
                    {
                        ActivateSetting((int)BM21_ItemKeys.Langauge);
                    }
                    if ((data[9] & 0x10) > 0)
                    {
                        ActivateSetting((int)BM21_ItemKeys.TimeFormat);
                    }
                    // A feature reply always reports a change, even if it activates nothing.
                    update = true;
                }
                else
                {
                    for (int i = 0; i < Settings.Length; i++)
                    {
                        if (Settings[i].ReplyCmd == inCmd)
                        {
                            // Any matching reply reports a change, even when the byte is
                            // unchanged.
                            Settings[i].CurrentValue = data[5];
                            update = true;
                        }
                    }
                }
                return update;
            }

            /// <summary>
            /// Handles get requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">Top menu key for sub menu requests</param>
            /// <returns></returns>
            public object GetValue(VehicleSettingKey key, object arg)
            {
                object val = null;
                try
                {
                    switch (key)
                    {
                        case VehicleSettingKey.GetSubMenu:
                            val = CreateSubMenu((VsBm21MenuKey)(int)arg);
                            break;
                        case VehicleSettingKey.GetTopMenu:
                            val = CreateTopMenu();
                            break;
                    }
                }
                catch (Exception e)
                {
                }
                return val;
            }

            /// <summary>
            /// Handles set requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">VehicleSettingsSetItem describing the change</param>
            public void SetValue(VehicleSettingKey key, object arg)
            {
                try
                {
                    if (key == VehicleSettingKey.SetSetting)
                    {
                        VehicleSettingsSetItem item = (VehicleSettingsSetItem)arg;
                        // The item's setValue is not used by BM21; only Key and action matter.
                        SendNewValue(item.Key, item.action);
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Marks all settings inactive and requests the available settings again
            /// </summary>
            public void Refresh()
            {
                // Called when BM21 is reported again; cached values stay, and the feature reply
                // that follows switches settings back on.
                for (int i = 0; i < Settings.Length; i++)
                {
                    Settings[i].Active = false;
                }
                Send(MAJOR_CMD, 0xF0, null, 0);
            }

            /// <summary>
            /// Marks a setting active and requests its value
            /// </summary>
            private void ActivateSetting(int index)
            {
                // index is the item key; a number outside the table throws, which
                // ArrtiVehicleSettings.Rx catches.
                Settings[index].Active = true;
                Send(MAJOR_CMD, Settings[index].ReqCmd, null, 0);
            }

            /// <summary>
            /// Builds the list of top menus that hold active settings
            /// </summary>
            private VehicleSettingsTopMenuItem[] CreateTopMenu()
            {
                List<VsBm21MenuKey> added = new List<VsBm21MenuKey>();
                List<VehicleSettingsTopMenuItem> items = new List<VehicleSettingsTopMenuItem>();
                foreach (Setting setting in Settings)
                {
                    if (!setting.Active)
                    {
                        continue;
                    }
                    foreach (int menuKey in setting.MenuKey)
                    {
                        VsBm21MenuKey menu = (VsBm21MenuKey)menuKey;
                        if (!added.Contains(menu))
                        {
                            added.Add(menu);
                            VehicleSettingsTopMenuItem item = new VehicleSettingsTopMenuItem();
                            item.Key = menuKey;
                            item.Name = TopMenuDict[menu];
                            items.Add(item);
                        }
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Builds the active settings of a top menu
            /// </summary>
            private VehicleSettingsSubMenuItem[] CreateSubMenu(VsBm21MenuKey topMenu)
            {
                List<VehicleSettingsSubMenuItem> items = new List<VehicleSettingsSubMenuItem>();
                foreach (Setting setting in Settings)
                {
                    foreach (int menuKey in setting.MenuKey)
                    {
                        if (setting.Active && menuKey == (int)topMenu)
                        {
                            VehicleSettingsSubMenuItem item = new VehicleSettingsSubMenuItem();
                            item.Key = setting.ItemKey;
                            item.Name = setting.Name;
                            item.CurrentValue = setting.CurrentValue;
                            // Only CurrentValueStr is filled; StrValues stays at its default null.
                            item.CurrentValueStr = setting.UsesStrings ? setting.Values[setting.CurrentValue] : Convert.ToString(setting.CurrentValue);
                            item.Type = setting.Type;
                            items.Add(item);
                        }
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Sends a new value for a setting based on the requested action
            /// </summary>
            /// <param name="key">Item key of the setting</param>
            /// <param name="action">Requested change</param>
            private void SendNewValue(int key, VehicleSettingActionType action)
            {
                // actionName feeds only the console line; the SetValue action prints as "NaN".
                string actionName = "NaN";
                if (action == VehicleSettingActionType.Decrement)
                {
                    actionName = "Dec";
                }
                else if (action == VehicleSettingActionType.Increment)
                {
                    actionName = "Inc";
                }
                else if (action == VehicleSettingActionType.Toggle)
                {
                    actionName = "Toggle";
                }
                Console.WriteLine("BM21 " + key + " is " + actionName);

                foreach (Setting setting in Settings)
                {
                    if (setting.ItemKey != key)
                    {
                        continue;
                    }
                    byte[] data = new byte[1];
                    if (setting.Type == VehicleSettingSettingType.IncrementDecrement &&
                        (action == VehicleSettingActionType.Increment || action == VehicleSettingActionType.Decrement))
                    {
                        bool send = false;
                        if (action == VehicleSettingActionType.Decrement)
                        {
                            // Going down stops at 0 for every setting here.
                            if (setting.CurrentValue > 0)
                            {
                                data[0] = (byte)(setting.CurrentValue - 1);
                                send = true;
                            }
                        }
                        else if (setting.UsesStrings)
                        {
                            // Going up stops at the last list index: Language at 6 sends nothing.
                            if (setting.CurrentValue < setting.Values.Length - 1)
                            {
                                data[0] = (byte)(setting.CurrentValue + 1);
                                send = true;
                            }
                        }
                        else if (setting.CurrentValue < setting.Max)
                        {
                            // Numeric settings stop at Max going up.
                            data[0] = (byte)(setting.CurrentValue + 1);
                            send = true;
                        }
                        if (send)
                        {
                            Send(MAJOR_CMD, setting.SetCmd, data, 1);
                        }
                    }
                    else if (setting.Type == VehicleSettingSettingType.Toggle && action == VehicleSettingActionType.Toggle)
                    {
                        // Toggle sends the opposite of the cached value: 1 when it is 0, else 0.
                        data[0] = setting.CurrentValue > 0 ? (byte)0 : (byte)1;
                        Send(MAJOR_CMD, setting.SetCmd, data, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Vehicle settings for the TY11 protocol
        /// </summary>
        class ArrtiVehicleSettings_TY11 : Base.ArrtiBase
        {
            /// <summary>
            /// Major cmd for this protocol
            /// </summary>
            public const byte MAJOR_CMD = 0x77;

            /// <summary>
            /// Item keys of the TY11 settings
            /// </summary>
            public enum TY11_ItemKeys
            {
                /// <summary>
                /// Members 0 to 7 map to the bits of byte 5 from 0x80 down and member 8 to byte 6
                /// bit 0x80; Rx and the table both rely on this order.
                /// </summary>
                AutomaticDoorLock = 0,
                AutomaticDoorUnlock,
                Remote2PressUnlock,
                AutoRelockTimer,
                LockUnlockFeedbackLights,
                LockUnlockFeedbackTones,
                HeadlampOnSensitivity,
                DaytimeRunningLights,
                InteriorLightsOffTimer
            }

            /// <summary>
            /// Top menus of the TY11 settings
            /// </summary>
            private enum VsTy11MenuKey
            {
                DisplaySettings = 0,
                FakeSetting
            }

            /// <summary>
            /// All settings known for this protocol
            /// </summary>
            private Setting[] Settings;

            /// <summary>
            /// Display names of the top menus
            /// </summary>
            private Dictionary<VsTy11MenuKey, string> TopMenuDict = new Dictionary<VsTy11MenuKey, string>
            {
                {VsTy11MenuKey.DisplaySettings, "Display"}
            };

            /// <summary>
            /// Constructor, requests the available settings
            /// </summary>
            public ArrtiVehicleSettings_TY11()
            {
                // Requests the available settings; the table is built right after, with every
                // entry inactive.
                Send(MAJOR_CMD, 0xF0, null, 0);
                CreateSettingsArray();
            }

            /// <summary>
            /// Builds the table of settings
            /// </summary>
            private void CreateSettingsArray()
            {
                // Headlamp sensitivity is the one numeric setting, stepped between 1 and 5; the
                // rest are lists or toggles.
                Settings = new Setting[]
                {
                    new Setting((int)TY11_ItemKeys.AutomaticDoorLock, (int)VsTy11MenuKey.DisplaySettings, "Automatic Door Lock", VehicleSettingSettingType.IncrementDecrement, 0, 0x01, 0x02, 0x03, new string[] { "Off", "By Speed", "Shift From P" }),
                    new Setting((int)TY11_ItemKeys.AutomaticDoorUnlock, (int)VsTy11MenuKey.DisplaySettings, "Automatic Door Unlock", VehicleSettingSettingType.IncrementDecrement, 0, 0x04, 0x05, 0x06, new string[] { "Off", "Driver Door", "Shift From P" }),
                    new Setting((int)TY11_ItemKeys.Remote2PressUnlock, (int)VsTy11MenuKey.DisplaySettings, "Remote 2 Press Unlock", VehicleSettingSettingType.Toggle, 0, 0x07, 0x08, 0x09, null),
                    new Setting((int)TY11_ItemKeys.AutoRelockTimer, (int)VsTy11MenuKey.DisplaySettings, "Auto Relock Timer", VehicleSettingSettingType.IncrementDecrement, 0, 0x0A, 0x0B, 0x0C, new string[] { "Off", "30 Sec", "60 Sec", "120 Sec" }),
                    new Setting((int)TY11_ItemKeys.LockUnlockFeedbackLights, (int)VsTy11MenuKey.DisplaySettings, "Lock Unlock Feedback Lights", VehicleSettingSettingType.Toggle, 0, 0x0D, 0x0E, 0x0F, null),
                    new Setting((int)TY11_ItemKeys.LockUnlockFeedbackTones, (int)VsTy11MenuKey.DisplaySettings, "Lock Unlock Feedback Tone", VehicleSettingSettingType.IncrementDecrement, 0, 0x10, 0x11, 0x12, new string[] { "Off", "1", "2", "3", "4", "5", "6", "7" }),
                    new Setting((int)TY11_ItemKeys.HeadlampOnSensitivity, (int)VsTy11MenuKey.DisplaySettings, "Headlamp Sensitivity", VehicleSettingSettingType.IncrementDecrement, 0, 0x13, 0x14, 0x15, 1, 5),
                    new Setting((int)TY11_ItemKeys.DaytimeRunningLights, (int)VsTy11MenuKey.DisplaySettings, "Daytime Running LIghts", VehicleSettingSettingType.Toggle, 0, 0x16, 0x17, 0x18, null),
                    new Setting((int)TY11_ItemKeys.InteriorLightsOffTimer, (int)VsTy11MenuKey.DisplaySettings, "Interior Lights Off Timer", VehicleSettingSettingType.IncrementDecrement, 0, 0x19, 0x1A, 0x1B, new string[] { "Off", "7.5 Sec", "15 Sec", "30 Sec" })
                };
            }

            /// <summary>
            /// Handles rx data for this protocol
            /// </summary>
            /// <param name="data">Data buffer from arrti</param>
            /// <returns>TRUE if a value changed</returns>
            public bool Rx(byte[] data)
            {
                bool update = false;
                byte inCmd = data[3];
                //available settings reply
                if (inCmd == 0xF1)
                {
                    //first byte holds the first eight settings, highest bit first
                    for (int i = 0; i < 8; i++)
                    {
                        // 0x80 >> i walks the bits from high to low: data[5] = 0xC0 activates
                        // automatic door lock and automatic door unlock.
                        if ((data[5] & (0x80 >> i)) > 0)
                        {
                            ActivateSetting(i);
                        }
                    }
                    if ((data[6] & 0x80) > 0)
                    {
                        // The ninth setting has its own byte because byte 5 holds only eight
                        // flags.
                        ActivateSetting((int)TY11_ItemKeys.InteriorLightsOffTimer);
                    }
                    // A feature reply always reports a change, even if it activates nothing.
                    update = true;
                }
                else
                {
                    for (int i = 0; i < Settings.Length; i++)
                    {
                        if (Settings[i].ReplyCmd == inCmd)
                        {
                            // Any matching reply overwrites the value and reports a change, even
                            // when the byte is unchanged.
                            Settings[i].CurrentValue = data[5];
                            update = true;
                        }
                    }
                }
                return update;
            }

            /// <summary>
            /// Handles get requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">Top menu key for sub menu requests</param>
            /// <returns></returns>
            public object GetValue(VehicleSettingKey key, object arg)
            {
                object val = null;
                try
                {
                    switch (key)
                    {
                        case VehicleSettingKey.GetSubMenu:
                            // arg must be a boxed int menu key; a null or wrong type is caught and
                            // gives null.
                            val = CreateSubMenu((VsTy11MenuKey)(int)arg);
                            break;
                        case VehicleSettingKey.GetTopMenu:
                            val = CreateTopMenu();
                            break;
                    }
                }
                catch (Exception e)
                {
                }
                return val;
            }

            /// <summary>
            /// Handles set requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">VehicleSettingsSetItem describing the change</param>
            public void SetValue(VehicleSettingKey key, object arg)
            {
                try
                {
                    if (key == VehicleSettingKey.SetSetting)
                    {
                        VehicleSettingsSetItem item = (VehicleSettingsSetItem)arg;
                        // Only Key and action are used; setValue is ignored.
                        SendNewValue(item.Key, item.action);
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Marks a setting active and requests its value
            /// </summary>
            private void ActivateSetting(int index)
            {
                // index is the item key; Rx passes only 0 to 8, all inside the table.
                Settings[index].Active = true;
                Send(MAJOR_CMD, Settings[index].ReqCmd, null, 0);
            }

            /// <summary>
            /// Builds the list of top menus that hold active settings
            /// </summary>
            private VehicleSettingsTopMenuItem[] CreateTopMenu()
            {
                List<VsTy11MenuKey> added = new List<VsTy11MenuKey>();
                List<VehicleSettingsTopMenuItem> items = new List<VehicleSettingsTopMenuItem>();
                foreach (Setting setting in Settings)
                {
                    if (!setting.Active)
                    {
                        continue;
                    }
                    foreach (int menuKey in setting.MenuKey)
                    {
                        VsTy11MenuKey menu = (VsTy11MenuKey)menuKey;
                        if (!added.Contains(menu))
                        {
                            added.Add(menu);
                            VehicleSettingsTopMenuItem item = new VehicleSettingsTopMenuItem();
                            item.Key = menuKey;
                            // Only DisplaySettings has a name, and every TY11 setting uses that
                            // menu.
                            item.Name = TopMenuDict[menu];
                            items.Add(item);
                        }
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Builds the active settings of a top menu
            /// </summary>
            private VehicleSettingsSubMenuItem[] CreateSubMenu(VsTy11MenuKey topMenu)
            {
                List<VehicleSettingsSubMenuItem> items = new List<VehicleSettingsSubMenuItem>();
                foreach (Setting setting in Settings)
                {
                    foreach (int menuKey in setting.MenuKey)
                    {
                        if (setting.Active && menuKey == (int)topMenu)
                        {
                            VehicleSettingsSubMenuItem item = new VehicleSettingsSubMenuItem();
                            item.Key = setting.ItemKey;
                            item.Name = setting.Name;
                            item.CurrentValue = setting.CurrentValue;
                            // Toggles and headlamp sensitivity show their number as text;
                            // StrValues stays null.
                            item.CurrentValueStr = setting.UsesStrings ? setting.Values[setting.CurrentValue] : Convert.ToString(setting.CurrentValue);
                            item.Type = setting.Type;
                            items.Add(item);
                        }
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Sends a new value for a setting based on the requested action
            /// </summary>
            /// <param name="key">Item key of the setting</param>
            /// <param name="action">Requested change</param>
            private void SendNewValue(int key, VehicleSettingActionType action)
            {
                string actionName = "NaN";
                if (action == VehicleSettingActionType.Decrement)
                {
                    actionName = "Dec";
                }
                else if (action == VehicleSettingActionType.Increment)
                {
                    actionName = "Inc";
                }
                else if (action == VehicleSettingActionType.Toggle)
                {
                    actionName = "Toggle";
                }
                // The console line names the action; SetValue prints as "NaN" and then sends
                // nothing.
                Console.WriteLine("TY11 " + key + " is " + actionName);

                foreach (Setting setting in Settings)
                {
                    if (setting.ItemKey != key)
                    {
                        continue;
                    }
                    byte[] data = new byte[1];
                    if (setting.Type == VehicleSettingSettingType.IncrementDecrement &&
                        (action == VehicleSettingActionType.Increment || action == VehicleSettingActionType.Decrement))
                    {
                        bool send = false;
                        // Value lists stop at 0 and at their last string, numeric settings at Min
                        // and Max, such as headlamp sensitivity's 1 and 5.
                        if (action == VehicleSettingActionType.Decrement)
                        {
                            // Headlamp sensitivity at 1 sends nothing going down, and at 3 it
                            // sends 2; list settings stop at index 0.
                            if (setting.CurrentValue > (setting.UsesStrings ? 0 : setting.Min))
                            {
                                data[0] = (byte)(setting.CurrentValue - 1);
                                send = true;
                            }
                        }
                        else if (setting.UsesStrings)
                        {
                            if (setting.CurrentValue < setting.Values.Length - 1)
                            {
                                // Going up stops at the last list index: the feedback tone list
                                // has 8 entries, so 7 is its top.
                                data[0] = (byte)(setting.CurrentValue + 1);
                                send = true;
                            }
                        }
                        else if (setting.CurrentValue < setting.Max)
                        {
                            data[0] = (byte)(setting.CurrentValue + 1);
                            send = true;
                        }
                        if (send)
                        {
                            Send(MAJOR_CMD, setting.SetCmd, data, 1);
                        }
                    }
                    else if (setting.Type == VehicleSettingSettingType.Toggle && action == VehicleSettingActionType.Toggle)
                    {
                        // Toggle sends the opposite of the cached value: 1 when it is 0, else 0.
                        data[0] = setting.CurrentValue > 0 ? (byte)0 : (byte)1;
                        Send(MAJOR_CMD, setting.SetCmd, data, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Vehicle settings for the FD21 protocol
        /// </summary>
        class ArrtiVehicleSettings_FD21 : Base.ArrtiBase
        {
            /// <summary>
            /// Major cmd for this protocol
            /// </summary>
            public const byte MAJOR_CMD = 0x76;

            /// <summary>
            /// Item keys of the FD21 settings
            /// </summary>
            public enum FD21_ItemKeys
            {
                Language = 0,
                Units
            }

            /// <summary>
            /// Top menus of the FD21 settings
            /// </summary>
            private enum VsFd21MenuKey
            {
                DisplaySettings = 0,
                FakeSetting
            }

            /// <summary>
            /// All settings known for this protocol
            /// </summary>
            private Setting[] Settings;

            /// <summary>
            /// Display names of the top menus
            /// </summary>
            private Dictionary<VsFd21MenuKey, string> TopMenuDict = new Dictionary<VsFd21MenuKey, string>
            {
                {VsFd21MenuKey.DisplaySettings, "Display"}
            };

            /// <summary>
            /// Constructor, requests the available settings
            /// </summary>
            public ArrtiVehicleSettings_FD21()
            {
                // Requests the available settings; the table is built right after, with both
                // entries inactive.
                Send(MAJOR_CMD, 0xF0, null, 0);
                CreateSettingsArray();
            }

            /// <summary>
            /// Builds the table of settings
            /// </summary>
            private void CreateSettingsArray()
            {
                // Both FD21 settings are stepped lists, and their item keys equal their table
                // positions.
                Settings = new Setting[]
                {
                    new Setting((int)FD21_ItemKeys.Language, (int)VsFd21MenuKey.DisplaySettings, "Language", VehicleSettingSettingType.IncrementDecrement, 0, 0x01, 0x02, 0x03, new string[] { "English", "Spanish", "French" }),
                    new Setting((int)FD21_ItemKeys.Units, (int)VsFd21MenuKey.DisplaySettings, "Units", VehicleSettingSettingType.IncrementDecrement, 0, 0x04, 0x05, 0x06, new string[] { "US", "Metric" })
                };
            }

            /// <summary>
            /// Handles rx data for this protocol
            /// </summary>
            /// <param name="data">Data buffer from arrti</param>
            /// <returns>TRUE if a value changed</returns>
            public bool Rx(byte[] data)
            {
                bool update = false;
                byte inCmd = data[3];
                //available settings reply
                if (inCmd == 0xF1)
                {
                    // Byte 5 bit 0x80 is language and 0x40 units; each activation requests the
                    // value at once.
                    if ((data[5] & 0x80) > 0)
                    {
                        ActivateSetting((int)FD21_ItemKeys.Language);
                    }
                    if ((data[5] & 0x40) > 0)
                    {
                        ActivateSetting((int)FD21_ItemKeys.Units);
                    }
                    // A feature reply always reports a change, even if neither bit is set.
                    update = true;
                }
                else
                {
                    for (int i = 0; i < Settings.Length; i++)
                    {
                        if (Settings[i].ReplyCmd == inCmd)
                        {
                            // Values are stored raw, and GetSubMenu uses them to index the value
                            // list.
                            Settings[i].CurrentValue = data[5];
                            update = true;
                        }
                    }
                }
                return update;
            }

            /// <summary>
            /// Handles get requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">Top menu key for sub menu requests</param>
            /// <returns></returns>
            public object GetValue(VehicleSettingKey key, object arg)
            {
                object val = null;
                try
                {
                    switch (key)
                    {
                        case VehicleSettingKey.GetSubMenu:
                            // arg must be a boxed int menu key; a null or wrong type is caught and
                            // gives null.
                            val = CreateSubMenu((VsFd21MenuKey)(int)arg);
                            break;
                        case VehicleSettingKey.GetTopMenu:
                            val = CreateTopMenu();
                            break;
                    }
                }
                catch (Exception e)
                {
                }
                return val;
            }

            /// <summary>
            /// Handles set requests from the vehicle settings class
            /// </summary>
            /// <param name="key">Method key</param>
            /// <param name="arg">VehicleSettingsSetItem describing the change</param>
            public void SetValue(VehicleSettingKey key, object arg)
            {
                try
                {
                    if (key == VehicleSettingKey.SetSetting)
                    {
                        VehicleSettingsSetItem item = (VehicleSettingsSetItem)arg;
                        // Only Key and action are used; setValue is ignored.
                        SendNewValue(item.Key, item.action);
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Marks a setting active and requests its value
            /// </summary>
            private void ActivateSetting(int index)
            {
                Settings[index].Active = true;
                // index is the item key; Rx passes only 0 and 1.
                Send(MAJOR_CMD, Settings[index].ReqCmd, null, 0);
            }

            /// <summary>
            /// Builds the list of top menus that hold active settings
            /// </summary>
            private VehicleSettingsTopMenuItem[] CreateTopMenu()
            {
                List<VsFd21MenuKey> added = new List<VsFd21MenuKey>();
                List<VehicleSettingsTopMenuItem> items = new List<VehicleSettingsTopMenuItem>();
                foreach (Setting setting in Settings)
                {
                    if (!setting.Active)
                    {
                        continue;
                    }
                    foreach (int menuKey in setting.MenuKey)
                    {
                        VsFd21MenuKey menu = (VsFd21MenuKey)menuKey;
                        if (!added.Contains(menu))
                        {
                            added.Add(menu);
                            VehicleSettingsTopMenuItem item = new VehicleSettingsTopMenuItem();
                            item.Key = menuKey;
                            item.Name = TopMenuDict[menu];
                            items.Add(item);
                        }
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Builds the active settings of a top menu
            /// </summary>
            private VehicleSettingsSubMenuItem[] CreateSubMenu(VsFd21MenuKey topMenu)
            {
                List<VehicleSettingsSubMenuItem> items = new List<VehicleSettingsSubMenuItem>();
                foreach (Setting setting in Settings)
                {
                    foreach (int menuKey in setting.MenuKey)
                    {
                        if (setting.Active && menuKey == (int)topMenu)
                        {
                            VehicleSettingsSubMenuItem item = new VehicleSettingsSubMenuItem();
                            item.Key = setting.ItemKey;
                            item.Name = setting.Name;
                            item.CurrentValue = setting.CurrentValue;
                            // A reply byte beyond the list throws here, and GetValue returns null
                            // for the sub menu.
                            item.CurrentValueStr = setting.UsesStrings ? setting.Values[setting.CurrentValue] : Convert.ToString(setting.CurrentValue);
                            item.Type = setting.Type;
                            items.Add(item);
                        }
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Sends a new value for a setting based on the requested action
            /// </summary>
            /// <param name="key">Item key of the setting</param>
            /// <param name="action">Requested change</param>
            private void SendNewValue(int key, VehicleSettingActionType action)
            {
                string actionName = "NaN";
                if (action == VehicleSettingActionType.Decrement)
                {
                    actionName = "Dec";
                }
                else if (action == VehicleSettingActionType.Increment)
                {
                    actionName = "Inc";
                }
                else if (action == VehicleSettingActionType.Toggle)
                {
                    actionName = "Toggle";
                }
                Console.WriteLine("FD21 " + key + " is " + actionName);

                foreach (Setting setting in Settings)
                {
                    if (setting.ItemKey != key)
                    {
                        continue;
                    }
                    byte[] data = new byte[1];
                    if (setting.Type == VehicleSettingSettingType.IncrementDecrement &&
                        (action == VehicleSettingActionType.Increment || action == VehicleSettingActionType.Decrement))
                    {
                        bool send = false;
                        if (action == VehicleSettingActionType.Decrement)
                        {
                            // Stops at index 0 going down and at the last string going up: Units
                            // at 1 sends nothing on increment.
                            if (setting.CurrentValue > 0)
                            {
                                data[0] = (byte)(setting.CurrentValue - 1);
                                send = true;
                            }
                        }
                        else if (setting.UsesStrings)
                        {
                            if (setting.CurrentValue < setting.Values.Length - 1)
                            {
                                data[0] = (byte)(setting.CurrentValue + 1);
                                send = true;
                            }
                        }
                        else if (setting.CurrentValue < setting.Max)
                        {
                            data[0] = (byte)(setting.CurrentValue + 1);
                            send = true;
                        }
                        if (send)
                        {
                            Send(MAJOR_CMD, setting.SetCmd, data, 1);
                        }
                    }
                    else if (setting.Type == VehicleSettingSettingType.Toggle && action == VehicleSettingActionType.Toggle)
                    {
                        // Toggle sends the opposite of the cached value, though both FD21 settings
                        // are lists.
                        data[0] = setting.CurrentValue > 0 ? (byte)0 : (byte)1;
                        Send(MAJOR_CMD, setting.SetCmd, data, 1);
                    }
                }
            }
        }
    }
}
