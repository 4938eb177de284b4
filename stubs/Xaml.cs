// Stand-in for the UWP XAML framework (Windows.UI.Xaml) and its screen: the application and its UI
// loop, dependency properties, the controls that the apps use, and a window that prints what it shows
// as text and presses a control whose number is typed. Only the members that the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Core;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml
{
    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);
    public sealed class ApplicationInitializationCallbackParams { }

    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);
    public sealed class UnhandledExceptionEventArgs
    {
        internal UnhandledExceptionEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public delegate void BindingFailedEventHandler(object sender, BindingFailedEventArgs e);
    public sealed class BindingFailedEventArgs
    {
        internal BindingFailedEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public sealed class DebugSettings
    {
        /// <summary>
        /// Setting this has no effect in this stub, unlike UWP, which shows a frame-rate counter.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
        public event BindingFailedEventHandler BindingFailed;
        internal void OnBindingFailed(string message) => BindingFailed?.Invoke(this, new BindingFailedEventArgs(message));
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public DebugSettings DebugSettings { get; } = new DebugSettings();
        public event SuspendingEventHandler Suspending;
        public event UnhandledExceptionEventHandler UnhandledException;

        public Application() { Current = this; }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args) { }

        public void Exit() => CoreApplication.MainView.Dispatcher?.Stop();

        /// <summary>
        /// Makes the calling thread the UI thread: creates the app, launches it and runs the UI loop
        /// until Exit or the input q. An exception that UnhandledException leaves unhandled ends it.
        /// </summary>
        public static void Start(ApplicationInitializationCallback callback)
        {
            var dispatcher = new CoreDispatcher();
            CoreApplication.MainView.Dispatcher = dispatcher;
            SynchronizationContext.SetSynchronizationContext(new CoreDispatcher.Context(dispatcher));
            var window = Window.Current = new Window();
            try
            {
                dispatcher.Post(() =>
                {
                    callback(new ApplicationInitializationCallbackParams());
                    Current.OnLaunched(new LaunchActivatedEventArgs());
                });
                window.ReadInput(dispatcher);
                dispatcher.Run(e =>
                {
                    var args = new UnhandledExceptionEventArgs(e);
                    Current?.UnhandledException?.Invoke(Current, args);
                    return args.Handled;
                }, window.Show);
                // Suspending is raised once, after the loop ends, whereas UWP raises it when the
                // system suspends the app.
                Current.Suspending?.Invoke(Current, new SuspendingEventArgs());
            }
            finally
            {
                CoreApplication.MainView.Dispatcher = null;
                SynchronizationContext.SetSynchronizationContext(null);
                Window.Current = null;
                Current = null;
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);
    }

    /// <summary>
    /// The screen: once activated, it prints what it shows whenever that changes.
    /// </summary>
    public sealed class Window
    {
        public static Window Current { get; internal set; }
        public UIElement Content { get; set; }
        private bool active;
        private string shown;
        private List<Control> pressable = new List<Control>();

        /// <summary>
        /// Activate only lets Show print the content after each queued item, unlike UWP, which
        /// brings the window onto the screen.
        /// </summary>
        public void Activate() => active = true;

        internal void Show()
        {
            if (!active)
                return;
            var lines = new List<string>();
            var controls = new List<Control>();
            Render(Content, lines, controls);
            var text = "---- screen ----" + Environment.NewLine + string.Join(Environment.NewLine, lines) + Environment.NewLine;
            pressable = controls;
            if (text != shown)
                Console.Out.Write(shown = text);
        }

        private static void Render(object element, List<string> lines, List<Control> pressable)
        {
            switch (element)
            {
                case TextBlock t:
                    if (!string.IsNullOrEmpty(t.Text))
                        lines.Add(t.Text);
                    break;
                case Button b:
                    pressable.Add(b);
                    lines.Add($"[{pressable.Count}] {b.Content}");
                    break;
                case CheckBox c:
                    pressable.Add(c);
                    lines.Add($"[{pressable.Count}] [{(c.IsChecked == true ? "x" : " ")}] {c.Content}");
                    break;
                case ToggleSwitch s:
                    pressable.Add(s);
                    lines.Add($"[{pressable.Count}] {(s.IsOn ? "On" : "Off")}");
                    break;
                case Image i:
                    if (i.Source is BitmapSource bitmap)
                        lines.Add($"[image {bitmap.PixelWidth}x{bitmap.PixelHeight}]");
                    break;
                case ListBox l:
                    foreach (var item in l.Shown())
                    {
                        var parts = new List<string>();
                        if (item is UIElement e)
                            Render(e, parts, pressable);
                        else
                            parts.Add(Convert.ToString(l.DisplayMemberPath is string p && p.Length > 0 ? item?.GetType().GetProperty(p)?.GetValue(item) : item));
                        lines.Add("  " + string.Join("  ", parts).Replace("\n", "\n  "));
                    }
                    break;
                case Panel p:
                    foreach (var child in p.Children)
                        Render(child, lines, pressable);
                    break;
                case UserControl u:
                    Render(u.Content, lines, pressable);
                    break;
                case ContentControl c:
                    Render(c.Content, lines, pressable);
                    break;
            }
        }

        /// <summary>
        /// Standard input: a number presses that control of the screen, q ends the app.
        /// </summary>
        internal void ReadInput(CoreDispatcher dispatcher)
        {
            var input = Console.In;
            new Thread(() =>
            {
                string line;
                while (!dispatcher.Stopped && (line = input.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == "q")
                        dispatcher.Stop();
                    else if (int.TryParse(line, out var n))
                        dispatcher.Post(() => { if (n >= 1 && n <= pressable.Count) pressable[n - 1].Press(); });
                }
            }) { IsBackground = true }.Start();
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public sealed class DependencyProperty
    {
        internal string Name;
        internal Type PropertyType;
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) =>
            ownerType == null ? throw new ArgumentNullException(nameof(ownerType))
            : new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata };
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// Raised after a value changed, for the bindings.
        /// </summary>
        internal event Action<DependencyProperty> ValueChanged;

        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out var value) ? value : dp.Metadata.DefaultValue;

        /// <summary>
        /// Stores the value; only a change calls the metadata's callback.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            if (Equals(old, value))
                return;
            values[dp] = value;
            dp.Metadata.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(value));
            ValueChanged?.Invoke(dp);
        }
    }

    public class UIElement : DependencyObject { }

    public class FrameworkElement : UIElement
    {
        internal readonly List<Binding> Bindings = new List<Binding>();
        private object dataContext;

        /// <summary>
        /// The source of the {Binding} expressions that this element's XAML holds.
        /// </summary>
        public object DataContext
        {
            get => dataContext;
            set
            {
                dataContext = value;
                Bindings.ForEach(b => b.Attach(value));
            }
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs { }

    /// <summary>
    /// Raises Tick on the UI thread every Interval while it runs.
    /// </summary>
    public class DispatcherTimer
    {
        private Timer timer;
        public TimeSpan Interval { get; set; }
        public event EventHandler<object> Tick;

        public void Start()
        {
            var dispatcher = CoreApplication.MainView.Dispatcher;
            Stop();
            Timer own = null;
            own = timer = new Timer(_ =>
            {
                if (dispatcher.Stopped)
                    own.Dispose();
                dispatcher.Post(() => { if (timer == own) Tick?.Invoke(this, null); });
            }, null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class Control : FrameworkElement
    {
        internal virtual void Press() { }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Page : UserControl { }

    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public static DependencyProperty TextProperty { get; } = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal override void Press() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class CheckBox : ContentControl
    {
        public static DependencyProperty IsCheckedProperty { get; } = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckBox), new PropertyMetadata(false));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        internal override void Press() => IsChecked = IsChecked != true;
    }

    public class ToggleSwitch : Control
    {
        public static DependencyProperty IsOnProperty { get; } = DependencyProperty.Register("IsOn", typeof(bool), typeof(ToggleSwitch), new PropertyMetadata(false));
        public bool IsOn { get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public event RoutedEventHandler Toggled;

        internal override void Press()
        {
            IsOn = !IsOn;
            Toggled?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ListBox : Control
    {
        private object scrolledTo;
        public object ItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }
        /// <summary>
        /// A plain value in this stub that raises no SelectionChanged, unlike UWP's ListBox.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
        public object SelectedItem => Items.ElementAtOrDefault(SelectedIndex);
        /// <summary>
        /// Only records the item, which decides the at most five items printed; unlike UWP, nothing
        /// scrolls.
        /// </summary>
        public void ScrollIntoView(object item) => scrolledTo = item;

        private List<object> Items => (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>
        /// The last few items, ending at the one scrolled into view.
        /// </summary>
        internal IEnumerable<object> Shown()
        {
            const int visible = 5;
            var items = Items;
            var end = items.IndexOf(scrolledTo);
            if (end < 0)
                end = Math.Min(items.Count, visible) - 1;
            return items.Skip(Math.Max(0, end - visible + 1)).Take(Math.Min(end + 1, visible));
        }
    }

    /// <summary>
    /// Creates the page through the app's IXamlMetadataProvider when it has one.
    /// </summary>
    public class Frame : ContentControl
    {
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// The parameter is ignored in this stub, unlike UWP, which hands it to the new page's
        /// OnNavigatedTo.
        /// </summary>
        public bool Navigate(Type sourcePageType, object parameter)
        {
            try
            {
                var type = (Application.Current as Markup.IXamlMetadataProvider)?.GetXamlType(sourcePageType);
                Content = type != null ? type.ActivateInstance() : Activator.CreateInstance(sourcePageType);
                return true;
            }
            catch (Exception)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(sourcePageType));
                return false;
            }
        }
    }
}

namespace Windows.UI.Xaml.Navigation
{
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationFailedEventArgs
    {
        internal NavigationFailedEventArgs(Type sourcePageType) { SourcePageType = sourcePageType; }
        public Type SourcePageType { get; }
    }
}

namespace Windows.UI.Xaml.Markup
{
    public interface IXamlType
    {
        object ActivateInstance();
    }

    public interface IXamlMetadataProvider
    {
        IXamlType GetXamlType(Type type);
        IXamlType GetXamlType(string fullName);
        XmlnsDefinition[] GetXmlnsDefinitions();
    }

    public struct XmlnsDefinition { }
}

namespace Windows.UI.Xaml.Media
{
    public class ImageSource : DependencyObject { }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0 }

    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        /// <summary>
        /// Stored but never read in this stub, unlike UWP, where it changes how the image is
        /// loaded.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }

        /// <summary>
        /// Reads the picture's size from its JPEG header; other data fails as an undecodable image.
        /// </summary>
        public async Task SetSourceAsync(IRandomAccessStream streamSource)
        {
            var bytes = new System.IO.MemoryStream();
            await ((RandomAccessStream)streamSource).Stream.CopyToAsync(bytes);
            var b = bytes.ToArray();
            for (int i = 2; b.Length > 1 && b[0] == 0xFF && b[1] == 0xD8 && i + 8 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
            {
                int marker = b[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    PixelHeight = b[i + 5] << 8 | b[i + 6];
                    PixelWidth = b[i + 7] << 8 | b[i + 8];
                    return;
                }
            }
            throw new ArgumentException("The image cannot be decoded.");
        }
    }
}
