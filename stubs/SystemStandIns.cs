// Plain stand-ins, in the installer's common tools library (HP.CommonTools.CSI), for what this
// system lacks: the Add/Remove Programs registry (ARPManager keeps its entries in memory), shell
// links (Shortcut writes a small text file) and Windows Installer (MSIExecWrapper runs nothing and
// maps the configured test code as msiexec's exit codes map).
using System;
using System.Collections.Generic;
using System.IO;
using HP.CommonTypes.CSI;

namespace HP.CommonTools.CSI
{
    public interface IARPManager
    {
        ReturnStatusType CreateARP(string key, string displayName, string uninstallString, string publisher);
        ReturnStatusType DeleteARP(string key);
    }

    public record ARPEntry(string DisplayName, string UninstallString, string Publisher);

    /// <summary>
    /// Keeps the Add/Remove Programs entries in memory, by key.
    /// </summary>
    public class ARPManager : IARPManager
    {
        public Dictionary<string, ARPEntry> Entries { get; } = new Dictionary<string, ARPEntry>();

        public ReturnStatusType CreateARP(string key, string displayName, string uninstallString, string publisher)
        {
            Entries[key] = new ARPEntry(displayName, uninstallString, publisher);
            return ReturnStatusType.FinishedSuccess;
        }

        public ReturnStatusType DeleteARP(string key)
        {
            return Entries.Remove(key) ? ReturnStatusType.FinishedSuccess : ReturnStatusType.FinishedWarning;
        }
    }

    public interface IShortcut
    {
        bool CreateShortcut(string folderPath, string linkName, string target, string arguments, string description);
        bool DeleteShortcut(string folderPath, string linkName, int folderLevel);
    }

    /// <summary>
    /// Writes a shortcut as a file holding its target, arguments and description.
    /// </summary>
    public class Shortcut : IShortcut
    {
        readonly FileManipulator m_fileManipulator = new FileManipulator();

        public bool CreateShortcut(string folderPath, string linkName, string target, string arguments, string description)
        {
            try
            {
                Directory.CreateDirectory(folderPath);
                File.WriteAllLines(Path.Combine(folderPath, linkName), new string[] { target, arguments, description });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the shortcut, then its folder and the folder's parents, up to folderLevel
        /// folders, each only while it is empty.
        /// </summary>
        public bool DeleteShortcut(string folderPath, string linkName, int folderLevel)
        {
            if (!m_fileManipulator.DeleteFile(Path.Combine(folderPath, linkName)))
            {
                return false;
            }
            string folder = folderPath;
            for (int level = 0; level < folderLevel && m_fileManipulator.DeleteDirIfEmpty(folder); level++)
            {
                folder = Path.GetDirectoryName(folder);
            }
            return true;
        }
    }

    public interface IMSIExecWrapper
    {
        MSIReturnStatusType MSIExecAction(string path, string command, int testReturnErrorCodeValue);
    }

    /// <summary>
    /// Runs nothing: gives the status that msiexec's exit code testReturnErrorCodeValue means.
    /// </summary>
    public class MSIExecWrapper : IMSIExecWrapper
    {
        public MSIReturnStatusType MSIExecAction(string path, string command, int testReturnErrorCodeValue)
        {
            switch (testReturnErrorCodeValue)
            {
                case 0:
                    return MSIReturnStatusType.Success;
                case 3010:
                case 1641:
                    return MSIReturnStatusType.Reboot;
                default:
                    return MSIReturnStatusType.Fail;
            }
        }
    }
}
