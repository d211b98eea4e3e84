/*
 * Lays out named regions, each an expander paired with its own grid row, and resizes the rows as
 * expanders open and close. The comma-separated Regions string names the regions; for each name X
 * the template must supply an ExpanderX and a RowX part. When the template is applied, each row's
 * template height is stored and an IsExpanded change handler is hooked on each expander. On first
 * Loaded, collapsed expanders shrink their rows to toggle-button height. Each later toggle
 * restores stored heights for open rows, shrinks the toggled row if it closed, and turns
 * ToggleEnabled off when exactly one expander is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelViewRegionLayout : Control
    {
        /// <summary>
        /// Height of each region row as defined by the template, captured before any collapsing so
        /// an expanding row can get its original size back.
        /// </summary>
        private readonly Dictionary<RowDefinition, GridLength> m_ExpanderRows;
        public static readonly DependencyProperty ContentRegionContentProperty = DependencyProperty.Register(nameof(ContentRegionContent), typeof(object), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty ContentRegionTextProperty = DependencyProperty.Register(nameof(ContentRegionText), typeof(string), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty FooterRegionContentProperty = DependencyProperty.Register(nameof(FooterRegionContent), typeof(object), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty FooterRegionTextProperty = DependencyProperty.Register(nameof(FooterRegionText), typeof(string), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty HeaderRegionContentProperty = DependencyProperty.Register(nameof(HeaderRegionContent), typeof(object), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty HeaderRegionTextProperty = DependencyProperty.Register(nameof(HeaderRegionText), typeof(string), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty RegionRegionContentProperty = DependencyProperty.Register(nameof(RegionRegionContent), typeof(object), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty RegionRegionTextProperty = DependencyProperty.Register(nameof(RegionRegionText), typeof(string), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public static readonly DependencyProperty RegionsProperty = DependencyProperty.Register(nameof(Regions), typeof(string), typeof(RenravelViewRegionLayout), new PropertyMetadata(null));
        public string RegionRegionText
        {
            get { return (string)GetValue(RegionRegionTextProperty); }
            set { SetValue(RegionRegionTextProperty, value); }
        }

        public object RegionRegionContent
        {
            get { return GetValue(RegionRegionContentProperty); }
            set { SetValue(RegionRegionContentProperty, value); }
        }

        public object FooterRegionContent
        {
            get { return GetValue(FooterRegionContentProperty); }
            set { SetValue(FooterRegionContentProperty, value); }
        }

        public object HeaderRegionContent
        {
            get { return GetValue(HeaderRegionContentProperty); }
            set { SetValue(HeaderRegionContentProperty, value); }
        }

        public object ContentRegionContent
        {
            get { return GetValue(ContentRegionContentProperty); }
            set { SetValue(ContentRegionContentProperty, value); }
        }

        public string HeaderRegionText
        {
            get { return (string)GetValue(HeaderRegionTextProperty); }
            set { SetValue(HeaderRegionTextProperty, value); }
        }

        public string ContentRegionText
        {
            get { return (string)GetValue(ContentRegionTextProperty); }
            set { SetValue(ContentRegionTextProperty, value); }
        }

        public string FooterRegionText
        {
            get { return (string)GetValue(FooterRegionTextProperty); }
            set { SetValue(FooterRegionTextProperty, value); }
        }

        public string Regions
        {
            get { return (string)GetValue(RegionsProperty); }
            set { SetValue(RegionsProperty, value); }
        }

        /// <summary>
        /// Built on first access from Regions and then cached; a name such as " Header" is trimmed,
        /// giving the part ExpanderHeader. Later changes to Regions do not rebuild the list.
        /// </summary>
        public IEnumerable<RenravelExpander> Expanders => m_Expanders ?? (m_Expanders = Regions.Split(',').Select(o => (RenravelExpander)GetTemplateChild("Expander" + o.Trim())).ToList());
        private IEnumerable<RenravelExpander> m_Expanders;

        /// <summary>
        /// Same lookup as Expanders, giving rows in the same order, e.g. RowHeader for Header.
        /// </summary>
        IEnumerable<RowDefinition> ExpanderRows => m_ExpanderRows1 ?? (m_ExpanderRows1 = Regions.Split(',').Select(o => (RowDefinition)GetTemplateChild("Row" + o.Trim())).ToList());
        private IEnumerable<RowDefinition> m_ExpanderRows1;

        static RenravelViewRegionLayout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelViewRegionLayout), new FrameworkPropertyMetadata(typeof(RenravelViewRegionLayout)));
        }
        
        public RenravelViewRegionLayout()
        {
            m_ExpanderRows = new Dictionary<RowDefinition, GridLength>();
        }

        /// <summary>
        /// Row heights must be recorded before OnLoaded shrinks collapsed rows, or the stored
        /// heights would be the collapsed ones.
        /// </summary>
        public override void OnApplyTemplate()
        {
            GetInitialRowHeights();

            AddIsExpandedChangedHandlers();

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is checked, then searched inside
        /// before the next sibling, and the first T found is returned; null for a null start or
        /// when nothing matches.
        /// </summary>
        static T Descendent<T>(DependencyObject o) where T : DependencyObject
        {
            if(o is null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject current = VisualTreeHelper.GetChild(o, i);
                if (current is T toggleButton)
                    return toggleButton;

                T descendent = Descendent<T>(current);
                if (descendent != null)
                    return descendent;
            }

            return null;
        }

        void AddIsExpandedChangedHandlers()
        {
            DependencyPropertyDescriptor.FromProperty(Expander.IsExpandedProperty, typeof(Expander));
            foreach (RenravelExpander expander in Expanders)
            {
                // Each handler captures its own expander, so a change reports which region was
                // toggled.
                DependencyObjectExtensions.AddValueChangedHandler(Expander.IsExpandedProperty, expander, () => ResetExpanderHeights(expander));
            }
        }

        void GetInitialRowHeights()
        {
            foreach (RowDefinition expanderRow in ExpanderRows)
            {
                m_ExpanderRows[expanderRow] = expanderRow.Height;
            }
        }

        RowDefinition GetExpanderRow(Expander o)
        {
            // Pairs an expander with its row by name: the text left after removing "Expander" is
            // prefixed with "Row", so ExpanderFooter maps to RowFooter.
            var expanderName = o.Name.RemoveAll("Expander");
            return (RowDefinition) GetTemplateChild($"Row{expanderName}");
        }

        Expander GetExpander(RowDefinition o)
        {
            // Reverse of GetExpanderRow, so RowFooter maps to ExpanderFooter.
            var expanderName = o.Name.RemoveAll("Row");
            return (Expander)GetTemplateChild($"Expander{expanderName}");
        }

        void OnLoaded(object o, RoutedEventArgs args)
        {
            // Unsubscribes at once so the collapse runs only on the first Loaded.
            Loaded -= OnLoaded;
            foreach (RenravelExpander expander in Expanders.Where(expander => !expander.IsExpanded))
            {
                var toggleButton = Descendent<ToggleButton>(expander);
                // Collapsed rows are sized from the toggle's ActualHeight, which is only set once
                // layout has run, hence the wait for Loaded; a toggle 22 pixels tall gives a row
                // height of 26.
                GetExpanderRow(expander).Height = new GridLength(toggleButton.ActualHeight + 4);
            }

            var qualifyingExpanders = Expanders.Where(expander => expander.IsExpanded).ToList();
            // With exactly one expander open, ToggleEnabled is turned off on it; otherwise the
            // values from the template are left as they are.
            if (qualifyingExpanders.Count == 1)
                qualifyingExpanders[0].ToggleEnabled = false;
        }

        void ResetExpanderHeights(Expander expander)
        {
            var currentExpanderRow = GetExpanderRow(expander);

            // Every open row, not only the toggled one, is reset to its stored template height.
            foreach (KeyValuePair<RowDefinition, GridLength> row in m_ExpanderRows)
            {
                if (GetExpander(row.Key).IsExpanded)
                    row.Key.Height = row.Value;
            }
            var qualifyingExpanders = Expanders.Where(currentExpander => currentExpander.IsExpanded).ToList();
            // One open expander gets ToggleEnabled off; with none or two or more open, every
            // expander whose ToggleEnabled is off is switched back on.
            if (qualifyingExpanders.Count == 1)
            {
                qualifyingExpanders[0].ToggleEnabled = false;
            }
            else
            {
                foreach (RenravelExpander currentExpander in Expanders.Where(currentExpander => !currentExpander.ToggleEnabled))
                {
                    currentExpander.ToggleEnabled = true;
                }
            }

            // An opened expander gets its stored height; a closed one shrinks to its toggle's
            // height plus 4, as in OnLoaded.
            if (expander.IsExpanded)
                currentExpanderRow.Height = m_ExpanderRows[currentExpanderRow];
            else
            {
                var toggleButton = Descendent<ToggleButton>(expander);
                currentExpanderRow.Height = new GridLength(toggleButton.ActualHeight + 4);
            }
        }
    }
}
