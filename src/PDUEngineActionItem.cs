/*
 * Defines the kinds of action a PDU can hold and the settings each kind reads; one item carries
 * the settings of all kinds, and only those of its ActionType are used.
 */
namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// A value outside these, such as (PDUEngineActionType)99, is expected by the tests to make an
    /// install fail.
    /// </summary>
    public enum PDUEngineActionType { MSIExec, ProcessStart, Test, CopyFiles, DeleteFiles, CreateARP, DeleteARP, CreateShortcut, DeleteShortcut, InstallToolbarCheck }

    public enum ShortcutDestinationType { Startup, HP, HPRoot, Desktop }

    /// <summary>
    /// One configured action of a PDU; the engine reads the settings of its ActionType.
    /// </summary>
    public class PDUEngineActionItem
    {
        public PDUEngineActionType ActionType { get; set; }

        public string MSIExecCommand { get; set; }
        public bool MSIExecAppendLangParam { get; set; }
        /// <summary>
        /// Passed to MSIExecWrapper as the exit code: 0 gives Success, 3010 or 1641 give Reboot,
        /// and any other value gives Fail.
        /// </summary>
        public int MSIExecTestReturnErrorCodeValue { get; set; }
        public bool MSIExecAppendPortParam { get; set; }
        public bool MSIExecAppendTransformParam { get; set; }
        public bool MSIExecShowRebootOnError { get; set; }

        public string ProcessStartCommand { get; set; }
        public string ProcessStartArguments { get; set; }
        public bool ProcessStartWaitForReturn { get; set; }
        public bool ProcessStartCheckReturn { get; set; }
        /// <summary>
        /// Compared with the program's exit code only when ProcessStartCheckReturn is set; the
        /// default 0 expects a normal exit.
        /// </summary>
        public int ProcessStartExpectedReturn { get; set; }
        public bool ProcessStartPassInstallData { get; set; }

        public string TestCommand { get; set; }

        public string CopyFilesSourceDir { get; set; }
        public string CopyFilesToDir { get; set; }
        /// <summary>
        /// A Directory.GetFiles pattern; the tests expect a folder copy without it to fail.
        /// </summary>
        public string CopyFilesInclude { get; set; }
        public string CopyFilesSourceFile { get; set; }
        public string CopyFilesToFile { get; set; }

        public string DeleteFilesDir { get; set; }
        public string DeleteFilesFile { get; set; }

        public string ARPKey { get; set; }
        public string ARPDisplayName { get; set; }
        public string ARPPublisher { get; set; }

        public string ShortcutName { get; set; }
        public string ShortcutLocName { get; set; }
        public ShortcutDestinationType ShortcutDestination { get; set; }
        public string ShortcutExecutuable { get; set; }
        public string ShortcutExecutuableParams { get; set; }
        public string ShortcutHoverDescription { get; set; }
        public string ShortcutLocHoverDescription { get; set; }

        public string InstallToolbarCheckCommand { get; set; }
        public string InstallToolbarCheckArguments { get; set; }

        /// <summary>
        /// The text that a status event shows for this action: the name of its type.
        /// </summary>
        public override string ToString()
        {
            // Used as the step text, so each status event names the kind of action it reports on.
            return ActionType.ToString();
        }
    }
}
