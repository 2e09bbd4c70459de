/*
 * Drives install phases over PDUList: each phase method walks every PDU's action list for that
 * phase and sends each action item through ProcessAction, which fires a status event before and
 * after calling the handler that matches the item's ActionType. Handlers run msiexec, launch
 * processes, copy or delete files, create or delete Add/Remove Programs entries and shortcuts, or
 * decide the inherited IncludeToolbar flag. Results are folded into one ReturnStatusType per
 * phase, and failures in PDUs not marked IsCritical are downgraded to FinishedWarning. State
 * shared across calls is the reboot flag set by msiexec results, PrinterPort read when building
 * msiexec arguments, and the subscribed status handlers. The NumSteps properties total the phase
 * list sizes for progress display.
 */
using System;
using System.IO;
using HP.CommonTypes.CSI;
using HP.CommonTools.CSI;
using HP.InstallConfig.CSI;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// Members used below but not declared here, namely m_logger, m_installerConfig, PDUList,
    /// PDUEngineName, ShouldActionBeProcessed, AddUninstallActionsForCleanup and IncludeToolbar,
    /// come from the InstallPDUEngine base class.
    /// </summary>
    public class SWInstallPDUEngine : InstallPDUEngine
    {
        /// <summary>
        /// Services received from the constructor. Each is readonly, so every handler works through
        /// the same instances for the engine's lifetime.
        /// </summary>
        readonly IARPManager m_arpManager = null;
        readonly IFileManipulator m_fileManipulator = null;
        readonly IProcessStart m_processStart = null;
        readonly IShortcut m_shortcut = null;
        readonly IStringLookup m_stringLookup = null;
        readonly IMSIExecWrapper m_msiExecWrapper = null;
        readonly IInstallData m_installData = null;
        readonly ILocalizationInfo m_localizationInfo = null;
        readonly IUserErrors m_userErrors = null;
        /// <summary>
        /// Set only by HandleMSIExecAction when msiexec reports Reboot. Nothing in this class
        /// clears it, so once true, IsRebootNeeded stays true.
        /// </summary>
        bool m_isRebootNeeded = false;

        /// <summary>
        /// Stores each dependency without null checks. A null service therefore surfaces only when
        /// a handler that uses it runs. The exception is localizationInfo, which is used at once
        /// below.
        /// </summary>
        public SWInstallPDUEngine(ILogger logger, IProcessStart processStart, IFileManipulator fileManipulator, IARPManager arpManager, IInstallerConfig installerConfig, IPDUProvider pduProvider, IShortcut shortcut, IStringLookup stringLookup, IMSIExecWrapper msiExecWrapper, IInstallData installData, ILocalizationInfo localizationInfo, IUserErrors userErrors)
            : base(logger, installerConfig, pduProvider)
        {
            m_arpManager = arpManager;
            m_processStart = processStart;
            m_fileManipulator = fileManipulator;
            m_shortcut = shortcut;
            m_stringLookup = stringLookup;
            m_msiExecWrapper = msiExecWrapper;
            m_installData = installData;
            m_localizationInfo = localizationInfo;
            m_userErrors = userErrors;

            // The base constructor runs before this body, so m_installerConfig is already set
            // here. The configured language list reaches the localization object before any
            // MSIExec action reads its LCID.
            m_localizationInfo.SupportedLanguages = m_installerConfig.SupportedLanguages;
        }

        #region Member Variables
        /// <summary>
        /// Backing delegate for StatusEvent. FireStatusEvent reads it each time ProcessAction
        /// reports progress.
        /// </summary>
        private EventHandler m_statusEvent = null;
        /// <summary>
        /// Read by HandleMSIExecAction to add a PORT parameter. When it is null, that parameter is
        /// skipped with a log entry and the command still runs.
        /// </summary>
        private Installer_NetworkPrinterPort m_printerPort = null;
        private Installer_NetworkPrinter m_networkPrinter = null;
        /// <summary>
        /// These connection and reconnect values are only stored and returned through their
        /// properties; no method in this class reads them.
        /// </summary>
        private DeviceConnectionType m_connectionType;
        private bool m_isReConnect = false;
        private bool m_isHWFirst = false;
        private string m_USBPortName;
        private DeviceConnectionType m_currentConnection;

        #endregion


        #region PDUObjects.CSI.InstallPDUEngine Implementation
        public override Installer_NetworkPrinterPort PrinterPort
        {
            get { return m_printerPort; }
            set { m_printerPort = value; }
        }

        public override Installer_NetworkPrinter NetworkPrinter
        {
            get { return m_networkPrinter; }
            set { m_networkPrinter = value; }
        }

        public override DeviceConnectionType ConnectionType
        {
            get { return m_connectionType; }
            set { m_connectionType = value; }
        }

        /// <summary>
        /// Each NumSteps property recounts on every read by walking PDUList, so changes to the list
        /// or its action lists show up at once.
        /// </summary>
        public override int NumStepsPrepareToInstall
        {
            get { return GetPrepareToInstallSteps(); }
        }
        public override int NumStepsInstall
        {
            get { return GetInstallSteps(); }
        }
        public override int NumStepsCleanup
        {
            get { return GetCleanupSteps(); }
        }
        public override int NumStepsUninstall
        {
            get { return GetUninstallSteps(); }
        }
        /// <summary>
        /// Becomes true only after some MSIExec action in any phase has returned Reboot.
        /// </summary>
        public override bool IsRebootNeeded
        {
            get { return m_isRebootNeeded; }
        }
        public override bool IsReConnect
        {
            get { return m_isReConnect; }
            set { m_isReConnect = value; }
        }
        public override bool IsHWFirst
        {
            get { return m_isHWFirst; }
            set	{ m_isHWFirst = value; }
        }
        public override string PrintDriverModelName
        {
            get { return null; }
        }
        public override string USBPortName
        {
            get { return m_USBPortName; }
            set { m_USBPortName = value; }
        }
        public override DeviceConnectionType CurrentConnection
        {
            get { return m_currentConnection; }
            set { m_currentConnection = value; }
        }
        /// <summary>
        /// Both accessors are synchronized on the instance, so concurrent subscribe and unsubscribe
        /// calls do not lose a handler while the delegate is combined.
        /// </summary>
        public override event EventHandler StatusEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_statusEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_statusEvent -= value; }
        }

        public override List<InstallablePDU> InstallFeaturesAvailable
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Runs every PDU's PrepareToInstall actions in list order, without checking IsSelected. A
        /// failure in a critical PDU returns FinishedFailError at once. A failure in a non-critical
        /// PDU is remembered while later PDUs still run. returnValue starts as FinishedWarning, so
        /// when no action is reached at all (a null list, or all lists empty) the phase reports
        /// FinishedWarning, not FinishedSuccess.
        /// </summary>
        public override ReturnStatusType PrepareToInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue = ReturnStatusType.FinishedWarning;
            bool encounteredNonCriticalError = false;
            try
            {
                // A null list is only logged, and the initial FinishedWarning is returned.
                if (PDUList != null)
                {
                    foreach (InstallablePDU ipdu in PDUList)
                    {
                        if (ipdu.PrepareToInstallActions != null)
                        {
                            int numActions = ipdu.PrepareToInstallActions.Count;
                            if (numActions > 0)
                            {
                                // Called before any of this PDU's actions run, so it happens even
                                // when those actions fail later.
                                AddUninstallActionsForCleanup(ipdu);
                                m_logger.LogInfo("Processing PrepareToInstall actions for PDU: " + ipdu.PDUName, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                // One status object serves all of this PDU's actions. Each
                                // ProcessAction call adds one to its CurrentStep, so progress
                                // counts through the list. Actions skipped by
                                // ShouldActionBeProcessed do not advance it, so the last step can
                                // fall short of numActions.
                                StatusEventData sed = new StatusEventData(StatusEventType.Progress, String.Empty, ReturnStatusType.Started, false, this.PDUEngineName, ipdu.PDUName, 0, 0, numActions);
                                foreach (PDUEngineActionItem action in ipdu.PrepareToInstallActions)
                                {
                                    // Should this action be processed at this time?
                                    if (ShouldActionBeProcessed(action))
                                    //--------------------------------------------
                                    {
                                        // Only FinishedSuccess and FinishedFailError change
                                        // returnValue. Any other status, such as FinishedWarning,
                                        // leaves the previous value in place.
                                        ReturnStatusType tmpStatus = ProcessAction(action, sed, ipdu.PDUDataPath);
                                        if (tmpStatus.Equals(ReturnStatusType.FinishedSuccess))
                                        {
                                            // Don't need to do anything with this status, because it's successful.
                                            returnValue = tmpStatus;
                                        }
                                        else if (tmpStatus.Equals(ReturnStatusType.FinishedFailError))
                                        {
                                            m_logger.LogInfo("Error detected while processing PrepareToInstall actions for PDU: " + ipdu.PDUName, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                            // The reboot user error, with string key
                                            // strRebootAndRestart, is recorded only when the
                                            // failing action carries MSIExecShowRebootOnError.
                                            // Other failures set no user error here.
                                            if (action.MSIExecShowRebootOnError)
                                            {
                                                m_logger.LogInfo("Action configured to show Reboot error message.", HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                                m_userErrors.SetError(UserError.ErrorReboot, "strRebootAndRestart");
                                            }
                                            returnValue = tmpStatus;
                                            // Later actions of this PDU are not attempted after a
                                            // failure, and they add no steps to the status object.
                                            break; // don't have to do anything else, break out of the inner foreach() loop.
                                        }
                                    }
                                    else
                                    {
                                        // A skipped action counts as success. A PDU whose actions
                                        // are all skipped therefore ends with FinishedSuccess
                                        // rather than the initial FinishedWarning.
                                        returnValue = ReturnStatusType.FinishedSuccess;
                                    }
                                    //--------------------------------------------
                                }
                                m_logger.LogInfo("Done processing PrepareToInstall actions for PDU: " + ipdu.PDUName, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                // Example: a non-critical PDU fails the second of its three
                                // actions. The third action is not run, the flag below is set, and
                                // the next PDU is still processed. The phase then ends as
                                // FinishedWarning.
                                if (returnValue.Equals(ReturnStatusType.FinishedFailError))
                                {
                                    if (ipdu.IsCritical)
                                    {
                                        m_logger.LogInfo("Error encountered processing Prepare-to-Install action in Critical PDU.", HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                        m_logger.LogInfo("FailError being returned immediately.", HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                        return returnValue;
                                    }
                                    m_logger.LogInfo("Error encountered processing Prepare-to-Install action in Non-Critical PDU.", HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                    m_logger.LogInfo("FailWarning will being returned after other actions have finished.", HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                                    encounteredNonCriticalError = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_logger.LogWarning("PDUList for this engine is empty.  Nothing to do.", HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole phase here, including one from a null PDU entry or
                // from a handler. Remaining PDUs are not processed, and the result is
                // FinishedFailError unless the non-critical flag was already set.
                m_logger.LogError("Exception caught during 'PrepareToInstall' for engine = " + PDUEngineName + ":  " + ex.Message, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                returnValue = ReturnStatusType.FinishedFailError;
            }
            // A non-critical error replaces every other result, including FailError from a later
            // exception, so the phase reports FinishedWarning. A critical PDU's FailError has
            // already been returned.
            if (encounteredNonCriticalError)
                returnValue = ReturnStatusType.FinishedWarning;
            m_logger.LogInfo("Returning: " + returnValue, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
            return returnValue;
        }
        /// <summary>
        /// Runs InstallActions only for selected PDUs whose IsCritical equals criticalInstall; PDUs
        /// of the other kind are left for a call with the opposite flag. Because one call handles
        /// only one kind, a critical call stops at the first failing PDU and returns
        /// FinishedFailError. A non-critical call keeps going and reports FinishedWarning.
        /// </summary>
        public override ReturnStatusType Install(Installer_NetworkPrinterPort printerPort, bool criticalInstall)
        {
            m_logger.LogInfo("Entry.  criticalInstall = " + criticalInstall, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
            // Starting at FinishedSuccess means a call that matches no PDUs succeeds. Each
            // processed PDU overwrites the value, so without errors the result is the last
            // processed PDU's status.
            ReturnStatusType returnValue = ReturnStatusType.FinishedSuccess;
            bool encounteredNonCriticalError = false;
            try
            {
                if (PDUList != null)
                {
                    // The foreach casts each entry to SWInstallPDU. An entry of another type
                    // throws InvalidCastException, which the catch below turns into
                    // FinishedFailError.
                    foreach (SWInstallPDU ipdu in PDUList)
                    {
                        if (ipdu.IsSelected)
                        {
                            if (ipdu.IsCritical.Equals(criticalInstall))
                            {
                                if (ipdu.InstallActions != null)
                                {
                                    int numActions = ipdu.InstallActions.Count;
                                    if (numActions > 0)
                                    {
                                       // Done before the actions run, as in PrepareToInstall, so
                                       // it takes effect even if this PDU's install fails.
                                       AddUninstallActionsForCleanup(ipdu);
                                       m_logger.LogInfo("Processing Install actions for PDU: " + ipdu.PDUName, LogCat.PDUSWInstallEngine);
                                       StatusEventData sed = new StatusEventData(StatusEventType.Processing, string.Empty, ReturnStatusType.Started, false, this.PDUEngineName, ipdu.PDUName, 0, 0, numActions);
                                       // ProcessInstallActions is stricter than the
                                       // PrepareToInstall loop: any non-success, including
                                       // FinishedWarning, stops that PDU's list and comes back as
                                       // FinishedFailError.
                                       returnValue = ProcessInstallActions(ipdu.InstallActions, sed, ipdu.PDUDataPath);
                                       if (returnValue.Equals(ReturnStatusType.FinishedFailError))
                                       {
                                           if (ipdu.IsCritical)
                                           {
                                               m_logger.LogInfo("Error encountered processing install action in Critical PDU.", LogCat.PDUSWInstallEngine);
                                               m_logger.LogInfo("FailError being returned immediately.", LogCat.PDUSWInstallEngine);
                                               // Leaves the PDU loop with returnValue still
                                               // FinishedFailError. The non-critical flag cannot
                                               // already be set in this call, because every PDU
                                               // processed here is critical.
                                               break; // don't have to do anything else, break out of the foreach() loop.
                                           }
                                           m_logger.LogInfo("Error encountered processing install action in Non-Critical PDU.", LogCat.PDUSWInstallEngine);
                                           // Only reachable when criticalInstall is false. The
                                           // failing PDU's status stays in returnValue until the
                                           // next PDU overwrites it, and the flag decides the
                                           // final result.
                                           encounteredNonCriticalError = true;
                                       }
                                        m_logger.LogInfo("Done processing Install actions for PDU: " + ipdu.PDUName, LogCat.PDUSWInstallEngine);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_logger.LogWarning("PDUList for this engine is empty.  Nothing to do.", LogCat.PDUSWInstallEngine);
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception caught during 'Install' for engine = " + PDUEngineName + ":  " + ex.Message, LogCat.PDUSWInstallEngine);
                // An exception stops the remaining PDUs. In a non-critical call, the flag below
                // can still turn this into FinishedWarning.
                returnValue = ReturnStatusType.FinishedFailError;
            }
            // Example in a non-critical call: PDU A fails and PDU B then succeeds. returnValue
            // ends as FinishedSuccess from B, but this flag makes the phase FinishedWarning.
            if (encounteredNonCriticalError)
                returnValue = ReturnStatusType.FinishedWarning;
            m_logger.LogInfo("Returning (criticalInstall = " + criticalInstall + "): " + returnValue, LogCat.PDUSWInstallEngine);
            return returnValue;
        }
        /// <summary>
        /// Runs PostInstallActions of selected PDUs whatever their IsCritical value, without
        /// consulting ShouldActionBeProcessed. Every action is attempted even after earlier
        /// failures, because exceptions are caught per action. Unlike the other phases there is no
        /// outer try, so an exception outside the action loop, such as a failed cast to
        /// SWInstallPDU, leaves this method.
        /// </summary>
        public override ReturnStatusType PostInstall()
        {
            m_logger.LogInfo("Entry.", LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue = ReturnStatusType.FinishedSuccess;
            bool encounteredNonCriticalError = false;

            if (PDUList != null)
            {
                foreach (SWInstallPDU pdu in PDUList)
                {
                    if (pdu.IsSelected)
                    {
                        if (pdu.PostInstallActions != null && pdu.PostInstallActions.Count > 0)
                        {
                            m_logger.LogInfo("Processing PostInstall actions for PDU: " + pdu.PDUName, LogCat.PDUSWInstallEngine);

                            // PostInstallActions is read again for the total rather than through a
                            // local count; it is the same list checked just above.
                            StatusEventData sed = new StatusEventData(StatusEventType.Finalizing, string.Empty, ReturnStatusType.Started, false, this.PDUEngineName, pdu.PDUName, 0, 0, pdu.PostInstallActions.Count);
                            foreach (PDUEngineActionItem action in pdu.PostInstallActions)
                            {
                                try
                                {
                                    // Each action overwrites returnValue, so only the flag
                                    // remembers earlier failures.
                                    returnValue = ProcessAction(action, sed, pdu.PDUDataPath);
                                    if (!returnValue.Equals(ReturnStatusType.FinishedSuccess))
                                    {
                                        m_logger.LogInfo("Non-success observed processing post install action:  " + action.ActionType + ", returned: " + returnValue, LogCat.PDUSWInstallEngine);
                                        encounteredNonCriticalError = true;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    m_logger.LogError("Exception caught during 'PostInstall' for engine = " + PDUEngineName + ":  " + ex.Message, LogCat.PDUSWInstallEngine);
                                    returnValue = ReturnStatusType.FinishedFailError;
                                    // An exception is treated like any other non-success: it is
                                    // logged and the next action still runs.
                                    encounteredNonCriticalError = true;
                                }
                            }
                            m_logger.LogInfo("Done processing PostInstall actions for PDU: " + pdu.PDUName, LogCat.PDUSWInstallEngine);
                        }
                    }
                }
            }
            else
            {
                m_logger.LogWarning("PDUList for this engine is empty in PostInstall.  Nothing to do.", LogCat.PDUSWInstallEngine);
            }
            // Any non-success ends as FinishedWarning, so this phase returns only FinishedSuccess
            // or FinishedWarning unless an exception escapes the loop.
            if (encounteredNonCriticalError)
                returnValue = ReturnStatusType.FinishedWarning;
            m_logger.LogInfo("Returning: " + returnValue, LogCat.PDUSWInstallEngine);
            return returnValue;
        }
        /// <summary>
        /// Runs CleanupActions for every PDU in the list, whether selected or not, without
        /// ShouldActionBeProcessed. It keeps going after failed actions. A non-success action
        /// yields FinishedWarning. An exception stops the remaining work, but a flag set earlier
        /// still turns the result into FinishedWarning.
        /// </summary>
        public override ReturnStatusType Cleanup()
        {
            m_logger.LogInfo("Entry.", LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue = ReturnStatusType.FinishedSuccess;
            bool encounteredNonCriticalError = false;
            try
            {
                if (PDUList != null)
                {
                    foreach (SWInstallPDU ipdu in PDUList)
                    {
                        if (ipdu.CleanupActions != null)
                        {
                            int numActions = ipdu.CleanupActions.Count;
                            if (numActions > 0)
                            {
                                m_logger.LogInfo("Processing Cleanup actions for PDU: " + ipdu.PDUName, LogCat.PDUSWInstallEngine);
                                StatusEventData sed = new StatusEventData(StatusEventType.CleaningUp, string.Empty, ReturnStatusType.Started, false, this.PDUEngineName, ipdu.PDUName, 0, 0, numActions);
                                foreach (PDUEngineActionItem action in ipdu.CleanupActions)
                                {
                                    // Every action runs regardless of earlier results; returnValue
                                    // holds only the latest status.
                                    returnValue = ProcessAction(action, sed, ipdu.PDUDataPath);
                                    if (!returnValue.Equals(ReturnStatusType.FinishedSuccess))
                                    {
                                        m_logger.LogInfo("Non-success observed processing cleanup action:  " + action.ActionType + ", returned: " + returnValue, LogCat.PDUSWInstallEngine);
                                        encounteredNonCriticalError = true;
                                    }
                                }
                                m_logger.LogInfo("Done processing Cleanup actions for PDU: " + ipdu.PDUName, LogCat.PDUSWInstallEngine);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception caught during 'Cleanup' for engine = " + PDUEngineName + ":  " + ex.Message, LogCat.PDUSWInstallEngine);
                // Reached, for example, when a PDU entry is not an SWInstallPDU or a handler
                // throws.
                returnValue = ReturnStatusType.FinishedFailError;
            }
            if (encounteredNonCriticalError)
                returnValue = ReturnStatusType.FinishedWarning;
            m_logger.LogInfo("Returning: " + returnValue, LogCat.PDUSWInstallEngine);
            return returnValue;
        }
        /// <summary>
        /// Runs UninstallActions for every PDU in the list with the same rules as Cleanup: no
        /// selection or ShouldActionBeProcessed filter, keep going after failures, and downgrade to
        /// FinishedWarning. It then tries to remove the now-empty program group folders.
        /// </summary>
        public override ReturnStatusType Uninstall()
        {
            m_logger.LogInfo("Entry.", LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue = ReturnStatusType.FinishedSuccess;
            bool encounteredNonCriticalError = false;
            try
            {
                if (PDUList != null)
                {
                    foreach (SWInstallPDU ipdu in PDUList)
                    {
                        if (ipdu.UninstallActions != null)
                        {
                            int numActions = ipdu.UninstallActions.Count;
                            if (numActions > 0)
                            {
                                m_logger.LogInfo("Processing Uninstall actions for PDU: " + ipdu.PDUName, LogCat.PDUSWInstallEngine);
                                StatusEventData sed = new StatusEventData(StatusEventType.Uninstall, string.Empty, ReturnStatusType.Started, false, this.PDUEngineName, ipdu.PDUName, 0, 0, numActions);
                                foreach (PDUEngineActionItem action in ipdu.UninstallActions)
                                {
                                    // As in Cleanup, a failed action does not stop later uninstall
                                    // actions.
                                    returnValue = ProcessAction(action, sed, ipdu.PDUDataPath);
                                    if (!returnValue.Equals(ReturnStatusType.FinishedSuccess))
                                    {
                                        m_logger.LogInfo("Non-success observed processing uninstall action:  " + action.ActionType + ", returned: " + returnValue, LogCat.PDUSWInstallEngine);
                                        encounteredNonCriticalError = true;
                                    }
                                }
                                m_logger.LogInfo("Done processing Uninstall actions for PDU: " + ipdu.PDUName, LogCat.PDUSWInstallEngine);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError("Exception caught during 'Uninstall' for engine = " + PDUEngineName + ":  " + ex.Message, LogCat.PDUSWInstallEngine);
                returnValue = ReturnStatusType.FinishedFailError;
            }

            // This sits after the try, so folder removal is attempted even when actions failed or
            // threw. SpecialFolder.Programs is the current user's Start menu Programs folder. The
            // fixed-name subfolder under it is the same parent that CreateShortcutFolderPath
            // builds.
            string hpFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "HP");

            m_logger.LogInfo("Deleting HP programs entries if folders are empty", HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
            // The product folder is removed only if empty, and the parent is tried only when that
            // call returns true. These calls are outside the try, so an exception from them leaves
            // the method instead of becoming FinishedFailError.
            if (m_fileManipulator.DeleteDirIfEmpty(Path.Combine(hpFolder, m_installerConfig.ProductInfo.ProgramGroupTitle)))
            {
                m_logger.LogInfo("Deleting " + hpFolder, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                m_fileManipulator.DeleteDirIfEmpty(hpFolder);
            }

            if (encounteredNonCriticalError)
                returnValue = ReturnStatusType.FinishedWarning;
            m_logger.LogInfo("Returning: " + returnValue, LogCat.PDUSWInstallEngine);
            return returnValue;
        }
        /// <summary>
        /// This engine does not remove printers. Any call fails with FinishedFailError and changes
        /// nothing.
        /// </summary>
        public override ReturnStatusType UninstallUSBSOWPrinter(string printDriverModelName, string portName)
        {
            m_logger.LogInfo("UninstallUSBSOWPrinter not supported in SWInstallEngine. Returning FinishedFailError", LogCat.PDUSWInstallEngine);
            return ReturnStatusType.FinishedFailError;
        }

        public override string PrinterFriendlyName
        {
            get { return null; }
        }

        #endregion

        #region Private Helper Functions
        /// <summary>
        /// Counts every PDU's PrepareToInstall actions, including ones ShouldActionBeProcessed
        /// later skips or ones left after a failure. Fewer steps may therefore be reported than
        /// counted.
        /// </summary>
        private int GetPrepareToInstallSteps()
        {
            int numSteps = 0;
            if (PDUList != null)
            {
                foreach (InstallablePDU ipdu in PDUList)
                {
                    if (ipdu.PrepareToInstallActions != null)
                    {
                        numSteps += ipdu.PrepareToInstallActions.Count;
                    }
                }
            }

            return numSteps;
        }
        /// <summary>
        /// Counts install actions of every PDU, ignoring IsSelected and IsCritical. Example: PDUs
        /// with 3 and 2 actions give 5, even though a criticalInstall call may run only the
        /// critical PDU's 3.
        /// </summary>
        private int GetInstallSteps()
        {
            int numSteps = 0;
            if (PDUList != null)
            {
                foreach (InstallablePDU ipdu in PDUList)
                {
                    if (ipdu.InstallActions != null)
                    {
                        numSteps += ipdu.InstallActions.Count;
                    }
                }
            }

            return numSteps;
        }
        /// <summary>
        /// Cleanup runs every listed action, so this matches the number of ProcessAction calls
        /// unless an exception ends the phase early.
        /// </summary>
        private int GetCleanupSteps()
        {
            int numSteps = 0;
            if (PDUList != null)
            {
                foreach (InstallablePDU ipdu in PDUList)
                {
                    if (ipdu.CleanupActions != null)
                    {
                        numSteps += ipdu.CleanupActions.Count;
                    }
                }
            }

            return numSteps;
        }
        /// <summary>
        /// Same counting rule as cleanup, which matches Uninstall's run-everything loop.
        /// </summary>
        private int GetUninstallSteps()
        {
            int numSteps = 0;
            if (PDUList != null)
            {
                foreach (InstallablePDU ipdu in PDUList)
                {
                    if (ipdu.UninstallActions != null)
                    {
                        numSteps += ipdu.UninstallActions.Count;
                    }
                }
            }

            return numSteps;
        }
        /// <summary>
        /// Runs actions in order, skipping those ShouldActionBeProcessed rejects. Any status other
        /// than FinishedSuccess becomes FinishedFailError and ends the loop. An empty list, or one
        /// whose actions are all skipped, returns FinishedSuccess.
        /// </summary>
        private ReturnStatusType ProcessInstallActions(List<PDUEngineActionItem> installActions, StatusEventData sed, string pduDataPath)
        {
            ReturnStatusType returnValue = ReturnStatusType.FinishedSuccess;
            foreach (PDUEngineActionItem action in installActions)
            {
                // Should this action be processed at this time?
                if (ShouldActionBeProcessed(action))
                //--------------------------------------------
                {
                    ReturnStatusType tmpStatus = ProcessAction(action, sed, pduDataPath);
                    if (tmpStatus.Equals(ReturnStatusType.FinishedSuccess))
                    {
                        // Don't need to do anything with this status, because it's successful.
                        returnValue = tmpStatus;
                    }
                    else
                    {
                        m_logger.LogInfo("Error detected while processing Install actions", LogCat.PDUSWInstallEngine);
                        returnValue = ReturnStatusType.FinishedFailError;
                        break; // don't have to do anything else, break out of the foreach() loop.
                    }
                    //--------------------------------------------
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Dispatcher shared by every phase. It fires the status event twice per action: first with
        /// InProgress and the action's text after advancing CurrentStep, then with the handler's
        /// result. Example: for the third action of a PDU, both events carry the same step, first
        /// as InProgress and then as the final status.
        /// </summary>
        private ReturnStatusType ProcessAction(PDUEngineActionItem action, StatusEventData sed, string pduDataPath)
        {
            ReturnStatusType returnValue;
            // sed may be null; then no events fire, but the action still runs.
            if (sed != null)
            {
                sed.CurrentStep++;
                sed.Text = action.ToString();
                sed.CurrentStatus = ReturnStatusType.InProgress;
                FireStatusEvent(PDUEngineName, sed);
            }
            switch (action.ActionType)
            {
                case PDUEngineActionType.MSIExec:
                    m_logger.LogInfo("MSIExec action received.", LogCat.PDUSWInstallEngine);
                    // The PDU's data path is passed so the handler can run msiexec there and look
                    // for a transform file.
                    returnValue = HandleMSIExecAction(pduDataPath, action.MSIExecCommand, action.MSIExecAppendLangParam, action.MSIExecTestReturnErrorCodeValue, action.MSIExecAppendPortParam, action.MSIExecAppendTransformParam);
                    break;

                case PDUEngineActionType.ProcessStart:
                    m_logger.LogInfo("ProcessStart action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleProcessStartAction(pduDataPath, action.ProcessStartCommand, action.ProcessStartArguments, action.ProcessStartWaitForReturn, action.ProcessStartCheckReturn, action.ProcessStartExpectedReturn, action.ProcessStartPassInstallData);
                    break;

                case PDUEngineActionType.Test:
                    m_logger.LogInfo("Test action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleTestAction(action.TestCommand);
                    break;

                case PDUEngineActionType.CopyFiles:
                    m_logger.LogInfo("CopyFiles action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleCopyFilesAction(action.CopyFilesSourceDir, action.CopyFilesToDir, action.CopyFilesInclude, action.CopyFilesSourceFile, action.CopyFilesToFile);
                    break;

                case PDUEngineActionType.DeleteFiles:
                    m_logger.LogInfo("DeleteFiles action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleDeleteFilesAction(action.DeleteFilesDir, action.DeleteFilesFile);
                    break;

                case PDUEngineActionType.CreateARP:
                    m_logger.LogInfo("CreateARP action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleCreateARPAction(action.ARPKey, action.ARPDisplayName, action.ARPPublisher);
                    break;

                case PDUEngineActionType.DeleteARP:
                    m_logger.LogInfo("DeleteARP action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleDeleteARPAction(action.ARPKey);
                    break;

                case PDUEngineActionType.CreateShortcut:
                    m_logger.LogInfo("CreateShortcut action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleCreateShortcutAction(action.ShortcutName, action.ShortcutLocName, action.ShortcutDestination, action.ShortcutExecutuable, action.ShortcutExecutuableParams, action.ShortcutHoverDescription, action.ShortcutLocHoverDescription);
                    break;

                case PDUEngineActionType.DeleteShortcut:
                    m_logger.LogInfo("DeleteShortcut action received.", LogCat.PDUSWInstallEngine);
                    returnValue = HandleDeleteShortcutAction(action.ShortcutName, action.ShortcutLocName, action.ShortcutDestination);
                    break;

                case PDUEngineActionType.InstallToolbarCheck:
                    m_logger.LogInfo("HandleInstallToolbarCheck action received.", LogCat.PDUSWInstallEngine);
                    // The toolbar check always returns FinishedSuccess, so it never fails a phase;
                    // its effect is the IncludeToolbar flag.
                    returnValue = HandleInstallToolbarCheckAction(pduDataPath, action.InstallToolbarCheckCommand, action.InstallToolbarCheckArguments);
                    break;

                // Action types with no case here fail rather than being ignored. An unsupported
                // type in a list therefore fails its PDU in PrepareToInstall or Install, and
                // causes a warning in the other phases.
                default:
                    returnValue = ReturnStatusType.FinishedFailError;
                    m_logger.LogInfo("Unsupported ActionType (For this Engine): " + action.ActionType, LogCat.PDUSWInstallEngine);
                    m_logger.LogInfo("  Returning an Error.", LogCat.PDUSWInstallEngine);
                    break;
            }
            // The second event reuses the same step number and text, changing only CurrentStatus.
            if (sed != null)
            {
                sed.CurrentStatus = returnValue;
                FireStatusEvent(PDUEngineName, sed);
            }

            return returnValue;
        }
        /// <summary>
        /// Every outcome returns FinishedSuccess: missing input, an unresolved folder and a failed
        /// delete are only logged, so shortcut removal never fails a phase. The link name is the
        /// localized name if the lookup returns text, otherwise shortcutName, plus .lnk.
        /// DetermineFolderLevel supplies the level passed along with the folder. There is no nop
        /// check here.
        /// </summary>
        private ReturnStatusType HandleDeleteShortcutAction(string shortcutName, string shortcutLocName, ShortcutDestinationType shortcutDestination)
        {
            m_logger.LogInfo("HandleDeleteShortcutAction for: " + shortcutName, LogCat.PDUSWInstallEngine);

            // Make sure we have everything we need
            // ------------------------------------

            // Validate shortcutName
            if (string.IsNullOrEmpty(shortcutName))
            {
                m_logger.LogWarning("shortcutName null or empty.", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // Validate shortcutDestination
            if (shortcutDestination.IsNull())
            {
                m_logger.LogWarning("shortcutDestination is null.", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // Try to get localized name (LayoutName)
            string locShortcutName = m_stringLookup.GetString(shortcutLocName);
            string finalizedShortcutName;
            // Example: if the lookup for shortcutLocName returns an empty string, shortcutName
            // Setup gives the link Setup.lnk.
            if (!string.IsNullOrEmpty(locShortcutName))
            {
                finalizedShortcutName = locShortcutName;
                m_logger.LogInfo("Using localized string for shortcut name: " + finalizedShortcutName, LogCat.PDUSWInstallEngine);
            }
            else
            {
                // Localized string couldn't be retrieved for locShortcutName
                m_logger.LogWarning("Unable to retrieve a localized string for " + shortcutLocName + ", so using shortcutName: " + shortcutName, LogCat.PDUSWInstallEngine);
                finalizedShortcutName = shortcutName;
            }

            // Create the LinkName
            string linkName = finalizedShortcutName + ".lnk";

            // Determine the FolderPath
            string folderPath = CreateShortcutFolderPath(shortcutDestination);
            // An empty path comes from CreateShortcutFolderPath when the destination cannot be
            // resolved. It is logged and treated as done.
            if (string.IsNullOrEmpty(folderPath))
            {
                m_logger.LogWarning("Create shortcut failed: folderPath was null or empty", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // Determine the Level
            int folderLevel = DetermineFolderLevel(shortcutDestination);

            // Delete the Shortcut
            if (m_shortcut.DeleteShortcut(folderPath, linkName, folderLevel))
            {
                // Success
                m_logger.LogInfo("Successfully deleted shortcut: FolderPath = " + folderPath + ", LinkName = " + linkName, LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }
            else
            {
                // Failure
                m_logger.LogWarning("Delete shortcut failed: FolderPath = " + folderPath + ", LinkName = " + linkName, LogCat.PDUSWInstallEngine);
                // A failed delete is still reported as success, so later actions in the same PDU
                // keep running.
                return ReturnStatusType.FinishedSuccess;
            }
        }
        /// <summary>
        /// Resolves the name as deletion does and also resolves a hover description: localized text
        /// first, then shortcutHoverDescription, then empty. An executable of nop, in any letter
        /// case, skips creation. Every outcome returns FinishedSuccess, so a shortcut that cannot
        /// be created never fails a phase.
        /// </summary>
        private ReturnStatusType HandleCreateShortcutAction(string shortcutName, string shortcutLocName, ShortcutDestinationType shortcutDestination, string shortcutExecutuable, string shortcutExecutuableParams, string shortcutHoverDescription, string shortcutLocHoverDescription)
        {
            m_logger.LogInfo("HandleCreateShortcutAction for: " + shortcutName, LogCat.PDUSWInstallEngine);

            // Make sure we have everything we need
            // ------------------------------------

            // Validate shortcutName
            if (string.IsNullOrEmpty(shortcutName))
            {
                m_logger.LogWarning("shortcutName null or empty.", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // Validate shortcutDestination
            if (shortcutDestination.IsNull())
            {
                m_logger.LogWarning("shortcutDestination is null.", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // Validate shortcutExecutuable
            if (string.IsNullOrEmpty(shortcutExecutuable))
            {
                m_logger.LogWarning("shortcutExecutuable null or empty.", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // This is checked only after the three required-input checks, so an empty executable
            // is reported as missing rather than as nop.
            if (shortcutExecutuable.Equals("nop", StringComparison.OrdinalIgnoreCase))
            {
                m_logger.LogInfo("NOP CreateShortcut received.  No action taken.", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // Try to get localized name (LayoutName)
            string locShortcutName = m_stringLookup.GetString(shortcutLocName);
            string finalizedShortcutName;
            if (!string.IsNullOrEmpty(locShortcutName))
            {
                finalizedShortcutName = locShortcutName;
                m_logger.LogInfo("Found " + shortcutLocName + ". Using localized string for shortcut name: " + finalizedShortcutName, LogCat.PDUSWInstallEngine);
            }
            else
            {
                // Localized string couldn't be retrieved for locShortcutName
                m_logger.LogWarning("Unable to retrieve a localized string for " + shortcutLocName + ", so using shortcutName: " + shortcutName, LogCat.PDUSWInstallEngine);
                finalizedShortcutName = shortcutName;
            }

            // Try to get localized hover description (LayoutHoverDescription)
            string localizedHoverDescription = m_stringLookup.GetString(shortcutLocHoverDescription);
            string finalizedHoverDescription;
            // Example: with no localized text and an empty shortcutHoverDescription, the shortcut
            // is created with an empty description and a warning is logged.
            if (!string.IsNullOrEmpty(localizedHoverDescription))
            {
                finalizedHoverDescription = localizedHoverDescription;
                m_logger.LogInfo("Using localized string for shortcut hover description: " + finalizedHoverDescription, LogCat.PDUSWInstallEngine);
            }
            else
            {
                // Localized hover description couldn't be retrieved
                if (!string.IsNullOrEmpty(shortcutHoverDescription))
                {
                    finalizedHoverDescription = shortcutHoverDescription;
                    m_logger.LogWarning("Unable to retrieve a localized string for " + shortcutLocHoverDescription + ", so using shortcutHoverDescription: " + shortcutHoverDescription, LogCat.PDUSWInstallEngine);
                }
                else
                {
                    // No hover description was defined
                    finalizedHoverDescription = string.Empty;
                    m_logger.LogWarning("No HoverDescription provided for shortcut: " + shortcutName, LogCat.PDUSWInstallEngine);
                }
            }

            // Create the LinkName
            string linkName = finalizedShortcutName + ".lnk";

            // Determine the FolderPath
            string folderPath = CreateShortcutFolderPath(shortcutDestination);
            // Same empty-path rule as deletion: logged and reported as success.
            if (string.IsNullOrEmpty(folderPath))
            {
                m_logger.LogWarning("Create shortcut failed: folderPath was null or empty", LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }

            // Create the Shortcut
            if (m_shortcut.CreateShortcut(folderPath, linkName, shortcutExecutuable, shortcutExecutuableParams, finalizedHoverDescription))
            {
                // Success
                m_logger.LogInfo("Successfully created shortcut: FolderPath = " + folderPath + ", LinkName = " + linkName + ", Exe = " + shortcutExecutuable, LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }
            else
            {
                // Failure
                m_logger.LogWarning("Create shortcut failed: FolderPath = " + folderPath + ", LinkName = " + linkName + ", Exe = " + shortcutExecutuable, LogCat.PDUSWInstallEngine);
                return ReturnStatusType.FinishedSuccess;
            }


        }
        /// <summary>
        /// The key is arpKey if it is non-empty, otherwise InstanceID wrapped in braces, so
        /// InstanceID 1234 gives {1234}. A missing arpKey together with a missing InstanceID is the
        /// only case that fails before the ARP manager is called.
        /// </summary>
        private ReturnStatusType HandleDeleteARPAction(string arpKey)
        {
            m_logger.LogInfo("ARPKey: " + arpKey, LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue;
            string keyToUse;
            if (!string.IsNullOrEmpty(arpKey))
            {
                keyToUse = arpKey;
            }
            else
            {
                if (string.IsNullOrEmpty(m_installerConfig.ProductInfo.InstanceID))
                {
                    m_logger.LogError("InstanceID not specified in InstallerConfig, cannot DeleteARP", LogCat.PDUSWInstallEngine);
                    returnValue = ReturnStatusType.FinishedFailError;
                    return returnValue;
                }
                else
                {
                    keyToUse = "{" + m_installerConfig.ProductInfo.InstanceID + "}";
                    m_logger.LogInfo("Key using default: " + keyToUse, LogCat.PDUSWInstallEngine);
                }
            }
            // Only an explicit arpKey can be nop, since the default key always begins with a
            // brace.
            if (keyToUse.Equals("nop", StringComparison.OrdinalIgnoreCase))
            {
                m_logger.LogInfo("NOP DeleteARP Key received.  No action taken.", LogCat.PDUSWInstallEngine);
                returnValue = ReturnStatusType.FinishedSuccess;
            }
            else
            {
                returnValue = m_arpManager.DeleteARP(keyToUse);
                // A FinishedWarning from the manager is reported as success, so a delete that only
                // warns does not make the phase a warning. Other statuses pass through unchanged.
                if (returnValue.Equals(ReturnStatusType.FinishedWarning))
                {
                    returnValue = ReturnStatusType.FinishedSuccess;
                }
            }
            m_logger.LogInfo("Returning: " + returnValue, LogCat.PDUSWInstallEngine);
            return returnValue;
        }
        /// <summary>
        /// Resolves key, display name and publisher each from its argument or else from the
        /// installer config, then registers the entry with an uninstall command built from the
        /// config. A missing key with no InstanceID, a missing display name with no
        /// ProgramGroupTitle, or two empty uninstall strings give FinishedFailError. A missing
        /// publisher falls back to a fixed string instead.
        /// </summary>
        private ReturnStatusType HandleCreateARPAction(string arpKey, string arpDisplayName, string arpPublisher)
        {
            m_logger.LogInfo("ARPKey: " + arpKey, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("ARPDisplayName: " + arpDisplayName, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("ARPPublisher: " + arpPublisher, LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue;
            string keyToUse = "";
            string displayNameToUse = "";
            string publisherToUse = "";

            // Resolve the key
            if (!string.IsNullOrEmpty(arpKey))
            {
                keyToUse = arpKey;
            }
            else
            {
                if (string.IsNullOrEmpty(m_installerConfig.ProductInfo.InstanceID))
                {
                    m_logger.LogError("InstanceID not specified in InstallerConfig, cannot CreateARP", LogCat.PDUSWInstallEngine);
                    returnValue = ReturnStatusType.FinishedFailError;
                    return returnValue;
                }
                else
                {
                    keyToUse = "{" + m_installerConfig.ProductInfo.InstanceID + "}";
                    m_logger.LogInfo("Key using default: " + keyToUse, LogCat.PDUSWInstallEngine);
                }
            }
            // Honor the nop
            if (keyToUse.Equals("nop", StringComparison.OrdinalIgnoreCase))
            {
                m_logger.LogInfo("NOP CreateARP Key received.  No action taken.", LogCat.PDUSWInstallEngine);
                returnValue = ReturnStatusType.FinishedSuccess;
                return returnValue;
            }

            string uninstallExeString = m_installerConfig.InstallationInfo.PreloadExeString;
            string uninstallArgsString = m_installerConfig.InstallationInfo.UninstallArgsString;
            
            // Resolve the DisplayName
            if (!string.IsNullOrEmpty(arpDisplayName))
            {
                displayNameToUse = arpDisplayName;
            }
            else
            {
                // The default display name is the same ProgramGroupTitle that names the product's
                // shortcut folder.
                if (string.IsNullOrEmpty(m_installerConfig.ProductInfo.ProgramGroupTitle))
                {
                    m_logger.LogError("ProgramGroupTitle not specified in InstallerConfig, cannot CreateARP", LogCat.PDUSWInstallEngine);
                    returnValue = ReturnStatusType.FinishedFailError;
                    return returnValue;
                }
                else
                {
                    displayNameToUse = m_installerConfig.ProductInfo.ProgramGroupTitle;
                    m_logger.LogInfo("DisplayName using default: " + displayNameToUse, LogCat.PDUSWInstallEngine);
                }
            }
            // Resolve the Publisher
            if (!string.IsNullOrEmpty(arpPublisher))
            {
                publisherToUse = arpPublisher;
            }
            else
            {
                // The fallback publisher is a fixed literal and only logs a warning, unlike the
                // key and display name checks, which fail.
                if (m_installerConfig.InstallationInfo.Manufacturer == null || m_installerConfig.InstallationInfo.Manufacturer.Length == 0)
                {
                    m_logger.LogWarning("Manufacturer not specified in InstallerConfig, using Velvito Calmelix", LogCat.PDUSWInstallEngine);
                    publisherToUse = "Velvito Calmelix";
                }
                else
                {
                    publisherToUse = m_installerConfig.InstallationInfo.Manufacturer;
                    m_logger.LogInfo("Publisher using default: " + publisherToUse, LogCat.PDUSWInstallEngine);
                }
            }
            // Create the Arp
            if (((uninstallExeString != null) && (uninstallExeString.Length > 0)) ||
                ((uninstallArgsString != null) && (uninstallArgsString.Length > 0)))
            {
                // Either string alone is enough. They are joined with one space, and C#
                // concatenation treats null as empty. Example: exe setup.exe with args -u gives
                // "setup.exe -u"; a null exe with args -u gives " -u". The manager's status is
                // returned unchanged, so a FinishedWarning here stays a warning.
                returnValue = m_arpManager.CreateARP(keyToUse, displayNameToUse, uninstallExeString + " " + uninstallArgsString, publisherToUse);
            }
            else
            {
                returnValue = ReturnStatusType.FinishedFailError;
                m_logger.LogError("Could not create Arp, UninstallExeString not valid: " + uninstallExeString, LogCat.PDUSWInstallEngine);
                m_logger.LogError("Could not create Arp, UninstallArgsString not valid: " + uninstallArgsString, LogCat.PDUSWInstallEngine);
            }

            return returnValue;
        }
        /// <summary>
        /// Copies either one file or a filtered directory. The single-file form wins whenever both
        /// file fields are non-empty, and the directory form needs source, destination and include
        /// pattern all non-empty. nop is tested only on the source directory and before any other
        /// field, so it skips the copy even when file fields are set.
        /// </summary>
        private ReturnStatusType HandleCopyFilesAction(string copyFilesSourceDir, string copyFilesToDir, string copyFilesInclude, string copyFilesSourceFile, string copyFilesToFile)
        {
            m_logger.LogInfo("CopyFilesSourceDir: " + copyFilesSourceDir, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("CopyFilesToDir: " + copyFilesToDir, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("CopyFilesInclude: " + copyFilesInclude, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("CopyFilesSourceFile: " + copyFilesSourceFile, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("CopyFilesToFile: " + copyFilesToFile, LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue;
            if ((copyFilesSourceDir != null) && copyFilesSourceDir.Equals("nop", StringComparison.OrdinalIgnoreCase))
            {
                m_logger.LogInfo("NOP CopyFiles command received.  No action taken.", LogCat.PDUSWInstallEngine);
                returnValue = ReturnStatusType.FinishedSuccess;
            }
            else
            {
                bool fileSuccess = false;
                // Example: source file a.dll, destination file c:\x\a.dll, and also a source
                // directory set. Only the single file is copied and the directory fields are
                // ignored.
                if (((copyFilesSourceFile != null) && (copyFilesSourceFile.Length > 0)) && ((copyFilesToFile != null) && (copyFilesToFile.Length > 0)))
                //--------------------------------------------------------------------------
                {
                    fileSuccess = m_fileManipulator.Copy(copyFilesSourceFile, copyFilesToFile);
                }
                else if (((copyFilesSourceDir != null) && (copyFilesSourceDir.Length > 0) && (copyFilesToDir != null) && (copyFilesToDir.Length > 0)) && ((copyFilesInclude != null) && (copyFilesInclude.Length > 0)))
                //------------------------------------------------------------------------------------------------------------------------------------------
                {
                    fileSuccess = m_fileManipulator.Copy(copyFilesSourceDir, copyFilesToDir, copyFilesInclude);
                }
                else
                {
                    // Neither form is complete, so fileSuccess stays false and the action fails
                    // with FinishedFailError.
                    m_logger.LogError("Improper CopyFiles Specified, files not Copied.", LogCat.PDUSWInstallEngine);
                }
                if (fileSuccess)
                {
                    returnValue = ReturnStatusType.FinishedSuccess;
                }
                else
                {
                    returnValue = ReturnStatusType.FinishedFailError;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Deletes one file if file is non-empty, otherwise the whole directory. nop on dir skips
        /// both, even when file is set. With both empty, the action fails.
        /// </summary>
        private ReturnStatusType HandleDeleteFilesAction(string dir, string file)
        {
            m_logger.LogInfo("DeleteFilesDir: " + dir, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("DeleteFilesFile: " + file, LogCat.PDUSWInstallEngine);
            ReturnStatusType returnValue;
            if ((dir != null) && dir.Equals("nop", StringComparison.OrdinalIgnoreCase))
            {
                m_logger.LogInfo("NOP DeleteFilesDir command received.  No action taken.", LogCat.PDUSWInstallEngine);
                returnValue = ReturnStatusType.FinishedSuccess;
            }
            else
            {
                bool fileSuccess = false;
                if ((file != null) && (file.Length > 0))
                //-------------------------------------
                {
                    fileSuccess = m_fileManipulator.DeleteFile(file);
                }
                else if ((dir != null) && (dir.Length > 0))
                //-----------------------------------------
                {
                    fileSuccess = m_fileManipulator.DeleteDir(dir);
                }
                else
                {
                    m_logger.LogError("Improper DeleteFiles Specified, files not Deleted.", LogCat.PDUSWInstallEngine);
                }
                if (fileSuccess)
                {
                    returnValue = ReturnStatusType.FinishedSuccess;
                }
                else
                {
                    returnValue = ReturnStatusType.FinishedFailError;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Builds the msiexec argument line from command plus optional LANG, PORT and TRANSFORMS
        /// parameters, in that order, then runs it through m_msiExecWrapper. Example with LCID 1033
        /// and port IP_1: "/i a.msi" becomes "/i a.msi LANG=1033 PORT=IP_1 TRANSFORMS=1033.mst"
        /// when the transform file exists.
        /// </summary>
        private ReturnStatusType HandleMSIExecAction(string path, string command, bool appendLangParam, int testReturnErrorCodeValue, bool appendPortParam, bool appendTransformParam)
        {
            // Starting as FinishedFailError means a wrapper result not matched by the switch below
            // leaves the action failed.
            ReturnStatusType returnValue = ReturnStatusType.FinishedFailError;
            m_logger.LogInfo("MSIExec command: " + command, LogCat.PDUSWInstallEngine);
            // command must not be null: ToUpperInvariant would throw NullReferenceException, which
            // ends up in the calling phase's exception handling.
            if (command.ToUpperInvariant().Equals("NOP"))
            {
                m_logger.LogInfo("NOP MSIExec command received.  No action taken.", LogCat.PDUSWInstallEngine);
                returnValue = ReturnStatusType.FinishedSuccess;
            }
            else
            {
                StringBuilder newMSICommand = new StringBuilder(command);
                m_logger.LogInfo("appendLangParam = " + appendLangParam, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                if (appendLangParam)
                {
                    newMSICommand.Append(" ").Append("LANG=").Append(m_localizationInfo.LCID);
                    m_logger.LogInfo("Command line arguments updated to include LCID.", LogCat.PDUSWInstallEngine);
                }
                // A requested but unavailable port is only logged; the command still runs without
                // PORT.
                if (appendPortParam)
                {
                    m_logger.LogInfo("We were asked to append the port name to the command line.", LogCat.PDUSWInstallEngine);
                    if (PrinterPort != null)
                    {
                        newMSICommand.Append(" ").Append("PORT=").Append(PrinterPort.PortName);
                        m_logger.LogInfo("Command line arguments updated to include Portname.", LogCat.PDUSWInstallEngine);
                    }
                    else
                    {
                        m_logger.LogInfo("We were asked to append the Port Name, but we can't because the PrinterPort is null", LogCat.PDUSWInstallEngine);
                    }
                }

                m_logger.LogInfo("appendTransformParam = " + appendTransformParam, HP.CommonTools.CSI.LogCat.PDUSWInstallEngine);
                if (appendTransformParam)
                {
                    // The transform path is path with the LCID and .mst appended directly, with no
                    // separator added here. Example: path C:\pdu\ and LCID 1033 give
                    // C:\pdu\1033.mst. The command receives only the file name 1033.mst.
                    if (path != null)
                    {
                        int lcid = m_localizationInfo.LCID;
                        StringBuilder transformCompletePath = new StringBuilder(path);
                        transformCompletePath.Append(lcid).Append(".mst");
                        string determinedPath = transformCompletePath.ToString();
                        // A missing transform file is left out of the command rather than failing
                        // the action.
                        if (m_fileManipulator.Exists(determinedPath))
                        {
                            string transformName = lcid + ".mst";
                            newMSICommand.Append(" ").Append("TRANSFORMS=").Append(transformName);
                            m_logger.LogInfo("Command line arguments updated to include TRANSFORMS.", LogCat.PDUSWInstallEngine);
                        }
                        else
                        {
                            m_logger.LogWarning("Transform File does not exist, so don't include so we don't cause a Fail", LogCat.PDUSWInstallEngine);
                            m_logger.LogInfo("Determined Path for Transform to be: " + determinedPath, LogCat.PDUSWInstallEngine);

                        }
                    }
                    else
                    {
                        // A null path with TRANSFORMS requested only logs an error; the command
                        // still runs without the parameter.
                        m_logger.LogError("We were asked to include TRANSFORMS, but cannot due to the PDUDataPath not being set for this PDUEngine.", LogCat.PDUSWInstallEngine);
                    }
                }

                command = newMSICommand.ToString();
                m_logger.LogInfo("Current Directory: = " + Directory.GetCurrentDirectory(), LogCat.PDUSWInstallEngine);
                m_logger.LogInfo("Setting up ProcessStart:  ", LogCat.PDUSWInstallEngine);
                m_logger.LogInfo("   path = " + path, LogCat.PDUSWInstallEngine);
                m_logger.LogInfo("   command = msiexec.exe", LogCat.PDUSWInstallEngine);
                m_logger.LogInfo("   arguments = " + command, LogCat.PDUSWInstallEngine);

                // Reboot counts as success but sets the flag read through IsRebootNeeded, so a
                // phase can succeed and still ask for a restart.
                switch (m_msiExecWrapper.MSIExecAction(path, command, testReturnErrorCodeValue))
                {
                    case MSIReturnStatusType.Success:
                        returnValue = ReturnStatusType.FinishedSuccess;
                        break;
                    case MSIReturnStatusType.Reboot:
                        m_isRebootNeeded = true;
                        returnValue = ReturnStatusType.FinishedSuccess;
                        break;
                    case MSIReturnStatusType.Fail:
                        returnValue = ReturnStatusType.FinishedFailError;
                        break;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Launches command through m_processStart. The result is FinishedFailError only when
        /// waiting and checking are both on and the exit code differs from expectedReturnValue; for
        /// example, expected 0 and got 3. Without waiting, the process is only started and
        /// checkReturn has no effect.
        /// </summary>
        private ReturnStatusType HandleProcessStartAction(string path, string command, string arguments, bool waitForReturn, bool checkReturn, int expectedReturnValue, bool passInstallData)
        {
            ReturnStatusType returnValue = ReturnStatusType.FinishedSuccess;
            // InstallDataArguments is appended directly, with no separator added here.
            if (passInstallData)
            {
                arguments += m_installData.InstallDataArguments;
            }
            m_logger.LogInfo("CreateProcess command: " + command, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("Current Directory: = " + Directory.GetCurrentDirectory(), LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("Setting up ProcessStart:  ", LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("   path = " + path, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("   command = " + command, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("   arguments = " + arguments, LogCat.PDUSWInstallEngine);
            // Setup runs even for a NOP command; only Start is skipped, and the result stays
            // FinishedSuccess.
            m_processStart.Setup(path, command, arguments);
            if (command.ToUpperInvariant().Equals("NOP"))
            {
                m_logger.LogInfo("NOP CreateProcess command received.  No action taken.", LogCat.PDUSWInstallEngine);
            }
            else
            {
                m_logger.LogInfo("Calling processStart.Start()...", LogCat.PDUSWInstallEngine);
                // Exceptions from Start, the wait or reading the exit code are not caught here.
                // They reach the calling phase's handler.
                m_processStart.Start();
                if (waitForReturn)
                {
                    m_processStart.WaitForCompletion();
                    if (checkReturn)
                    {
                        int processReturnValue = m_processStart.GetReturnValue();
                        if (processReturnValue.Equals(expectedReturnValue))
                        {
                            m_logger.LogInfo(command + " returned expected value: " + processReturnValue, LogCat.PDUSWInstallEngine);
                        }
                        else
                        {
                            m_logger.LogError(command + " failed.  return value: " + processReturnValue, LogCat.PDUSWInstallEngine);
                            returnValue = ReturnStatusType.FinishedFailError;
                        }
                    }
                    else
                    {
                        m_logger.LogInfo("Not checking return value.", LogCat.PDUSWInstallEngine);
                    }
                }
                else
                {
                    m_logger.LogInfo("Not waiting for return.", LogCat.PDUSWInstallEngine);
                }
            }
            m_logger.LogInfo("Returning: " + returnValue, LogCat.PDUSWInstallEngine);
            return returnValue;
        }
        /// <summary>
        /// Sets IncludeToolbar: true for a NOP command or exit code 0, false for any other exit
        /// code or for an exception while starting or waiting. The action itself always returns
        /// FinishedSuccess, so the check never fails a phase. Setup and the NOP test sit outside
        /// the try, so an exception there still propagates.
        /// </summary>
        private ReturnStatusType HandleInstallToolbarCheckAction(string path, string command, string arguments)
        {
            m_logger.LogInfo("Setting up HandleInstallToolbarCheck:  ", LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("Current Directory: = " + Directory.GetCurrentDirectory(), LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("   path = " + path, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("   command = " + command, LogCat.PDUSWInstallEngine);
            m_logger.LogInfo("   arguments = " + arguments, LogCat.PDUSWInstallEngine);
            
            m_processStart.Setup(path, command, arguments);
            
            if (command.ToUpperInvariant().Equals("NOP"))
            {
                m_logger.LogInfo("HandleInstallToolbarCheckAction: NOP command received.  No action taken.", LogCat.PDUSWInstallEngine);
                this.IncludeToolbar = true;
            }
            else
            {
                m_logger.LogInfo("HandleInstallToolbarCheckAction: Calling processStart.Start()...", LogCat.PDUSWInstallEngine);
                try
                {
                    m_processStart.Start();
                    // The wait always happens here, since the exit code decides the flag.
                    m_processStart.WaitForCompletion();

                    int returnValue = m_processStart.GetReturnValue();
                    if (returnValue.Equals(0))
                    {
                        m_logger.LogInfo(command + " returned expected value in HandleInstallToolbarCheckAction: " + returnValue, LogCat.PDUSWInstallEngine);
                        m_logger.LogInfo("     Setting IncludeToolbar = true", LogCat.PDUSWInstallEngine);
                        this.IncludeToolbar = true;
                    }
                    else
                    {
                        m_logger.LogInfo(command + " failed.  Return value in HandleInstallToolbarCheckAction: " + returnValue, LogCat.PDUSWInstallEngine);
                        m_logger.LogInfo("     Setting IncludeToolbar = false", LogCat.PDUSWInstallEngine);
                        this.IncludeToolbar = false;
                    }
                }
                catch (Exception ex)
                {
                    m_logger.LogError("Exception caught while launching Toolbar wrapper: " + ex.Message, LogCat.PDUSWInstallEngine);
                    m_logger.LogInfo("This execption will just be logged, and not returned as an error.", LogCat.PDUSWInstallEngine);
                    m_logger.LogInfo("IncludeToolbar set to false.", LogCat.PDUSWInstallEngine);
                    this.IncludeToolbar = false;
                }
            }
           
            m_logger.LogInfo("HandleInstallToolbarCheckAction returning: " + ReturnStatusType.FinishedSuccess, LogCat.PDUSWInstallEngine);
            return ReturnStatusType.FinishedSuccess;
        }
        /// <summary>
        /// Maps a destination to a folder path. An empty string means no usable path, which both
        /// shortcut handlers treat as a skip that still succeeds. Only the two Programs-based cases
        /// catch exceptions.
        /// </summary>
        private string CreateShortcutFolderPath(ShortcutDestinationType shortcutDestination)
        {

            switch (shortcutDestination)
            {
                case ShortcutDestinationType.Startup:
                    {
                        return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    }

                case ShortcutDestinationType.HP:
                    {
                        // The per-product destination needs ProgramGroupTitle to name its folder.
                        // Without it there is no path, and the shortcut is skipped.
                        if (string.IsNullOrEmpty(m_installerConfig.ProductInfo.ProgramGroupTitle))
                        {
                            m_logger.LogWarning("ProductInfo.ProgramGroupTitle null or empty.", LogCat.PDUSWInstallEngine);
                            return string.Empty;
                        }

                        try
                        {
                            // This yields Programs\IXVEVO\<ProgramGroupTitle>, the same folder
                            // that Uninstall tries to remove when it is empty.
                            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "HP"), m_installerConfig.ProductInfo.ProgramGroupTitle);
                        }
                        catch (Exception ex)
                        {
                            m_logger.LogWarning("Exception thrown while creating FolderPath:" + ex, LogCat.PDUSWInstallEngine);
                            return string.Empty;
                        }
                    }

                case ShortcutDestinationType.HPRoot:
                    {
                        // This destination is the fixed-name folder directly under Programs, one
                        // level above the per-product folder built in the case before.
                        try
                        {
                            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "HP");
                        }
                        catch (Exception ex)
                        {
                            m_logger.LogWarning("Exception thrown while creating FolderPath:" + ex, LogCat.PDUSWInstallEngine);
                            return string.Empty;
                        }
                    }

                case ShortcutDestinationType.Desktop: {
                        return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }

                // Any other destination value gives an empty path, so the shortcut handlers skip
                // the action.
                default:
                    {
                        m_logger.LogError("Invalid value in XML for shortcutDestination: " + shortcutDestination, LogCat.PDUSWInstallEngine);
                        return string.Empty;
                    }
            }
        }
        /// <summary>
        /// For the two Programs-based destinations, returns how many folders the path adds below
        /// Programs: 2 for the per-product folder and 1 for the fixed-name folder. Startup, Desktop
        /// and unknown values get 0. Only HandleDeleteShortcutAction uses this.
        /// </summary>
        private int DetermineFolderLevel(ShortcutDestinationType shortcutDestination)
        {
            switch (shortcutDestination)
            {
                case ShortcutDestinationType.Startup:
                case ShortcutDestinationType.Desktop:
                    return 0;

                case ShortcutDestinationType.HP:
                    return 2;

                case ShortcutDestinationType.HPRoot:
                    return 1;

                default:
                    m_logger.LogError("Invalid value in XML for shortcutDestination: " + shortcutDestination, LogCat.PDUSWInstallEngine);
                    m_logger.LogError("Returning 0 for shortcut folder level", LogCat.PDUSWInstallEngine);
                    return 0;
            }

        }
        /// <summary>
        /// Invokes each subscribed handler with the engine name string as sender and the shared
        /// StatusEventData as arguments; with no subscribers nothing happens. Handlers run
        /// synchronously on the calling thread, so a slow handler delays the action, and an
        /// exception from a handler propagates out through ProcessAction.
        /// </summary>
        private void FireStatusEvent(string sender, StatusEventData statusData)
        {
            if (m_statusEvent != null)
            {
                m_statusEvent.Invoke(sender, statusData);
            }
        }
        #endregion
    }
}
