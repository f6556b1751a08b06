using IXRIREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(VersionService))]
namespace IXRIREX.Droid
{
    /// <summary>The app's version, as its package gives it (the updates the backend lists are by this version).</summary>
    public class VersionService : IVersionService
    {
        public string GetCurrentVersion()
        {
            var context = global::Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
