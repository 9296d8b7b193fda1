/*
 * Declares the shared enumerations for chip models, firmware handling, pins, logging and the test
 * engine's states and results. Several of them drive the main window's choices, such as the
 * colours of test statuses and how the Run button behaves while paused.
 */
namespace BravoNix
{
    public enum VELLELORChipModel { VELLELORUnknown, VELLELOR20706, VELLELOR20719, VELLELOR20737, CYW20735 }

    public enum VELLELORFwFileType { HEX_FILE, HCD_FILE }

    public enum VELLELORFwVerifyMethod { VERIFY_NONE, VERIFY_CRC, VERIFY_DATA }

    public enum VELLELORModeSwitchMethod { VELLELORHelper, UartCTS, Manual }

    public enum VELLELORStartupMode { Normal, HCI, App, Recover }

    public enum BCMNVRAMType { SFLASH = 1 }

    /// <summary>
    /// The values index ProgBoard's pin tables, so the order is fixed.
    /// </summary>
    public enum DutPinName { XRES = 0, CTS = 1, UART_RX = 2, SDA = 3 }

    public enum PullState { High, Low, High_HighZ, Low_HighZ }

    /// <summary>
    /// These are explicit values, 1 and 3, not consecutive ones.
    /// </summary>
    public enum LogDetailLevel { LogRelevant = 1, LogEverything = 3 }

    /// <summary>
    /// ShowDUTResult turns these into PASS, Ignored and FAIL.
    /// </summary>
    public enum MTKTestError { NoError, TestFailed, IgnoringDUT }

    public enum MTKTestMessageType { Information, Success, Failure }

    public enum PSoCProgrammerAction { Program, Erase }

    public enum DUTConnMode { UART }

    public enum PortType { DUT }

    /// <summary>
    /// The main window treats both Pausing and Paused as paused, so Run resumes the run in either
    /// state.
    /// </summary>
    public enum TestProgramState { Running, Pausing, Paused, Stopped }

    public enum TestManagerError { TestProgramEmpty }

    /// <summary>
    /// ToggleComponentsByRunningStatus acts only on TestProgramGUIEdited and TestProgramChanged.
    /// Stop just switches the controls.
    /// </summary>
    public enum ToogleAction { Stop, TestProgramChanged, TestProgramGUIEdited }
}
