/*
 * Captures the current Revit user, version and document path into static properties that the usage
 * report reads, and decides whether the add-in may run. The licence check tries a local key file,
 * then a trial file, then an Autodesk Store entitlement. It stops at the first one that passes and
 * shows a modal login dialog when all of them fail.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using LanvoRo.LanvoRoConnect;

namespace LanvoRo.LicenseManager
{
    /// <summary>
    /// Service responsible for Identity Management and Session Tracking.
    /// </summary>
    public class AuthService
    {
        private const string AutodeskAppId = "YOUR_AUTODESK_APP_ID";
        public static string DocPath { get; private set; } = string.Empty;
        public static string RvtVersion { get; private set; } = string.Empty;
        public static string UserName { get; private set; } = string.Empty;
        public static string LoginUserId { get; private set; } = string.Empty;

        /// <summary>
        /// Constructor: Initializes the service and captures current Revit session data.
        /// </summary>
        public AuthService(UIApplication uiapp)
        {
            // 1. Safe retrieval of Application data
            Application app = uiapp.Application;
            // The setters are static, so each new instance overwrites these session values for
            // every reader.
            LoginUserId = app.LoginUserId;
            UserName = app.Username;
            RvtVersion = app.VersionNumber;

            // 2. Safe retrieval of Document data
            if (uiapp.ActiveUIDocument?.Document != null)
            {
                DocPath = uiapp.ActiveUIDocument.Document.PathName;
            }
            else
            {
                // When no document is active, the usage report receives this marker text rather
                // than an empty path.
                DocPath = "No Document Open";
            }
        }

        /// <summary>
        /// Facade method to check permissions. 
        /// Returns TRUE only if a valid license or entitlement is active.
        /// </summary>
        public bool CheckLicenseAndLogin()
        {
            // 1. Priority Check: Valid LanvoRo License File
            if (IsLanvoRoLicenseValid())
                return true;

            // 2. Fallback: Valid Trial License File
            if (IsTrialLicenseValid())
                return true;

            // 3. Fallback: Valid Autodesk Entitlement
            if (IsAutodeskEntitlementValid())
                return true;

            // 4. Failure: Show UI to prompt login/register
            ShowLoginDialog();
            return false;
        }

        #region Private Helper Methods

        private bool IsLanvoRoLicenseValid()
        {
            // Item1 of the reader's result is the validity flag, and the out value is not needed
            // here.
            bool isLic = ReadLicHelper.ReadLanvoRoLic(AppConfig.Instance.Paths.AppLicenseFilePath, out _).Item1;
            return isLic;
        }

        private bool IsTrialLicenseValid()
        {
            // The trial file is read by the same reader as the key file, so both files use one
            // format.
            bool isTrial = ReadLicHelper.ReadLanvoRoLic(AppConfig.Instance.Paths.TrialFilePath, out _).Item1;
            return isTrial;
        }

        private bool IsAutodeskEntitlementValid()
        {
            // 1. Check existing local Auth file
            bool licAutoDesk = ReadLicHelper.ReadAutodeskStoreLic(AppConfig.Instance.Paths.AutodeskLicFilePath);

            // A locally recorded Store entitlement still requires an Autodesk sign-in. When the
            // user is signed out, the login dialog is shown and access is refused.
            if (licAutoDesk)
            {
                // Must be logged in to use Autodesk Store license
                if (!Application.IsLoggedIn)
                {
                    ShowLoginDialog();
                    return false;
                }
                return true;
            }

            // 2. Fallback: Remote check
            bool flAutodesk = EntitlementAS.EntitlementAutodeskStore.CheckEntitlementAutodesk(AutodeskAppId, LoginUserId, AppConfig.Instance.Paths.AutodeskLicFilePath);
            // When there is no local record, the Store check is made for the captured LoginUserId
            // and is given the same local file path.
            return flAutodesk;
           
        }

        private void ShowLoginDialog()
        {
            var loginWindow = new LoginDialogue();
            // ShowDialog blocks until the dialog closes, so CheckLicenseAndLogin returns false
            // only after the user dismisses it.
            loginWindow.ShowDialog();
        }

        #endregion
    }
}
