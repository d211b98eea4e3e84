/*
 * Lets a view model veto selection changes on a Selector through its collection view. On attach,
 * it takes ItemsSource itself if it is an ICollectionView, otherwise the default view. It stores
 * that view and a CurrentChanging handler in private attached properties and subscribes. When the
 * current item is about to change, the connector gets the current item as old value and
 * SelectedItem as new value. A false result cancels the move and restores SelectedItem. Clearing
 * the connector unsubscribes from the stored view.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EvneVex.UI.Behaviors
{
    public static class SelectorUtilities
    {
        #region ConfirmSelectionConnector

        public static readonly DependencyProperty ConfirmSelectionConnectorProperty =
            DependencyProperty.RegisterAttached("ConfirmSelectionConnector", typeof(ConfirmSelectionConnector), typeof(SelectorUtilities),
                new FrameworkPropertyMetadata(OnConfirmSelectionConnectorChanged));

        private static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.RegisterAttached("CollectionView", typeof(ICollectionView), typeof(SelectorUtilities));

        private static readonly DependencyProperty CurrentChangingHandlerProperty =
            DependencyProperty.RegisterAttached("CurrentChangingHandler", typeof(CurrentChangingEventHandler), typeof(SelectorUtilities));

        public static ConfirmSelectionConnector GetConfirmSelectionConnector(Selector selector)
        {
            return (ConfirmSelectionConnector)selector.GetValue(ConfirmSelectionConnectorProperty);
        }

        public static void SetConfirmSelectionConnector(Selector selector, ConfirmSelectionConnector value)
        {
            selector.SetValue(ConfirmSelectionConnectorProperty, value);
        }

        private static void OnConfirmSelectionConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)target;
            // Resolved once, at attach time. If ItemsSource is null, GetDefaultView returns null
            // and no subscription is made; a later change of ItemsSource is not followed.
            var collectionView = (selector.ItemsSource as ICollectionView) ?? CollectionViewSource.GetDefaultView(selector.ItemsSource);
            if (e.NewValue is ConfirmSelectionConnector)
            {
                // When one connector replaces another, the handler on the previously stored view
                // is removed first, so that view does not keep a handler that is no longer stored.
                var previousView = GetCollectionView(selector);
                if (previousView != null)
                    previousView.CurrentChanging -= GetCurrentChangingHandler(selector);
                SetCollectionView(selector, collectionView);
                SetCurrentChangingHandler(selector, (sender, args) =>
                {
                    var connector = GetConfirmSelectionConnector(selector);
                    // Comparing with != false treats a missing connector, whose null-conditional
                    // result is null, as approval; only an explicit false vetoes.
                    var confirmationSuccessful = 
                        connector?.ExecuteHandler(new ConfirmSelectionConnectorEventArgs(collectionView.CurrentItem, selector.SelectedItem)) != false;

                    if (!confirmationSuccessful)
                    {
                        // Cancelling keeps the view's current item. SelectedItem is then cleared
                        // and reassigned, because setting it straight to the value it already
                        // holds would not raise a change, so the control would not be re-synced to
                        // the current item.
                        args.Cancel = true;
                        selector.SelectedItem = null;
                        selector.SelectedItem = collectionView.CurrentItem;
                    }
                });
                if (collectionView != null)
                    collectionView.CurrentChanging += GetCurrentChangingHandler(selector);
            }
            else
            {
                // Detaching uses the stored view, not the one just computed, so it unsubscribes
                // from the view that was actually subscribed even if ItemsSource has changed
                // since.
                collectionView = GetCollectionView(selector);
                if (collectionView != null)
                    collectionView.CurrentChanging -= GetCurrentChangingHandler(selector);
            }
        }

        private static ICollectionView GetCollectionView(Selector selector)
        {
            return (ICollectionView)selector.GetValue(CollectionViewProperty);
        }

        private static void SetCollectionView(Selector selector, ICollectionView value)
        {
            selector.SetValue(CollectionViewProperty, value);
        }

        private static CurrentChangingEventHandler GetCurrentChangingHandler(Selector selector)
        {
            return (CurrentChangingEventHandler)selector.GetValue(CurrentChangingHandlerProperty);
        }

        private static void SetCurrentChangingHandler(Selector selector, CurrentChangingEventHandler value)
        {
            selector.SetValue(CurrentChangingHandlerProperty, value);
        }
        #endregion
    }
}
