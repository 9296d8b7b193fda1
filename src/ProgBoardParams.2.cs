/*
 * Holds one programming board's settings, a fixed static table of known boards, and a process-wide
 * current Default board. Each table entry is first built by the parameterless constructor and then
 * changed by its object initializer, so any field an entry leaves out keeps the constructor's
 * value. SelectDefaultProgrammingBoard picks a new Default by name and raises a static change
 * event. The IsCompatiableWith overloads check chip models or module names against an entry's
 * lists, and a missing list matches anything.
 */
using System;

namespace BravoNix
{
    /// <summary>
    /// Defines the programming boards' parameters.
    /// </summary>
    public class ProgBoardParams
    {
        /// <summary>
        /// Only Manual and MTKBoard have explicit values; the rest count on from 2 in declaration
        /// order, which IsCombinedPort_SAMI265 relies on.
        /// </summary>
        public enum ProgBoardType { Manual = 0, MTKBoard = 1, ProgKit013025, ProgKit343026, ProgKit423028, ProgKit353027 };
        public ProgBoardType Type;
        public string Name;
        public bool FlowCtrl;
        public VELLELORModeSwitchMethod SwitchMethod;
        public byte SerialPortMaxWriteSize;
        public bool Hidden;
        public bool SupportRecoverMode; //not all boards support recovery mode.
        /// <summary>
        /// The constructor leaves this null, and a null list makes IsCompatiableWith accept every
        /// chip model.
        /// </summary>
        private VELLELORChipModel[] CompatiableChipModels;
        private string[] CompatiableModules;
        public int MaxBaudrate;
        /// <summary>
        /// Starts as a constructor-built board named "Unknown" that is not in SupportedBoards, and
        /// stays so until SelectDefaultProgrammingBoard replaces it.
        /// </summary>
        public static ProgBoardParams Default = new ProgBoardParams();
        /// <summary>
        /// Entries that skip fields inherit constructor values: the manual adapter entry keeps
        /// FlowCtrl true, MaxBaudrate 4000000, SupportRecoverMode false and null compatibility
        /// lists, so it accepts any chip or module. Three entries share Type ProgKit423028 and
        /// differ only in Name and module list.
        /// </summary>
        public static ProgBoardParams[] SupportedBoards =
        {
            new ProgBoardParams
            {
                Name = "BELMERIX-013025-00 ProgKit",
                Type = ProgBoardType.ProgKit013025,
                SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                SupportRecoverMode = true,
                CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20737},
                CompatiableModules = new string[]{"BELMERIX-013025-00"},
                MaxBaudrate = 1000000,              
                FlowCtrl = false
            },
            new ProgBoardParams
            {
                Name = "CYBT-343026-01 ProgKit",
                Type = ProgBoardType.ProgKit343026,
                SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                SupportRecoverMode = true,
                CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20706},
                CompatiableModules = new string[]{"CYBT-343026-01"},
                MaxBaudrate = 1000000,
                FlowCtrl = false
            },
            new ProgBoardParams
            {
                Name = "CYBT-423028-02 ProgKit",
                Type = ProgBoardType.ProgKit423028,
                SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                SupportRecoverMode = true,
                CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20719},
                CompatiableModules = new string[]{"CYBT-423028-02"},
                MaxBaudrate = 1000000,
                FlowCtrl = false
            },
            new ProgBoardParams
            {
                Name = "CYBT-413034-02 ProgKit",
                Type = ProgBoardType.ProgKit423028,
                SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                SupportRecoverMode = true,
                CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20719},
                CompatiableModules = new string[]{"CYBT-413034-02"},
                MaxBaudrate = 1000000,
                FlowCtrl = false
            },
            new ProgBoardParams
            {
                Name = "CYBT-483039-02 ProgKit",
                Type = ProgBoardType.ProgKit423028,
                SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                SupportRecoverMode = true,
                CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20719},
                CompatiableModules = new string[]{"CYBT-483039-02"},
                MaxBaudrate = 1000000,
                FlowCtrl = false
            },
            new ProgBoardParams
            {
                Name = "CYBT-353027-02 ProgKit",
                Type = ProgBoardType.ProgKit353027,
                SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                SupportRecoverMode = true,
                CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20706},
                CompatiableModules = new string[]{"CYBT-353027-02"},
                MaxBaudrate = 1000000,
                FlowCtrl = false
            },
            new ProgBoardParams { Name = "UART Adapter Board", Type = ProgBoardType.Manual, SwitchMethod = VELLELORModeSwitchMethod.Manual },
            new ProgBoardParams { Name = "Genric MTK", Type = ProgBoardType.MTKBoard, SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper, Hidden = true, MaxBaudrate = 1000000, FlowCtrl = false }
        };


        /// <summary>
        /// Relies on enum order: ProgKit013025 is 2, so the four ProgKit values (2 to 5) give true,
        /// while Manual (0) and MTKBoard (1) give false.
        /// </summary>
        public static bool IsCombinedPort_SAMI265(ProgBoardType type)
        {
            if (type >= ProgBoardType.ProgKit013025)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Default parameters.
        /// </summary>
        public ProgBoardParams()
            : base()
        {
            this.Name = "Unknown";
            this.Type = ProgBoardType.Manual;
            this.SwitchMethod = VELLELORModeSwitchMethod.Manual;
            this.FlowCtrl = true;
            this.SerialPortMaxWriteSize = 255;
            this.SupportRecoverMode = false;
            this.Hidden = false;
            this.MaxBaudrate = 4000000;
        }

        public bool IsCompatiableWith(VELLELORChipModel ChipModel)
        {
            // A board with no chip list places no restriction on the chip.
            if (CompatiableChipModels == null) return true;

            foreach (VELLELORChipModel Model in CompatiableChipModels)
            {
                if (Model == ChipModel) return true;
            }

            return false;
        }

        /// <summary>
        /// A null module list accepts any name; otherwise the match must be exact and
        /// case-sensitive.
        /// </summary>
        public bool IsCompatiableWith(string ModuleName)
        {
            if (CompatiableModules == null) return true;

            foreach (string Name in CompatiableModules)
            {
                if (Name == ModuleName) return true;
            }

            return false;
        }
        /// <summary>
        /// Converting a board to a string yields its display Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public delegate void ProgrammingBoardChangeEventHandler();

        /// <summary>
        /// Raised when SelectDefaultProgrammingBoard changes the default programming board.
        /// </summary>
        public static event ProgrammingBoardChangeEventHandler OnDefaultProgrammingBoardChange;
        /// <summary>
        /// Names must match exactly. Example: if Default is already the first table entry, an
        /// unknown name falls back to SupportedBoards[0] and still raises the event, even though
        /// Default did not change; passing the current Default's name returns at once with no
        /// event.
        /// </summary>
        public static void SelectDefaultProgrammingBoard(string BoardName)
        {
            if (Default.Name == BoardName) return;

            // This flag is set on both the matched path and the fallback path, so any call that
            // gets past the early return raises the event.
            bool NeedEvent = false;

            foreach (ProgBoardParams BoardParam in SupportedBoards)
            {
                if (BoardName == BoardParam.Name)
                {
                    NeedEvent = true;
                    Default = BoardParam;
                    break;
                }
            }

            if (!NeedEvent)
            {
                NeedEvent = true;
                Default = SupportedBoards[0];
            }

            // Handlers run synchronously on the caller's thread, after Default has already been
            // updated.
            if (NeedEvent && OnDefaultProgrammingBoardChange != null)
            {
                OnDefaultProgrammingBoardChange();
            }
        }
    }
}
