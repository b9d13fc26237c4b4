// Stand-in for Android's API (Mono.Android), headless: only the members the Android head calls.
// The package's identity and version come from the AndroidManifest.xml copied beside the app.
using Android.Content.PM;
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Content.Context
    {
        public static Content.Context Context { get; internal set; }
    }

    public class Activity : Content.Context
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        internal void Create(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.Content
{
    public class Context
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public string PackageName => (string)Manifest.Attribute("package");

        public PackageManager PackageManager { get; } = new PackageManager();

        internal static string AndroidAttribute(XElement element, string name) => (string)element.Attribute(android + name);
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Has no members here, unlike Android's PackageInfoFlags, which defines flags such as
    /// Activities.
    /// </summary>
    public enum PackageInfoFlags
    {
    }

    public class PackageManager
    {
        /// <summary>
        /// Flags are ignored here. An unknown package name throws InvalidOperationException, where
        /// Android's PackageManager throws PackageManager.NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Context.Manifest;
            if ((string)manifest.Attribute("package") != packageName)
                throw new InvalidOperationException("package not installed: " + packageName);

            return new PackageInfo
            {
                VersionName = Context.AndroidAttribute(manifest, "versionName"),
                VersionCode = int.Parse(Context.AndroidAttribute(manifest, "versionCode"))
            };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Rewrites library resource ids at start; a headless host has no library resources, so nothing moves.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}
