/*
 * Copies the signed-in Autodesk user's name and ID from AutoCAD system variables into static
 * fields on each construction, so the last instance created sets them; Execute returns the local
 * licence check's result.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using LanvoRo.LemonSqueezy;

namespace LanvoRo
{
    public class AuthServiceLs
    {
        public const string AutodeskAppId = "YOUR_AUTODESK_APP_ID";

        public static string UserName;

        public static string LoginUserId;

        public AuthServiceLs()
        {
            UserName = Application.GetSystemVariable("ONLINEUSERNAME") as string;
            LoginUserId = Application.GetSystemVariable("ONLINEUSERID") as string;
        }

        public bool Execute()
        {
            return CheckLocalLicense.CheckLicenseAndLogin();
        }
    }
}
