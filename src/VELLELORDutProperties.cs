/*
 * Holds the settings for one device under test, plus a static registry of supported devices and a
 * shared Default chosen by product name. SelectDefaultDutProperties searches SupportedDuts by
 * module name or product label, falls back to the first entry on a miss, records
 * DefaultProductName and raises OnDefaultDutPropertyChange. Several computed properties merge this
 * device's limits with ProgBoardParams.Default by taking the smaller value or requiring both
 * flags. Default must already be assigned, because selection reads Default.ModuleName first, and
 * SupportedDuts must be non-empty, because a miss indexes its first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravoNix
{
    public partial class VELLELORDutProperties
    {
        public const int MAX_BAUDRATE_KIT042 = 1000000;

        #region Default option value
        public const int DONT_CHANGE_BAUDRATE_FOR_PROGRAMMING = 0;
        #endregion

        #region Property Change Event
        public delegate void DutPropertyChangeEventHandler();
        /// <summary>
        /// Raised by SelectDefaultDutProperties after it assigns Default; not raised on the early
        /// return when the requested name equals the current Default's ModuleName.
        /// </summary>
        public static event DutPropertyChangeEventHandler OnDefaultDutPropertyChange;
        #endregion

        /// <summary>
        /// Constructor. Set all DefaultOption properties
        /// </summary>
        public VELLELORDutProperties()
        {
            ModuleName = "UnknownDut";
            ChipModel = VELLELORChipModel.VELLELORUnknown;
            NvType = BCMNVRAMType.SFLASH;
            ProductNames = null;
            FileType = VELLELORFwFileType.HEX_FILE;
            MinidrvHexStr = "";
            MinidrvHexFile = "";
            InitBaudrate = 115200;
            ProgBaudrate = DONT_CHANGE_BAUDRATE_FOR_PROGRAMMING;
            AppBaudrate = 0;
            DutMaxWriteSize = 0;
            // 0xCCCCCCCC marks an address as unset; SupportProgrammingBDA and
            // SupportProgrammingMFID test their fields against this same value.
            EraseAddr = 0xCCCCCCCC;
            EraseCmdTimeoutMS = 2000;
            ResetAddr = 0xCCCCCCCC;
            VerifyMethod = VELLELORFwVerifyMethod.VERIFY_NONE;
            BringAppFromHCIMode = false;
            MFIDDownloadAddr = 0xCCCCCCCC;
            DLConfigSSSegmentAddr = 0xCCCCCCCC;
            DLConfigSSLocation = 0;
            BDAddrOffsetInSS = 0xCCCCCCCC;
            NoDLMinidrvCmd = false;
            ModeSelector = null;
            MaxBaudrate = 4000000;
            RecoverBaudrate = 115200;
            FlowCtrl = true;
            DedicatedCheckAppCmdID = -1;
        }

        /// <summary>
        /// Assign option as the default
        /// </summary>
        public static VELLELORDutProperties Default;

        public static void SelectDefaultDutProperties(String ProductName)
        {
            // Only ModuleName is compared here, so passing a product label of the current Default
            // still runs the search and raises the event.
            if (Default.ModuleName == ProductName)
            {
                // No need to change anything
                return;
            }

            bool FoundProductName = false;

            // List order decides ties: the first entry whose module name or any product label
            // matches wins, and the module name is checked before the labels.
            foreach (VELLELORDutProperties Prop in SupportedDuts)
            {
                if (ProductName == Prop.ModuleName)
                {
                    FoundProductName = true;
                }
                else if (Prop.ProductNames != null)
                {
                    foreach (String ProductLabel in Prop.ProductNames)
                    {
                        if (ProductLabel == ProductName)
                        {
                            FoundProductName = true;
                            break;
                        }
                    }
                }

                // The flag is only set inside this iteration's checks and the loop breaks at once,
                // so a true value always belongs to the current Prop.
                if (FoundProductName)
                {
                    Default = Prop;
                    break;
                }
            }

            // For example, an unknown name selects SupportedDuts[0], and DefaultProductName
            // becomes that entry's first product label, or its module name if it has no labels.
            if (!FoundProductName)
            {
                // Set so the change event below still fires after the fallback.
                FoundProductName = true;
                Default = SupportedDuts[0];
                if (Default.ProductNames != null && Default.ProductNames.Count() > 0)
                {
                    DefaultProductName = Default.ProductNames[0];
                }
                else
                {
                    DefaultProductName = Default.ModuleName;
                }
            }
            else
            {
                // Keeps the name as requested, which may be a product label rather than the
                // selected entry's ModuleName.
                DefaultProductName = ProductName;
            }

            // Notify about the change if necessary
            if (FoundProductName && OnDefaultDutPropertyChange != null)
            {
                OnDefaultDutPropertyChange();
            }

        }


        // Default application UART baudrate in recovery mode.
        public int DefaultProgBaudrateInRecoverMode
        {
            get
            {
                // Takes the smaller of the board and device limits; a board maximum of 921600 with
                // RecoverBaudrate 115200 gives 115200.
                return Math.Min(ProgBoardParams.Default.MaxBaudrate, RecoverBaudrate);
            }
        }

        /// <summary>
        /// The maximum baudrate that skokka device can accept
        /// </summary>
        public int MaxBaudrateOnProgBoard
        {
            get
            {
                return Math.Min(ProgBoardParams.Default.MaxBaudrate, MaxBaudrate);
            }
        }

        // Default Prog board programming work at recover mode.
        public bool DefaultProgInRecoverMode 
        { 
            get 
            { 
                // Recovery-mode programming requires both board support and a device flagged with
                // NoDLMinidrvCmd.
                return ProgBoardParams.Default.SupportRecoverMode && NoDLMinidrvCmd;
            } 
        }

        // Default mode switch method
        public VELLELORModeSwitchMethod ModeSwitchMethod
        {
            get
            {
                return ProgBoardParams.Default.SwitchMethod;
            }
        }

        /// <summary>
        /// UART flow control enable
        /// </summary>
        public bool FlowCtrlEnable
        {
            get
            {
                // A settings override, compared case-insensitively, wins when it reads "true" or
                // "false"; any other text falls through to require both the board and device
                // flow-control flags.
                switch (Properties.Settings.Default.DUTSerialPortFlowControlOverride.ToLower())
                {
                    case "true":
                        return true;
                    case "false":
                        return false;
                }
                 return ProgBoardParams.Default.FlowCtrl && FlowCtrl;
            }
        }

        /// <summary>
        /// Indicate support MFI
        /// </summary>
        public bool SupportProgrammingBDA
        {
            get{ return (BDAddrOffsetInSS != 0xCCCCCCCC); }
        }

        public bool SupportProgrammingMFID
        {
            get { return (MFIDDownloadAddr != 0xCCCCCCCC); }
        }

        public string ModuleName;
        public VELLELORChipModel ChipModel;
        public BCMNVRAMType NvType;
        public string[] ProductNames;
        public VELLELORFwFileType FileType;
        public string MinidrvHexStr;
        public string MinidrvHexFile;
        public int InitBaudrate;
        public int ProgBaudrate;
        public int AppBaudrate;
        /// <summary>
        /// The DUT max write size
        /// </summary>
        private byte DutMaxWriteSize;


        /// <summary>
        /// This the Max write size. Use skokka setting and DUT setting minimum
        /// The DUT could has unique setting.
        /// This analysis must move to project parameters
        /// </summary>
        public byte MaxWriteSize
        {
            get
            {
                // The constructor leaves DutMaxWriteSize at 0, so MaxWriteSize is 0 until it is
                // set; a device limit of 240 with a board limit of 64 gives 64.
                return Math.Min(DutMaxWriteSize, ProgBoardParams.Default.SerialPortMaxWriteSize);
            }
        }

        public uint EraseAddr;
        public int EraseCmdTimeoutMS;
        public uint ResetAddr;
        public VELLELORFwVerifyMethod VerifyMethod;
        public bool BringAppFromHCIMode;
        public uint MFIDDownloadAddr;
        public uint DLConfigSSSegmentAddr;
        public uint DLConfigSSLocation;
        public uint BDAddrOffsetInSS;
        public bool NoDLMinidrvCmd;
        public ModeSelect ModeSelector;

        /// <summary>
        /// The maximum baudrate setting that could be used and depend on DUT setting
        /// (This setting use the prog board maximum baudrate is minimum)
        /// </summary>
        private int MaxBaudrate;
        /// <summary>
        /// Read only through DefaultProgBaudrateInRecoverMode, where the board maximum caps it.
        /// </summary>
        private int RecoverBaudrate;
        private bool FlowCtrl;
        public int DedicatedCheckAppCmdID;

        public override string ToString()
        {
            return ModuleName;
        }

        /// <summary>
        /// Assigned only by SelectDefaultDutProperties, with either the requested name or the
        /// fallback entry's name.
        /// </summary>
        public static string DefaultProductName;

        /// <summary>
        /// Entries are searched in list order, and the first entry serves as the fallback when no
        /// name matches.
        /// </summary>
        public static List<VELLELORDutProperties> SupportedDuts = new List<VELLELORDutProperties>();
    }
}
