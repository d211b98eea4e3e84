// Stands in for the rest of WPF's PresentationFramework (Mono has none) so that the studio's view models and views load in
// headless tests: only the types their fields, bases and signatures name, empty but for the few members that run without
// a screen. Headless tests only.
namespace System.Windows
{
    /// <summary>The application object: made current by its constructor, on a dispatcher of its own thread (never run).</summary>
    public class Application : Threading.DispatcherObject
    {
        public Application()
        {
            Threading.Dispatcher.CurrentDispatcher.VerifyAccess();
            // Unlike WPF, which throws when a second Application is created in the same AppDomain,
            // this stub lets each new instance replace Current.
            Current = this;
        }

        public static Application Current { get; private set; }

        public Window MainWindow { get; set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public event ExitEventHandler Exit;

        /// <summary>
        /// Only this application's own Resources are searched. WPF's TryFindResource also looks in
        /// system and theme resources before giving null.
        /// </summary>
        public object TryFindResource(object resourceKey) => Resources.Contains(resourceKey) ? Resources[resourceKey] : null;
    }

    public delegate void ExitEventHandler(object sender, ExitEventArgs e);

    /// <summary>Never laid out or shown: Loaded and Unloaded are kept but not raised.</summary>
    public class FrameworkElement : UIElement
    {
        public Input.Cursor Cursor { get; set; }

        public object DataContext { get; set; }

        public bool IsLoaded => false;

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;
    }

    public class Window : Controls.ContentControl
    {
        // No windows headless.
        public static Window GetWindow(DependencyObject dependencyObject) => null;

        // Never closed headless: kept but not raised.
        public event ComponentModel.CancelEventHandler Closing;
    }

    public class ResourceDictionary
    {
        private readonly Collections.Generic.Dictionary<object, object> _resources = new Collections.Generic.Dictionary<object, object>();

        public object this[object key]
        {
            get => _resources.TryGetValue(key, out var value) ? value : null;
            set => _resources[key] = value;
        }

        public bool Contains(object key) => _resources.ContainsKey(key);
    }

    public struct Thickness { }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl { }

    public class HeaderedContentControl : ContentControl { }

    public class TabItem : HeaderedContentControl { }

    public class ItemsControl : Control { }

    public class HeaderedItemsControl : ItemsControl { }

    public class TabControl : Primitives.Selector { }

    public class ListBox : Primitives.Selector { }

    public class ListBoxItem : ContentControl { }

    public class ListView : ListBox { }

    public class ListViewItem : ListBoxItem { }

    public class ComboBox : Primitives.Selector { }

    public class TreeView : ItemsControl { }

    public class TreeViewItem : HeaderedItemsControl { }

    public class DataGrid : Primitives.Selector { }

    public class DataGridRow : Control { }

    public class Expander : HeaderedContentControl { }

    public class Button : ContentControl { }

    public class CheckBox : Primitives.ToggleButton { }

    public class RadioButton : Primitives.ToggleButton { }

    public class TextBlock : FrameworkElement { }

    public class TextBox : Control { }

    public class Panel : FrameworkElement { }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class ColumnDefinition { }

    public class RowDefinition { }

    public class GridView { }

    public class DataTemplateSelector { }

    public class StyleSelector { }

    public abstract class ValidationRule
    {
        public abstract ValidationResult Validate(object value, Globalization.CultureInfo cultureInfo);
    }

    public enum SelectionMode { Single, Multiple, Extended }

    public enum DataGridSelectionMode { Single, Extended }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl { }

    public class ToggleButton : ContentControl { }

    public class Thumb : Control { }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, Globalization.CultureInfo culture);

        object[] ConvertBack(object value, Type[] targetTypes, object parameter, Globalization.CultureInfo culture);
    }

    public class CollectionViewSource
    {
        public object Source { get; set; }

        public Collections.ObjectModel.ObservableCollection<ComponentModel.GroupDescription> GroupDescriptions { get; } = new Collections.ObjectModel.ObservableCollection<ComponentModel.GroupDescription>();

        /// <summary>
        /// Each read builds a new view over Source, so a Filter set on one view is lost on the next
        /// read. The Filter event and GroupDescriptions are ignored. WPF keeps one view, which is
        /// null while Source is null.
        /// </summary>
        public ComponentModel.ICollectionView View => new CollectionView((Collections.IEnumerable)Source);

        public event FilterEventHandler Filter;
    }
}

namespace System.Windows.Documents
{
    public class Adorner : FrameworkElement { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}

namespace System.Windows
{
    public class DataTemplate { }

    public class ExitEventArgs : EventArgs { }

    public class FrameworkElementFactory { }

    public class ResourceKey { }

    public class SizeChangedEventArgs : RoutedEventArgs { }

    public class StartupEventArgs : EventArgs { }

    public class Style { }

    public struct GridLength { }
}

namespace System.Windows.Controls
{
    public class BooleanToVisibilityConverter { }

    public class Border { }

    public class DataGridCellEditEndingEventArgs : RoutedEventArgs { }

    public class DataGridColumn { }

    public class DataGridPreparingCellForEditEventArgs : RoutedEventArgs { }

    public class DataGridTemplateColumn { }

    public class DataGridTextColumn { }

    public class DockPanel { }

    public class Image { }

    public class PasswordBox { }

    public class ScrollViewer { }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class Viewbox { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public enum Dock { }
}

namespace System.Windows.Controls.Primitives
{
    public class DragCompletedEventArgs : RoutedEventArgs { }

    public class DragStartedEventArgs : RoutedEventArgs { }

    public class Popup { }
}

namespace System.Windows.Data
{
    public class Binding { }

    public class FilterEventArgs : EventArgs { }

    public delegate void FilterEventHandler(object sender, FilterEventArgs e);
}

namespace System.Windows.Shapes
{
    public class Rectangle { }
}

namespace System.Windows.Controls
{
    public class DataGridBeginningEditEventArgs : RoutedEventArgs { }
}

// The file picker the resource file editor opens. No screen headless: a test stands in for the
// user by naming the file the next dialog returns (none named: the user cancels).
namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        public bool? ShowDialog() => RunDialog();

        protected abstract bool RunDialog();
    }

    public abstract class FileDialog : CommonDialog
    {
        public string FileName { get; set; }
    }

    public sealed class OpenFileDialog : FileDialog
    {
        public static string NextFileName { get; set; }

        protected override bool RunDialog()
        {
            FileName = NextFileName;
            NextFileName = null;
            return FileName != null;
        }
    }
}

namespace System.Windows.Data
{
    /// <summary>A view over a source: only its filter applies (no grouping, sorting or currency).</summary>
    public class CollectionView : ComponentModel.ICollectionView
    {
        public CollectionView(Collections.IEnumerable collection) => SourceCollection = collection;

        public Collections.IEnumerable SourceCollection { get; }

        public Predicate<object> Filter { get; set; }

        /// <summary>
        /// The filter is evaluated again on every enumeration, so changes show without Refresh. WPF
        /// applies a new filter only when it is set or refreshed.
        /// </summary>
        public Collections.IEnumerator GetEnumerator() => Linq.Enumerable.Where(Linq.Enumerable.Cast<object>(SourceCollection), item => Filter == null || Filter(item)).GetEnumerator();

        public bool Contains(object item) => Linq.Enumerable.Contains(Linq.Enumerable.Cast<object>(this), item);

        public IDisposable DeferRefresh() => null;

        public bool MoveCurrentTo(object item) => false;

        public bool MoveCurrentToFirst() => false;

        public bool MoveCurrentToLast() => false;

        public bool MoveCurrentToNext() => false;

        public bool MoveCurrentToPosition(int position) => false;

        public bool MoveCurrentToPrevious() => false;

        public void Refresh() { }

        public bool CanFilter => true;

        public bool CanGroup => false;

        public bool CanSort => false;

        public Globalization.CultureInfo Culture { get; set; }

        public object CurrentItem => null;

        public int CurrentPosition => -1;

        public Collections.ObjectModel.ObservableCollection<ComponentModel.GroupDescription> GroupDescriptions { get; } = new Collections.ObjectModel.ObservableCollection<ComponentModel.GroupDescription>();

        public Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups => null;

        public bool IsCurrentAfterLast => false;

        public bool IsCurrentBeforeFirst => true;

        public bool IsEmpty => !GetEnumerator().MoveNext();

        public ComponentModel.SortDescriptionCollection SortDescriptions => null;

        public event EventHandler CurrentChanged;

        public event ComponentModel.CurrentChangingEventHandler CurrentChanging;

        public event Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
    }

    public class PropertyGroupDescription : ComponentModel.GroupDescription
    {
        public PropertyGroupDescription(string propertyName) => PropertyName = propertyName;

        public string PropertyName { get; set; }

        /// <summary>
        /// Always null, unlike WPF, which returns the value of the named property of the item.
        /// </summary>
        public override object GroupNameFromItem(object item, int level, Globalization.CultureInfo culture) => null;
    }
}
