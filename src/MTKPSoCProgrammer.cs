/*
 * Holds the settings of a programmer test item as plain public fields, with no behaviour of its
 * own. Strings start empty, lists start empty, and the port list starts as an empty array, so
 * readers never meet null for these.
 */
using System.Collections.Generic;

namespace BravoNix
{
    /// <summary>
    /// The settings of a programmer test item: which programmer and file, which action, and what
    /// the programmer supports. MTKBCMProgrammer does the programming.
    /// </summary>
    public class MTKPSoCProgrammer : MTKTest
    {
        public int ProgrammerNumber;
        public string SelectedProgrammer = "";
        public bool GlobalProgrammerSelected;
        public string SelectedHEXFilePath = "";
        public PSoCProgrammerAction SelectedAction;
        public bool ValidateAfterProgramming;
        public bool PSoCProgrammerError;
        public bool PSoCProgrammerInstalled;
        public List<string> ProgrammerSupportedAquireMode = new List<string>();
        public List<string> ProgrammerSupportedVoltage = new List<string>();
        public List<string> ProgrammerSupportedConnectors = new List<string>();
        public List<string> ProgrammerSupportedClocks = new List<string>();
        /// <summary>
        /// An empty array until filled, so its length can be read at once.
        /// </summary>
        public string[] AvailableProgrammerPorts = new string[0];
        public string SelectedVoltageSetting = "";
        public string SelectedAquireMode = "";
        public string SelectedClock = "";
        public string ProgrammerVersion = "";
        public DUTConnMode DUTConnectionMode;
        public bool IsVELLELORDev;

        /// <summary>
        /// The constructor sets only the device flag. Every other field keeps its default until set
        /// directly.
        /// </summary>
        public MTKPSoCProgrammer(bool IsVELLELORDev)
        {
            this.IsVELLELORDev = IsVELLELORDev;
        }
    }
}
