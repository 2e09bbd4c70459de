/*
 * Drives the engine's PrepareToInstall, Install, PostInstall and Cleanup phases over PDUs built
 * with the base class helpers, and xUnit gives each test a fresh engine and temp folder. Test
 * actions report the status named in their command, and copy actions leave a file in the out
 * folder that shows whether they ran. Several tests call phases one after another on one engine,
 * so they rely on state it keeps between calls: the PDU list, the uninstall actions that earlier
 * phases registered, the reboot flag and the user error table.
 */
using System.Collections.Generic;
using System.IO;
using HP.CommonTools.CSI;
using HP.CommonTypes.CSI;
using Xunit;
using static HP.CommonTypes.CSI.ReturnStatusType;

namespace IXVEVO.PDUObjects.CSI.Tests
{
    public class PhaseTests : EngineTestBase
    {
        [Fact]
        public void PrepareToInstallRunsThePrepareActionsOfEveryPdu()
        {
            AddPdu().PrepareToInstallActions.Add(Test("FinishedSuccess"));
            // Prepare actions are expected to run even for an unselected PDU, unlike the other
            // phases, so this copy must appear.
            AddPdu(isSelected: false).PrepareToInstallActions.Add(CopyAction("unselected.txt"));

            Assert.Equal(FinishedSuccess, m_engine.PrepareToInstall());
            Assert.True(IsCopied("unselected.txt"));
        }

        [Fact]
        public void InstallRunsTheSelectedPdusOfTheGivenCriticality()
        {
            AddPdu().InstallActions.Add(CopyAction("critical.txt"));
            AddPdu(isCritical: false).InstallActions.Add(CopyAction("noncritical.txt"));
            AddPdu(isSelected: false).InstallActions.Add(CopyAction("unselected.txt"));

            // The second argument picks the criticality: true runs only the critical PDU and false
            // only the non-critical one, while the unselected PDU, critical by default, runs in
            // neither.
            Assert.Equal(FinishedSuccess, m_engine.Install(null, true));
            Assert.True(IsCopied("critical.txt"));
            Assert.False(IsCopied("noncritical.txt"));
            Assert.Equal(FinishedSuccess, m_engine.Install(null, false));
            Assert.True(IsCopied("noncritical.txt"));
            Assert.False(IsCopied("unselected.txt"));
        }

        [Fact]
        public void PostInstallRunsThePostInstallActionsOfTheSelectedPdus()
        {
            AddPdu().PostInstallActions.Add(CopyAction("selected.txt"));
            AddPdu(isSelected: false).PostInstallActions.Add(CopyAction("unselected.txt"));

            Assert.Equal(FinishedSuccess, m_engine.PostInstall());
            Assert.True(IsCopied("selected.txt"));
            Assert.False(IsCopied("unselected.txt"));
        }

        [Fact]
        public void CleanupRunsTheUninstallActionsThatPrepareAndInstallRegisteredOnce()
        {
            string installed = MakeFile("installed.txt");
            string other = MakeFile("other.txt");
            SWInstallPDU pdu = AddPdu();
            pdu.PrepareToInstallActions.Add(Test("FinishedSuccess"));
            pdu.InstallActions.Add(Test("FinishedSuccess"));
            pdu.UninstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.DeleteFiles, DeleteFilesFile = installed });
            // This PDU is unselected, so its uninstall action is expected never to be registered
            // and other.txt survives Cleanup.
            AddPdu(isSelected: false).UninstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.DeleteFiles, DeleteFilesFile = other });
            // Both phases run the selected PDU, so each may register its uninstall action, yet
            // Cleanup must delete installed.txt only once.
            m_engine.PrepareToInstall();
            m_engine.Install(null, true);

            // A second run of the same delete would fail and make the phase a warning.
            Assert.Equal(FinishedSuccess, m_engine.Cleanup());
            Assert.False(File.Exists(installed));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void ProgressCountsTheStepsAndReportsEachAction()
        {
            SWInstallPDU pdu = AddPdu();
            pdu.PrepareToInstallActions.Add(Test("FinishedSuccess"));
            pdu.InstallActions.AddRange(new[] { Test("FinishedSuccess"), Test("FinishedFailError") });
            pdu.UninstallActions.AddRange(new[] { Test("FinishedSuccess"), Test("FinishedSuccess"), Test("FinishedSuccess") });
            AddPdu(isSelected: false).InstallActions.Add(Test("FinishedSuccess"));
            List<string> events = new List<string>();
            m_engine.StatusEvent += (sender, e) =>
            {
                StatusEventData data = (StatusEventData)e;
                events.Add(data.CurrentStep + "/" + data.TotalSteps + " " + data.Text + " " + data.CurrentStatus);
            };

            // Only the selected critical PDU runs, so TotalSteps is its 2 install actions; each
            // action reports InProgress and then its final status, and the failing second action
            // is still reported.
            m_engine.Install(null, true);
            Assert.Equal(new[] { "1/2 Test InProgress", "1/2 Test FinishedSuccess", "2/2 Test InProgress", "2/2 Test FinishedFailError" }, events);
            // The step counts cover every PDU whatever its selection: 1 prepare action, 2 + 1
            // install actions, and 3 uninstall actions, which Cleanup and Uninstall both count.
            Assert.Equal(1, m_engine.NumStepsPrepareToInstall);
            Assert.Equal(3, m_engine.NumStepsInstall);
            Assert.Equal(3, m_engine.NumStepsCleanup);
            Assert.Equal(3, m_engine.NumStepsUninstall);
        }

        [Fact]
        public void AnMsiExecRunAskingForARebootMakesIsRebootNeeded()
        {
            Assert.False(m_engine.IsRebootNeeded);
            // With a return code of 3010 the phase is expected to stay successful while
            // IsRebootNeeded turns on.
            Assert.Equal(FinishedSuccess, Install(new PDUEngineActionItem { ActionType = PDUEngineActionType.MSIExec, MSIExecCommand = "/i a.msi", MSIExecTestReturnErrorCodeValue = 3010 }));
            Assert.True(m_engine.IsRebootNeeded);
        }

        [Fact]
        public void UninstallUSBSOWPrinterIsNotSupported()
        {
            Assert.Equal(FinishedFailError, m_engine.UninstallUSBSOWPrinter("model", "USB001"));
        }

        [Fact]
        public void PrepareToInstallStopsAtACriticalFailureAndWarnsAfterANonCriticalOne()
        {
            SWInstallPDU failing = AddPdu();
            PDUEngineActionItem action = Test("FinishedFailError");
            // With this flag a failing action records the reboot message under
            // UserError.ErrorReboot.
            action.MSIExecShowRebootOnError = true;
            failing.PrepareToInstallActions.Add(action);
            AddPdu().PrepareToInstallActions.Add(CopyAction("later.txt"));

            Assert.Equal(FinishedFailError, m_engine.PrepareToInstall());
            Assert.Equal("strRebootAndRestart", m_userErrors.Errors[UserError.ErrorReboot]);
            Assert.False(IsCopied("later.txt"));
            // The same failure on a non-critical PDU only warns, and the phase goes on to the next
            // PDU's copy.
            failing.IsCritical = false;
            Assert.Equal(FinishedWarning, m_engine.PrepareToInstall());
            Assert.True(IsCopied("later.txt"));
            // A new critical failure still fails the phase, even though the non-critical warning
            // comes first.
            AddPdu().PrepareToInstallActions.Add(Test("FinishedFailError"));
            Assert.Equal(FinishedFailError, m_engine.PrepareToInstall());
        }

        [Fact]
        public void InstallStopsAPduAtItsFirstFailureWhilePostInstallRunsOn()
        {
            SWInstallPDU pdu = AddPdu();
            pdu.InstallActions.AddRange(new[] { Test("FinishedFailError"), CopyAction("install.txt") });
            pdu.PostInstallActions.AddRange(new[] { Test("FinishedFailError"), CopyAction("post.txt") });

            Assert.Equal(FinishedFailError, m_engine.Install(null, true));
            Assert.False(IsCopied("install.txt"));
            // PostInstall does not stop at the failure of a critical PDU: the copy after it runs
            // and the phase ends as a warning.
            Assert.Equal(FinishedWarning, m_engine.PostInstall());
            Assert.True(IsCopied("post.txt"));
        }
    }
}
