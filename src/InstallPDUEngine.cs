using System;
using System.Collections.Generic;
using HP.CommonTools.CSI;
using HP.CommonTypes.CSI;
using HP.InstallConfig.CSI;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// The base of the install engines: each runs the actions of the PDUs in its PDUList through
    /// the install phases.
    /// </summary>
    public abstract class InstallPDUEngine
    {
        protected readonly ILogger m_logger;
        protected readonly IInstallerConfig m_installerConfig;
        protected readonly IPDUProvider m_pduProvider;

        protected InstallPDUEngine(ILogger logger, IInstallerConfig installerConfig, IPDUProvider pduProvider)
        {
            m_logger = logger;
            m_installerConfig = installerConfig;
            m_pduProvider = pduProvider;
        }

        /// <summary>
        /// The PDUs that the caller gives this engine.
        /// </summary>
        public List<InstallablePDU> PDUList { get; set; }

        public string PDUEngineName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Set by the InstallToolbarCheck action, read by the caller.
        /// </summary>
        public bool IncludeToolbar { get; set; }

        public abstract Installer_NetworkPrinterPort PrinterPort { get; set; }
        public abstract Installer_NetworkPrinter NetworkPrinter { get; set; }
        public abstract DeviceConnectionType ConnectionType { get; set; }
        public abstract int NumStepsPrepareToInstall { get; }
        public abstract int NumStepsInstall { get; }
        public abstract int NumStepsCleanup { get; }
        public abstract int NumStepsUninstall { get; }
        public abstract bool IsRebootNeeded { get; }
        public abstract bool IsReConnect { get; set; }
        public abstract bool IsHWFirst { get; set; }
        public abstract string PrintDriverModelName { get; }
        public abstract string USBPortName { get; set; }
        public abstract DeviceConnectionType CurrentConnection { get; set; }
        public abstract event EventHandler StatusEvent;
        public abstract List<InstallablePDU> InstallFeaturesAvailable { get; set; }
        public abstract string PrinterFriendlyName { get; }

        public abstract ReturnStatusType PrepareToInstall();
        public abstract ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool criticalInstall);
        public abstract ReturnStatusType PostInstall();
        public abstract ReturnStatusType Cleanup();
        public abstract ReturnStatusType Uninstall();
        public abstract ReturnStatusType UninstallUSBSOWPrinter(string printDriverModelName, string portName);

        /// <summary>
        /// Registers the PDU's uninstall actions, each once, as its cleanup actions, so that
        /// Cleanup can undo a phase that failed part way.
        /// </summary>
        protected void AddUninstallActionsForCleanup(InstallablePDU pdu)
        {
            if (pdu.CleanupActions == null)
            {
                pdu.CleanupActions = new List<PDUEngineActionItem>();
            }
            if (pdu.UninstallActions != null)
            {
                foreach (PDUEngineActionItem action in pdu.UninstallActions)
                {
                    if (!pdu.CleanupActions.Contains(action))
                    {
                        pdu.CleanupActions.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// An action item holds no condition, so every action that is there is processed.
        /// </summary>
        protected bool ShouldActionBeProcessed(PDUEngineActionItem action)
        {
            return action != null;
        }

        /// <summary>
        /// Gives the status that the test command names (case ignored), or FinishedFailError
        /// for any other command.
        /// </summary>
        protected ReturnStatusType HandleTestAction(string testCommand)
        {
            ReturnStatusType returnValue;
            if (!Enum.TryParse(testCommand, true, out returnValue))
            {
                returnValue = ReturnStatusType.FinishedFailError;
            }
            m_logger.LogInfo("Test command " + testCommand + " returning: " + returnValue, LogCat.PDUSWInstallEngine);
            return returnValue;
        }
    }
}
