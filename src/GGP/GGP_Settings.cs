/*
 * Keeps a table of device setting groups, their settings and each setting's selectable options,
 * and fills in from packets arriving through USB.UsbComm which of them the connected device
 * supports. When a connection is reported, or at construction while already connected, a
 * modules-available request is sent. Its reply marks groups available from a bitmap and queues
 * every command of each available group in InitialCommandList. Each later setting reply records
 * read/write flags, per-option bits and the current value, then removes its command from the queue
 * and requests the next one, so the table fills one command per round trip. Every settings packet
 * restarts a 500 ms DispatcherTimer whose tick calls the registered GGPUpdate delegates; callers
 * then read the table through GetAvailableGroups and GetSettings and change a value with
 * SetSetting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace GGP
{
    /// <summary>
    /// All device state lives in the two instance tables StaticSettingsGroup and StaticConfigs,
    /// which ReceiveData updates in place by index. The public getters build fresh lists from those
    /// tables on every call.
    /// </summary>
    public class GGPDevice
    {
        private Int32 GGP_Version;

        /// <summary>
        /// The callback takes no arguments, so a handler has to call GetAvailableGroups or
        /// GetSettings to see what changed.
        /// </summary>
        public delegate void GGPUpdate();
        /// <summary>
        /// This is a multicast delegate. It stays null until AddDelegate is called, and the timer
        /// tick checks for null before invoking it.
        /// </summary>
        private GGPUpdate UpdateDel;
        /// <summary>
        /// Created in the constructor but first started by ReceiveData. It acts as a quiet-period
        /// timer: each settings packet pushes the tick back by another 500 ms.
        /// </summary>
        private DispatcherTimer UpdateTimer;

        /// <summary>
        /// Holds the setting commands still to be requested; element 0 is always the next one sent.
        /// It is null until the first modules-available reply arrives, and that reply replaces it
        /// with a new list each time.
        /// </summary>
        private List<UInt16> InitialCommandList;

        private enum GGP_Settings : int
        {
            GGP_Modules_Avail,
            GGP_CameraControl_BlindSpot,
            GGP_CameraControl_FrontCamera,
            GGP_MAX_CMD,
        };

        /// <summary>
        /// Only Modules_Avail and ACK have their own branch in ReceiveData's switch. Any other
        /// 16-bit command, including the two camera values listed here, falls through to the
        /// default branch. Casting an unlisted number to this enum is legal, so unknown commands
        /// reach that branch as well.
        /// </summary>
        private enum GGP_Settings_CMD_Enum : int
        {
            GGP_Settings_CMD__Master__ACK = 0xFFFF,
            GGP_Settings_CMD__Master__Modules_Avail = 0x0001,
            GGP_Settings_CMD__Camera_Control__Blind_Spot_Camera = 0x1000,
            GGP_Settings_CMD__Camera_Control__Front_Camera = 0x1001,
        };


        /// <summary>
        /// Describes one selectable option of one setting. Command ties it to the Group_Setting
        /// with the same Command, and several entries share a Command, one per option.
        /// </summary>
        private struct Static_Setting_Config
        {
            public UInt16 Command;
            /// <summary>
            /// Both bit numbers index into the reply payload that starts at inData[6]. Bit n is
            /// tested as inData[6 + n/8] &amp; (1 &lt;&lt; (n % 8)). For example, 13 gives
            /// inData[7] &amp; 0x20, and 31 gives inData[9] &amp; 0x80.
            /// </summary>
            public byte StatusBitNumber;
            public byte CmdBitNumber;
            /// <summary>
            /// This is the number stored in Group_Setting.Value, sent by SetSetting and returned as
            /// GGP_Setting_Value.key. StatusString is the label paired with it.
            /// </summary>
            public Int32 SettingValue;
            public String StatusString;

            /// <summary>
            /// Both flags start false and are written only by ReceiveData: from a setting reply, or
            /// reset to false on disconnect. GetSettings lists an option only when StatusAvailable
            /// is true.
            /// </summary>
            public Boolean StatusAvailable;
            public Boolean CmdAvailable;

            public Static_Setting_Config(UInt16 cmd, byte statusbit, byte setBit, Int32 settingval, String statusStr)
            {
                Command = cmd;
                StatusBitNumber = statusbit;
                CmdBitNumber = setBit;
                SettingValue = settingval;
                StatusString = statusStr;
                StatusAvailable = false;
                CmdAvailable = false;
            }

        };

        /// <summary>
        /// ReceiveData copies the reported value into Group_Setting.Value only for DropDown and
        /// RadioButtons. Every entry in StaticSettingsGroup uses one of those two types.
        /// </summary>
        public enum Setting_Type
        {
            DropDown,
            Value,
            RadioButtons
        };


        /// <summary>
        /// One named group of settings whose availability is reported as a single bit in the
        /// modules-available reply. Its index in StaticSettingsGroup is the group key used by the
        /// public methods.
        /// </summary>
        private struct Static_Setting_Group
        {
            /// <summary>
            /// Decoded the same way as the option bits: byte inData[6 + n/8], mask 1 &lt;&lt; (n %
            /// 8).
            /// </summary>
            public byte AvailBitNumber;
            public String GroupName;
            public Group_Setting[] GroupSettings;
            public Boolean Available;

            /// <summary>
            /// The params argument lets each group list its settings inline. The array is stored as
            /// given, and Available starts false.
            /// </summary>
            public Static_Setting_Group(byte bitNum, String name, params Group_Setting[] settings)
            {
                AvailBitNumber = bitNum;
                GroupName = name;
                GroupSettings = settings;
                Available = false;
            }

            /// <summary>
            /// One setting within a group, identified to the device by its 16-bit Command. Value,
            /// ReadAvail and WriteAvail are filled in by replies for that command.
            /// </summary>
            public struct Group_Setting
            {
                public UInt16 Command;
                public String SettingName;
                public Setting_Type SettingType;
                /// <summary>
                /// Holds the last value reported by the device (inData[5]) or accepted by
                /// SetSetting. MinValue and MaxValue stay at their zero defaults in this class.
                /// </summary>
                public Int32 Value;
                public Int32 MinValue;
                public Int32 MaxValue;

                /// <summary>
                /// These come from the flag byte inData[4]: 0x80 sets ReadAvail and 0x40 sets
                /// WriteAvail. GetSettings skips any setting whose ReadAvail is false.
                /// </summary>
                public Boolean ReadAvail;
                public Boolean WriteAvail;

                public Group_Setting(UInt16 cmd, String name, Setting_Type type)
                {
                    Command = cmd;
                    SettingName = name;
                    SettingType = type;

                    Value = 0x00;
                    MinValue = 0x00;
                    MaxValue = 0x00;

                    ReadAvail = false;
                    WriteAvail = false;
                }
            };
        }



        /// <summary>
        /// Returned by GetAvailableGroups. key is the group's index in StaticSettingsGroup and is
        /// what GetSettings and SetSetting take as their group argument.
        /// </summary>
        public struct GGP_Available_Groups
        {
            public Int32 key;
            public String name;

            public GGP_Available_Groups(Int32 k, String n)
            {
                key = k;
                name = n;
            }
        };

        /// <summary>
        /// A snapshot handed to callers by GetSettings. Changing it does not affect the device
        /// tables; changes go through SetSetting.
        /// </summary>
        public struct GGP_Setting
        {
            public String name;
            /// <summary>
            /// This is the setting's index within its group, to be passed back as SetSetting's
            /// settingkey.
            /// </summary>
            public Int32 key;

            public Setting_Type type;

            public Boolean settable;

            public Int32 currentValue;
            /// <summary>
            /// GetSettings never assigns minValue or maxValue, so both are 0 in every returned
            /// item.
            /// </summary>
            public Int32 minValue;
            public Int32 maxValue;

            /// <summary>
            /// Lists only the options whose StatusAvailable bit was set, in StaticConfigs order,
            /// not sorted by key.
            /// </summary>
            public List<GGP_Setting_Value> values;
        };

        /// <summary>
        /// key is a StaticConfigs SettingValue and name is its StatusString, so a caller can match
        /// currentValue against key.
        /// </summary>
        public struct GGP_Setting_Value
        {
            public String name;
            public Int32 key;
        };

        /// <summary>
        /// Array order fixes the group keys (0, 1, 2) and the order commands are queued after a
        /// modules reply. The AvailBitNumbers 0x07, 0x06 and 0x04 test inData[6] against masks
        /// 0x80, 0x40 and 0x10. A setting whose Command has no StaticConfigs entry, such as 0x4003,
        /// is returned with an empty values list.
        /// </summary>
        Static_Setting_Group[] StaticSettingsGroup = new Static_Setting_Group[] { 

            new Static_Setting_Group(0x07, "Camera Settings",
                                        new Static_Setting_Group.Group_Setting(0x1000, "Blindspot", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x1001, "Front Camera", Setting_Type.DropDown)),
            
            new Static_Setting_Group(0x06, "Vehicle Settings", 
                                        new Static_Setting_Group.Group_Setting(0x4000, "Language", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4001, "Units", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4002, "Temperature", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4003, "Clock Time", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4004, "Clock 12/24Hr", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4005, "Date", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4006, "Date Format", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4007, "Speed/Distance Units", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4008, "Consumption Units", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4009, "Pressure Units", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x400A, "Park Sense Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x400B, "Park Assist", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x400C, "Rear Park Sense Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x400D, "Front Park Sense Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x400E, "Park Sense Volume", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x400F, "Rear Park Sense Volume", Setting_Type.DropDown),

                                        new Static_Setting_Group.Group_Setting(0x4010, "Front Park Sense Volume", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4011, "Tilt Mirrors in Reverse", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4012, "Rain Sensing Wipers", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4013, "Hill Start Assist", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4014, "Blind Spot Alert", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4015, "Side Blind Zone Alert", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4016, "Rear Cross Traffic Alert", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4017, "Auto Collision Preparation", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4018, "Forward Collision Warning", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4019, "Forward Collision Warning Active Braking", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x401A, "Reveerse Camera Active Guidelines", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x401B, "HeadLight Off Delay", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x401C, "Exit Lighting", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x401D, "Headlight Illumination On Approach", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x401E, "Headlight with Wipers", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x401F, "Auto Dim Highbeams", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4020, "Flash Lights with Lock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4021, "Flash Lights with Unlock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4022, "Daytime Running Lights", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4023, "Steering Directed Headlights", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4024, "Vehicle Locator Lights", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4025, "Auto Door Lock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4026, "Auto Unlock Doors On Exit", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4027, "Sound Alarm with Lock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4028, "Remote Lock Feedback", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4029, "Sound Horn with Remote Start", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x402A, "First Press of Key Fob Unlocks", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x402B, "Unlock Button", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x402C, "Remote Door Unlock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x402D, "Passive Entry", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x402E, "Passive Door Lock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x402F, "Passive Door Unlock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4030, "Remote Left in Vehicle Alert", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4031, "Remote Window Operation", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4032, "Personal Settings Linked to Key Fob", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4033, "Power Lift Gate Chime", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4034, "Auto Heated/Vented Seat/Wheel", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4035, "Easy Exit Seats", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4036, "Engine Off Power Delay", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4037, "Flash Lights with Lower", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4038, "Sound Horn with Lower", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4039, "Display Suspension Messages", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x403A, "Transport Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x403B, "Aero Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x403C, "Tire Jack Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x403D, "Wheel Alignment Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x403E, "Easy Exit Suspension", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x403F, "Mirror Dimmer", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4040, "Auto Park Brake", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4041, "Display Trip", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4042, "Trailer Selection", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4043, "Backup Camera Active Guidelines", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4044, "Backup Camera Fixed Guidelines", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4045, "Compass Calibration", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4046, "Compass Varience", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4047, "Power Steering Mode", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4048, "Lane Sense Warning", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4049, "Lane Sense Strength", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x404A, "Headlight Sensitivity", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x404B, "Greeting Lights", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x404C, "Cornering Lights", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x404D, "Alert Type", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x404E, "Paddle Shifter Disabled", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x404F, "Park Brake Service", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4050, "Last Seat Position", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4051, "Relock Door If Not Opened", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4052, "Lock Doors After Driving", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4053, "Pathway Lighting", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4054, "Tripple Turn Signal", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4055, "Tire Pressure Calibration", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4056, "Auto Fan Max Speed", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4057, "Auto Defog", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4058, "Unlock Door Anti Lockout", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4059, "Delayed Door Lock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x405A, "Auto Door Unlock", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x405B, "Auto Memory Recall", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x405C, "Easy Exit Options", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x405D, "Auto Mirror Folding", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x405E, "Auto Wipe In Reverse Gear", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x405F, "Remote Unlock Feedback", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4060, "Remote Start Auto Cool Seats", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x4061, "Remote Start Auto Heated Seats", Setting_Type.DropDown)),
            
            new Static_Setting_Group(0x04, "Interface User Options", 
                                        new Static_Setting_Group.Group_Setting(0x2000, "Programmable Out 1", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x2001, "Programmable Out 2", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x2002, "Programmable Out 3", Setting_Type.DropDown),
                                        new Static_Setting_Group.Group_Setting(0x2003, "Swap Source & Preset SWC", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x2004, "Swap Volume & Track SWC", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x2005, "Remote Start Restore Climate", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x2006, "ECO Memory", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x2007, "Start/Stop Memory", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x2008, "Sport Mode Memory", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x2009, "EQ Presets", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x200A, "Pioneer ParkBrake Logic", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x200B, "Chime Volume", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x200C, "Real Time Fade", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x200D, "HVAC Control", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x200E, "Navigation UnLock", Setting_Type.RadioButtons),
                                        new Static_Setting_Group.Group_Setting(0x200F, "Toggle Switch", Setting_Type.RadioButtons))
            
        };


        /// <summary>
        /// Entries are matched to settings only through Command, so the grouping and blank lines
        /// are cosmetic. Within one command, entry order is the order of the options returned by
        /// GetSettings. Bit numbers up to 31 mean replies for 0x2000 to 0x2002 are read as far as
        /// inData[9].
        /// </summary>
        private Static_Setting_Config[] StaticConfigs = new Static_Setting_Config[] { 

            new Static_Setting_Config(0x1000, 8, 0, 7 , "Double Tap Turn Signal"               ),       
            new Static_Setting_Config(0x1000, 13, 5, 2 , "Turn Signal and Moving Above 0MPH"    ),
            new Static_Setting_Config(0x1000, 9, 1, 6 , "Turn Signal and Moving Above 10MPH"    ),
            new Static_Setting_Config(0x1000, 10, 2, 5 , "Turn Signal and Moving Above 20MPH"   ),
            new Static_Setting_Config(0x1000, 11, 3, 4 , "Turn Signal and Moving Above 30MPH"   ),
            new Static_Setting_Config(0x1000, 12, 4, 3 , "Turn Signal and Moving Above 40MPH"   ), 
            new Static_Setting_Config(0x1000, 14, 6, 1 , "Turn Signal"                          ),
            new Static_Setting_Config(0x1000, 15, 7, 0 , "Off"                                  ),
                                                                                                
            new Static_Setting_Config(0x1001, 13, 5, 2 , "Front park sensors"                   ),
            new Static_Setting_Config(0x1001, 12, 4, 3 , "Greater than 0MPH and less than 3MPH" ),
            new Static_Setting_Config(0x1001, 11, 3, 4 , "Greater than 0MPH and less than 5MPH" ),
            new Static_Setting_Config(0x1001, 10, 2, 5 , "Greater than 0MPH and less than 7MPH" ),
            new Static_Setting_Config(0x1001, 9, 1, 6 , "Manual Only"                           ),
            new Static_Setting_Config(0x1001, 14, 6, 1 , "On when Shift into D until 6MPH or 30Sec"),
            new Static_Setting_Config(0x1001, 8, 0, 7 , "On when Shift out of R until 6MPH or 30Sec"),
            new Static_Setting_Config(0x1001, 15, 7, 0 , "Off"                                  ),

            new Static_Setting_Config(0x2000, 22, 6, 1, "Accessory"                  ),
            new Static_Setting_Config(0x2000, 18, 2, 5, "Any Camera Active"          ),
            new Static_Setting_Config(0x2000, 16, 0, 7, "Blind Spot Camera Active"   ),
            new Static_Setting_Config(0x2000, 30, 14, 9, "Driver Blind Spot Camera"  ),
            new Static_Setting_Config(0x2000, 17, 1, 6, "Forced Reverse Camera Image"),
            new Static_Setting_Config(0x2000, 31, 15, 8, "Front Camera Active"       ),    
            new Static_Setting_Config(0x2000, 21, 5, 2, "Ignition"                   ),                                         
            new Static_Setting_Config(0x2000, 29, 13, 10, "Passenger Blind Spot Camera"   ),
            new Static_Setting_Config(0x2000, 28, 12, 11, "Rear Media Full Screen Active" ),
            new Static_Setting_Config(0x2000, 19, 3, 4, "Reverse Camera Image"       ),
            new Static_Setting_Config(0x2000, 20, 4, 3, "Reverse Gear"               ),
            new Static_Setting_Config(0x2000, 27, 11, 12, "Trunk Open"                 ),                              
            new Static_Setting_Config(0x2000, 23, 7, 0, "Off"                        ),

            new Static_Setting_Config(0x2001, 22, 6, 1, "Accessory"                  ),
            new Static_Setting_Config(0x2001, 18, 2, 5, "Any Camera Active"          ),
            new Static_Setting_Config(0x2001, 16, 0, 7, "Blind Spot Camera Active"   ),
            new Static_Setting_Config(0x2001, 30, 14, 9, "Driver Blind Spot Camera"  ),
            new Static_Setting_Config(0x2001, 17, 1, 6, "Forced Reverse Camera Image"),
            new Static_Setting_Config(0x2001, 31, 15, 8, "Front Camera Active"       ),    
            new Static_Setting_Config(0x2001, 21, 5, 2, "Ignition"                   ),                                         
            new Static_Setting_Config(0x2001, 29, 13, 10, "Passenger Blind Spot Camera"   ),
            new Static_Setting_Config(0x2001, 28, 12, 11, "Rear Media Full Screen Active" ),
            new Static_Setting_Config(0x2001, 19, 3, 4, "Reverse Camera Image"       ),
            new Static_Setting_Config(0x2001, 20, 4, 3, "Reverse Gear"               ),
            new Static_Setting_Config(0x2001, 27, 11, 12, "Trunk Open"                 ),                              
            new Static_Setting_Config(0x2001, 23, 7, 0, "Off"                        ),

            new Static_Setting_Config(0x2002, 22, 6, 1, "Accessory"                  ),
            new Static_Setting_Config(0x2002, 18, 2, 5, "Any Camera Active"          ),
            new Static_Setting_Config(0x2002, 16, 0, 7, "Blind Spot Camera Active"   ),
            new Static_Setting_Config(0x2002, 30, 14, 9, "Driver Blind Spot Camera"  ),
            new Static_Setting_Config(0x2002, 17, 1, 6, "Forced Reverse Camera Image"),
            new Static_Setting_Config(0x2002, 31, 15, 8, "Front Camera Active"       ),    
            new Static_Setting_Config(0x2002, 21, 5, 2, "Ignition"                   ),                                         
            new Static_Setting_Config(0x2002, 29, 13, 10, "Passenger Blind Spot Camera"   ),
            new Static_Setting_Config(0x2002, 28, 12, 11, "Rear Media Full Screen Active" ),
            new Static_Setting_Config(0x2002, 19, 3, 4, "Reverse Camera Image"       ),
            new Static_Setting_Config(0x2002, 20, 4, 3, "Reverse Gear"               ),
            new Static_Setting_Config(0x2002, 27, 11, 12, "Trunk Open"                 ),                              
            new Static_Setting_Config(0x2002, 23, 7, 0, "Off"                        ),

            new Static_Setting_Config(0x2003, 14, 6, 1, "On"  ),
            new Static_Setting_Config(0x2003, 15, 7, 0, "Off"  ),

            new Static_Setting_Config(0x2004, 14, 6, 1, "On"  ),
            new Static_Setting_Config(0x2004, 15, 7, 0, "Off"  ),

            new Static_Setting_Config(0x2005, 14, 6, 1, "On"  ),
            new Static_Setting_Config(0x2005, 15, 7, 0, "Off"  ),

            new Static_Setting_Config(0x2006, 14, 6, 1, "On"  ),
            new Static_Setting_Config(0x2006, 15, 7, 0, "Off"  ),

            new Static_Setting_Config(0x2007, 14, 6, 1, "On"  ),
            new Static_Setting_Config(0x2007, 15, 7, 0, "Off"  ),

            new Static_Setting_Config(0x2008, 14, 6, 1, "On"  ),
            new Static_Setting_Config(0x2008, 15, 7, 0, "Off"  ),

            new Static_Setting_Config(0x2009, 14, 6, 1, "On"  ),
            new Static_Setting_Config(0x2009, 15, 7, 0, "Off"  ),          
            
            new Static_Setting_Config(0x200E, 4, 3, 1, "On"  ),
            new Static_Setting_Config(0x200E, 6, 5, 0, "Off"  ),

            new Static_Setting_Config(0x200F, 6, 5, 0, "Off"  ),
            new Static_Setting_Config(0x200F, 4, 3, 1, "Front & Rear Camera Control"  ),
            new Static_Setting_Config(0x200F, 2, 1, 2, "Left & Right Camera Control"  ),
            new Static_Setting_Config(0x200F, 15, 14, 3, "Rear Only"  ),
            new Static_Setting_Config(0x200F, 13, 12, 4, "Front Only"  ),

            new Static_Setting_Config(0x4000, 6, 5, 1, "English"),
            new Static_Setting_Config(0x4000, 4, 3, 2, "Espanol"),
            new Static_Setting_Config(0x4000, 2, 1, 3, "French"),
            new Static_Setting_Config(0x4000, 15, 14, 4, "Deutsch"),
            new Static_Setting_Config(0x4000, 13, 12, 5, "English_UK"),
            new Static_Setting_Config(0x4000, 11, 10, 6, "English_US"),
            new Static_Setting_Config(0x4000, 9, 8, 7, "Italiano"),
            new Static_Setting_Config(0x4000, 23, 22, 8, "Francais"),
            new Static_Setting_Config(0x4000, 21, 20, 9, "Japanese"), 

            new Static_Setting_Config(0x4001, 5, 4, 1, "English"),
            new Static_Setting_Config(0x4001, 3, 2, 2, "US"),
            new Static_Setting_Config(0x4001, 1, 0, 3, "Metric"),

            new Static_Setting_Config(0x4002, 7, 6, 0, "Fahrenheit" ),  
            new Static_Setting_Config(0x4002, 5, 4, 1, "Celsius" ),  

            new Static_Setting_Config(0x4004, 7, 6, 0, "12Hr"),
            new Static_Setting_Config(0x4004, 5, 4, 1, "24Hr"),

            new Static_Setting_Config(0x4006, 7, 6, 0, "MM DD"),
            new Static_Setting_Config(0x4006, 5, 4, 1, "DD MM"),

            new Static_Setting_Config(0x4007, 6, 5, 1, "Miles" ),  
            new Static_Setting_Config(0x4007, 4, 3, 2, "Kilometers" ),

            new Static_Setting_Config(0x4008, 5, 4, 1, "Miles" ), 
            new Static_Setting_Config(0x4008, 3, 2, 2, "Kilometers" ),
            new Static_Setting_Config(0x4008, 1, 0, 3, "US" ),
            new Static_Setting_Config(0x4008, 15, 14, 4, "UK" ),
            new Static_Setting_Config(0x4008, 13, 12, 5, "L/100km" ),       

            new Static_Setting_Config(0x4009, 5, 4, 1, "PSI" ), 
            new Static_Setting_Config(0x4009, 3, 2, 2, "KPA" ),   
            new Static_Setting_Config(0x4009, 1, 0, 3, "BAR" ),  

            new Static_Setting_Config(0x400A, 7, 6, 0, "Off"  ),
            new Static_Setting_Config(0x400A, 5, 4, 1, "On"  ),
            new Static_Setting_Config(0x400A, 3, 2, 2, "Sound Only"  ),
            new Static_Setting_Config(0x400A, 1, 0, 3, "Sound and Display"  ),

            new Static_Setting_Config(0x400B, 7, 6, 0, "Off"  ),
            new Static_Setting_Config(0x400B, 5, 4, 1, "On"  ),
            new Static_Setting_Config(0x400B, 3, 2, 2, "On with Tow Bar"  ),

            new Static_Setting_Config(0x400C, 7, 6, 0, "Off"  ),
            new Static_Setting_Config(0x400C, 5, 4, 1, "On"  ),
            new Static_Setting_Config(0x400C, 3, 2, 2, "Sound Only"  ),
            new Static_Setting_Config(0x400C, 1, 0, 3, "Sound and Display"  ),

            new Static_Setting_Config(0x400D, 7, 6, 0, "Off"  ),
            new Static_Setting_Config(0x400D, 5, 4, 1, "On"  ),
            new Static_Setting_Config(0x400D, 3, 2, 2, "Sound Only"  ),
            new Static_Setting_Config(0x400D, 1, 0, 3, "Sound and Display"  ),

            new Static_Setting_Config(0x4011, 7, 6, 0, "Off"  ),
            new Static_Setting_Config(0x4011, 5, 4, 1, "On"  ),
            new Static_Setting_Config(0x4011, 3, 2, 2, "Driver and Passenger"  ),
            new Static_Setting_Config(0x4011, 1, 0, 3, "Driver"  ),
            new Static_Setting_Config(0x4011, 15, 14, 4, "Passenger"  ),

            new Static_Setting_Config(0x4012, 7, 6, 0, "Off"  ),
            new Static_Setting_Config(0x4012, 5, 4, 1, "On"  ),

            new Static_Setting_Config(0x4013, 7, 6, 0, "Off"  ),
            new Static_Setting_Config(0x4013, 5, 4, 1, "On"  )
        };

        /// <summary>
        /// The constructor registers the receive handler and requests module availability if a link
        /// is already up. It also builds the debounce timer but does not start it.
        /// </summary>
        public  GGPDevice()
        {

            

            // The handler is registered before any request is sent, so the reply to the request
            // below has somewhere to go.
            USB.UsbComm.AddDelegate(ReceiveData);

            // If there is no connection yet, the same request is sent later from ReceiveData, when
            // a Connection_State packet reports a nonzero state.
            if (USB.UsbComm.IsConnected())
            {
                //Send Request for Modules Available
                USB.UsbComm.Send(new byte[] { 0xA0, 0x00, 0x01, 0x01 });
            }

            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
            // UpdateDel runs there rather than on the USB receive path.
            UpdateTimer = new DispatcherTimer();
            UpdateTimer.Interval = TimeSpan.FromMilliseconds(500);
            UpdateTimer.Tick += (s, ev) =>
            {
                // Stopping first makes each Start produce a single tick. Without it, the delegates
                // would keep firing every 500 ms.
                UpdateTimer.Stop();
                if (UpdateDel != null)
                {
                    UpdateDel();
                }
            };
            
           
        }

        /// <summary>
        /// Handlers are combined with +=, so adding the same handler twice makes it run twice per
        /// tick. Nothing here removes handlers.
        /// </summary>
        public void AddDelegate(GGPUpdate del)
        {
            UpdateDel += del;
        }

        /// <summary>
        /// Handles every packet from USB.UsbComm. For settings packets the bytes are read as
        /// follows: [0] must be 0xA0, [1..2] hold the command in big-endian order, [4] holds the
        /// read/write flags, [5] the current value, and [6] onward a bitmap indexed by the table
        /// bit numbers. inData[3] is not read.
        /// </summary>
        private void ReceiveData(Byte type, Byte[] inData)
        {
            // The first byte of a Connection_State packet is treated as the link state. Nonzero
            // restarts discovery; zero clears all availability.
            if (type == (byte)USB.Usb_Packets.Connection_State)
            {
                // Sends the same four-byte modules request as the constructor, so discovery starts
                // over after each reconnect.
                if (inData[0] > 0)
                {
                    USB.UsbComm.Send(new byte[] { 0xA0, 0x00, 0x01, 0x01 });
                }
                else
                {
                    // On disconnect every group, read/write flag and option flag is cleared, so
                    // the getters return nothing until discovery runs again. Values and
                    // InitialCommandList are left as they were.
                    for (int staticIndex = 0; staticIndex < StaticSettingsGroup.Length; staticIndex++)
                    {
                        StaticSettingsGroup[staticIndex].Available = false;
                        for (int gp = 0; gp < StaticSettingsGroup[staticIndex].GroupSettings.Length; gp++)
                        {
                            StaticSettingsGroup[staticIndex].GroupSettings[gp].ReadAvail = false;
                            StaticSettingsGroup[staticIndex].GroupSettings[gp].WriteAvail = false;
                        }
                    }

                    for (int statConf = 0; statConf < StaticConfigs.Length; statConf++)
                    {
                        StaticConfigs[statConf].StatusAvailable = false;
                        StaticConfigs[statConf].CmdAvailable = false;
                    }
                }
            }
            else if (type == (byte)USB.Usb_Packets.GGP_Settings)
            {
                // Settings packets that do not start with 0xA0 are ignored completely. They do not
                // restart the timer or advance the queue.
                if (inData[0] != 0xA0)
                {
                    return;
                }

                // The command is assembled big-endian. For example, inData[1] = 0x40 and inData[2]
                // = 0x0A give 0x400A, the command for "Park Sense Mode".
                UInt16 command = (UInt16)( (inData[1] << 8) + inData[2] );
                GGP_Settings_CMD_Enum cmd = (GGP_Settings_CMD_Enum)command;

                switch (cmd)
                {
                    case GGP_Settings_CMD_Enum.GGP_Settings_CMD__Master__Modules_Avail:
                        {
                            // A fresh queue is built on each modules reply, so any commands still
                            // pending from an earlier round are dropped.
                            InitialCommandList = new List<ushort>();

                            for (int i = 0; i < StaticSettingsGroup.Length; i++)
                            {
                                byte bitNum = StaticSettingsGroup[i].AvailBitNumber;
                                byte byteOffset = 0;

                                // This is the same bit addressing used for the option bits. For
                                // example, AvailBitNumber 0x07 gives byteOffset 0 and bit 7, so
                                // the test is inData[6] & 0x80.
                                byteOffset = (byte)( bitNum / 8 );
                                bitNum = (byte)( bitNum % 8 );

                                StaticSettingsGroup[i].Available = (inData[6 + byteOffset] & (1 << bitNum)) > 0 ? true : false;

                                if (StaticSettingsGroup[i].Available)
                                {
                                    // Every command of an available group is queued in table
                                    // order, whether or not the device later reports it readable.
                                    foreach (var cmds in StaticSettingsGroup[i].GroupSettings)
                                    {
                                        InitialCommandList.Add(cmds.Command);
                                    }
                                }
                            }
                             break;
                        }
                    // An ACK changes no table state, and the check after the switch keeps it from
                    // advancing the request queue.
                    case GGP_Settings_CMD_Enum.GGP_Settings_CMD__Master__ACK:
                        {
                            // Do Nothing
                            break;
                        }
                    default:
                        {
                            // Searches every group for a setting with this command. A command that
                            // matches nothing changes no state, but it still restarts the timer
                            // and advances the queue below.
                            for (int staticIndex = 0; staticIndex < StaticSettingsGroup.Length; staticIndex++)
                            {
                                for (int st = 0; st < StaticSettingsGroup[staticIndex].GroupSettings.Length; st++)
                                {
                                    if (StaticSettingsGroup[staticIndex].GroupSettings[st].Command == command)
                                    {
                                        Console.WriteLine("*************");
                                        Console.WriteLine("Found setting " + StaticSettingsGroup[staticIndex].GroupSettings[st].SettingName + " with settings: ");

                                        // The flag byte is taken as given for this setting. A
                                        // reply with 0x80 clear hides the setting from GetSettings
                                        // even if it was readable before.
                                        StaticSettingsGroup[staticIndex].GroupSettings[st].ReadAvail = (inData[4] & 0x80) > 0 ? true : false;
                                        StaticSettingsGroup[staticIndex].GroupSettings[st].WriteAvail = (inData[4] & 0x40) > 0 ? true : false;

                                        // Every StaticConfigs entry with this command is updated
                                        // from the same reply. Options whose bits are clear become
                                        // unavailable rather than keeping old values.
                                        for (int statConf = 0; statConf < StaticConfigs.Length; statConf++)
                                        {

                                            if (StaticConfigs[statConf].Command == command)
                                            {
                                                // Example: "Off" for 0x1000 has StatusBitNumber 15,
                                                // so offset 1 and bit 7 test inData[7] & 0x80. Its
                                                // CmdBitNumber 7 tests inData[6] & 0x80.
                                                byte bitNum = StaticConfigs[statConf].StatusBitNumber;
                                                byte byteOffset = 0;

                                                byteOffset = (byte)(bitNum / 8);
                                                bitNum = (byte)(bitNum % 8);

                                                StaticConfigs[statConf].StatusAvailable = (inData[6 + byteOffset] & (1 << bitNum)) > 0 ? true : false;

                                                bitNum = StaticConfigs[statConf].CmdBitNumber;
                                                byteOffset = 0;

                                                byteOffset = (byte)(bitNum / 8);
                                                bitNum = (byte)(bitNum % 8);

                                                StaticConfigs[statConf].CmdAvailable = (inData[6 + byteOffset] & (1 << bitNum)) > 0 ? true : false;

                                                // Writes a diagnostic line per option showing both
                                                // decoded bits. It has no effect on state.
                                                Console.WriteLine( StaticConfigs[statConf].StatusString + ": Status[" + StaticConfigs[statConf].StatusAvailable.ToString() +  "] Set[" + StaticConfigs[statConf].CmdAvailable.ToString() + "]"  );

                                            }

                                        }

                                        // The device's current value is stored only for list-style
                                        // settings, and it is stored as the raw byte, compared by
                                        // callers against SettingValue keys.
                                        if (StaticSettingsGroup[staticIndex].GroupSettings[st].SettingType == Setting_Type.DropDown || StaticSettingsGroup[staticIndex].GroupSettings[st].SettingType == Setting_Type.RadioButtons)
                                        {
                                            StaticSettingsGroup[staticIndex].GroupSettings[st].Value = inData[5];
                                        }

                                        // This break leaves only the inner loop over the group's
                                        // settings. The outer loop goes on to check the remaining
                                        // groups.
                                        break;
                                    }
                                }
                            }
                            
                            break;
                        }
                }
                // Restarting on every accepted settings packet means the update callback runs 500
                // ms after the last reply in a burst, not once per reply. While the queue is being
                // worked through, it waits until the replies stop.
                UpdateTimer.Stop();
                UpdateTimer.Start();
                // Only non-ACK replies drive the request chain. A modules reply (0x0001) is not in
                // the queue, so Remove leaves it unchanged and the first queued command is
                // requested; that is how the chain starts.
                if ((command != (UInt16)GGP_Settings_CMD_Enum.GGP_Settings_CMD__Master__ACK))
                {
                    // The queue is null before any modules reply. Until then, setting replies are
                    // decoded but trigger no further requests.
                    if (InitialCommandList != null)
                    {
                        if (InitialCommandList.Count > 0)
                        {
                            // Remove drops the first matching entry and does nothing if the
                            // command is not queued. In that case the head of the queue is
                            // requested again.
                            InitialCommandList.Remove(command);
                        }

                        if (InitialCommandList.Count > 0)
                        {
                           // The request uses the same shape as the modules request. For example,
                           // 0x4001 is sent as {0xA0, 0x40, 0x01, 0x01}. When the queue empties,
                           // no further requests go out and the list stays empty rather than null.
                           UInt16 nextCmd = InitialCommandList[0];
                           USB.UsbComm.Send(new byte[] { 0xA0, (byte) ( (nextCmd & 0xFF00) >> 8), (byte) ( nextCmd & 0x00FF), 0x01 });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists only the groups marked available by the last modules reply. The key is the array
        /// index, so keys can skip numbers when a middle group is unavailable.
        /// </summary>
        public List<GGP_Available_Groups> GetAvailableGroups()
        {
            List<GGP_Available_Groups> list = new List<GGP_Available_Groups>();
            for (int staticIndex = 0; staticIndex < StaticSettingsGroup.Length; staticIndex++)
            {
                if (StaticSettingsGroup[staticIndex].Available)
                {
                    list.Add(new GGP_Available_Groups(staticIndex, StaticSettingsGroup[staticIndex].GroupName ));
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a snapshot of one group's readable settings together with their currently
        /// available options. The result is empty if the group has no readable settings or
        /// discovery has not reached it yet.
        /// </summary>
        public List<GGP_Setting> GetSettings(Int32 key)
        {
            List<GGP_Setting> list = new List<GGP_Setting>();

            // Only the upper bound is checked here. A key at or past the array length returns an
            // empty list.
            if (key < StaticSettingsGroup.Length)
            {
                for (int gp = 0; gp < StaticSettingsGroup[key].GroupSettings.Length; gp++)
                {
                    if (StaticSettingsGroup[key].GroupSettings[gp].ReadAvail)
                    {
                        GGP_Setting ggpset = new GGP_Setting();
                        // The setting's position within the group becomes its key, which is what
                        // SetSetting expects as settingkey.
                        ggpset.key = gp;
                        ggpset.name = StaticSettingsGroup[key].GroupSettings[gp].SettingName;
                        ggpset.type = StaticSettingsGroup[key].GroupSettings[gp].SettingType;
                        // settable mirrors the write flag from the device. The snapshot carries
                        // currentValue but leaves minValue and maxValue at 0.
                        ggpset.settable = StaticSettingsGroup[key].GroupSettings[gp].WriteAvail;
                        ggpset.currentValue = StaticSettingsGroup[key].GroupSettings[gp].Value;
                        ggpset.values = new List<GGP_Setting_Value>();

                        for( int i = 0; i < StaticConfigs.Length; i++)
                        {
                            // Options are filtered on StatusAvailable only; CmdAvailable is not
                            // consulted when listing them.
                            if (StaticSettingsGroup[key].GroupSettings[gp].Command == StaticConfigs[i].Command && StaticConfigs[i].StatusAvailable)
                            {
                                GGP_Setting_Value value;
                                value.key = StaticConfigs[i].SettingValue;
                                value.name = StaticConfigs[i].StatusString;

                                ggpset.values.Add(value);
                            }

                        }

                        list.Add(ggpset);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Stores and sends a new value for the setting at groupkey/settingkey, which come from
        /// GetAvailableGroups and GetSettings. Out-of-range keys above the array bounds return
        /// without sending.
        /// </summary>
        public void SetSetting(Int32 groupkey, Int32 settingkey, Int32 value)
        {
            if( groupkey >= StaticSettingsGroup.Length)
            {
                return;
            }

            // This check uses the length of the chosen group's own settings array, since groups
            // differ in size.
            if( settingkey >= StaticSettingsGroup[groupkey].GroupSettings.Length)
            {
                return;
            }

            // The new value is stored only if it equals a SettingValue listed for this command,
            // regardless of that option's availability flags. If it matches none, Value keeps its
            // previous contents.
            foreach( var item in StaticConfigs)
            {
                if( StaticSettingsGroup[groupkey].GroupSettings[settingkey].Command == item.Command)
                {
                    if( item.SettingValue == value)
                    {
                        StaticSettingsGroup[groupkey].GroupSettings[settingkey].Value = value;
                        break;
                    }
                }
            }

            // The packet always carries the stored Value. After a non-matching value, the previous
            // value is sent again. Example: Fahrenheit (0) for 0x4002 goes out as {0xA0, 0x40,
            // 0x02, 0x02, 0x00}.
            UInt16 cmd = StaticSettingsGroup[groupkey].GroupSettings[settingkey].Command;
            // The fourth byte is 0x02 here, where the requests above use 0x01, and the value is
            // narrowed to a single byte. The reply to this packet is handled by ReceiveData like
            // any other setting reply.
            USB.UsbComm.Send(new byte[] {0xA0, (byte) ((cmd & 0xFF00) >> 8), (byte)(cmd & 0xFF), 0x02, (byte)StaticSettingsGroup[groupkey].GroupSettings[settingkey].Value });
        }
    }
}
