using Android.Host;
using ItmsApi;
using ITMSmobileApp.Droid;
using ITMSmobileApp.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ITMSmobileApp.Tests
{
    /// <summary>
    /// A phone for one test: the API replacement on a free loopback port, fresh app storage, and
    /// the app launched from MainActivity on the headless host.
    /// </summary>
    public abstract class Phone : IAsyncLifetime
    {
        protected ItmsApiServer Api { get; private set; }
        protected Screen Screen { get; private set; }
        readonly string _data = Path.Combine(Path.GetTempPath(), "itms-test-" + Guid.NewGuid().ToString("N"));

        public async Task InitializeAsync()
        {
            Api = await ItmsApiServer.StartAsync("http://127.0.0.1:0");
            ApiPath.PathURL = Api.Url;
            Environment.SetEnvironmentVariable("ITMS_DATA", _data);
            Screen = Screen.Launch(typeof(MainActivity).Assembly);
        }

        public async Task DisposeAsync()
        {
            Screen.Quit();
            await Api.DisposeAsync();
            Directory.Delete(_data, true);
        }

        /// <summary>Ends the app and starts it again on the same storage, as a user reopening it.</summary>
        protected string Restart()
        {
            Screen.Quit();
            Screen = Screen.Launch(typeof(MainActivity).Assembly);
            return Screen.Do("show");
        }

        protected string Do(params string[] commands)
        {
            string shown = null;
            foreach (var command in commands)
                shown = Screen.Do(command);
            return shown;
        }

        protected string Login(string id = "kim01", string password = "pass1234") =>
            Do("type LoginID " + id, "type LoginPass " + password, "tap LOGIN");
    }
}
