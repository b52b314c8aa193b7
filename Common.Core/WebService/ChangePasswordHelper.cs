using System.Threading.Tasks;
using Common.Core.Helpers;

namespace Common.Core.WebService
{
    public static class ChangePasswordHelper
    {
        /// <summary>
        /// Changes the signed-in user's password; null when the server cannot be asked. After a
        /// change, a remembered account keeps the new password.
        /// </summary>
        public static async Task<ChangePasswordInfo> ChangePasssword(string oldPassword, string newPassword, bool rememberMe)
        {
            var info = await WebServiceHelper.Execute<ChangePasswordInfo>("CHANGEPASSWORD", new { OLDPASSWORD = oldPassword, NEWPASSWORD = newPassword });

            if (info != null && info.Success && rememberMe)
            {
                Settings.Utility.SaveAccount(new Settings.Account { Login = Settings.UserLogin, Password = newPassword, ServerUrl = Settings.Url });
            }
            return info;
        }
    }
}
