// Stands in for WPF's PresentationCore (Mono has none) so that the studio's view models load in headless tests: only
// the types their fields, bases and signatures name, empty but for the few members that run without a screen. Headless
// tests only; the studio builds against the real WPF.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }

    public class RoutedEventArgs : EventArgs { }

    public class UIElement : Media.Visual
    {
        public Media.Effects.Effect Effect { get; set; }

        public Input.CommandBindingCollection CommandBindings { get; } = new Input.CommandBindingCollection();

        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement));

        /// <summary>
        /// Does nothing. WPF's BeginAnimation starts animating the property.
        /// </summary>
        public void BeginAnimation(DependencyProperty dp, Media.Animation.AnimationTimeline animation) { }
    }
}

namespace System.Windows.Input
{
    public class Cursor { }

    public class CommandBindingCollection : Collections.IEnumerable
    {
        private readonly Collections.Generic.List<CommandBinding> _bindings = new Collections.Generic.List<CommandBinding>();

        public int Add(CommandBinding commandBinding)
        {
            _bindings.Add(commandBinding);
            return _bindings.Count - 1;
        }

        public Collections.IEnumerator GetEnumerator() => _bindings.GetEnumerator();
    }

    public delegate void ExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e);

    public delegate void CanExecuteRoutedEventHandler(object sender, CanExecuteRoutedEventArgs e);

    public class CommandBinding
    {
        public CommandBinding(ICommand command, ExecutedRoutedEventHandler executed = null, CanExecuteRoutedEventHandler canExecute = null)
        {
            Command = command;
            Executed += executed;
            CanExecute += canExecute;
        }

        public ICommand Command { get; set; }

        public event ExecutedRoutedEventHandler Executed;

        public event CanExecuteRoutedEventHandler CanExecute;
    }

    public class RoutedCommand : ICommand
    {
        public RoutedCommand(string name = null) { Name = name; }

        public string Name { get; }

        public InputGestureCollection InputGestures { get; } = new InputGestureCollection();

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always false. WPF instead asks the command bindings along the route from the focused
        /// element.
        /// </summary>
        public bool CanExecute(object parameter) => false;

        /// <summary>
        /// Does nothing. WPF raises Executed on the bindings along that route.
        /// </summary>
        public void Execute(object parameter) { }
    }

    public class RoutedUICommand : RoutedCommand
    {
        public RoutedUICommand(string name = null) : base(name) { }
    }

    public static class ApplicationCommands
    {
        /// <summary>
        /// These commands have no input gestures here. In WPF, Copy, Cut, Paste and Save come with
        /// Ctrl+C, Ctrl+X, Ctrl+V and Ctrl+S.
        /// </summary>
        public static RoutedUICommand Close { get; } = new RoutedUICommand(nameof(Close));

        public static RoutedUICommand Copy { get; } = new RoutedUICommand(nameof(Copy));

        public static RoutedUICommand Cut { get; } = new RoutedUICommand(nameof(Cut));

        public static RoutedUICommand Paste { get; } = new RoutedUICommand(nameof(Paste));

        public static RoutedUICommand Save { get; } = new RoutedUICommand(nameof(Save));
    }

    public static class NavigationCommands
    {
        public static RoutedUICommand BrowseBack { get; } = new RoutedUICommand(nameof(BrowseBack));

        public static RoutedUICommand BrowseForward { get; } = new RoutedUICommand(nameof(BrowseForward));
    }

    /// <summary>No pointer here: the override cursor is only kept.</summary>
    public static class Mouse
    {
        public static Cursor OverrideCursor { get; set; }
    }

    public class ExecutedRoutedEventArgs : RoutedEventArgs { }

    public class CanExecuteRoutedEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Media
{
    public class Visual : DependencyObject { }

    public class ImageSource { }

    public class Brush { }

    public struct Color { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource { }

    public class BitmapImage : BitmapSource { }
}

namespace System.Windows
{
    public class DataObjectPastingEventArgs : RoutedEventArgs { }

    public class RoutedEvent { }

    public class SizeChangedInfo { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum TextWrapping { }

    public struct Duration
    {
        /// <summary>
        /// Accepts a negative span, for which WPF's constructor throws an ArgumentException.
        /// </summary>
        public Duration(TimeSpan timeSpan) => TimeSpan = timeSpan;

        public TimeSpan TimeSpan { get; }
    }

    public struct FontWeight { }
}

namespace System.Windows.Input
{

    public class KeyEventArgs : RoutedEventArgs { }

    public class MouseButtonEventArgs : RoutedEventArgs { }

    public class MouseEventArgs : RoutedEventArgs { }

    public class MouseWheelEventArgs : RoutedEventArgs { }

    public class TextCompositionEventArgs : RoutedEventArgs { }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);
}

namespace System.Windows.Media
{
    public class BitmapCache { }

    public class Drawing { }

    public class DrawingGroup { }

    public class FontFamily { }

    public class Geometry { }

    public class RotateTransform { }

    public class SolidColorBrush { }

    public class Typeface { }

    public class VisualCollection { }
}

namespace System.Windows.Media.Animation
{
    public class DoubleAnimation : AnimationTimeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap { }
}

namespace System.Windows.Media.Effects
{
    public class Effect : Animation.Animatable { }

    public class BlurEffect : Effect
    {
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(nameof(Radius), typeof(double), typeof(BlurEffect));

        /// <summary>
        /// A plain property not backed by RadiusProperty, so it starts at 0. WPF stores Radius in
        /// RadiusProperty with a default of 5.
        /// </summary>
        public double Radius { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Animatable : Freezable
    {
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        public void BeginAnimation(DependencyProperty dp, AnimationTimeline animation) { }
    }

    public class AnimationTimeline : Timeline { }
}

namespace System.Windows
{
    /// <summary>Clipboard formats by name (the process editor's clipboard names its own at type load).</summary>
    public static class DataFormats
    {
        /// <summary>
        /// Returns a new format with only a name on each call. WPF registers the name with the
        /// clipboard and gives the format an Id.
        /// </summary>
        public static DataFormat GetDataFormat(string format) => new DataFormat(format);
    }

    public sealed class DataFormat
    {
        public DataFormat(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>Never runs: Completed is kept but not raised.</summary>
    public class Timeline : Animatable
    {
        public Duration Duration { get; set; }

        public bool AutoReverse { get; set; }

        public event EventHandler Completed;
    }
}

namespace System.Windows.Input
{
    /// <summary>Key gestures of routed commands (the shell adds Ctrl+W to Close): no keyboard here, never matched.</summary>
    public class InputGesture { }

    public class KeyGesture : InputGesture
    {
        /// <summary>
        /// Key and modifiers are dropped. WPF keeps them and throws NotSupportedException for a
        /// combination it cannot match, such as a plain letter key with no modifier.
        /// </summary>
        public KeyGesture(Key key, ModifierKeys modifiers)
        {
        }
    }

    public sealed class InputGestureCollection
    {
        private readonly Collections.Generic.List<InputGesture> _gestures = new Collections.Generic.List<InputGesture>();

        public int Add(InputGesture inputGesture)
        {
            _gestures.Add(inputGesture);
            return _gestures.Count - 1;
        }
    }
}
