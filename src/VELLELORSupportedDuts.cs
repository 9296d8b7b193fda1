namespace BravoNix
{
    /// <summary>
    /// One entry per module family that a board in ProgBoardParams names. Hex families keep their
    /// static section at 0x00500000; the MFi data goes to 0x005FF000.
    /// </summary>
    public partial class VELLELORDutProperties
    {
        static VELLELORDutProperties()
        {
            // Like ProgBoardParams, Default starts as an entry that no selection name matches.
            Default = new VELLELORDutProperties();
            SupportedDuts.Add(NewDut("BELMERIX-013025-00", VELLELORChipModel.VELLELOR20737, new ModeSelectVELLELOR20737()));
            SupportedDuts.Add(NewDut("CYBT-343026-01", VELLELORChipModel.VELLELOR20706, new ModeSelectVELLELOR20706()));
            SupportedDuts.Add(NewDut("CYBT-423028-02", VELLELORChipModel.VELLELOR20719, new ModeSelectVELLELOR20719()));
            SupportedDuts.Add(NewDut("CYBT-413034-02", VELLELORChipModel.VELLELOR20719, new ModeSelectVELLELOR20719()));
            SupportedDuts.Add(NewDut("CYBT-213043-02", VELLELORChipModel.VELLELOR20719, new ModeSelectVELLELOR20719()));
            SupportedDuts.Add(NewDut("CYBT-483039-02", VELLELORChipModel.VELLELOR20719, new ModeSelectVELLELOR20719()));
            SupportedDuts.Add(NewDut("CYBT-353027-02", VELLELORChipModel.VELLELOR20706, new ModeSelectVELLELOR20706()));
            SupportedDuts.Add(NewDut("CYBT-343052-02", VELLELORChipModel.CYW20735, new ModeSelectVELLELOR20719()));
        }

        private static VELLELORDutProperties NewDut(string ModuleName, VELLELORChipModel ChipModel, ModeSelect ModeSelector)
        {
            bool Hex = (ChipModel == VELLELORChipModel.VELLELOR20706 || ChipModel == VELLELORChipModel.VELLELOR20737);
            VELLELORDutProperties Dut = new VELLELORDutProperties()
            {
                ModuleName = ModuleName,
                // The product name is the module name without its variant suffix.
                ProductNames = new string[] { ModuleName.Substring(0, ModuleName.LastIndexOf('-')) },
                ChipModel = ChipModel,
                FileType = Hex ? VELLELORFwFileType.HEX_FILE : VELLELORFwFileType.HCD_FILE,
                ModeSelector = ModeSelector,
                VerifyMethod = VELLELORFwVerifyMethod.VERIFY_CRC,
                EraseAddr = 0x00500000,
                ResetAddr = 0x00500000,
                MFIDDownloadAddr = 0x005FF000,
                DutMaxWriteSize = 251
            };
            if (Hex)
            {
                // The BD address value follows a 3-byte TLV header, behind the 16-byte "BRCMcfg"
                // header in the 20737 format.
                Dut.DLConfigSSSegmentAddr = 0x00500000;
                Dut.DLConfigSSLocation = 0;
                Dut.BDAddrOffsetInSS = (ChipModel == VELLELORChipModel.VELLELOR20737) ? 19u : 3u;
            }
            return Dut;
        }
    }
}
