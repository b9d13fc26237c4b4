/*
 * Reads this app's package info from Android's PackageManager and returns its version name and
 * version code as strings; the assembly attribute registers it with Xamarin.Forms
 * DependencyService so shared code can reach it through IAppVersionAndBuild.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using ITMSmobileApp.Models;

[assembly: Xamarin.Forms.Dependency(typeof(ITMSmobileApp.Droid.VersionAndBuild_Android))]

namespace ITMSmobileApp.Droid
{
    public class VersionAndBuild_Android : IAppVersionAndBuild
    {
        PackageInfo _appInfo;
        public VersionAndBuild_Android()
        {
            var context = Application.Context;
            // Flags 0 asks for basic package details only, and the result is stored so later calls
            // reuse it without querying the PackageManager again.
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            // VersionCode is an integer, so it is converted to text to match the interface's
            // string return type.
            return _appInfo.VersionCode.ToString();
        }
    }
}
