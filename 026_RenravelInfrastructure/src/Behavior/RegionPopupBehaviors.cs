using System;
using System.ComponentModel;
using System.Windows;
using Prism.Regions;

using Renravel.Common.ServiceLocation;

namespace Renravel.Infrastructure.Behavior
{
    /// <summary>
    /// Attached properties that register a named Prism region when set on an element. The region's
    /// views are hosted in windows created by WindowDialogActivationBehavior.
    /// </summary>
    public static class RegionPopupBehaviors
    {
        /// <summary>
        /// Gets the create message region with name.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public static string GetCreateMessageRegionWithName(DependencyObject owner)
        {
            // Failing here names the argument instead of letting GetValue or SetValue fail on a
            // null owner.
            if (owner == null)
                throw new ArgumentNullException("owner");

            return owner.GetValue(CreateMessageRegionWithNameProperty) as string;
        }

        /// <summary>
        /// Sets the create message region with name.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="value">The value.</param>
        public static void SetCreateMessageRegionWithName(DependencyObject owner, string value)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            owner.SetValue(CreateMessageRegionWithNameProperty, value);
        }

        /// <summary>
        /// Gets the create popup region with name.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public static string GetCreatePopupRegionWithName(DependencyObject owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            return owner.GetValue(CreatePopupRegionWithNameProperty) as string;
        }

        /// <summary>
        /// Sets the create popup region with name.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="value">The value.</param>
        public static void SetCreatePopupRegionWithName(DependencyObject owner, string value)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            owner.SetValue(CreatePopupRegionWithNameProperty, value);
        }

        /// <summary>
        /// Gets the Style for the popup window.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public static Style GetContainerWindowStyle(DependencyObject owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            return owner.GetValue(ContainerWindowStyleProperty) as System.Windows.Style;
        }

        /// <summary>
        /// Sets the Style to use for the popup window.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="style">The style.</param>
        public static void SetContainerWindowStyle(DependencyObject owner, System.Windows.Style style)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            owner.SetValue(ContainerWindowStyleProperty, style);
        }

        public static void SetContainerWindowWidth(DependencyObject owner, GridLength width)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            owner.SetValue(ContainerWindowWidthProperty, width);
        }

        /// <summary>
        /// Registered without a change callback, so setting the style does nothing here. It is read
        /// back through GetContainerWindowStyle.
        /// </summary>
        public static readonly DependencyProperty ContainerWindowStyleProperty = DependencyProperty.RegisterAttached(
            "ContainerWindowStyle", typeof(System.Windows.Style), typeof(RegionPopupBehaviors), null);
        public static readonly DependencyProperty ContainerWindowWidthProperty = DependencyProperty.RegisterAttached(
            "ContainerWindowWidth", typeof(GridLength), typeof(RegionPopupBehaviors), null);

        /// <summary>
        /// The region is registered from the change callback, so registration happens on a value
        /// change and not when the element loads. Setting the same name again does not run it.
        /// </summary>
        public static readonly DependencyProperty CreatePopupRegionWithNameProperty = DependencyProperty.RegisterAttached(
            "CreatePopupRegionWithName", typeof(string), typeof(RegionPopupBehaviors),
            new PropertyMetadata((o, ag) =>
            {
                // Skipped at design time so the designer never reaches the service locator or the
                // region manager.
                if (IsDesignMode(o)) return;

                RegisterNewPopupRegion(o, ag.NewValue as string);
            }));

        /// <summary>
        /// Registers the same kind of region as CreatePopupRegionWithName. The two differ only by
        /// property name.
        /// </summary>
        public static readonly DependencyProperty CreateMessageRegionWithNameProperty = DependencyProperty.RegisterAttached(
            "CreateMessageRegionWithName", typeof(string), typeof(RegionPopupBehaviors),
            new PropertyMetadata((o, ag) =>
            {
                if (IsDesignMode(o)) return;

                RegisterNewPopupRegion(o, ag.NewValue as string);
            }));

        /// <summary>
        /// Registers the new popup region with name.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="regionName">Name of the region.</param>
        public static void RegisterNewPopupRegion(DependencyObject owner, string regionName)
        {
            // Resolved through the locator because this static class has no constructor to inject
            // into. A null manager makes the whole call a no-op.
            var regionManager = ServiceFactory.Current.Create<IRegionManager>();

            if (regionManager != null)
            {
                // SingleActiveRegion keeps at most one view in the region active at a time.
                var singleActiveRegion = new SingleActiveRegion();

                // Links the region's dialog behavior to the element the attached property was set
                // on.
                var windowActivation = new WindowDialogActivationBehavior
                {
                    HostControl = owner
                };

                // The behavior is added before the region is registered, so it is in place before
                // any view can be added.
                singleActiveRegion.Behaviors.Add("DialogActivation", windowActivation);

                // Prism rejects a region name that is already registered in this manager, so each
                // name can be registered only once per manager.
                regionManager.Regions.Add(regionName, singleActiveRegion);
            }
        }

        private static bool IsDesignMode(DependencyObject o)
        {
            // A plain Application instance, rather than the app's own subclass, is also treated as
            // a design-time host.
            return DesignerProperties.GetIsInDesignMode(o) ||
                   // Make sure that the control is loaded inside Blend when 
                   // setting the RegionName currently Application.Current is 
                   // null and we can use that info to determine if we are in Blend
                   Application.Current == null ||
                   Application.Current.GetType() == typeof (Application);
        }
    }
}
