/*
 * Checks how the static Default of VELLELORDutProperties and of ProgBoardParams is chosen from a
 * name. A name that matches no entry falls back to the first supported entry, and the change event
 * fires only when the selection actually changes. It also checks that each board whose Type is
 * above MTKBoard has a DUT family that matches it by module name and by chip model. Default is
 * static and shared, so each assertion follows its own selection call directly.
 */
using System.Linq;
using BravoNix;
using Xunit;

namespace BravoNix.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void DutFamilyIsSelectedByModuleOrProductNameAndFallsBackToFirst()
        {
            int changes = 0;
            // Counts how many times the default DUT changes, so the test can check which
            // selections raise the event.
            VELLELORDutProperties.DutPropertyChangeEventHandler handler = () => changes++;
            VELLELORDutProperties.OnDefaultDutPropertyChange += handler;
            // The finally block removes the handler, so this static event does not keep counting
            // for later tests.
            try
            {
                VELLELORDutProperties.SelectDefaultDutProperties("CYBT-423028-02");
                Assert.Equal(VELLELORChipModel.VELLELOR20719, VELLELORDutProperties.Default.ChipModel);
                Assert.Equal(VELLELORFwFileType.HCD_FILE, VELLELORDutProperties.Default.FileType);
                Assert.IsType<ModeSelectVELLELOR20719>(VELLELORDutProperties.Default.ModeSelector);

                // A product name without the module suffix still resolves to the full module
                // entry, and DefaultProductName keeps the short form.
                VELLELORDutProperties.SelectDefaultDutProperties("CYBT-343026");
                Assert.Equal("CYBT-343026-01", VELLELORDutProperties.Default.ModuleName);
                Assert.Equal("CYBT-343026", VELLELORDutProperties.DefaultProductName);
                Assert.True(VELLELORDutProperties.Default.SupportProgrammingBDA);

                VELLELORDutProperties.SelectDefaultDutProperties("no such module");
                // Assert.Same checks the fallback by reference, so it must be the very first entry
                // and not an equal copy.
                Assert.Same(VELLELORDutProperties.SupportedDuts[0], VELLELORDutProperties.Default);
                Assert.Equal("BELMERIX-013025", VELLELORDutProperties.DefaultProductName);
                // Each of the three calls picked a different family, so the event fired three
                // times.
                Assert.Equal(3, changes);

                // Selecting the module that is already the default must not raise the event, so
                // the count stays at 3.
                VELLELORDutProperties.SelectDefaultDutProperties(VELLELORDutProperties.Default.ModuleName);
                Assert.Equal(3, changes);
            }
            finally
            {
                VELLELORDutProperties.OnDefaultDutPropertyChange -= handler;
            }
        }

        [Fact]
        public void EveryBoardModuleHasAFamily()
        {
            // This filter depends on the enum order of ProgBoardType, since only types ordered
            // after MTKBoard are checked.
            foreach (ProgBoardParams board in ProgBoardParams.SupportedBoards.Where(b => b.Type > ProgBoardParams.ProgBoardType.MTKBoard))
            {
                // Both IsCompatiableWith overloads must accept the same DUT: one takes the module
                // name and the other the chip model.
                Assert.Contains(VELLELORDutProperties.SupportedDuts, d => board.IsCompatiableWith(d.ModuleName) && board.IsCompatiableWith(d.ChipModel));
            }
        }

        [Fact]
        public void BoardIsSelectedByNameFallsBackAndChecksCompatibility()
        {
            ProgBoardParams.SelectDefaultProgrammingBoard("CYBT-343052-02 ProgKit");
            ProgBoardParams board = ProgBoardParams.Default;
            Assert.Equal(ProgBoardParams.ProgBoardType.ProgKit343052, board.Type);
            Assert.True(board.IsCompatiableWith(VELLELORChipModel.CYW20735));
            Assert.False(board.IsCompatiableWith(VELLELORChipModel.VELLELOR20719));
            Assert.True(board.IsCompatiableWith("CYBT-343052-02"));
            Assert.False(board.IsCompatiableWith("CYBT-343026-01"));
            Assert.True(ProgBoardParams.IsCombinedPort_SAMI265(board.Type));

            // The adapter board accepts any module name and has no combined port.
            ProgBoardParams.SelectDefaultProgrammingBoard("UART Adapter Board");
            Assert.True(ProgBoardParams.Default.IsCompatiableWith("anything"));
            Assert.False(ProgBoardParams.IsCombinedPort_SAMI265(ProgBoardParams.Default.Type));

            ProgBoardParams.SelectDefaultProgrammingBoard("no such board");
            Assert.Same(ProgBoardParams.SupportedBoards[0], ProgBoardParams.Default);
        }
    }
}
