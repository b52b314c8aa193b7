using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Common.Core.Helpers
{
    public static class PermissionsHelper
    {
        /// <summary>
        /// True when the permission is granted, asking the user for it first when it is not yet.
        /// </summary>
        public static async Task<bool> CheckAndSetPermission(Permission permission)
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted)
                return true;

            var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
            return results.TryGetValue(permission, out var status) && status == PermissionStatus.Granted;
        }
    }
}
