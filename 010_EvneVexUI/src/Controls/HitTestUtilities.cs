namespace EvneVex.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;
    using EvneVex.UI.Extensions;

    /// <summary>
    /// Utility for hit testing a control at a specific point for the cases of sorting columns.
    /// </summary>
    public static class HitTestUtilities
    {
        /// <summary>
        /// Hit test against an object for a particular type
        /// </summary>
        /// <typeparam name="T"> The type to test against. </typeparam>
        /// <param name="sender"> The object. </param>
        /// <param name="elementPosition"> The position of the hit test. </param>
        /// <returns> The test result. </returns>
        public static bool HitTestForType<T>(object sender, Point elementPosition)
            where T : UIElement
        {
            // True only when an element of type T sits at the point, or above the element hit, and
            // is visible. A sender that is not a Visual, or a point that hits nothing, gives
            // false.
            var hitTestElement = GetHitTestElementForType<T>(sender, elementPosition);
            if (hitTestElement == null)
            {
                return false;
            }

            return hitTestElement.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Common implementation for getting the Hit Test element.
        /// </summary>
        /// <typeparam name="T"> The type to look for during the hit test. </typeparam>
        /// <param name="sender"> The object. </param>
        /// <param name="elementPosition"> The position of the hit test. </param>
        /// <returns> The test result. </returns>
        private static T GetHitTestElementForType<T>(object sender, Point elementPosition)
            where T : UIElement
        {
            // We get the HitTestResult from the Visual only if the sender is a visual
            var visual = sender as Visual;
            // Only a Visual can be hit tested. Any other sender yields null, which every caller
            // treats as a miss.
            if (visual == null)
            {
                return default(T);
            }

            // Find the result of the hit test from the point.
            var result = VisualTreeHelper.HitTest(visual, elementPosition);
            // VisualTreeHelper.HitTest returns null when nothing hit-testable lies under the
            // point, such as a transparent gap with no background.
            if (result == null)
            {
                return default(T);
            }

            // Find the first instance of the visual parent of the specified type.
            return result.VisualHit.FirstAncestorOrSelfOfType<T>(true);
        }

        /// <summary>
        /// Hit test against an object for a GridViewHeaderColumn.
        /// </summary>
        /// <param name="sender"> The object. </param>
        /// <param name="elementPosition"> The position of the hit test. </param>
        /// <returns> The test result. </returns>
        public static bool HitTestForGridViewColumnHeader(object sender, Point elementPosition)
        {
            // Only a ListView sender is accepted. Any other sender returns false, even one whose
            // visual tree holds GridView column headers.
            var listView = sender as ListView;
            if (listView == null)
            {
                return false;
            }

            var columnHeader = GetHitTestElementForType<GridViewColumnHeader>(sender, elementPosition);
            if (columnHeader == null)
            {
                return false;
            }

            // Return true if the clicked element is a "Floating" type or is visible.
            if (columnHeader.Role == GridViewColumnHeaderRole.Floating || columnHeader.Visibility == Visibility.Visible)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hit test against an object for a DataGrid Types
        /// </summary>
        /// <param name="sender"> The object. </param>
        /// <param name="elementPosition"> The position of the hit test. </param>
        /// <returns> The test result. </returns>
        public static bool HitTestForDataGridTypes(object sender, Point elementPosition)
        {
            // The header checks below run only for a DataGrid sender. Anything else is a miss.
            var grid = sender as DataGrid;
            if (grid == null)
            {
                return false;
            }

            var columnHeader = GetHitTestElementForType<DataGridColumnHeader>(sender, elementPosition);
            if (columnHeader != null && columnHeader.Visibility == Visibility.Visible)
            {
                return true;
            }

            // Column headers are tested first, then row headers. A visible header of either kind
            // is enough to return true.
            var rowHeader = GetHitTestElementForType<DataGridRowHeader>(sender, elementPosition);
            if (rowHeader != null && rowHeader.Visibility == Visibility.Visible)
            {
                return true;
            }

            // Return true if no row is found or the data context of the row is the new item placeholder.
            var row = GetHitTestElementForType<DataGridRow>(sender, elementPosition);
            // So only a real data row gives false. Blank space below the last row finds no
            // DataGridRow and counts as true, and so does the new-item placeholder row.
            return row == null || object.Equals(row.DataContext, CollectionView.NewItemPlaceholder);
        }
        
        /// <summary>
        /// Hit test against an object for a DataGrid Types during DragOver
        /// </summary>
        /// <param name="sender"> The object. </param>
        /// <param name="elementPosition"> The position of the hit test. </param>
        /// <returns> The test result. </returns>
        /// <remarks>
        /// Dragging from a DataGridRow and dragging over a DataGridCell (such as in a PlaylistEditor) will fail
        /// with a COMException.
        /// Also, the restriction on the row "if its new item placeholder row".
        /// This method will hit test for DataGridColumnHeader and disallow rows.
        /// It HAS to be a separate method for now. If this code is refactored, you *may* run into the COMException issue.
        /// This is NOT quite ideal, but is correct for now.
        /// </remarks>
        public static bool HitTestForDataGridTypesOnDragOver(object sender, Point elementPosition)
        {
            var grid = sender as DataGrid;
            if (grid == null)
            {
                return false;
            }

            // Only a visible column header counts here. Rows, row headers and blank space all
            // return false, unlike HitTestForDataGridTypes.
            var columnHeader = GetHitTestElementForType<DataGridColumnHeader>(sender, elementPosition);
            if (columnHeader != null && columnHeader.Visibility == Visibility.Visible)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Checks if a specified RoutedEvent's EventArgs originate from outside of the visual
        /// tree that's rooted at the specified sender object.
        /// </summary>
        /// <param name="sender"> The sender object. </param>
        /// <param name="e"> The RoutedEvent. </param>
        /// <returns> True if the event's args originated from someplace "other" than sender's children. </returns>
        public static bool EventOriginatesFromOutsideOfSenderVisualTree(object sender, RoutedEventArgs e)
        {
            // Is the target of the event (e.g. an element in a DataGrid) outside of the context of the DataGrid itself?
            var targetElement = e.OriginalSource as DependencyObject;
            // A source that is the sender itself, or that is not a DependencyObject, is treated as
            // coming from inside.
            if (targetElement == null || targetElement == sender)
            {
                return false;
            }

            // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so the walk starts from
            // what FirstVisualAncestorOrSelf returns rather than from the raw source.
            for (DependencyObject ancestor = targetElement.FirstVisualAncestorOrSelf(); ancestor != null; ancestor = VisualTreeHelper.GetParent(ancestor))
            {
                if (ancestor == sender)
                {
                    return false;
                }
            }

            // Reaching the top of the visual tree without meeting sender means the source lives in
            // another visual tree, such as the content of a Popup.
            return true;
        }
    }
}
