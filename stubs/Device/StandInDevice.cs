// Stand-in for the phone that runs the app: its screen is standard output and its touch is one
// command a line (tap, type, date, pick, toggle, answer). After each command it runs the queued
// main-thread work, sends Appearing to the page that came on top and prints that page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class StandInDevice
    {
        static StandInDevice current;
        static readonly MainThread mainThread = new MainThread();

        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        readonly HashSet<Element> hooked = new HashSet<Element>();
        List<Element> shown = new List<Element>();
        DatePicker dialog;
        Page top;

        public Application App { get; private set; }
        public IReadOnlyList<AlertArguments> Alerts => alerts;

        public static StandInDevice Start(Func<Application> createApp)
        {
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (current == null)
            {
                Device.PlatformServices = new PlatformServices(mainThread);
                Device.SetIdiom(TargetIdiom.Phone);
                Device.Info = new Screen();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                // Alerts are collected for the answer command and drawn as text, where Android
                // shows a dialog; Act refuses other commands until each alert is answered.
                MessagingCenter.Subscribe<Page, AlertArguments>(mainThread, Page.AlertSignalName, (page, alert) => current.alerts.Add(alert));
            }
            var device = current = new StandInDevice();
            mainThread.Run(() => device.App = createApp());
            device.Refresh();
            return device;
        }

        /// <summary>
        /// Reads commands until the end of input, printing the screen after start and after each.
        /// </summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Screen());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                output.WriteLine("> " + line);
                try
                {
                    Execute(line);
                }
                catch (InvalidOperationException e)
                {
                    output.WriteLine("!! " + e.Message);
                }
                output.WriteLine(Screen());
            }
        }

        public void Execute(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap": Tap(rest); break;
                case "type": { var (field, text) = Split<Entry>(rest); Type(field, text); break; }
                case "date": { var (field, text) = Split<DatePicker>(rest); Date(field, DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break; }
                case "pick": { var (field, text) = Split<Picker>(rest); Pick(field, text); break; }
                case "toggle": Toggle(rest); break;
                case "answer": Answer(rest); break;
                default: throw new InvalidOperationException("unknown command: " + verb);
            }
        }

        /// <summary>
        /// Taps the first control named so, or with a trailing "#N" the Nth in the order the screen prints them.
        /// </summary>
        public void Tap(string name) => Act(() =>
        {
            var hash = name.LastIndexOf(" #", StringComparison.Ordinal);
            var skip = 0;
            if (hash > 0 && int.TryParse(name.Substring(hash + 2), out var nth) && nth > 0)
                (skip, name) = (nth - 1, name.Substring(0, hash));
            var target = shown.Where(e => e is Button b && b.Text == name || e is ImageButton i && (ImageName(i.Source) == name || ImageName(i.Source) == name + ".png"))
                .Skip(skip).FirstOrDefault() as VisualElement;
            if (target != null)
            {
                Enabled(target);
                if (target is Button button) button.SendClicked(); else ((ImageButton)target).SendClicked();
                return;
            }
            foreach (var label in shown.OfType<Label>().Where(l => Text(l) == name).Skip(skip))
            {
                for (Element e = label; e != null && !(e is Page); e = e.Parent)
                {
                    var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        Enabled(label);
                        tap.SendTapped((View)e);
                        return;
                    }
                    if (e is ViewCell cell && Tapped(cell))
                        return;
                    if (e.Parent == null && Rows.TryGetValue(e, out var row) && row.Item1 is SelectableItemsView list && list.SelectionMode != SelectionMode.None)
                    {
                        list.SelectedItem = row.Item2;
                        return;
                    }
                }
            }
            var tabs = Tabs();
            var tab = tabs?.Children.FirstOrDefault(p => p.Title == name);
            if (tab == null)
                throw new InvalidOperationException("nothing to tap: " + name);
            tabs.CurrentPage = tab;
        });

        public void Type(string field, string text) => Act(() =>
        {
            var entry = Find<Entry>(field);
            entry.Text = text;
            var focus = (IElementController)entry;
            // The whole text is set at once rather than keystroke by keystroke, then focus comes
            // and goes so Focused and Unfocused handlers run.
            focus.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            focus.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        /// <summary>
        /// Sets the date in the open date dialog, or in the date picker shown for the field.
        /// </summary>
        public void Date(string field, DateTime date) => Act(() =>
        {
            var picker = Find<DatePicker>(field);
            dialog = null;
            picker.Date = date;
        });

        public void Pick(string field, string item) => Act(() =>
        {
            var picker = Find<Picker>(field);
            var items = picker.ItemsSource?.Cast<object>().Select(o => o?.ToString()).ToList() ?? picker.Items.ToList();
            var index = items.IndexOf(item);
            if (index < 0)
                throw new InvalidOperationException("no item " + item + " in " + field);
            picker.SelectedIndex = index;
        });

        public void Toggle(string field) => Act(() =>
        {
            var toggle = Find<Switch>(field);
            toggle.IsToggled = !toggle.IsToggled;
        });

        public void Answer(string button)
        {
            var alert = alerts.FirstOrDefault(a => a.Accept == button || a.Cancel == button)
                ?? throw new InvalidOperationException("no alert with " + button);
            alerts.Remove(alert);
            // DisplayAlert's task gets true only for the accept button, as with a dialog.
            mainThread.Run(() => alert.SetResult(alert.Accept == button));
            Refresh();
        }

        void Act(Action action)
        {
            if (alerts.Count > 0)
                throw new InvalidOperationException("answer the alert first");
            mainThread.Run(action);
            Refresh();
        }

        /// <summary>
        /// Sends Appearing to the page that came on top, then lays the screen out.
        /// </summary>
        void Refresh()
        {
            Page page = App.MainPage;
            // On a device, renderers set IsPlatformEnabled; nothing renders here, so it is set by
            // reflection.
            platformEnabled.SetValue(page, true);
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                if (page is INavigationPageController navigation && hooked.Add(page))
                {
                    navigation.PushRequested += Animate;
                    navigation.PopRequested += Animate;
                }
                platformEnabled.SetValue(page = container.CurrentPage, true);
            }
            if (page != top)
            {
                mainThread.Run(() =>
                {
                    // Appearing and Disappearing are raised only here, when the top page has
                    // changed after a command.
                    top?.SendDisappearing();
                    top = page;
                    page.SendAppearing();
                });
            }
            Screen();
        }

        /// <summary>
        /// A page slides in or out over the next frames, so the navigation finishes on the queue.
        /// </summary>
        static void Animate(object sender, NavigationRequestedEventArgs e)
        {
            var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
            mainThread.Post(_ => done.SetResult(true), null);
            e.Task = done.Task;
        }

        public string Screen()
        {
            shown = new List<Element>();
            Rows.Clear();
            var lines = new List<string>();
            var titleView = NavigationPage.GetTitleView(top);
            lines.Add("== " + (titleView != null ? string.Join("  ", Draw(titleView)) : top.Title));
            lines.AddRange(Draw(top));
            // Layout always uses the 360 by 640 scaled screen, whatever a real window would offer.
            top.Layout(new Rectangle(0, 0, 360, 640));
            var tabs = Tabs();
            if (tabs != null)
                lines.Add("-- " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)));
            if (dialog != null)
                lines.Add("!! date dialog: " + Names(dialog).FirstOrDefault());
            foreach (var alert in alerts)
                lines.Add("!! " + alert.Title + ": " + alert.Message + " " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => "<" + b + ">")));
            return string.Join(Environment.NewLine, lines);
        }

        readonly Dictionary<Element, Tuple<ItemsView, object>> Rows = new Dictionary<Element, Tuple<ItemsView, object>>();

        List<string> Draw(Element element)
        {
            var lines = new List<string>();
            if (element is DatePicker date && hooked.Add(date))
                date.FocusChangeRequested += (sender, e) => dialog = e.Focus ? date : dialog;
            if (element == null || element is VisualElement v && !v.IsVisible)
                return lines;
            if (element is VisualElement visual)
                platformEnabled.SetValue(visual, true);
            shown.Add(element);
            switch (element)
            {
                case Label label: if (!string.IsNullOrEmpty(Text(label))) lines.Add(Text(label)); break;
                case Entry entry: lines.Add("[" + (string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text) + "]"); break;
                case Button button: lines.Add("<" + button.Text + ">"); break;
                case ImageButton imageButton: lines.Add("<" + ImageName(imageButton.Source) + ">"); break;
                case Image image: lines.Add("(" + ImageName(image.Source) + ")"); break;
                case Switch toggle: lines.Add(toggle.IsToggled ? "(on)" : "(off)"); break;
                case DatePicker datePicker: lines.Add("{" + datePicker.Date.ToString(datePicker.Format) + "}"); break;
                case Picker picker: lines.Add("{" + (picker.SelectedItem ?? picker.Title) + "}"); break;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrWhiteSpace(section.Title))
                            lines.Add("# " + section.Title);
                        foreach (var cell in section.OfType<ViewCell>())
                        {
                            shown.Add(cell);
                            lines.AddRange(Draw(cell.View));
                        }
                    }
                    break;
                case ItemsView list:
                    foreach (var item in (list.ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        // Each row is built fresh from the template or selector on every print,
                        // with no cell recycling as on Android.
                        var row = (View)(list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate).CreateContent();
                        row.BindingContext = item;
                        Rows[row] = Tuple.Create(list, item);
                        var parts = Draw(row);
                        row.Layout(new Rectangle(0, 0, 360, row.Measure(360, double.PositiveInfinity).Request.Height));
                        lines.Add("* " + string.Join("  ", parts) + (list is SelectableItemsView s && s.SelectedItem == item ? "  (selected)" : ""));
                    }
                    break;
                case ContentPage page: lines.AddRange(Draw(page.Content)); break;
                case ContentView content: lines.AddRange(Draw(content.Content)); break;
                case ScrollView scroll: lines.AddRange(Draw(scroll.Content)); break;
                case Layout<View> layout:
                    var children = layout.Children.Select(Draw).Where(c => c.Count > 0).ToList();
                    if (layout is StackLayout stack && stack.Orientation == StackOrientation.Horizontal && children.All(c => c.Count == 1))
                        lines.Add(string.Join("  ", children.Select(c => c[0])));
                    else
                        lines.AddRange(children.SelectMany(c => c));
                    break;
            }
            return lines;
        }

        TabbedPage Tabs()
        {
            Page page = App.MainPage;
            while (page is IPageContainer<Page> container && !(page is TabbedPage))
                page = container.CurrentPage;
            return page as TabbedPage;
        }

        /// <summary>
        /// A field is found by its placeholder or title, or by the label beside it.
        /// </summary>
        T Find<T>(string field) where T : View =>
            Fields<T>().FirstOrDefault(view => Names(view).Contains(field) && Enabled(view))
                ?? throw new InvalidOperationException("no field " + field);

        (string, string) Split<T>(string rest) where T : View
        {
            var name = Fields<T>().SelectMany(Names).Where(n => rest == n || rest.StartsWith(n + " ")).OrderByDescending(n => n.Length).FirstOrDefault()
                ?? throw new InvalidOperationException("no field in: " + rest);
            return (name, rest.Substring(name.Length).Trim());
        }

        IEnumerable<T> Fields<T>() => shown.Append(dialog).OfType<T>();

        static IEnumerable<string> Names(View view)
        {
            var own = (view as Entry)?.Placeholder ?? (view as Picker)?.Title;
            var beside = (view.Parent as Layout<View>)?.Children.OfType<Label>().Select(Text) ?? Enumerable.Empty<string>();
            return new[] { own }.Concat(beside).Where(n => !string.IsNullOrWhiteSpace(n))
                .SelectMany(n => new[] { n.Trim(), n.Trim().TrimEnd('*') }).Distinct();
        }

        static bool Enabled(VisualElement view)
        {
            if (!view.IsEnabled)
                throw new InvalidOperationException("disabled");
            return true;
        }

        static bool Tapped(ViewCell cell)
        {
            if (typeof(Cell).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(cell) == null)
                return false;
            // Invokes Cell.OnTapped by reflection, as a row tap would, but only when a Tapped
            // handler is attached.
            typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null);
            return true;
        }

        static string Text(Label label) => label.Text ?? label.FormattedText?.ToString();

        static string ImageName(ImageSource source) => (source as FileImageSource)?.File;
    }
}
