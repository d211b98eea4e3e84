/*
 * Extends the standard combo box with styling properties for the arrow, the items and a watermark,
 * plus optional sorting and virtualization of the drop-down list. When a new items source arrives,
 * the control takes that source's default collection view and, if SortItems is on, rebuilds its
 * sort descriptions from the comma-separated SortMember. Changing SortMember later re-runs the
 * same sorting on the stored view. A change of selected item flips IsWatermarkVisible, and a
 * change of VirtualizeItems swaps the items panel between a virtualizing and a plain stack panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// Most dependency properties here only carry values for a template to bind to. The only logic
    /// is in the change callbacks and in the items-source override.
    /// </summary>
    public class RenravelComboBox : ComboBox
    {
        /// <summary>
        /// The five arrow and highlight properties have the same names and types as those on
        /// RenravelComboBoxToggleButton, so a template can bind them across one to one.
        /// </summary>
        public static readonly DependencyProperty ArrowDisabledForegroundProperty = DependencyProperty.Register("ArrowDisabledForeground", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty ArrowForegroundProperty = DependencyProperty.Register("ArrowForeground", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty ArrowGeometryProperty = DependencyProperty.Register("ArrowGeometry", typeof(Geometry), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty ArrowPaddingProperty = DependencyProperty.Register("ArrowPadding", typeof(Thickness), typeof(RenravelComboBox), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty EmptySelectionTemplateProperty = DependencyProperty.Register("EmptySelectionTemplate", typeof(DataTemplate), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty HighlightBackgroundProperty = DependencyProperty.Register("HighlightBackground", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        /// <summary>
        /// Starts true, which matches the starting null selection; OnSelectedItemChanged keeps it
        /// in step from then on.
        /// </summary>
        public static readonly DependencyProperty IsWatermarkVisibleProperty = DependencyProperty.Register("IsWatermarkVisible", typeof(bool), typeof(RenravelComboBox), new PropertyMetadata(true));
        public static readonly DependencyProperty ItemBorderBrushProperty = DependencyProperty.Register("ItemBorderBrush", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty ItemBorderThicknessProperty = DependencyProperty.Register("ItemBorderThickness", typeof(Thickness), typeof(RenravelComboBox), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty ItemDefaultBackgroundBrushProperty = DependencyProperty.Register("ItemDefaultBackgroundBrush", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty ItemDefaultForegroundBrushProperty = DependencyProperty.Register("ItemDefaultForegroundBrush", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        /// <summary>
        /// NaN is the default, so no fixed height is set unless one is given. AffectsMeasure makes
        /// a change trigger a new layout measure pass.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(RenravelComboBox), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ItemHighlightBackgroundBrushProperty = DependencyProperty.Register("ItemHighlightBackgroundBrush", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty ItemHighlightForegroundBrushProperty = DependencyProperty.Register("ItemHighlightForegroundBrush", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty SelectedItemTemplateProperty = DependencyProperty.Register("SelectedItemTemplate", typeof(DataTemplate), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        /// <summary>
        /// Read only inside OnItemsSourceChanged, so toggling it has no effect until the next items
        /// source is assigned.
        /// </summary>
        public static readonly DependencyProperty SortItemsProperty = DependencyProperty.Register("SortItems", typeof(bool), typeof(RenravelComboBox), new PropertyMetadata(true));
        /// <summary>
        /// Default "Name": the first generic argument of the source type needs a public property
        /// called Name, or no sort is applied.
        /// </summary>
        public static readonly DependencyProperty SortMemberProperty = DependencyProperty.Register("SortMember", typeof(string), typeof(RenravelComboBox), new PropertyMetadata("Name", new PropertyChangedCallback(OnSortMemberChanged)));
        /// <summary>
        /// The callback fires only on a real change of value, so the default false installs
        /// nothing. The panel then stays whatever the style or base control supplies until the
        /// value is first set to true.
        /// </summary>
        public static readonly DependencyProperty VirtualizeItemsProperty = DependencyProperty.Register("VirtualizeItems", typeof(bool), typeof(RenravelComboBox), new PropertyMetadata(false, new PropertyChangedCallback(OnVirtualizeItemsChanged)));
        public static readonly DependencyProperty WatermarkForegroundProperty = DependencyProperty.Register("WatermarkForeground", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty WatermarkHighlightForegroundProperty = DependencyProperty.Register("WatermarkHighlightForeground", typeof(Brush), typeof(RenravelComboBox), new PropertyMetadata((object)null));
        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register("WatermarkText", typeof(string), typeof(RenravelComboBox), new PropertyMetadata((object)null));

        /// <summary>
        /// Setting this replaces ItemsPanel through OnVirtualizeItemsChanged, overwriting any panel
        /// set in XAML or a style.
        /// </summary>
        public bool VirtualizeItems
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (bool) GetValue(VirtualizeItemsProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(VirtualizeItemsProperty, value);
            }
        }

        /// <summary>
        /// Comma-separated list of property names, each trimmed and applied as an ascending sort in
        /// the order given; names with no matching property are skipped.
        /// </summary>
        public string SortMember
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (string) GetValue(SortMemberProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(SortMemberProperty, value);
            }
        }

        public bool SortItems
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (bool) GetValue(SortItemsProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(SortItemsProperty, value);
            }
        }

        public Brush WatermarkHighlightForeground
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(WatermarkHighlightForegroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(WatermarkHighlightForegroundProperty, value);
            }
        }

        public Brush WatermarkForeground
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(WatermarkForegroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(WatermarkForegroundProperty, value);
            }
        }

        /// <summary>
        /// Set from OnSelectedItemChanged as a local value, so a value set here by hand is
        /// overwritten on the next selection change.
        /// </summary>
        public bool IsWatermarkVisible
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (bool) GetValue(IsWatermarkVisibleProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(IsWatermarkVisibleProperty, value);
            }
        }

        public DataTemplate SelectedItemTemplate
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (DataTemplate) GetValue(SelectedItemTemplateProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(SelectedItemTemplateProperty, value);
            }
        }

        public Brush ItemHighlightBackgroundBrush
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ItemHighlightBackgroundBrushProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ItemHighlightBackgroundBrushProperty, value);
            }
        }

        public Brush ItemHighlightForegroundBrush
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ItemHighlightForegroundBrushProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ItemHighlightForegroundBrushProperty, value);
            }
        }

        public Brush ItemDefaultBackgroundBrush
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ItemDefaultBackgroundBrushProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ItemDefaultBackgroundBrushProperty, value);
            }
        }

        public Brush ItemDefaultForegroundBrush
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ItemDefaultForegroundBrushProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ItemDefaultForegroundBrushProperty, value);
            }
        }

        public Thickness ItemBorderThickness
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Thickness) GetValue(ItemBorderThicknessProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ItemBorderThicknessProperty, value);
            }
        }

        public Brush ItemBorderBrush
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ItemBorderBrushProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ItemBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// The length converter lets XAML give this as a unit string or "Auto", which maps to NaN.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double ItemHeight
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (double) GetValue(ItemHeightProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }

        public DataTemplate EmptySelectionTemplate
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (DataTemplate) GetValue(EmptySelectionTemplateProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(EmptySelectionTemplateProperty, value);
            }
        }

        public string WatermarkText
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (string) GetValue(WatermarkTextProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(WatermarkTextProperty, value);
            }
        }

        public Thickness ArrowPadding
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Thickness) GetValue(ArrowPaddingProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowPaddingProperty, value);
            }
        }

        public Brush ArrowDisabledForeground
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ArrowDisabledForegroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowDisabledForegroundProperty, value);
            }
        }

        public Brush ArrowForeground
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ArrowForegroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowForegroundProperty, value);
            }
        }

        public Geometry ArrowGeometry
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Geometry) GetValue(ArrowGeometryProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowGeometryProperty, value);
            }
        }

        public Brush HighlightBackground
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(HighlightBackgroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(HighlightBackgroundProperty, value);
            }
        }

        /// <summary>
        /// The default view of the current items source, kept so that OnSortMemberChanged can
        /// re-sort it later; only OnItemsSourceChanged assigns it.
        /// </summary>
        protected ICollectionView CollectionView { [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Attaches OnSelectedItemChanged to the inherited SelectedItem property for this type
        /// only, which is what drives the watermark flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        static RenravelComboBox()
        {
            Selector.SelectedItemProperty.OverrideMetadata(typeof(RenravelComboBox), new FrameworkPropertyMetadata()
            {
                PropertyChangedCallback = new PropertyChangedCallback(OnSelectedItemChanged)
            });
        }

        /// <summary>
        /// Takes and sorts the view only when SortItems is true and the
        /// IsInstanceOf&lt;ICollectionView&gt; helper does not report true for the new source. A
        /// default view is shared by every control bound to the same collection, so its sort shows
        /// up in all of them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (SortItems && !newValue.IsInstanceOf<ICollectionView>())
            {
                CollectionView = CollectionViewSource.GetDefaultView(newValue);
                // With no source there is no type to inspect, so the sort step is skipped here.
                if (newValue != null)
                    UpdateCollectionView(CollectionView, newValue.GetType(), SortMember);
            }
        }

        /// <summary>
        /// Returns the public instance properties of a type; UpdateCollectionView uses this to
        /// check that a sort member exists on the item type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<PropertyInfo> GetTypeProperties(Type type)
        {
            // Reflection on an interface returns only the properties it declares, not those of the
            // interfaces it extends. So interfaces need their own breadth-first walk.
            if (type.IsInterface)
            {
                List<PropertyInfo> propertyInfoList = new List<PropertyInfo>();
                // typeList records every interface already queued, so one that is reached along
                // two paths is visited only once.
                List<Type> typeList = new List<Type>();
                Queue<Type> typeQueue = new Queue<Type>();
                typeList.Add(type);
                typeQueue.Enqueue(type);
                while (typeQueue.Count > 0)
                {
                    Type interfaceType = typeQueue.Dequeue();
                    // GetInterfaces on an interface returns all the interfaces it inherits, and
                    // each one not yet seen joins the queue.
                    foreach (Type baseInterface in interfaceType.GetInterfaces())
                    {
                        if (!typeList.Contains(baseInterface))
                        {
                            typeList.Add(baseInterface);
                            typeQueue.Enqueue(baseInterface);
                        }
                    }

                    // Skips properties already collected, so the list holds each PropertyInfo
                    // once.
                    IEnumerable<PropertyInfo> propertyInfos = interfaceType.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public).Where(typeProperty => !propertyInfoList.Contains(typeProperty));
                    // Inserting at index 0 puts properties from interfaces visited later ahead of
                    // earlier ones. For IB extending IA, the walk visits IB and then IA, so IA's
                    // properties end up first.
                    propertyInfoList.InsertRange(0, propertyInfos);
                }

                return propertyInfoList;
            }

            // Classes and structs already report inherited public properties, so a single call is
            // enough here.
            BindingFlags bindingFlags = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public;
            return type.GetProperties(bindingFlags).ToList<PropertyInfo>();
        }

        /// <summary>
        /// Builds the items panel in code through a FrameworkElementFactory and assigns it to
        /// ItemsPanel, replacing whatever panel was there.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnVirtualizeItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                FrameworkElementFactory elementFactory = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
                ((RenravelComboBox) o).ItemsPanel = new ItemsPanelTemplate()
                {
                    VisualTree = elementFactory
                };
            }
            else
            {
                // Switching back uses a plain StackPanel flagged as the items host, so the combo
                // box places its items into it without virtualizing.
                FrameworkElementFactory elementFactory = new FrameworkElementFactory(typeof(StackPanel));
                elementFactory.SetValue(Panel.IsItemsHostProperty, true);
                ((RenravelComboBox) o).ItemsPanel = new ItemsPanelTemplate()
                {
                    VisualTree = elementFactory
                };
            }
        }

        /// <summary>
        /// Any non-null selection hides the watermark and clearing the selection shows it again;
        /// the callback writes a local value to the property each time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnSelectedItemChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                o.SetValue(IsWatermarkVisibleProperty, false);
            else
                o.SetValue(IsWatermarkVisibleProperty, true);
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnSortMemberChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Guards against the callback running on another type; only this control holds a
            // CollectionView.
            if (!(o is RenravelComboBox renravelComboBox))
                return;

            ICollectionView collectionView = renravelComboBox.CollectionView;
            // The view is null until a source has been assigned with SortItems on, and then
            // nothing is re-sorted.
            if (collectionView != null)
                UpdateCollectionView(collectionView, collectionView.SourceCollection.GetType(), renravelComboBox.SortMember);
        }

        /// <summary>
        /// The type argument is the source collection's runtime type, whose first generic argument
        /// is taken as the item type used to check member names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateCollectionView(ICollectionView collectionView, Type type, string sortMember)
        {
            if (collectionView == null)
                return;

            // Views that cannot sort are left as they are, and no refresh is made.
            if (!collectionView.CanSort)
                return;

            // Cleared first so that the new SortMember fully replaces the previous sort rather
            // than adding to it.
            collectionView.SortDescriptions.Clear();
            // Example: "LastName, FirstName" splits into "LastName" and " FirstName". Each is
            // trimmed, and for a List<Person> with both properties this yields two ascending
            // sorts, by last name and then by first name.
            string[] sortMemberNames = sortMember.Split(new char[1] { ',' });
            for (int index = 0; index < sortMemberNames.Length; ++index)
            {
                string sortMemberProperty = sortMemberNames[index];
                // Blank entries, such as the empty piece that "Name," produces, are ignored.
                if (!string.IsNullOrWhiteSpace(sortMemberProperty))
                {
                    // A non-generic source, such as a plain array, has no generic arguments, so no
                    // sort description is added; the view is still cleared and refreshed.
                    Type[] genericArguments = type.GetGenericArguments();
                    // The name must match a property exactly, case included, after trimming; a
                    // misspelt or absent member is dropped without any error.
                    if (genericArguments.IsNotEmpty() && GetTypeProperties(genericArguments[0]).Any(property => object.Equals(property.Name, sortMemberProperty.Trim())))
                        collectionView.SortDescriptions.Add(new SortDescription(sortMemberProperty.Trim(), ListSortDirection.Ascending));
                }
            }

            // Refresh makes the view re-sort now, including after a Clear that left no sort
            // descriptions.
            collectionView.Refresh();
        }
    }
}
