// Stand-in for the Silverlight plug-in and out-of-browser host: loads the application assembly,
// creates its Application subclass, raises Startup with the InitParams given, runs the dispatcher loop
// and reads typed lines on standard input so a person can use the program. Type "help" for the commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Launcher
{
    /// <summary>
    /// Runs a Silverlight application as a console program. Main parses the arguments, loads the
    /// assembly, then creates and starts the application. It then alternates between running the
    /// dispatcher's pending work and taking one typed line, waiting up to 10 ms, from a background
    /// thread that reads standard input. Each line becomes a command that Execute carries out on
    /// the live elements: Find looks across the root visual and the open popups by x:Name, then by
    /// shown text, then by type name, and input is simulated by raising the elements' own mouse and
    /// key events. Every step runs under Run, so an exception is printed or reported and the loop
    /// goes on until the application exits, quit is typed or standard input closes.
    /// </summary>
    public static class Program
    {
        private const string Help = @"commands:
  tree [name]                 print the visual tree (type, #name, text, [Collapsed], [disabled])
  (an element is named by its x:Name, else by its title, text, content or header, else by its type)
  click <name>                click a button (or press and release the left mouse button on the element)
  (a name of several words is the rest of the line; <parent>/<name or text> is the element with that name or text inside parent;
   a list's or grid's item is named by its text: FilesListBox/Track Four/Cancel, ctrlDataGridPlaylist/Track Four/btnCreateRadio)
  dclick <name>               double-click the element
  rclick <name>               right-click the element
  enter <name> / leave <name> move the mouse into or out of the element
  drag <name> onto <name>     press the left button on the first element, move the mouse into the second, release there
  type <name> <text>          set the text of a text box or password box
  key <name> <Key> [ctrl] [shift] [alt]   press a key on the element
  select <name> <index|text>  select an item of a list
  notify <name> <text>        deliver a page's window.external.notify to the web browser (not a trial answer)
  script <name> <function> [answer]  what the page's script function answers to its next call (e.g. checkdraging: a drag from the page)
  answer <OK|Cancel>          the answer of the next message box
  open <path> [path...]       the files the next open-file dialog chooses
  size <width> <height>       resize the window
  window                      print the window's size and state
  states <name>               print the visual states the control went to, in order
  wait <seconds>              let the program run
  network <off|on>            switch the network off or back on (the program hears of the change)
  quit                        close the program";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Launcher <application.dll> [--oob] [--initparams key=value,key=value] [--originversion version]");
                return 2;
            }
            bool oob = args.Contains("--oob");
            var initParams = new Dictionary<string, string>();
            int i = Array.IndexOf(args, "--initparams");
            if (i >= 0 && i + 1 < args.Length)
            {
                foreach (var pair in args[i + 1].Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    initParams[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                }
            }

            i = Array.IndexOf(args, "--originversion");
            if (i >= 0 && i + 1 < args.Length)
            {
                Application.OriginVersion = Version.Parse(args[i + 1]);
            }

            var dispatcher = Dispatcher.Current;
            dispatcher.Attach();
            var assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            // The application's own assemblies (its XAP's) are found in the application's folder.
            System.Runtime.Loader.AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                // Any .dll beside the application assembly is loaded by its name, while the
                // plug-in loads only the parts listed in the XAP's manifest.
                var file = Path.Combine(Path.GetDirectoryName(assembly.Location), name.Name + ".dll");
                return File.Exists(file) ? context.LoadFromAssemblyPath(file) : null;
            };
            // Takes the first non-abstract Application subclass found in the assembly, whereas the
            // plug-in creates the entry-point type that the XAP's AppManifest.xaml names.
            var appType = assembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            // Out-of-browser mode comes only from the --oob flag here, while the plug-in decides
            // it by how the installed application was launched.
            Application.StartOutOfBrowser = oob;
            System.Net.NetworkInformation.NetworkChange.Lay();
            var app = (Application)Activator.CreateInstance(appType);
            bool closed = false;
            app.Exit += (s, e) => closed = true;
            Run(() => app.Start(initParams));

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!closed)
            {
                Run(() => dispatcher.DoEvents());
                string line;
                if (lines.TryTake(out line, 10))
                {
                    Console.WriteLine("> " + line);
                    if (line.Trim() == "quit")
                    {
                        app.MainWindow.Close();
                        break;
                    }
                    Run(() => Execute(line.Trim()));
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
            }
            return 0;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                if (inner is ArgumentException && inner.Message.StartsWith("no element named") || Application.Current == null || !Application.Current.ReportUnhandled(inner))
                {
                    Console.WriteLine("[Unhandled] " + inner);
                }
            }
        }

        private static void Execute(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string rest = words.Length > 2 ? words[2] : string.Empty;
            string target = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "help":
                    Console.WriteLine(Help);
                    break;
                case "tree":
                    foreach (var root in words.Length > 1 ? new[] { Find(target) } : Roots())
                    {
                        Print(root, 0);
                    }
                    break;
                case "click":
                    Click(Find(target), true);
                    break;
                case "dclick":
                    var twice = Find(target);
                    twice.RaiseMouseButton(true, true, new MouseButtonEventArgs { OriginalSource = twice, ClickCount = 1 });
                    twice.RaiseMouseButton(true, false, new MouseButtonEventArgs { OriginalSource = twice, ClickCount = 1 });
                    twice.RaiseMouseButton(true, true, new MouseButtonEventArgs { OriginalSource = twice, ClickCount = 2 });
                    twice.RaiseMouseButton(true, false, new MouseButtonEventArgs { OriginalSource = twice, ClickCount = 2 });
                    break;
                case "rclick":
                    Click(Find(target), false);
                    break;
                case "enter":
                case "leave":
                    Find(target).RaiseMouse(words[0] == "enter" ? "Enter" : "Leave", new MouseEventArgs());
                    break;
                case "drag":
                    int onto = target.IndexOf(" onto ");
                    Drag(Find(target.Substring(0, onto)), Find(target.Substring(onto + 6)));
                    break;
                case "type":
                    var box = Find(words[1]);
                    box.GetType().GetProperty(box.GetType().GetProperty("Password") != null ? "Password" : "Text").SetValue(box, rest);
                    break;
                case "key":
                    // The name may hold spaces: the key and its modifiers are the last words.
                    var keyWords = target.Split(' ').ToList();
                    int keyAt = keyWords.FindLastIndex(w => w != "ctrl" && w != "shift" && w != "alt");
                    PressKey(Find(string.Join(" ", keyWords.Take(keyAt))), keyWords.Skip(keyAt).ToArray());
                    break;
                case "select":
                    Select(Find(words[1]), rest);
                    break;
                case "notify":
                    if (IsTrialAnswer(rest))
                    {
                        Console.WriteLine("[Host] not delivered: the trial's answer comes only from the trial server, to the program's own request");
                        break;
                    }
                    var browser = Find(words[1]);
                    browser.GetType().GetMethod("RaiseScriptNotify", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(browser, new object[] { rest });
                    break;
                case "script":
                    var script = rest.Split(' ', 2);
                    ((System.Windows.Controls.WebBrowser)Find(words[1])).ScriptAnswers[script[0]] = script.Length > 1 ? script[1] : string.Empty;
                    break;
                case "answer":
                    MessageBox.Answers.Enqueue((MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), words[1], true));
                    break;
                case "open":
                    var dialog = typeof(Application).Assembly.GetType("System.Windows.Controls.OpenFileDialog");
                    dialog.GetMethod("QueueAnswer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, new object[] { line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray() });
                    break;
                case "size":
                    var window = Application.Current.MainWindow;
                    window.Width = double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                    window.Height = double.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture);
                    Application.Current.Host.Content.Resize(window.Width, window.Height);
                    break;
                case "window":
                    var w = Application.Current.MainWindow;
                    Console.WriteLine("[Window] {0}x{1} {2}", w.Width, w.Height, w.WindowState);
                    break;
                case "states":
                    Console.WriteLine("[States] " + string.Join(", ", VisualStateManager.GetStateHistory((System.Windows.Controls.Control)Find(target))));
                    break;
                case "network":
                    System.Net.NetworkInformation.NetworkChange.Switch(words[1] == "on");
                    break;
                case "wait":
                    Dispatcher.Current.Wait(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                default:
                    Console.WriteLine("unknown command; type help");
                    break;
            }
        }

        /// <summary>
        /// A page's notify that is a trial answer (a TrialPeriodResponse command, named as the command parser reads it).
        /// </summary>
        private static bool IsTrialAnswer(string text)
        {
            try
            {
                return string.Equals(System.Xml.Linq.XElement.Parse(text).Name.LocalName, "TrialPeriodResponse", StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// The root visual and the open popups.
        /// </summary>
        private static IEnumerable<UIElement> Roots()
        {
            var roots = new List<UIElement> { Application.Current.RootVisual };
            roots.AddRange(UIElement.OpenPopups);
            return roots.Where(r => r != null);
        }

        private static UIElement Find(string name)
        {
            int slash = name.IndexOf('/');
            if (slash > 0 && name.IndexOf(' ', 0, slash) < 0)
            {
                var parent = Find(name.Substring(0, slash));
                return FindIn(parent, name.Substring(slash + 1)) ?? throw new ArgumentException("no element named " + name);
            }
            var found = Roots().Select(r => Find(r, name)).FirstOrDefault(e => e != null)
                ?? Roots().Select(r => FindByText(r, name, false)).FirstOrDefault(e => e != null)
                ?? Roots().Select(r => FindByText(r, name, true)).FirstOrDefault(e => e != null)
                ?? Roots().Select(r => FindByType(r, name)).FirstOrDefault(e => e != null);
            if (found == null)
            {
                throw new ArgumentException("no element named " + name);
            }
            return found;
        }

        /// <summary>
        /// The element with that name or text inside parent; a/b is b inside a (e.g. grid/row item/button).
        /// </summary>
        private static UIElement FindIn(UIElement parent, string name)
        {
            int slash = name.IndexOf('/');
            var found = Find(parent, name) ?? FindByText(parent, name, false) ?? FindByText(parent, name, true);
            var inner = found == null && slash > 0 ? FindIn(parent, name.Substring(0, slash)) : null;
            return found ?? (inner == null ? null : FindIn(inner, name.Substring(slash + 1)));
        }

        private static UIElement Find(UIElement element, string name)
        {
            if ((element as FrameworkElement)?.Name == name)
            {
                return element;
            }
            return element.VisualChildren.Where(c => c != null).Select(c => Find(c, name)).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// The first element of the named type (e.g. MainPage, which has no x:Name).
        /// </summary>
        private static UIElement FindByType(UIElement element, string type)
        {
            return element.GetType().Name == type ? element : element.VisualChildren.Where(c => c != null).Select(c => FindByType(c, type)).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// The first visible element whose title, text, content or header (a grid row: its item) is the given
        /// text (trimmed: the surrounding spaces of both left out).
        /// </summary>
        private static UIElement FindByText(UIElement element, string text, bool trimmed)
        {
            if (element.Visibility != Visibility.Visible)
            {
                return null;
            }
            Func<string, bool> matches = shown => (trimmed ? shown?.Trim() : shown) == text;
            if (new[] { "Title", "Text", "Content", "Header" }.Any(p => matches(element.GetType().GetProperty(p)?.GetValue(element) as string))
                || (element is System.Windows.Controls.DataGridRow || element is System.Windows.Controls.ListBoxItem) && matches(Display(element, ((FrameworkElement)element).DataContext)))
            {
                return element;
            }
            return element.VisualChildren.Where(c => c != null).Select(c => FindByText(c, text, trimmed)).FirstOrDefault(e => e != null);
        }

        private static void Print(UIElement element, int depth)
        {
            var fe = element as FrameworkElement;
            var line = new string(' ', depth * 2) + element.GetType().Name;
            if (!string.IsNullOrEmpty(fe?.Name))
            {
                line += " #" + fe.Name;
            }
            foreach (var property in new[] { "Title", "Text", "Content", "Header", "Source", "SelectedItem", "IsChecked", "IsBusy" })
            {
                var value = element.GetType().GetProperty(property)?.GetValue(element);
                if (property == "SelectedItem" && value != null)
                {
                    value = Display(element, value);
                }
                if (value != null && (value is string || value is Uri || value is bool || property == "SelectedItem" || value.ToString() != value.GetType().FullName))
                {
                    line += " " + property + "=\"" + value + "\"";
                }
            }
            if (element is System.Windows.Controls.ItemsControl list && list.Items.Count > 0 && !list.Items.Cast<object>().Any(i => i is UIElement))
            {
                line += " Items=[" + string.Join(", ", list.Items.Cast<object>().Select(i => Display(element, i))) + "]";
            }
            if (element is System.Windows.Controls.AutoCompleteBox box && box.IsDropDownOpen && box.ItemsSource != null)
            {
                line += " DropDown=[" + string.Join(", ", box.ItemsSource.Cast<object>()) + "]";
            }
            if (element is System.Windows.Controls.ListBoxItem listItem && listItem.Content != null && !(listItem.Content is UIElement) && !(listItem.Content is string))
            {
                line += " Item=\"" + Display(element, listItem.Content) + "\"";
            }
            if (element is System.Windows.Controls.DataGridRow row)
            {
                line += " Item=\"" + Display(element, row.DataContext) + "\"" + (VisualStateManager.GetStateHistory(row).Count > 0 ? " State=" + VisualStateManager.GetStateHistory(row).Last() : string.Empty);
            }
            if (element.Visibility == Visibility.Collapsed)
            {
                line += " [Collapsed]";
            }
            if (element is System.Windows.Controls.Control control && !control.IsEnabled)
            {
                line += " [disabled]";
            }
            Console.WriteLine(line);
            // A grid row's cells are printed when the row itself is asked for (tree grid/row item).
            if (element.Visibility == Visibility.Visible && (depth == 0 || !(element is System.Windows.Controls.DataGridRow)))
            {
                foreach (var child in element.VisualChildren.Where(c => c != null))
                {
                    Print(child, depth + 1);
                }
            }
        }

        /// <summary>
        /// An item as the list shows it: its DisplayMemberPath property, else its text.
        /// </summary>
        private static string Display(UIElement list, object item)
        {
            var path = list.GetType().GetProperty("DisplayMemberPath")?.GetValue(list) as string;
            var shown = string.IsNullOrEmpty(path) ? item : item?.GetType().GetProperty(path)?.GetValue(item);
            var text = Convert.ToString(shown);
            return shown != null && text == shown.GetType().FullName ? Convert.ToString(shown.GetType().GetProperty("Title")?.GetValue(shown) ?? text) : text;
        }

        private static void Click(UIElement element, bool left)
        {
            var onClick = element.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (left && onClick != null)
            {
                if (element is System.Windows.Controls.Control c && !c.IsEnabled)
                {
                    Console.WriteLine("(disabled)");
                    return;
                }
                onClick.Invoke(element, null);
                return;
            }
            var down = new MouseButtonEventArgs { OriginalSource = element, ClickCount = 1 };
            element.RaiseMouseButton(left, true, down);
            if (!left && !down.Handled)
            {
                // The plug-in opens its own Silverlight configuration menu when a right button
                // press is left unhandled, while here only a line is printed.
                Console.WriteLine("[Host] the plug-in's context menu opens");
            }
            element.RaiseMouseButton(left, false, new MouseButtonEventArgs { OriginalSource = element, ClickCount = 1 });
        }

        /// <summary>
        /// The element the mouse was last moved to by a drag.
        /// </summary>
        private static UIElement _pointer;

        /// <summary>
        /// A drag as the mouse does it: move to the source, press, move to the target, release there.
        /// </summary>
        private static void Drag(UIElement source, UIElement to)
        {
            MoveMouse(source);
            source.RaiseMouseButton(true, true, new MouseButtonEventArgs { OriginalSource = source, ClickCount = 1 });
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(100));
            MoveMouse(to);
            to.RaiseMouseButton(true, false, new MouseButtonEventArgs { OriginalSource = to, ClickCount = 1 });
        }

        /// <summary>
        /// Moves the mouse from where it was to the element: leaves the elements it was over, enters the new ones.
        /// </summary>
        private static void MoveMouse(UIElement to)
        {
            Func<UIElement, List<UIElement>> path = e =>
            {
                var list = new List<UIElement>();
                for (var el = e; el != null; el = System.Windows.Media.VisualTreeHelper.GetParent(el) as UIElement)
                {
                    list.Add(el);
                }
                return list;
            };
            var from = path(_pointer);
            var into = path(to);
            from.Except(into).ToList().ForEach(e => e.RaiseMouse("Leave", new MouseEventArgs()));
            into.Except(from).Reverse().ToList().ForEach(e => e.RaiseMouse("Enter", new MouseEventArgs()));
            _pointer = to;
        }

        private static void PressKey(UIElement element, string[] words)
        {
            var key = (Key)Enum.Parse(typeof(Key), words[0], true);
            Keyboard.Modifiers = (words.Contains("ctrl") ? ModifierKeys.Control : 0) | (words.Contains("shift") ? ModifierKeys.Shift : 0) | (words.Contains("alt") ? ModifierKeys.Alt : 0);
            element.RaiseKey(true, new KeyEventArgs(key) { OriginalSource = element });
            element.RaiseKey(false, new KeyEventArgs(key) { OriginalSource = element });
            Keyboard.Modifiers = ModifierKeys.None;
        }

        private static void Select(UIElement list, string what)
        {
            int index;
            if (int.TryParse(what, out index))
            {
                list.GetType().GetProperty("SelectedIndex").SetValue(list, index);
                return;
            }
            var items = (System.Collections.IEnumerable)list.GetType().GetProperty("Items").GetValue(list);
            var item = items.Cast<object>().FirstOrDefault(o => Display(list, o).Trim() == what || string.Equals(Convert.ToString(o?.GetType().GetProperty("Content")?.GetValue(o)), what));
            list.GetType().GetProperty("SelectedItem").SetValue(list, item);
        }
    }
}
