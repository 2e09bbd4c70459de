/*
 * Runs one PDU through a full install and uninstall in a temporary folder and prints what changed.
 * It writes three data files, sets German as the UI culture, and builds an SWInstallPDUEngine. The
 * caller keeps the engine's ARP manager, log writer and string table so it can inspect them
 * afterwards. The PDU's install actions copy files, run a shell command and an msiexec step, and
 * add an ARP entry, a shortcut and a toolbar check; its uninstall actions undo them. The phases
 * run in order until one does not return FinishedSuccess, then Uninstall runs, or Cleanup after a
 * failure, and file lists taken before and after show the effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using HP.CommonTools.CSI;
using HP.CommonTypes.CSI;
using HP.InstallConfig.CSI;
using IXVEVO.PDUObjects.CSI;

namespace Example
{
    /// <summary>
    /// Does the installer's part for one PDU: builds the engine with the stand-ins of stubs/, runs
    /// each install phase and then uninstalls, printing what happened.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // A fresh, uniquely named folder holds every file of the run, so the recursive delete
            // at the end removes them all.
            string scratch = Directory.CreateTempSubdirectory("pdu-example-").FullName;
            string data = Path.Combine(scratch, "data");
            string installed = Path.Combine(scratch, "installed");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "readme.txt"), "Read me");
            File.WriteAllText(Path.Combine(data, "license.txt"), "License");
            // Named after LCID 1031, the German UI language chosen below, so an MSI action that
            // appends a transform can find it in the data folder.
            File.WriteAllText(Path.Combine(data, "1031.mst"), "German transform");
            string originalDirectory = Directory.GetCurrentDirectory();
            // Relative paths written during the run land inside scratch, where ListFiles sees
            // them.
            Directory.SetCurrentDirectory(scratch);

            InstallerConfig config = new InstallerConfig();
            // LocalizationInfo.LCID gives the UI culture's LCID (1031 for de-DE) when its list is
            // null, empty or contains it, else the first entry; either way 1031 here.
            config.SupportedLanguages = new List<int> { 1033, 1031 };
            config.ProductInfo.ProgramGroupTitle = "Example Suite";
            config.ProductInfo.InstanceID = "EXAMPLE-1";
            config.InstallationInfo.PreloadExeString = "setup.exe";
            config.InstallationInfo.UninstallArgsString = "/uninstall";
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");

            StringWriter log = new StringWriter();
            ARPManager arpManager = new ARPManager();
            StringLookup strings = new StringLookup(new Dictionary<string, string> { { "strReadme", "Liesmich" } });
            // IPDUProvider has no members, so null is given for it.
            SWInstallPDUEngine engine = new SWInstallPDUEngine(new Logger(log), new ProcessStart(), new FileManipulator(), arpManager, config, null, new Shortcut(), strings, new MSIExecWrapper(), new InstallData(), new LocalizationInfo(), new UserErrors());
            engine.StatusEvent += delegate(object sender, EventArgs e)
            {
                StatusEventData status = (StatusEventData)e;
                Console.WriteLine("  " + status.EventType + " " + status.PDUName + " step " + status.CurrentStep + "/" + status.TotalSteps + " " + status.Text + ": " + status.CurrentStatus);
            };

            SWInstallPDU pdu = new SWInstallPDU { PDUName = "ExamplePDU", PDUDataPath = data + Path.DirectorySeparatorChar, IsCritical = true, IsSelected = true };
            // HandleTestAction parses "FinishedSuccess" as that status, so PrepareToInstall has
            // one action that succeeds.
            pdu.PrepareToInstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.Test, TestCommand = "FinishedSuccess" });
            pdu.InstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.CopyFiles, CopyFilesSourceDir = data, CopyFilesToDir = installed, CopyFilesInclude = "*.txt" });
            // sh -c "exit 0" exits with 0, and ProcessStartExpectedReturn is left at its default
            // of 0, so the return check passes.
            pdu.InstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.ProcessStart, ProcessStartCommand = "sh", ProcessStartArguments = "-c \"exit 0\"", ProcessStartWaitForReturn = true, ProcessStartCheckReturn = true });
            // MSIExecWrapper maps 3010, like 1641, to MSIReturnStatusType.Reboot; IsRebootNeeded
            // is printed after the install phases.
            pdu.InstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.MSIExec, MSIExecCommand = "/i product.msi /qn", MSIExecAppendLangParam = true, MSIExecAppendPortParam = true, MSIExecAppendTransformParam = true, MSIExecTestReturnErrorCodeValue = 3010 });
            pdu.InstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.CreateARP });
            pdu.InstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.CreateShortcut, ShortcutName = "Readme", ShortcutLocName = "strReadme", ShortcutDestination = ShortcutDestinationType.HP, ShortcutExecutuable = Path.Combine(installed, "readme.txt"), ShortcutHoverDescription = "Read me first" });
            pdu.InstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.InstallToolbarCheck, InstallToolbarCheckCommand = "sh", InstallToolbarCheckArguments = "-c \"exit 0\"" });
            pdu.UninstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.DeleteShortcut, ShortcutName = "Readme", ShortcutLocName = "strReadme", ShortcutDestination = ShortcutDestinationType.HP });
            pdu.UninstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.DeleteARP });
            pdu.UninstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.DeleteFiles, DeleteFilesDir = installed });
            engine.PDUList = new List<InstallablePDU> { pdu };
            Installer_NetworkPrinterPort port = new Installer_NetworkPrinterPort { PortName = "PORT1" };
            engine.PrinterPort = port;

            Console.WriteLine("Steps: PrepareToInstall " + engine.NumStepsPrepareToInstall + ", Install " + engine.NumStepsInstall + ", Uninstall " + engine.NumStepsUninstall);
            List<string> before = ListFiles(scratch);
            // Because || short-circuits, once a phase fails the later phases are not called at
            // all.
            bool failed = !Run("PrepareToInstall", engine.PrepareToInstall());
            failed = failed || !Run("Install (critical)", engine.Install(port, true));
            failed = failed || !Run("Install (non-critical)", engine.Install(port, false));
            failed = failed || !Run("PostInstall", engine.PostInstall());
            List<string> afterInstall = ListFiles(scratch);
            Console.WriteLine("IsRebootNeeded: " + engine.IsRebootNeeded + ", IncludeToolbar: " + engine.IncludeToolbar + ", Cleanup steps: " + engine.NumStepsCleanup);
            Console.WriteLine("ARP entries after install: " + string.Join(", ", arpManager.Entries.Select(entry => entry.Key + " = " + entry.Value)));
            // Keeps only the log lines holding "arguments = ", the lines that record the command
            // lines of the programs run.
            Console.WriteLine("Programs run: " + string.Join(" | ", log.ToString().Split('\n').Where(line => line.Contains("arguments = ")).Select(line => line.Trim())));
            Console.WriteLine("Files made by install: " + string.Join(", ", afterInstall.Except(before)));

            // This call's result is printed but does not change the exit code, which depends only
            // on the install phases.
            Run(failed ? "Cleanup" : "Uninstall", failed ? engine.Cleanup() : engine.Uninstall());
            Console.WriteLine("ARP entries after uninstall: " + arpManager.Entries.Count);
            Console.WriteLine("Files removed by uninstall: " + string.Join(", ", afterInstall.Except(ListFiles(scratch))));
            Console.WriteLine("Files left of install: " + string.Join(", ", ListFiles(scratch).Except(before)));

            // The old working directory is restored first, so the process is no longer in the
            // folder being deleted.
            Directory.SetCurrentDirectory(originalDirectory);
            Directory.Delete(scratch, true);
            return failed ? 1 : 0;
        }

        /// <summary>
        /// Only FinishedSuccess counts as success; FinishedWarning or any other status makes the
        /// caller treat the phase as failed.
        /// </summary>
        private static bool Run(string phase, ReturnStatusType result)
        {
            Console.WriteLine(phase + ": " + result);
            return result == ReturnStatusType.FinishedSuccess;
        }

        /// <summary>
        /// Paths are made relative to folder, so lists taken at different times compare equal with
        /// Except.
        /// </summary>
        private static List<string> ListFiles(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(file => Path.GetRelativePath(folder, file)).ToList();
        }
    }
}
