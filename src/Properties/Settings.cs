/*
 * Declares the program's per-user settings on top of ApplicationSettingsBase. Each property reads
 * and writes the base indexer under its own name, and the attributes give its scope and the
 * default used until a value is saved. Default is one shared instance that the rest of the program
 * reads and PreferencesDialog changes. Settings.Default.Save writes the current values to the
 * user's configuration. The string defaults such as "False" or "1" are converted to each
 * property's bool or int type when first read.
 */
namespace BravoNix.Properties
{
    /// <summary>
    /// The program's settings, saved per user.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that reads and writes from several threads go
        /// through a lock; every caller shares this one instance.
        /// </summary>
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Sets every setting to its value once: Mono's settings provider saves a setting that
        /// still holds its default as empty.
        /// </summary>
        public Settings()
        {
            foreach (global::System.Configuration.SettingsProperty Property in Properties)
            {
                // Reading an unset property yields its attribute default, and assigning it back
                // marks the value as set, so each one is written out on the next Save.
                this[Property.Name] = this[Property.Name];
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int AppLaunchTimeOverride
        {
            // The key string must match the property name exactly; a misspelled key throws
            // SettingsPropertyNotFoundException on first access.
            get { return ((int)(this["AppLaunchTimeOverride"])); }
            set { this["AppLaunchTimeOverride"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool AutoLogTests
        {
            // PreferencesDialog enables the choice of AutoLogTestsSetting only while this is
            // checked.
            get { return ((bool)(this["AutoLogTests"])); }
            set { this["AutoLogTests"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("DUT")]
        public string AutoLogTestsSetting
        {
            // Holds one of the four strings PreferencesDialog offers; RunTestProgram keeps earlier
            // per-DUT results only when it equals "session".
            get { return ((string)(this["AutoLogTestsSetting"])); }
            set { this["AutoLogTestsSetting"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool BCMDUTEnable
        {
            get { return ((bool)(this["BCMDUTEnable"])); }
            set { this["BCMDUTEnable"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("MFIDSaved.txt")]
        public string BCMMFIDSavedFile
        {
            get { return ((string)(this["BCMMFIDSavedFile"])); }
            set { this["BCMMFIDSavedFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("00A050000000")]
        public string BDA
        {
            get { return ((string)(this["BDA"])); }
            set { this["BDA"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool BDAIncrement
        {
            get { return ((bool)(this["BDAIncrement"])); }
            set { this["BDAIncrement"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool BDAManual
        {
            // PreferencesDialog compares the old and new value on OK to set RestartRequired.
            get { return ((bool)(this["BDAManual"])); }
            set { this["BDAManual"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool BDARandom
        {
            get { return ((bool)(this["BDARandom"])); }
            set { this["BDARandom"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("000000FFFFFF")]
        public string BDARandomMask
        {
            get { return ((string)(this["BDARandomMask"])); }
            set { this["BDARandomMask"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int CheckAppCmdID
        {
            get { return ((int)(this["CheckAppCmdID"])); }
            set { this["CheckAppCmdID"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ClosePortAfterProgramming
        {
            get { return ((bool)(this["ClosePortAfterProgramming"])); }
            set { this["ClosePortAfterProgramming"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ClosePortBeforeReset
        {
            get { return ((bool)(this["ClosePortBeforeReset"])); }
            set { this["ClosePortBeforeReset"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool CloseSerialDialog
        {
            // Read into and saved from PreferencesDialog's serial port dialog check box.
            get { return ((bool)(this["CloseSerialDialog"])); }
            set { this["CloseSerialDialog"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTMultiplexerSerialPort
        {
            get { return ((string)(this["DUTMultiplexerSerialPort"])); }
            set { this["DUTMultiplexerSerialPort"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort0
        {
            // DUTSerialPort0 to DUTSerialPort8 each hold one port name as text, with no port name
            // by default.
            get { return ((string)(this["DUTSerialPort0"])); }
            set { this["DUTSerialPort0"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort1
        {
            get { return ((string)(this["DUTSerialPort1"])); }
            set { this["DUTSerialPort1"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort2
        {
            get { return ((string)(this["DUTSerialPort2"])); }
            set { this["DUTSerialPort2"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort3
        {
            get { return ((string)(this["DUTSerialPort3"])); }
            set { this["DUTSerialPort3"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort4
        {
            get { return ((string)(this["DUTSerialPort4"])); }
            set { this["DUTSerialPort4"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort5
        {
            get { return ((string)(this["DUTSerialPort5"])); }
            set { this["DUTSerialPort5"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort6
        {
            get { return ((string)(this["DUTSerialPort6"])); }
            set { this["DUTSerialPort6"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort7
        {
            get { return ((string)(this["DUTSerialPort7"])); }
            set { this["DUTSerialPort7"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPort8
        {
            get { return ((string)(this["DUTSerialPort8"])); }
            set { this["DUTSerialPort8"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DUTSerialPortFlowControlOverride
        {
            get { return ((string)(this["DUTSerialPortFlowControlOverride"])); }
            set { this["DUTSerialPortFlowControlOverride"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool DisableCRCVerify
        {
            get { return ((bool)(this["DisableCRCVerify"])); }
            set { this["DisableCRCVerify"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool EnableTestProgDialogMsg
        {
            // Read into and saved from PreferencesDialog's last check box.
            get { return ((bool)(this["EnableTestProgDialogMsg"])); }
            set { this["EnableTestProgDialogMsg"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool IgnoreDUTs
        {
            // MTKTestManager reads its own IgnoreDUT field, not this setting.
            get { return ((bool)(this["IgnoreDUTs"])); }
            set { this["IgnoreDUTs"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string MTKSerialPort
        {
            get { return ((string)(this["MTKSerialPort"])); }
            set { this["MTKSerialPort"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1")]
        public int NumDUTs
        {
            // PreferencesDialog offers 1 to 8, and RunTestProgram caps any count at
            // MTKTestManager.MaxDUTs, 16.
            get { return ((int)(this["NumDUTs"])); }
            set { this["NumDUTs"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ProductName
        {
            get { return ((string)(this["ProductName"])); }
            set { this["ProductName"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ProgWithoutErase
        {
            get { return ((bool)(this["ProgWithoutErase"])); }
            set { this["ProgWithoutErase"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ProgrammingBoard
        {
            get { return ((string)(this["ProgrammingBoard"])); }
            set { this["ProgrammingBoard"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Empty")]
        public string RecentPath1
        {
            // Each of the five recent paths defaults to the literal text Empty, which is a real
            // value and not an empty string.
            get { return ((string)(this["RecentPath1"])); }
            set { this["RecentPath1"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Empty")]
        public string RecentPath2
        {
            get { return ((string)(this["RecentPath2"])); }
            set { this["RecentPath2"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Empty")]
        public string RecentPath3
        {
            get { return ((string)(this["RecentPath3"])); }
            set { this["RecentPath3"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Empty")]
        public string RecentPath4
        {
            get { return ((string)(this["RecentPath4"])); }
            set { this["RecentPath4"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Empty")]
        public string RecentPath5
        {
            get { return ((string)(this["RecentPath5"])); }
            set { this["RecentPath5"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool SaveMergedHexFile
        {
            get { return ((bool)(this["SaveMergedHexFile"])); }
            set { this["SaveMergedHexFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string TokenCSVFile
        {
            get { return ((string)(this["TokenCSVFile"])); }
            set { this["TokenCSVFile"] = value; }
        }
    }
}
