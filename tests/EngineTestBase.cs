using System;
using System.Collections.Generic;
using System.IO;
using HP.CommonTools.CSI;
using HP.CommonTypes.CSI;
using HP.InstallConfig.CSI;

namespace IXVEVO.PDUObjects.CSI.Tests
{
    /// <summary>
    /// Joins SWInstallPDUEngine with the stand-ins of stubs/ as the example does, in a temp
    /// folder of its own.
    /// </summary>
    public abstract class EngineTestBase : IDisposable
    {
        protected readonly string m_dir = Directory.CreateTempSubdirectory("pdu-test-").FullName;
        protected readonly StringWriter m_log = new StringWriter();
        protected readonly InstallerConfig m_config = new InstallerConfig { SupportedLanguages = new List<int> { 1031 } };
        protected readonly ARPManager m_arpManager = new ARPManager();
        protected readonly InstallData m_installData = new InstallData();
        protected readonly UserErrors m_userErrors = new UserErrors();
        protected readonly SWInstallPDUEngine m_engine;

        protected EngineTestBase()
        {
            m_config.ProductInfo.ProgramGroupTitle = "Suite";
            m_config.ProductInfo.InstanceID = "ID1";
            m_config.InstallationInfo.PreloadExeString = "setup.exe";
            m_config.InstallationInfo.UninstallArgsString = "/uninstall";
            StringLookup strings = new StringLookup(new Dictionary<string, string> { { "strName", "Name" }, { "strHover", "Hover" } });
            m_engine = new SWInstallPDUEngine(new Logger(m_log), new ProcessStart(), new FileManipulator(), m_arpManager, m_config, null, new Shortcut(), strings, new MSIExecWrapper(), m_installData, new LocalizationInfo(), m_userErrors);
        }

        /// <summary>
        /// Gives the engine one selected PDU, with this test's folder as its data path.
        /// </summary>
        protected SWInstallPDU AddPdu(bool isCritical = true, bool isSelected = true)
        {
            SWInstallPDU pdu = new SWInstallPDU { PDUName = "PDU" + m_engine.PDUList?.Count, PDUDataPath = m_dir + Path.DirectorySeparatorChar, IsCritical = isCritical, IsSelected = isSelected };
            m_engine.PDUList = m_engine.PDUList ?? new List<InstallablePDU>();
            m_engine.PDUList.Add(pdu);
            return pdu;
        }

        /// <summary>
        /// Runs the actions as the install actions of the engine's only PDU.
        /// </summary>
        protected ReturnStatusType Install(params PDUEngineActionItem[] actions)
        {
            m_engine.PDUList = null;
            AddPdu().InstallActions.AddRange(actions);
            return m_engine.Install(m_engine.PrinterPort, true);
        }

        protected static PDUEngineActionItem Test(string status)
        {
            return new PDUEngineActionItem { ActionType = PDUEngineActionType.Test, TestCommand = status };
        }

        /// <summary>
        /// Makes the file in this test's folder and an action that copies it into its out folder.
        /// </summary>
        protected PDUEngineActionItem CopyAction(string name)
        {
            return new PDUEngineActionItem { ActionType = PDUEngineActionType.CopyFiles, CopyFilesSourceFile = MakeFile(name), CopyFilesToFile = Path.Combine(m_dir, "out", name) };
        }

        protected bool IsCopied(string name)
        {
            return File.Exists(Path.Combine(m_dir, "out", name));
        }

        protected string MakeFile(string name)
        {
            string path = Path.Combine(m_dir, name);
            File.WriteAllText(path, name);
            return path;
        }

        public virtual void Dispose()
        {
            Directory.Delete(m_dir, true);
        }
    }
}
