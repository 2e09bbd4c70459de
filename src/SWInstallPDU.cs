using System.Windows.Forms;
using IXVEVO.SC.Common.ScExceptions;
using IXVEVO.SC.Common.ScWizardCommon;
using IXVEVO.OCA.Common;
using IXVEVO.PDUObjects;
using IXVEVO.ScCommon.WinForms;
using IXVEVO.ScCommon;

namespace IXVEVO.PDUObjects.CSI
{
    /// <summary>
    /// Adds no members, so install handling comes entirely from InstallablePDU.
    /// </summary>
    public class SWInstallPDU : InstallablePDU
    {
        /// <summary>
        /// Empty constructor; any setup runs in the base class constructor.
        /// </summary>
        public SWInstallPDU() 
        {
           
        }
    }
}
