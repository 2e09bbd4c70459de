/*
 * Describes one installable PDU: its name, data folder, critical and selected flags, and an
 * ordered action list for each of the five phases.
 */
using System.Collections.Generic;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// A PDU that an install engine installs: its data folder and the actions of each phase.
    /// </summary>
    public class InstallablePDU
    {
        /// <summary>
        /// Every list starts empty rather than null, so callers can Add actions at once; the
        /// setters can still replace a list with null, which AddUninstallActionsForCleanup checks
        /// for.
        /// </summary>
        public InstallablePDU()
        {
            PrepareToInstallActions = new List<PDUEngineActionItem>();
            InstallActions = new List<PDUEngineActionItem>();
            PostInstallActions = new List<PDUEngineActionItem>();
            CleanupActions = new List<PDUEngineActionItem>();
            UninstallActions = new List<PDUEngineActionItem>();
        }

        public string PDUName { get; set; }
        public string PDUDataPath { get; set; }
        public bool IsCritical { get; set; }
        public bool IsSelected { get; set; }

        public List<PDUEngineActionItem> PrepareToInstallActions { get; set; }
        public List<PDUEngineActionItem> InstallActions { get; set; }
        public List<PDUEngineActionItem> PostInstallActions { get; set; }
        public List<PDUEngineActionItem> CleanupActions { get; set; }
        public List<PDUEngineActionItem> UninstallActions { get; set; }
    }
}
