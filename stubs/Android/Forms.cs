// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), headless: Forms.Init
// sets the platform services on a main looper thread, keeps Application.Properties in a file (the
// phone's storage, folder from ITMS_DATA), and LoadApplication follows the app's pages for the
// host's Screen instead of drawing them.
using Android.Content;
using Android.OS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static MainLooper Looper { get; set; }

        /// <summary>
        /// Both arguments are ignored here, whereas the Android Forms.Init keeps the activity as
        /// the context for its platform services.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(Looper);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
        }
    }

    /// <summary>
    /// The main thread: runs posted work in order and counts it, together with the async void
    /// operations started on it, so the host can tell when the app is idle.
    /// </summary>
    sealed class MainLooper : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread _thread;
        int _pending;

        public MainLooper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public bool IsIdle => Volatile.Read(ref _pending) == 0;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("main thread: " + e);
                }
                finally
                {
                    OperationCompleted();
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            OperationStarted();
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            var done = new TaskCompletionSource<bool>();
            Post(_ =>
            {
                try { d(state); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            done.Task.GetAwaiter().GetResult();
        }

        public override void OperationStarted() => Interlocked.Increment(ref _pending);

        public override void OperationCompleted() => Interlocked.Decrement(ref _pending);

        public void Quit() => _queue.CompleteAdding();
    }

    class AndroidPlatformServices : IPlatformServices
    {
        readonly MainLooper _looper;

        public AndroidPlatformServices(MainLooper looper)
        {
            _looper = looper;
        }

        public bool IsInvokeRequired => !_looper.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Android's platform services report the phone's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _looper.Post(_ => action(), null);

        public Ticker CreateTicker() => new LooperTicker(_looper);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: case NamedSize.Header: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, while the Android platform resolves its named
        /// system colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var client = new HttpClient();
            return await client.GetStreamAsync(uri);
        }

        /// <summary>
        /// Throws here, where the Android platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the headless host");

        /// <summary>
        /// Only prints the address; Android would start an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _looper.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => _looper.Quit();

        /// <summary>
        /// Every view measures as zero size here, while Android measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    class LooperTicker : Ticker
    {
        readonly MainLooper _looper;
        Timer _timer;

        public LooperTicker(MainLooper looper)
        {
            _looper = looper;
        }

        protected override void EnableTimer() => _timer = new Timer(_ => _looper.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties in a JSON file under ITMS_DATA (the app's storage on the phone).</summary>
    class PropertiesFile : IDeserializer
    {
        static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("ITMS_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Path.GetTempPath(), "itms-data");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "properties.json");
            }
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)))
                    properties[pair.Key] = pair.Value;
            }
            return Task.FromResult(properties);
        }

        /// <summary>
        /// Each value is saved as its ToString text and read back as a string, so a number or bool
        /// kept in Application.Properties returns as a string. Xamarin.Forms keeps such values'
        /// types.
        /// </summary>
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value?.ToString())));
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Follows Application.MainPage and the shell's state as the Android platform does: pages are
    /// platform-enabled, the shown shell content is created, Appearing/Disappearing are sent, and
    /// alerts are kept for the screen (a one-button alert closes at once).
    /// </summary>
    sealed class Platform
    {
        readonly Application _app;
        Page _main;
        Page _shown;

        public Platform(Application application)
        {
            _app = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            _app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show();
            };
            Show();
        }

        public Application App => _app;

        public List<string> Messages { get; } = new List<string>();

        public AlertArguments OpenAlert { get; private set; }

        public Page CurrentPage => _shown;

        void OnAlert(Page sender, AlertArguments args)
        {
            if (args.Accept == null)
            {
                Messages.Add($"[{args.Title}] {args.Message} ({args.Cancel})");
                args.SetResult(false);
            }
            else
            {
                Messages.Add($"[{args.Title}] {args.Message} ({args.Accept}: yes / {args.Cancel}: no)");
                OpenAlert = args;
            }
        }

        public void Answer(bool accept)
        {
            var alert = OpenAlert;
            OpenAlert = null;
            alert?.SetResult(accept);
        }

        public void Detach() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);

        /// <summary>Brings the screen up to the app's state; true when another page is now shown.</summary>
        public bool Show()
        {
            var main = _app.MainPage;
            if (main != _main)
            {
                _main?.SendDisappearing();
                _main = main;
                if (main is Shell newShell)
                    newShell.Navigated += (sender, e) => Show();
                main?.SendAppearing();
            }

            var page = main;
            if (main is Shell shell)
            {
                (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
                Enable(shell);
                page = shell.CurrentPage;
            }
            if (page != null)
                page.IsPlatformEnabled = true;
            if (page == _shown)
                return false;

            _shown?.SendDisappearing();
            _shown = page;
            page?.SendAppearing();
            return true;
        }

        static void Enable(Element element)
        {
            if (element is Page page)
                page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Enable(child);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        internal Platform Platform { get; private set; }

        public void LoadApplication(Application application)
        {
            Platform = new Platform(application);
        }
    }
}
