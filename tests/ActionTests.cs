/*
 * Tests each action kind in turn on the engine that EngineTestBase supplies. Every test builds one
 * PDUEngineActionItem and runs it through the base's Install helper. It then checks the returned
 * status together with what the action left behind: the lines in the log, files under m_dir,
 * entries in the ARP manager or the engine's IncludeToolbar flag.
 */
using System;
using System.IO;
using System.Linq;
using HP.CommonTools.CSI;
using HP.CommonTypes.CSI;
using Xunit;
using static HP.CommonTypes.CSI.ReturnStatusType;
using static IXVEVO.PDUObjects.CSI.PDUEngineActionType;

namespace IXVEVO.PDUObjects.CSI.Tests
{
    public class ActionTests : EngineTestBase
    {
        private static PDUEngineActionItem MsiAction(int code)
        {
            return new PDUEngineActionItem { ActionType = MSIExec, MSIExecCommand = "/i a.msi", MSIExecAppendLangParam = true, MSIExecAppendPortParam = true, MSIExecAppendTransformParam = true, MSIExecTestReturnErrorCodeValue = code };
        }

        [Fact]
        public void MsiExecAppendsLanguagePortAndTransform()
        {
            // With 1031.mst present in the test folder and a port set, all three optional
            // parameters are expected, in the order LANG, PORT, TRANSFORMS.
            MakeFile("1031.mst");
            m_engine.PrinterPort = new Installer_NetworkPrinterPort { PortName = "PORT1" };

            Assert.Equal(FinishedSuccess, Install(MsiAction(0)));
            Assert.Contains("arguments = /i a.msi LANG=1031 PORT=PORT1 TRANSFORMS=1031.mst" + Environment.NewLine, m_log.ToString());
        }

        [Fact]
        public void MsiExecFailsOnAFailingCodeAndLeavesOutAMissingTransform()
        {
            // 1603 is none of 0, 3010 or 1641, so MSIExecWrapper gives Fail. With no port and no
            // transform file, only LANG is expected after the command.
            Assert.Equal(FinishedFailError, Install(MsiAction(1603)));
            Assert.Contains("arguments = /i a.msi LANG=1031" + Environment.NewLine, m_log.ToString());
        }

        [Fact]
        public void ProcessStartChecksTheExitCodeAndPassesTheInstallData()
        {
            m_installData.InstallDataArguments = " /installdata";
            // sh -c binds the first word after its script to $0, so the test expects the install
            // data to arrive there and be echoed into args.txt. The exit code 3 is then compared
            // with ProcessStartExpectedReturn.
            PDUEngineActionItem action = new PDUEngineActionItem { ActionType = PDUEngineActionType.ProcessStart, ProcessStartCommand = "sh", ProcessStartArguments = "-c \"echo $0 > args.txt; exit 3\"", ProcessStartWaitForReturn = true, ProcessStartCheckReturn = true, ProcessStartExpectedReturn = 3, ProcessStartPassInstallData = true };

            Assert.Equal(FinishedSuccess, Install(action));
            Assert.Equal("/installdata", File.ReadAllText(Path.Combine(m_dir, "args.txt")).Trim());
            // The same exit code 3 now differs from the expected 0, so the check fails.
            action.ProcessStartExpectedReturn = 0;
            Assert.Equal(FinishedFailError, Install(action));
        }

        [Fact]
        public void TestActionsGiveTheNamedStatusAndUnknownActionsFail()
        {
            // Test commands are parsed with case ignored, so "finishedsuccess" gives
            // FinishedSuccess; a name that is no status gives FinishedFailError.
            Assert.Equal(FinishedSuccess, Install(Test("finishedsuccess")));
            Assert.Equal(FinishedFailError, Install(Test("Unknown")));
            Assert.Equal(FinishedFailError, Install(new PDUEngineActionItem { ActionType = (PDUEngineActionType)99 }));
        }

        [Fact]
        public void CopyFilesCopiesAFileOrTheMatchingFilesOfAFolder()
        {
            Assert.Equal(FinishedSuccess, Install(CopyAction("a.txt")));
            Assert.True(IsCopied("a.txt"));
            MakeFile("b.log");
            string folder = Path.Combine(m_dir, "folder");

            // b.log does not match "*.txt", so only a.txt is expected in the new folder.
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = CopyFiles, CopyFilesSourceDir = m_dir, CopyFilesToDir = folder, CopyFilesInclude = "*.txt" }));
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void DeleteFilesDeletesAFileOrAFolder()
        {
            string file = MakeFile("a.txt");
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = DeleteFiles, DeleteFilesFile = file }));
            Assert.False(File.Exists(file));
            string folder = Directory.CreateDirectory(Path.Combine(m_dir, "folder")).FullName;
            File.WriteAllText(Path.Combine(folder, "b.txt"), "b");

            // The folder is removed together with the b.txt inside it.
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = DeleteFiles, DeleteFilesDir = folder }));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void FileActionsWithoutAWholeSpecFail()
        {
            // Each of these lacks part of a spec: a source file with no target file, a source
            // folder with no include pattern, and a delete with neither a file nor a folder.
            Assert.Equal(FinishedFailError, Install(new PDUEngineActionItem { ActionType = CopyFiles, CopyFilesSourceFile = MakeFile("a.txt"), CopyFilesToDir = m_dir }));
            Assert.Equal(FinishedFailError, Install(new PDUEngineActionItem { ActionType = CopyFiles, CopyFilesSourceDir = m_dir, CopyFilesToDir = Path.Combine(m_dir, "folder") }));
            Assert.Equal(FinishedFailError, Install(new PDUEngineActionItem { ActionType = DeleteFiles }));
        }

        [Fact]
        public void CreateARPUsesTheConfiguredDefaultsAndDeleteARPRemovesTheEntry()
        {
            m_config.InstallationInfo.Manufacturer = "Maker";

            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = CreateARP }));
            // With no ARPKey, the key, display name and uninstall command come from the base
            // config; the command is expected to be the preload exe followed by the uninstall
            // arguments.
            Assert.Equal(new ARPEntry("Suite", "setup.exe /uninstall", "Maker"), m_arpManager.Entries["{ID1}"]);
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = DeleteARP }));
            Assert.Empty(m_arpManager.Entries);
        }

        [Fact]
        public void ARPActionsNeedAKeyAndAnUninstallCommandButNoManufacturer()
        {
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = CreateARP, ARPKey = "key" }));
            Assert.NotEmpty(m_arpManager.Entries["key"].Publisher);
            // Without an InstanceID, CreateARP and DeleteARP that give no key of their own are
            // expected to fail.
            m_config.ProductInfo.InstanceID = null;
            Assert.Equal(FinishedFailError, Install(new PDUEngineActionItem { ActionType = CreateARP }));
            Assert.Equal(FinishedFailError, Install(new PDUEngineActionItem { ActionType = DeleteARP }));
            // Even with its own key, CreateARP fails once there is no uninstall command, so only
            // the "key" entry remains.
            m_config.InstallationInfo.PreloadExeString = null;
            m_config.InstallationInfo.UninstallArgsString = string.Empty;
            Assert.Equal(FinishedFailError, Install(new PDUEngineActionItem { ActionType = CreateARP, ARPKey = "other" }));
            Assert.Single(m_arpManager.Entries);
        }

        [Fact]
        public void InstallToolbarCheckSetsIncludeToolbarFromTheExitCode()
        {
            // The toolbar check returns FinishedSuccess for both exit codes; only IncludeToolbar
            // changes, true for 0 and false for 1.
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = InstallToolbarCheck, InstallToolbarCheckCommand = "sh", InstallToolbarCheckArguments = "-c \"exit 0\"" }));
            Assert.True(m_engine.IncludeToolbar);
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = InstallToolbarCheck, InstallToolbarCheckCommand = "sh", InstallToolbarCheckArguments = "-c \"exit 1\"" }));
            Assert.False(m_engine.IncludeToolbar);
        }
    }
}
