using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace EvneVex.UI.Extensions
{
    /// <summary>
    /// Extension methods that walk the visual and logical trees of a DependencyObject.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Lazily yields parents, never the element itself. Visual and Visual3D nodes follow the
        /// visual parent. Other nodes follow the logical parent, or end the walk when
        /// searchThroughLogicalTree is false.
        /// </summary>
        public static IEnumerable<DependencyObject> Ancestors(this DependencyObject element, bool searchThroughLogicalTree = true)
        {
            while (element != null)
            {
                if (element is Visual || element is Visual3D)
                {
                    element = VisualTreeHelper.GetParent(element);
                }
                else if (searchThroughLogicalTree)
                {
                    element = LogicalTreeHelper.GetParent(element);
                }
                else
                {
                    break;
                }

                // A null parent ends the loop on the next check, so null is never yielded.
                if (element != null)
                {
                    yield return element;
                }
            }
        }
        
        public static IEnumerable<DependencyObject> AncestorsAndSelf(this DependencyObject element, bool searchThroughLogicalTree = true)
        {
            yield return element;
            foreach(DependencyObject ancestor in element.Ancestors(searchThroughLogicalTree))
            {
                yield return ancestor;
            }
        }

        public static T FirstAncestorOfType<T>(this DependencyObject element, bool searchThroughLogicalTree = true)
                where T : DependencyObject
        {
            // The cast is safe because only items that are T pass the filter. When none match, the
            // result is null.
            return (T)element.Ancestors(searchThroughLogicalTree).FirstOrDefault(e => e is T);
        }

        /// <summary>
        /// Returns the element or the first ancestor of the element that is of the specified type <see cref="T"/>.
        /// </summary>
        /// <typeparam name="T">The targeted type whose instance will be returned.</typeparam>
        /// <param name="element">The element whose ancestors should be retrieved.</param>
        /// <param name="searchThroughLogicalTree">Specifies whether or not to use the logical tree to search this <see cref="DependencyObject"/>'s ancestory.</param>
        /// <returns>The element or the first ancestor of the element that is of the specified type <see cref="T"/>.</returns>
        public static T FirstAncestorOrSelfOfType<T>(this DependencyObject element, bool searchThroughLogicalTree = true)
            where T : DependencyObject
        {
            return (element as T) ?? element.FirstAncestorOfType<T>(searchThroughLogicalTree);
        }

        /// <summary>
        /// Returns the first descendant (child) of the specified element in the visual tree that is of the specified type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The targeted type whose instance will be returned.</typeparam>
        /// <param name="element">The element whose descendants should be retrieved.</param>
        /// <returns>The first descendant (child) of the specified element in the visual tree that is of the specified type <typeparamref name="T"/>.</returns>
        public static T FirstDescendantOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return element.DescendentsOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Returns a sequence of all descendants (children) of the specified element in the visual tree that are of the specified type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The targeted type whose instance will be returned.</typeparam>
        /// <param name="element">The element whose descendants should be retrieved.</param>
        /// <returns>A sequence of all descendants (children) of the specified element in the visual tree that are of the specified type <typeparamref name="T"/>.</returns>
        public static IEnumerable<T> DescendentsOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return element.Descendents().OfType<T>();
        }

        /// <summary>
        /// Returns a sequence of all descendants (children) of the specified element in the visual tree.
        /// </summary>
        /// <param name="element">The element whose descendants should be retrieved.</param>
        /// <returns>A sequence of all descendants (children) of the specified element in the visual tree.</returns>
        public static IEnumerable<DependencyObject> Descendents(this DependencyObject element)
        {
            return element.PrunedDescendents(null);
        }

        /// <summary>
        /// Returns a sequence of the specified element and all of its descendants in the visual tree.
        /// </summary>
        /// <param name="element">The element whose descendants should be retrieved.</param>
        /// <returns>A sequence of the specified element and all of its descendants (children) in the visual tree.</returns>
        public static IEnumerable<DependencyObject> DescendentsAndSelf(this DependencyObject element)
        {
            return element.PrunedDescendentsAndSelf(null);
        }

        /// <summary>
        /// Returns all descendants (children) of the specified element based on the given predicate indicating whether
        /// or not the child and its descendants should be pruned (included) in the resuling sequence.
        /// </summary>
        /// <param name="element">The element whose descendants should be retrieved.</param>
        /// <param name="includeItemAndChildren">Predicate indicating whether or not to include the child and its descendants.</param>
        /// <returns>A sequence of the specified element and all descendants (children) that were pruned (included).</returns>
        public static IEnumerable<DependencyObject> PrunedDescendents(this DependencyObject element,
                                                                      Predicate<DependencyObject> includeItemAndChildren)
        {
            // The walk is depth-first pre-order: each child is yielded, then its subtree, before
            // the next sibling.
            var childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                // A null predicate includes everything. A false result skips the child and its
                // whole subtree.
                if (includeItemAndChildren?.Invoke(child) ?? true)
                {
                    yield return child;

                    foreach (DependencyObject descendent in child.PrunedDescendents(includeItemAndChildren))
                    {
                        yield return descendent;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the specified element and all descendants (children) based on the given predicate indicating whether
        /// or not the child and its descendants should be pruned (included) in the resuling sequence.
        /// </summary>
        /// <param name="element">The element whose descendants should be retrieved.</param>
        /// <param name="includeItemAndChildren">Predicate indicating whether or not to include the child and its descendants.</param>
        /// <returns>A sequence of the specified element and descendants (children) based on the given prunning predicate.</returns>
        public static IEnumerable<DependencyObject> PrunedDescendentsAndSelf(this DependencyObject element,
                                                                              Predicate<DependencyObject> includeItemAndChildren)
        {
            // When the element itself is rejected, the sequence is empty.
            if (includeItemAndChildren?.Invoke(element) ?? true)
            {
                yield return element;

                foreach (DependencyObject descendent in element.PrunedDescendents(includeItemAndChildren))
                {
                    yield return descendent;
                }
            }
        }

        /// <summary>
        /// Gets the first visual ancestor of this <see cref="DependencyObject"/> or itself.
        /// </summary>
        /// <param name="element">The element whose visual ancestor should be found.</param>
        /// <returns>The closest non-logical visual parent element, or itself.</returns>
        public static DependencyObject FirstVisualAncestorOrSelf(this DependencyObject element)
        {
            // Climbs the logical tree until it reaches a Visual or Visual3D. If none is found, the
            // last logical ancestor is returned. A null element returns null.
            var parent = element;
            var lastParent = element;
            while (parent != null)
            {
                lastParent = parent;
                if (parent is Visual || parent is Visual3D)
                {
                    break;
                }

                parent = LogicalTreeHelper.GetParent(parent);
            }

            return lastParent;
        }

        /// <summary>
        /// Gets the first ancestor container or self of the specified <see cref="Type"/> <paramref name="itemContainerSearchType"/>.
        ///
        /// This will search for the first ancestor of type <paramref name="itemContainerSearchType"/>, and if the "ownerControl"
        /// is the same as the parent (first visual ancestor of this <see cref="DependencyObject"/>) then the ancestor container
        /// is returned.
        /// </summary>
        /// <param name="element">The element whose ancestor container should be found.</param>
        /// <param name="itemContainerSearchType">The of item the container owns and will be the returned container</param>
        /// <param name="control">The container <see cref="ItemsControl"/> for the returned item container <see cref="DependencyObject"/>, if null - it returns the outermost container of the specified
        /// type</param>
        /// <returns>The first ancestor item container of the specified at <paramref name="itemContainerSearchType"/> or itself, or null
        /// if no such container exists.</returns>
        public static DependencyObject AncestorContainerOrSelf(this DependencyObject element, Type itemContainerSearchType, ItemsControl control)
        {
            if (itemContainerSearchType == null)
            {
                throw new ArgumentNullException(nameof(itemContainerSearchType));
            }

            // The search starts above the element, so the element is never returned itself.
            var parent = VisualTreeHelper.GetParent(element.FirstVisualAncestorOrSelf());

            DependencyObject lastContainer = null;
            while (parent != null)
            {
                // Reaching the owning control ends the search with the outermost matching
                // container found below it.
                if (parent == control)
                {
                    return lastContainer;
                }

                if (itemContainerSearchType.IsAssignableFrom(parent.GetType()))
                {
                    // With a control given, only containers generated by that control count. This
                    // skips nested containers owned by inner ItemsControls.
                    if (control == null || control.ItemContainerGenerator.IndexFromContainer(parent) != -1)
                    {
                        lastContainer = parent;
                    }
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            // Without a control, this is the outermost matching container in the whole visual
            // tree.
            return lastContainer;
        }
    }
}
