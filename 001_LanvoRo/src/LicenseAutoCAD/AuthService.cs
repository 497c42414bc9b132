/*
 * Decides whether the AutoCAD add-in may run by trying license sources in a fixed order: the
 * add-in's own license file, then a trial file, then a stored Autodesk store license, and only
 * then a live entitlement query for the signed-in AutoCAD user. The first source that passes ends
 * the check. If every source fails, a login dialog is shown and false is returned. All file paths
 * come from AppConfig.Instance.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;

using LanvoRo.LicenseManager;
using LanvoRo.LicenseManager.EntitlementAS;

namespace LanvoRo.LicenseAutoCAD
{
    public class AuthService
    {
        
        public static string UserName => Application.GetSystemVariable("ONLINEUSERNAME") as string;
        /// <summary>
        /// The `as string` cast yields null when the variable is not a string; this value is sent
        /// as the user id in the entitlement query.
        /// </summary>
        public static string LoginUserId => Application.GetSystemVariable("ONLINEUSERID") as string;
        private const string AutodeskAppId = "<AUTODESK_APP_ID>";


        public bool CheckLicenseAndLogin()
        {
            
                // The network query is reached only after both local license files fail.
                if (IsLanvoRoLicenseValid()) return true;
                else if (IsTrialLicenseValid()) return true;
                else if (IsAutodeskEntitlementValid()) return true;
                else
                {
                    ShowLoginDialog();
                    // False is returned once the modal dialog closes, because the dialog's result
                    // is not read.
                    return false;
                }
           
        }
        private bool IsLanvoRoLicenseValid()
        {
            // Only Item1 of the returned tuple is used, and the out message is discarded.
            bool validity = ReadLicHelper.ReadLanvoRoLic(AppConfig.Instance.Paths.AppLicenseFilePath, out string _).Item1;
            return validity;
        }
        private bool IsTrialLicenseValid()
        {
            bool validity = ReadLicHelper.ReadLanvoRoLic(AppConfig.Instance.Paths.TrialFilePath, out string _).Item1;
            return validity;
        }
        private bool IsAutodeskEntitlementValid()
        {
            bool validity = ReadLicHelper.ReadAutodeskStoreLic(AppConfig.Instance.Paths.AutodeskLicFilePath);
            if (validity)
                return true;

            else
            {
                // On a valid reply this call writes the encrypted reply to the same path that was
                // read just above.
                bool entitlement = EntitlementAutodeskStore.CheckEntitlementAutodesk(AutodeskAppId, LoginUserId,AppConfig.Instance.Paths.AutodeskLicFilePath);
                return entitlement;
            }
        }

        private void ShowLoginDialog()
        {
            var login = new LoginDialogue();
            login.ShowDialog();
        }
    }
}
