/*
 * Sets a UI Automation id on elements through an attached Id property, and keeps it unique among
 * children of the same visual parent. For a FrameworkElement the id is resolved on Loaded. A
 * static map from each visual parent to the ids already given under it counts earlier equal ids,
 * and that count is appended to the id. Elements that are not FrameworkElements get the raw id at
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using Renravel.Common.Collection;

namespace Renravel.UI.Common.UserControls.AttachedProperties
{
    /// <summary>
    /// AutomationIdProperty in AutomationProperties is why the application hangs when there are multiple instances of this AutomationId :S
    /// </summary>
    public static class Automation
    {
        /// <summary>
        /// Attached string property with no default. Any way of setting it, through SetId, XAML or
        /// SetValue, reaches OnIdChanged, which does all the work.
        /// </summary>
        public static readonly DependencyProperty IdProperty;

        /// <summary>
        /// Maps a visual parent to every id registered under it, duplicates included. Lists are
        /// only appended to here, which is what lets the count of earlier equal entries serve as
        /// the suffix.
        /// </summary>
        private static readonly WeakDictionary<DependencyObject,List<string>> ParentIdDictionary;

        static Automation()
        {
            IdProperty = DependencyProperty.RegisterAttached(
                name: "Id",
                propertyType: typeof (string),
                ownerType: typeof (Automation),
                defaultMetadata: new PropertyMetadata(defaultValue: null, propertyChangedCallback: OnIdChanged));

            ParentIdDictionary = new WeakDictionary<DependencyObject, List<string>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetId(UIElement element, string value)
        {
            element.SetValue(dp: IdProperty, value: value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetId(UIElement element)
        {
            return (string) element.GetValue(dp: IdProperty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dependencyObject = d;
            var frameworkElement = d as FrameworkElement;
            var automationId = (string) e.NewValue;

            // Null or empty ids are ignored, and whatever automation id is already set stays as it
            // is.
            if (!string.IsNullOrEmpty(value: automationId))
            {
                // Without a Loaded event there is no way to learn the parent here, so no
                // de-duplication happens.
                if (frameworkElement == null)
                {
                    dependencyObject.SetValue(dp: AutomationProperties.AutomationIdProperty, value: automationId);
                }
                else
                {
                    // Deferred to Loaded because the visual parent is only known then. A handler
                    // is added on every change and never removed, and each load under a new parent
                    // adds the id again.
                    DependencyObject registeredParent = null;
                    frameworkElement.Loaded += (sender, loadedEventArgs) =>
                                               {
                                                   // This is the visual parent at load time. With no
                                                   // parent the id is applied unchanged and nothing is
                                                   // registered.
                                                   var parent = VisualTreeHelper.GetParent(reference: dependencyObject);

                                                   // Reloading under the parent already registered
                                                   // skips counting, so the element does not collide
                                                   // with its own earlier entry.
                                                   if (parent != null && parent != registeredParent)
                                                   {
                                                       List<string> idList;
                                                       if (!ParentIdDictionary.TryGetValue(key: parent, value: out idList))
                                                       {
                                                           idList = new List<string>();
                                                           ParentIdDictionary[key: parent] = idList;
                                                       }
                                                       
                                                       // The count is taken before Add. For example, the
                                                       // first "Save" under one parent stays "Save", the
                                                       // second sees 1 and becomes "Save1", and the third
                                                       // sees 2 and becomes "Save2".
                                                       var sameIds = idList.Count(predicate: registeredId => registeredId == automationId);

                                                       idList.Add(item: automationId);
                                                       registeredParent = parent;

                                                       if (sameIds > 0)
                                                       {
                                                           automationId = automationId + sameIds;
                                                       }
                                                   }

                                                   dependencyObject.SetValue(dp: AutomationProperties.AutomationIdProperty, value: automationId);
                                               };
                }
            }
        }
    }
}
