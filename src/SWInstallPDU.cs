/*
 * Declares an InstallablePDU subclass whose only member is an empty public constructor.
 */
namespace IXVEVO.PDUObjects.CSI
{
    public class SWInstallPDU : InstallablePDU
    {
        public SWInstallPDU() 
        {
           
        }
    }
}
