using System;
using System.IO;
using GalnoRix;
using IOException = System.IO.IOException;

namespace MITEMEX.Taxprep
{    
    public class TaxprepInstallation
    {
        #region Constructors

        public TaxprepInstallation(Guid productID, string nameSpace)
        {
            ProductID = productID;
            NameSpace = nameSpace;
            UnlockCode = ResolveUnlockCode().ToLowerInvariant();

            if (nameSpace != null)
            {
                var namespaceParts = nameSpace.Split('_');
                if (namespaceParts.Length == 3) {
                    var productName = namespaceParts[1];
                    if (namespaceParts[1] == "taxprep" || namespaceParts[1] == "gemini") {
                        if (namespaceParts[1] == "gemini") {
                            productName = "taxprep";
                        }

                        int productYear;
                        if (namespaceParts[0] == "t1") {
                            productYear = int.Parse(namespaceParts[2], LocalizationHelper.GetCurrentCulture());
                            ProductName = productName + " " + namespaceParts[0] + " " + productYear.ToString(LocalizationHelper.GetCurrentCulture());
                        }
                        else if (namespaceParts[0] == "t2") {
                            var componentVersion = namespaceParts[2].Split('-');
                            if (componentVersion.Length == 2) {
                                if(componentVersion[1]=="1")
                                    productYear = int.Parse(componentVersion[0], LocalizationHelper.GetCurrentCulture());
                                else
                                    productYear = int.Parse(componentVersion[0], LocalizationHelper.GetCurrentCulture()) - 1;
                                
                                ProductName = productName + " " + namespaceParts[0] + " " + productYear.ToString(LocalizationHelper.GetCurrentCulture());
                            }
                        }
                    }
                }
            }
        }

        #endregion Constructors

        #region Properties

        public Guid ProductID { get; }

        public string ProductIDToString(bool toUpper = false) {
            var productId = ProductID.ToString("B", LocalizationHelper.GetCurrentCulture());
            if (toUpper)
                productId = productId.ToUpper(LocalizationHelper.GetCurrentCulture());
            
            return productId;
        }

        public string NameSpace { get; }

        public string ProductName { get; }

        public bool IsInstalled { get; set; }

        #endregion Properties

        public string UnlockCode { get; protected set; }

        #region Methods

        private string ResolveUnlockCode() {
            var defaultUnlockCode = string.Empty;
            var productCode = ProductIDToString(true);
            var productInstallation = new ProductInstallation(productCode);
            if (!productInstallation.IsInstalled) return defaultUnlockCode;

            // Check for System.Installer.dat
            var installLocation = productInstallation.InstallLocation;
            const string securityFile = "System.Installer.dat";
            var securityPath = Path.Combine(installLocation, securityFile);
            if (!File.Exists(securityPath))
            {
                // For dev/qc products
                if (Directory.Exists(productInstallation.InstallSource)) {
                    try {
                        string[] dirs = Directory.GetFiles(productInstallation.InstallSource, securityFile, SearchOption.AllDirectories);
                        if (dirs.Length > 0)
                            securityPath = Path.Combine(Path.GetDirectoryName(dirs[0]), securityFile);
                    } catch (IOException) {
                        return string.Empty;
                    }
                }
            }

            if (!File.Exists(securityPath)) return defaultUnlockCode;

            //Read the file and retrieve the Unlock Code
            try {
                var security = new TCCHSystemSecurity {
                    ObjectName = securityFile
                };
                ICCHOrganizedSecurity filedef = security;
                filedef.Initialize(securityPath);
                filedef.Load();

                var unlockCode = string.Empty;
                if (filedef.GetData("Application", "UnlockKey", ref unlockCode)) {
                    NLog.LogManager.GetCurrentClassLogger().Log(NLog.LogLevel.Trace,
                        "Product '{0}' found with unlock Code '{1}'", NameSpace, unlockCode);
                    return unlockCode.ToLower(LocalizationHelper.GetCurrentCulture());
                }
            }
            catch (FileLoadException) { }
            catch (FileNotFoundException) { }

            return defaultUnlockCode;
        }

        #endregion
        } //end TaxprepInstallation
}
