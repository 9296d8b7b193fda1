/*
 * Describes the programming boards the tool can use and keeps one process-wide default. A static
 * constructor fills SupportedBoards with fixed entries, each built from the instance constructor's
 * defaults plus its own overrides. It also sets Default to a standalone "Unknown" manual board
 * that is not in that list. SelectDefaultProgrammingBoard swaps Default by board name and raises
 * the static OnDefaultProgrammingBoardChange event so listeners can react. IsCompatiableWith lets
 * callers filter boards by chip model or module name.
 */
using System;
namespace BravoNix
{
    public class ProgBoardParams
    {
        /// <summary>
        /// Declaration order matters: IsCombinedPort_SAMI265 compares values with &gt;, so any
        /// member placed after MTKBoard counts as a combined-port board.
        /// </summary>
        public enum ProgBoardType
        {
            Manual,
            MTKBoard,
            ProgKit013025,
            ProgKit343026,
            ProgKit423028,
            ProgKit353027,
            ProgKit343052
        }
        public delegate void ProgrammingBoardChangeEventHandler();
        /// <summary>
        /// Static event, so handlers stay attached across every change of Default and run
        /// synchronously on the thread that calls SelectDefaultProgrammingBoard.
        /// </summary>
        public static event ProgrammingBoardChangeEventHandler OnDefaultProgrammingBoardChange;
        public ProgBoardType Type;
        public string Name;
        public bool FlowCtrl;
        public VELLELORModeSwitchMethod SwitchMethod;
        public byte SerialPortMaxWriteSize;
        public bool Hidden;
        public bool SupportRecoverMode;
        /// <summary>
        /// A null array in either field means no restriction, so entries in SupportedBoards that
        /// leave them unset accept every chip model and module.
        /// </summary>
        VELLELORChipModel[] CompatiableChipModels;
        string[] CompatiableModules;
        /// <summary>
        /// Max baudrate supported by UART adapter board.
        /// </summary>
        public int MaxBaudrate;
        /// <summary>
        /// Starts as a standalone "Unknown" board, so until a board is selected Default.Name
        /// matches no entry of SupportedBoards.
        /// </summary>
        public static ProgBoardParams Default;
        public static ProgBoardParams[] SupportedBoards;
        /// <summary>
        /// Decide whether combined configuration port and AIROC HCI uart port should be used
        /// </summary>
        /// <param name="type">Programming Board type</param>
        /// <returns>the value</returns>
        public static bool IsCombinedPort_SAMI265(ProgBoardType type)
        {
            // Relies on enum order: Manual and MTKBoard give false and every ProgKit value gives
            // true, e.g. ProgKit343026 > MTKBoard.
            return type > ProgBoardType.MTKBoard;
        }
        /// <summary>
        /// These defaults apply to every board unless an object initializer overrides them; the
        /// initializer runs after this constructor. So "UART Adapter Board" keeps FlowCtrl true, a
        /// 255-byte write size and 4000000 baud.
        /// </summary>
        public ProgBoardParams()
        {
            Name = "Unknown";
            Type = ProgBoardType.Manual;
            SwitchMethod = VELLELORModeSwitchMethod.Manual;
            FlowCtrl = true;
            SerialPortMaxWriteSize = 255;
            SupportRecoverMode = false;
            Hidden = false;
            MaxBaudrate = 4000000;
        }
        public bool IsCompatiableWith(VELLELORChipModel ChipModel)
        {
            // A board that lists models accepts only those, compared by enum equality; one listing
            // a single model rejects all others.
            if (CompatiableChipModels == null)
                return true;
            foreach (VELLELORChipModel Model in CompatiableChipModels)
            {
                if (Model == ChipModel) return true;
            }
            return false;
        }
        public bool IsCompatiableWith(string ModuleName)
        {
            // Module names are compared with ==, so the match is exact and case-sensitive.
            if (CompatiableModules == null)
                return true;
            foreach (string Module in CompatiableModules)
            {
                if (Module == ModuleName) return true;
            }
            return false;
        }
        public override string ToString()
        {
            // Formatting a board, for example in a list, shows only its Name.
            return Name;
        }
        public static void SelectDefaultProgrammingBoard(string BoardName)
        {
            bool NeedEvent = false;
            // No event is raised when the requested name is already the default's. Otherwise a
            // matching name wins, and an unknown name falls back to SupportedBoards[0]; the event
            // fires in both cases, even when the fallback equals the current Default. E.g. "Foo"
            // while Default is "Unknown" selects the first kit and fires the event once.
            if (Default.Name == BoardName) return;
            foreach (ProgBoardParams Board in SupportedBoards)
            {
                if (BoardName == Board.Name)
                {
                    NeedEvent = true;
                    Default = Board;
                    break;
                }
            }
            if (NeedEvent == false)
            {
                NeedEvent = true;
                // Requires SupportedBoards to hold at least one board.
                Default = SupportedBoards[0];
            }
            if (NeedEvent && OnDefaultProgrammingBoardChange != null)
                OnDefaultProgrammingBoardChange(); 
        }

        static ProgBoardParams()
        {
            Default = new ProgBoardParams();
            // Several entries share Type ProgKit423028 and differ only in name and module list, so
            // Type does not identify a board and selection goes by Name.
            SupportedBoards = new ProgBoardParams[] { 
                new ProgBoardParams()
                {
                    // This first entry is what SelectDefaultProgrammingBoard falls back to for an
                    // unknown name.
                    Name = "BELMERIX-013025-00 ProgKit", 
                    Type = ProgBoardType.ProgKit013025, 
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper, 
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20737},
                    CompatiableModules = new string[]{"BELMERIX-013025-00"},
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                    Name = "CYBT-343026-01 ProgKit", 
                    Type = ProgBoardType.ProgKit343026, 
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20706},
                    CompatiableModules = new string[]{"CYBT-343026-01"},
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                    Name = "CYBT-423028-02 ProgKit", 
                    Type = ProgBoardType.ProgKit423028, 
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20719},
                    CompatiableModules = new string[]{"CYBT-423028-02"},
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                    Name = "CYBT-413034-02 ProgKit", 
                    Type = ProgBoardType.ProgKit423028,
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20719},
                    CompatiableModules = new string[]{"CYBT-413034-02"},
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                    Name = "CYBT-213043-02 ProgKit", 
                    Type = ProgBoardType.ProgKit423028, 
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20719},
                    CompatiableModules = new string[]{"CYBT-213043-02"},
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                    Name = "CYBT-483039-02 ProgKit", 
                    Type = ProgBoardType.ProgKit423028, 
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20719},
                    CompatiableModules = new string[]{"CYBT-483039-02"},
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                    Name = "CYBT-353027-02 ProgKit", 
                    Type = ProgBoardType.ProgKit353027, 
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.VELLELOR20706},
                    CompatiableModules = new string[]{"CYBT-353027-02"},
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                    Name = "CYBT-343052-02 ProgKit",
                    Type = ProgBoardType.ProgKit343052,
                    SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                    SupportRecoverMode = true,
                    CompatiableChipModels = new VELLELORChipModel[]{VELLELORChipModel.CYW20735},
                    CompatiableModules = new string[] { "CYBT-343052-02" },
                    FlowCtrl = false,
                    MaxBaudrate = 1000000
                },
                new ProgBoardParams()
                {
                     Name = "UART Adapter Board",
                     Type = ProgBoardType.Manual,
                     SwitchMethod = VELLELORModeSwitchMethod.Manual
                },
                new ProgBoardParams()
                {
                     Name = "Genric MTK",
                     Type = ProgBoardType.MTKBoard,
                     SwitchMethod = VELLELORModeSwitchMethod.VELLELORHelper,
                     Hidden = true,
                     MaxBaudrate = 1000000,
                     FlowCtrl = false
                }
            };
        }
    }
}
