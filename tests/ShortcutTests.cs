/*
 * Checks shortcut creation and deletion, program group cleanup at Uninstall and the NOP
 * convention, all of which touch the HP\Suite folder under the current directory. The constructor
 * moves the current directory into the test's temp folder and Dispose moves it back. The
 * Collection attribute keeps these tests from running in parallel with others that share the
 * process-wide current directory.
 */
using System.IO;
using Xunit;
using static HP.CommonTypes.CSI.ReturnStatusType;
using static IXVEVO.PDUObjects.CSI.PDUEngineActionType;

namespace IXVEVO.PDUObjects.CSI.Tests
{
    /// <summary>
    /// Tests of what lands in the HP\&lt;ProgramGroupTitle&gt; shortcut folder, which lies in the
    /// current directory on this system.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class ShortcutTests : EngineTestBase
    {
        /// <summary>
        /// Captured by the field initializer, which runs before the constructor changes the
        /// directory.
        /// </summary>
        readonly string m_originalDirectory = Directory.GetCurrentDirectory();

        public ShortcutTests()
        {
            Directory.SetCurrentDirectory(m_dir);
        }

        public override void Dispose()
        {
            // Restoring first moves the process out of m_dir before the base class deletes that
            // folder.
            Directory.SetCurrentDirectory(m_originalDirectory);
            base.Dispose();
        }

        private static PDUEngineActionItem ShortcutAction(PDUEngineActionType actionType)
        {
            // Both plain and localized texts are set; the lookup maps strName and strHover to Name
            // and Hover, and the test expects those localized forms in the written file.
            return new PDUEngineActionItem { ActionType = actionType, ShortcutName = "Plain", ShortcutLocName = "strName", ShortcutDestination = ShortcutDestinationType.HP, ShortcutExecutuable = "app.exe", ShortcutExecutuableParams = "/run", ShortcutHoverDescription = "Plain hover", ShortcutLocHoverDescription = "strHover" };
        }

        [Fact]
        public void UninstallRunsTheUninstallActionsThenDeletesTheEmptyProgramGroupFolders()
        {
            string file = MakeFile("installed.txt");
            AddPdu().UninstallActions.Add(new PDUEngineActionItem { ActionType = DeleteFiles, DeleteFilesFile = file });
            Directory.CreateDirectory(Path.Combine("HP", "Suite"));
            // The extra file keeps HP non-empty, so the first Uninstall should remove only the
            // empty Suite folder; once the file is gone, the second run removes HP as well.
            File.WriteAllText(Path.Combine("HP", "other.lnk"), "other");

            Assert.Equal(FinishedSuccess, m_engine.Uninstall());
            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(Path.Combine("HP", "Suite")));
            Assert.True(Directory.Exists("HP"));
            File.Delete(Path.Combine("HP", "other.lnk"));
            Directory.CreateDirectory(Path.Combine("HP", "Suite"));
            m_engine.Uninstall();
            Assert.False(Directory.Exists("HP"));
        }

        [Fact]
        public void CreateShortcutWritesALocalizedShortcutThatDeleteShortcutRemoves()
        {
            Assert.Equal(FinishedSuccess, Install(ShortcutAction(CreateShortcut)));
            // The written file holds three lines: executable, parameters and hover text.
            Assert.Equal(new[] { "app.exe", "/run", "Hover" }, File.ReadAllLines(Path.Combine("HP", "Suite", "Name.lnk")));
            Assert.Equal(FinishedSuccess, Install(ShortcutAction(DeleteShortcut)));
            // Deleting the only shortcut is expected to also remove the emptied Suite and HP
            // folders.
            Assert.False(Directory.Exists("HP"));
        }

        [Fact]
        public void ShortcutActionsWithoutANameOrFolderSucceedAndMakeNothing()
        {
            PDUEngineActionItem noName = ShortcutAction(CreateShortcut);
            noName.ShortcutName = null;
            Assert.Equal(FinishedSuccess, Install(noName));
            // Install clears the PDU list on each call, so this run sees only an action that has a
            // name but no program group title.
            m_config.ProductInfo.ProgramGroupTitle = null;
            Assert.Equal(FinishedSuccess, Install(ShortcutAction(CreateShortcut)));
            Assert.False(Directory.Exists("HP"));
        }

        [Fact]
        public void NopTurnsEachActionIntoASuccessThatDoesNothing()
        {
            // An existing entry under the same key shows whether CreateARP or DeleteARP touched
            // it.
            m_arpManager.CreateARP("nop", "kept", "remove.exe", "Maker");
            PDUEngineActionItem shortcut = ShortcutAction(CreateShortcut);
            shortcut.ShortcutExecutuable = "NOP";

            // Each action carries nop in its main field, with varying letter case; even the 1603
            // return code must not fail the run.
            Assert.Equal(FinishedSuccess, Install(
                new PDUEngineActionItem { ActionType = MSIExec, MSIExecCommand = "nop", MSIExecTestReturnErrorCodeValue = 1603 },
                new PDUEngineActionItem { ActionType = ProcessStart, ProcessStartCommand = "nop" },
                new PDUEngineActionItem { ActionType = CopyFiles, CopyFilesSourceDir = "nop" },
                new PDUEngineActionItem { ActionType = DeleteFiles, DeleteFilesDir = "Nop" },
                new PDUEngineActionItem { ActionType = CreateARP, ARPKey = "nop" },
                new PDUEngineActionItem { ActionType = DeleteARP, ARPKey = "nop" },
                shortcut,
                new PDUEngineActionItem { ActionType = InstallToolbarCheck, InstallToolbarCheckCommand = "nop" }));
            Assert.Equal("kept", m_arpManager.Entries["nop"].DisplayName);
            // The NOP toolbar check is still expected to leave IncludeToolbar on.
            Assert.True(m_engine.IncludeToolbar);
            Assert.False(Directory.Exists("HP"));
        }
    }
}
