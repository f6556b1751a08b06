// Stand-in for Plugin.Permissions: every permission is granted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission
	{
		Camera,
		Microphone,
		Photos
	}

	public enum PermissionStatus
	{
		Granted
	}
}

namespace Plugin.Permissions
{
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		/// <summary>
		/// Every check reports Granted and no rationale is asked for in this stub, without asking
		/// the device, unlike Plugin.Permissions.
		/// </summary>
		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

		public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
			=> Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));

		// The activity hands on Android's answer (an array of Android.Content.PM.Permission); nothing waits on it here.
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
		{
		}
	}

	public static class CrossPermissions
	{
		public static PermissionsImplementation Current => PermissionsImplementation.Current;
	}
}
