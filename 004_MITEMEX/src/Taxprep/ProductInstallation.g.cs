using System;

namespace MITEMEX.Taxprep {
    public class ProductInstallation {
        #region Properties
        public string ProductCode { get; set; }

        public bool IsInstalled { get; set; }

        public string InstallLocation { get; set; }

        public string InstallSource { get; set; }

        public Version ProductVersion { get; set; }
        #endregion Properties

        public ProductInstallation(string productCode) {
            ProductCode = productCode;
            var isslPath = productCode?.Trim('{', '}');
            Microsoft.Win32.RegistryKey rk;
            if ((rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                         "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + isslPath + "_is1")) != null) {
                InstallLocation = rk.GetValue("InstallLocation", "").ToString();
                try {
                    ProductVersion = new Version(rk.GetValue("DisplayVersion", "").ToString());
                }
                catch {
                    NLog.LogManager.GetCurrentClassLogger().Log(NLog.LogLevel.Trace, "Product '{0}' found with invalid version '{1}'", productCode, rk.GetValue("DisplayVersion", "").ToString());
                    ProductVersion = new Version("0.0.0.0");
                }

                InstallSource = rk.GetValue("Inno Setup: App Path", "")
                    .ToString() + System.IO.Path.DirectorySeparatorChar;
                IsInstalled = true;
                rk.Close();
            } else if ((rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                           "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + isslPath + "_is1")) != null) {
                InstallLocation = rk.GetValue("InstallLocation", "").ToString();
                try {
                    ProductVersion = new Version(rk.GetValue("DisplayVersion", "").ToString());
                }
                catch {
                    NLog.LogManager.GetCurrentClassLogger().Log(NLog.LogLevel.Trace, "Product '{0}' found with invalid version '{1}'", productCode, rk.GetValue("DisplayVersion", "").ToString());
                    ProductVersion = new Version("0.0.0.0");
                }

                InstallSource = rk.GetValue("Inno Setup: App Path", "")
                    .ToString() + System.IO.Path.DirectorySeparatorChar;
                IsInstalled = true;
                rk.Close();
            } else if ((rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                           "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + ProductCode)) != null) {
                InstallLocation = rk.GetValue("InstallLocation", "").ToString();
                InstallSource = rk.GetValue("InstallSource", "").ToString();
                try {
                    ProductVersion = new Version(rk.GetValue("DisplayVersion", "").ToString());
                }
                catch {
                    NLog.LogManager.GetCurrentClassLogger().Log(NLog.LogLevel.Trace, "Product '{0}' found with invalid version '{1}'", productCode, rk.GetValue("DisplayVersion", "").ToString());
                    ProductVersion = new Version("0.0.0.0");
                }

                IsInstalled = true;
                rk.Close();
            } else {
                NLog.LogManager.GetCurrentClassLogger().Log(NLog.LogLevel.Trace, "Key not found: " + isslPath);
                IsInstalled = false;
            }
        }
    }
}
