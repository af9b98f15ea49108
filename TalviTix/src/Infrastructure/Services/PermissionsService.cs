/*
 * Asks the user, through the cross-platform permissions plugin, for location, phone, photo or
 * storage, and camera access, and reports the answer. Each Request method first checks the current
 * status and shows the system prompt only when the status isn't Granted. If the prompt's result
 * dictionary holds the permission, that result replaces the checked status. The answer goes to the
 * caller's callback, which runs before the returned task completes. The Check methods only read a
 * status and never prompt.
 */
using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TalviTix.Infrastructure.Interfaces.Services;
using Xamarin.Forms;

namespace TalviTix.Infrastructure.Services
{
    public class PermissionsService : IPermissionsService
    {
        public async Task RequestLocationPermission(Action<bool> permissionGranted)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                var results =
                    await CrossPermissions.Current.RequestPermissionsAsync(new[]
                        {Permission.Location});
                // Without an entry for Location in the results, the status from the first check is
                // kept and decides the callback below.
                if (results.ContainsKey(Permission.Location))
                    status = results[Permission.Location];
            }

            // Unlike the other Request methods, this one calls back in every case: Granted gives
            // true, and any other status, Unknown included, gives false.
            if (status == PermissionStatus.Granted)
            {
                permissionGranted.Invoke(true);
            }
            else
            {
                permissionGranted.Invoke(false);
            }
        }
        
        public async Task<bool> CheckLocationPermissionStatus()
        {
            await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location);
            // Only this status check decides the result: true for Granted, false for Denied,
            // Disabled, Restricted or Unknown.
            return await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted;
        }

        public async Task RequestCallPermission(Action<bool> permissionGranted)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
            if (status != PermissionStatus.Granted)
            {
                var results =
                    await CrossPermissions.Current.RequestPermissionsAsync(new[]
                        {Permission.Phone});
                if (results.ContainsKey(Permission.Phone))
                    status = results[Permission.Phone];
            }

            // Unknown leads to no callback at all, so a caller waiting on the callback hears
            // nothing in that case; Denied, Restricted and Disabled give false.
            if (status == PermissionStatus.Granted)
            {
                permissionGranted.Invoke(true);
            }
            else if (status != PermissionStatus.Unknown)
            {
                permissionGranted.Invoke(false);
            }
        }

        public async Task RequestStoragePermission(Action<bool> permissionGranted)
        {
            // On iOS the photo library permission is asked for in place of storage, and other
            // platforms ask for Storage. Both branches follow the same check, prompt and callback
            // steps, and Unknown again gives no callback.
            if (Device.RuntimePlatform == "iOS")
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                if (status != PermissionStatus.Granted)
                {
                    var results =
                        await CrossPermissions.Current.RequestPermissionsAsync(new[]
                            {Permission.Photos});
                    if (results.ContainsKey(Permission.Photos))
                        status = results[Permission.Photos];
                }

                if (status == PermissionStatus.Granted)
                {
                    permissionGranted.Invoke(true);
                }
                else if (status != PermissionStatus.Unknown)
                {
                    permissionGranted.Invoke(false);
                }
            }
            else
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    var results =
                        await CrossPermissions.Current.RequestPermissionsAsync(new[]
                            {Permission.Storage});
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }

                if (status == PermissionStatus.Granted)
                {
                    permissionGranted.Invoke(true);
                }
                else if (status != PermissionStatus.Unknown)
                {
                    permissionGranted.Invoke(false);
                }
            }
        }

        public async Task<bool> CheckStoragePermissionsStatus()
        {
            // Checks Storage on every platform, even on iOS, where RequestStoragePermission asks
            // for Photos instead.
            return await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) == PermissionStatus.Granted;
        }

        public async Task RequestCameraPermission(Action<bool> permissionGranted)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                var results =
                    await CrossPermissions.Current.RequestPermissionsAsync(new[]
                        {Permission.Camera});
                if (results.ContainsKey(Permission.Camera))
                    status = results[Permission.Camera];
            }

            if (status == PermissionStatus.Granted)
            {
                permissionGranted.Invoke(true);
            }
            else if (status != PermissionStatus.Unknown)
            {
                permissionGranted.Invoke(false);
            }
        }

        public async Task<bool> CheckCameraPermissionsStatus()
        {
            // Reads the camera status without prompting and returns true only for Granted.
            return await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) == PermissionStatus.Granted;
        }

        public void OpenAppSettings()
        {
            // Opens this app's page in the system settings and reports nothing back about what the
            // user changes there.
            CrossPermissions.Current.OpenAppSettings();
        }
    }
}
