// The headless host's screen (stands in for the phone's display and touch): launches the app's
// MainLauncher activity as Android would, then prints the shown page as text and takes typed taps.
using Android.App;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;

namespace Android.Host
{
    public sealed class Screen
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

        readonly MainLooper _looper;
        readonly Xamarin.Forms.Platform.Android.Platform _platform;

        Screen(MainLooper looper, Xamarin.Forms.Platform.Android.Platform platform)
        {
            _looper = looper;
            _platform = platform;
        }

        public bool Closed { get; private set; }

        /// <summary>Starts the assembly's [Activity(MainLauncher = true)] and waits until the app is idle.</summary>
        public static Screen Launch(Assembly app)
        {
            // Single throws when no type or more than one carries MainLauncher = true, while an
            // Android manifest may list several launcher activities.
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var looper = new MainLooper();
            Forms.Looper = looper;
            Android.App.Application.Context = new Android.App.Application();

            var activity = (FormsAppCompatActivity)Activator.CreateInstance(type);
            // The bundle is always null, as on a first start, so saved state is never restored.
            looper.Send(_ => activity.Create(null), null);

            var screen = new Screen(looper, activity.Platform);
            screen.Settle();
            return screen;
        }

        /// <summary>Reads commands until quit or the end of input, printing the screen after each.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.Write(Do("show"));
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                output.Write(Do(line));
            }
            Quit();
        }

        public void Quit()
        {
            _platform.Detach();
            _looper.Quit();
            Closed = true;
        }

        /// <summary>Runs one command, waits for the app to be idle and returns what the screen shows.</summary>
        public string Do(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0] : "show";
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            string said = OnMain(() => Execute(verb, rest));
            if (Closed)
                return said + Environment.NewLine;
            Settle();
            return OnMain(() =>
            {
                var text = new StringBuilder();
                foreach (var message in _platform.Messages)
                    text.AppendLine(message);
                _platform.Messages.Clear();
                if (said != null)
                    text.AppendLine(said);
                text.Append(verb == "menu" && rest == "" ? RenderMenu() : Render());
                if (_platform.OpenAlert != null)
                    text.AppendLine("(answer yes or no)");
                return text.ToString();
            });
        }

        const string Commands = "commands: show, menu [TITLE], type NAME TEXT, tap TEXT [ROW], pick NAME INDEX, toggle NAME, check TEXT, back, refresh, scan CODE, yes, no, quit";

        string Execute(string verb, string rest)
        {
            var args = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var page = _platform.CurrentPage;
            if (rest == "" && new[] { "type", "tap", "pick", "toggle", "check", "scan" }.Contains(verb))
                return Commands;
            switch (verb)
            {
                case "show":
                    return null;
                case "menu":
                    return rest == "" ? null : SelectMenu(rest);
                case "type":
                    var field = Find<InputView>(page, -1, v => Named(v, args[0]) || Placeholder(v).StartsWith(args[0]));
                    if (field == null) return "no field: " + args[0];
                    Type(field, args.Length > 1 ? args[1] : "");
                    return null;
                case "tap":
                    return Tap(page, rest);
                case "pick":
                    var picker = Find<Picker>(page, -1, p => Named(p, args[0]) || p.Title == args[0]);
                    if (picker == null) return "no picker: " + args[0];
                    if (args.Length < 2 || !int.TryParse(args[1], out var index)) return "no index: " + rest;
                    picker.SelectedIndex = index;
                    return null;
                case "toggle":
                    var toggle = Find<Switch>(page, -1, s => Named(s, rest));
                    if (toggle == null) return "no switch: " + rest;
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "check":
                    var radio = Find<RadioButton>(page, -1, r => Named(r, rest) || Equals(r.Content, rest));
                    if (radio == null) return "no radio: " + rest;
                    radio.IsChecked = true;
                    return null;
                case "back":
                    if (!_platform.App.MainPage.SendBackButtonPressed())
                        Quit();
                    return Closed ? "(app closed)" : null;
                case "refresh":
                    var list = Find<ListView>(page, -1, l => l.IsPullToRefreshEnabled);
                    if (list == null) return "nothing to refresh";
                    ((IListViewController)list).SendRefreshing();
                    return null;
                case "scan":
                    if (!(page is ZXingScannerPage scanner)) return "no scanner open";
                    scanner.ShowToCamera(rest);
                    return null;
                case "yes":
                case "no":
                    if (_platform.OpenAlert == null) return "no alert open";
                    _platform.Answer(verb == "yes");
                    return null;
                default:
                    return Commands;
            }
        }

        /// <summary>Types the text key by key, as a keyboard does; the entry's MaxLength stops further keys.</summary>
        static void Type(InputView field, string text)
        {
            // Clears the field first, where a keyboard adds to the text already there.
            field.Text = "";
            foreach (var key in text)
            {
                if ((field.Text ?? "").Length >= field.MaxLength)
                    break;
                field.Text = (field.Text ?? "") + key;
            }
        }

        string Tap(Page page, string rest)
        {
            var args = rest.Split(' ');
            int row = -1;
            var target = rest;
            if (args.Length > 1 && int.TryParse(args[args.Length - 1], out var number))
            {
                row = number;
                target = string.Join(" ", args.Take(args.Length - 1));
            }

            var button = Find<Button>(page, row, b => b.Text == target || Named(b, target));
            if (button != null)
            {
                button.SendClicked();
                return null;
            }
            var imageButton = Find<ImageButton>(page, row, b => (b.Source as FileImageSource)?.File == target || Named(b, target));
            if (imageButton != null)
            {
                imageButton.SendClicked();
                return null;
            }
            for (Element element = Find<Element>(page, row, e => (e as Label)?.Text == target || Named(e, target)); element != null; element = element.Parent)
            {
                var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)element);
                    return null;
                }
            }
            return "nothing to tap: " + rest;
        }

        string SelectMenu(string title)
        {
            if (!(_platform.App.MainPage is Shell shell))
                return "no menu";
            var item = ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g).FirstOrDefault(e => Title(e) == title);
            if (item == null)
                return "no menu item: " + title;
            ((IShellController)shell).OnFlyoutItemSelected(item);
            return null;
        }

        static string Title(Element element) => (element as BaseShellItem)?.Title ?? (element as MenuItem)?.Text;

        string RenderMenu()
        {
            if (!(_platform.App.MainPage is Shell shell))
                return "no menu" + Environment.NewLine;
            var controller = (IShellController)shell;
            var lines = new List<string> { "== menu ==" };
            RenderInto(controller.FlyoutHeader, lines);
            foreach (var item in controller.GenerateFlyoutGrouping().SelectMany(g => g))
                lines.Add("  " + Title(item));
            RenderInto(controller.FlyoutFooter, lines);
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        string Render()
        {
            var page = _platform.CurrentPage;
            if (page == null)
                return "(no page)" + Environment.NewLine;
            var lines = new List<string> { $"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ==" };
            _names = NamesOf(page);
            RenderInto(page, lines);
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        Dictionary<Element, string> _names = new Dictionary<Element, string>();

        /// <summary>The page's x:Name fields, so views can be shown and found by name.</summary>
        static Dictionary<Element, string> NamesOf(Page page)
        {
            var names = new Dictionary<Element, string>();
            foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                    names[element] = field.Name;
            }
            return names;
        }

        bool Named(Element element, string name) => _names.TryGetValue(element, out var n) && n == name;

        static string Placeholder(InputView view) => (view as Entry)?.Placeholder ?? (view as Editor)?.Placeholder ?? "";

        void RenderInto(Element element, List<string> lines)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is ListView list)
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < rows.Count; i++)
                {
                    var parts = new List<string>();
                    if (rows[i] is ViewCell cell)
                        CollectInto(cell.View, parts);
                    lines.Add($"  {i + 1}. {string.Join(" | ", parts)}");
                }
                return;
            }
            var text = Describe(element);
            if (text != null || !IsContainer(element))
            {
                if (!string.IsNullOrEmpty(text))
                    lines.Add(text);
                return;
            }

            var children = Children(element).Where(c => !(c is VisualElement v) || v.IsVisible).ToList();
            if (element is Grid)
            {
                // A grid reads row by row, each row on one line.
                foreach (var gridRow in children.GroupBy(c => Grid.GetRow(c)).OrderBy(g => g.Key))
                {
                    var parts = new List<string>();
                    foreach (var child in gridRow.OrderBy(c => Grid.GetColumn(c)))
                        CollectInto(child, parts);
                    if (parts.Count > 0)
                        lines.Add(string.Join(" ", parts));
                }
                return;
            }
            // A row of labels, or a caption with its value, reads as one line.
            bool row = element is StackLayout stack && stack.Orientation == StackOrientation.Horizontal
                || element is FlexLayout flex && flex.Direction == FlexDirection.Row || children.Count == 2;
            if (row && children.All(c => c is Label || c is Image || c is BoxView))
            {
                var joined = string.Join(" ", children.Select(Describe).Where(t => !string.IsNullOrEmpty(t)));
                if (joined != "")
                    lines.Add(joined);
                return;
            }
            foreach (var child in children)
                RenderInto(child, lines);
        }

        void CollectInto(Element element, List<string> parts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var text = Describe(element);
            if (!string.IsNullOrEmpty(text))
                parts.Add(text);
            if (IsContainer(element))
                foreach (var child in Children(element))
                    CollectInto(child, parts);
        }

        static bool IsContainer(Element element) => (element is Layout || element is Page) && !(element is RadioButton);

        static IEnumerable<Element> Children(Element element) => ((IElementController)element).LogicalChildren;

        string Describe(Element element)
        {
            string name = _names.TryGetValue(element, out var n) ? n : null;
            switch (element)
            {
                case Label label:
                    return (label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text)?.Trim();
                case Entry entry:
                    return $"[{name ?? entry.Placeholder}: {(entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text)}]";
                case Editor editor:
                    return $"[{name ?? editor.Placeholder}: {editor.Text}]";
                case Picker picker:
                    var items = string.Join(", ", picker.Items.Select((item, i) => $"{i} {item}"));
                    return $"<{name ?? picker.Title}: {items} = {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "-")}>";
                case Switch toggle:
                    return $"{name} ({(toggle.IsToggled ? "on" : "off")})";
                case RadioButton radio:
                    return $"({(radio.IsChecked ? "x" : " ")}) {radio.Content}";
                case Button button:
                    return $"[ {button.Text} ]";
                case ImageButton imageButton:
                    return $"[ {(imageButton.Source as FileImageSource)?.File} ]";
                case Image image when image.Source is StreamImageSource source && Loads(source):
                    return $"({name}: photo)";
                case Image image when name != null:
                    return $"({name})";
                default:
                    return null;
            }
        }

        /// <summary>Opens the image's stream as a renderer does; one that fails to open draws no photo.</summary>
        static bool Loads(StreamImageSource source)
        {
            try
            {
                using (source.Stream(CancellationToken.None).Result)
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The first visible element of the page that matches, in row ROW of a list when given;
        /// where no list row holds it, ROW counts the matches instead (the second "more" button).
        /// </summary>
        T Find<T>(Page page, int row, Func<T, bool> match) where T : Element
        {
            if (page != null)
                _names = NamesOf(page);
            var elements = Elements(page, 0).ToList();
            return elements.Where(e => row < 0 || e.row == row).Select(e => e.element).OfType<T>().FirstOrDefault(match)
                ?? (row > 0 ? elements.Select(e => e.element).OfType<T>().Where(match).ElementAtOrDefault(row - 1) : null);
        }

        /// <summary>The page on the screen, for what text can't show (a label's colour).</summary>
        public Page CurrentPage => _platform.CurrentPage;

        static IEnumerable<(Element element, int row)> Elements(Element element, int row)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return (element, row);
            if (element is ListView list)
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i] is ViewCell cell)
                        foreach (var inner in Elements(cell.View, i + 1))
                            yield return inner;
                }
            }
            else if (IsContainer(element))
            {
                foreach (var child in Children(element).ToList())
                    foreach (var inner in Elements(child, row))
                        yield return inner;
            }
        }

        T OnMain<T>(Func<T> work)
        {
            T result = default;
            _looper.Send(_ => result = work(), null);
            return result;
        }

        /// <summary>Waits until the main thread has no work and no async void operation open, or an alert waits for an answer.</summary>
        void Settle()
        {
            var deadline = DateTime.UtcNow + IdleTimeout;
            while (!Closed && DateTime.UtcNow < deadline)
            {
                if (_platform.OpenAlert != null)
                    return;
                if (_looper.IsIdle && !OnMain(() => _platform.Show()) && _looper.IsIdle)
                    return;
                Thread.Sleep(5);
            }
        }
    }
}
