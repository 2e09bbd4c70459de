// Stand-in for the installer's common types library (HP.CommonTypes.CSI), which is not here:
// the status values and the status event data that the install engines report.
using System;

namespace HP.CommonTypes.CSI
{
    public enum ReturnStatusType { Started, InProgress, FinishedSuccess, FinishedWarning, FinishedFailError }

    public enum StatusEventType { Progress, Processing, Finalizing, CleaningUp, Uninstall }

    public enum MSIReturnStatusType { Success, Reboot, Fail }

    public enum DeviceConnectionType { }

    /// <summary>
    /// What an engine reports to its StatusEvent handlers about one step of a phase.
    /// </summary>
    public class StatusEventData : EventArgs
    {
        public StatusEventData(StatusEventType eventType, string text, ReturnStatusType currentStatus, bool isError, string engineName, string pduName, int percentComplete, int currentStep, int totalSteps)
        {
            EventType = eventType;
            Text = text;
            CurrentStatus = currentStatus;
            IsError = isError;
            EngineName = engineName;
            PDUName = pduName;
            PercentComplete = percentComplete;
            CurrentStep = currentStep;
            TotalSteps = totalSteps;
        }

        public StatusEventType EventType { get; }
        public string Text { get; set; }
        public ReturnStatusType CurrentStatus { get; set; }
        public bool IsError { get; }
        public string EngineName { get; }
        public string PDUName { get; }
        public int PercentComplete { get; }
        public int CurrentStep { get; set; }
        public int TotalSteps { get; }
    }

    public class Installer_NetworkPrinterPort
    {
        public string PortName { get; set; }
    }

    public class Installer_NetworkPrinter
    {
    }
}
