// Stand-in for Plugin.Permissions: the phone's permission prompt. Nothing is granted until it is
// asked for; the user then allows it, unless TALVITIX_DENY_PERMISSIONS is set.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    /// <summary>
    /// Nothing is read from the device: until RequestPermissionsAsync has asked for a permission,
    /// CheckPermissionStatusAsync answers Unknown for it.
    /// </summary>
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            // No prompt is shown, unlike Plugin.Permissions, which asks the system. Each asked
            // permission gets Granted when TALVITIX_DENY_PERMISSIONS is unset, and Denied when it
            // is set to any value.
            var answer = Environment.GetEnvironmentVariable("TALVITIX_DENY_PERMISSIONS") == null ? PermissionStatus.Granted : PermissionStatus.Denied;
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                results[permission] = statuses[permission] = answer;
            return Task.FromResult(results);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        public bool OpenAppSettings() => false;
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage, Speech }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}
