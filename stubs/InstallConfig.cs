// Stand-in for the installer's configuration library (HP.InstallConfig.CSI), which is not here:
// the product and installation settings that the install engines read.
using System.Collections.Generic;

namespace HP.InstallConfig.CSI
{
    public interface IInstallerConfig
    {
        List<int> SupportedLanguages { get; }
        ProductInfo ProductInfo { get; }
        InstallationInfo InstallationInfo { get; }
    }

    public class ProductInfo
    {
        public string ProgramGroupTitle { get; set; }
        public string InstanceID { get; set; }
    }

    public class InstallationInfo
    {
        public string PreloadExeString { get; set; }
        public string UninstallArgsString { get; set; }
        public string Manufacturer { get; set; }
    }

    /// <summary>
    /// The installer's settings, filled in by the caller.
    /// </summary>
    public class InstallerConfig : IInstallerConfig
    {
        public List<int> SupportedLanguages { get; set; }
        public ProductInfo ProductInfo { get; set; } = new ProductInfo();
        public InstallationInfo InstallationInfo { get; set; } = new InstallationInfo();
    }
}
