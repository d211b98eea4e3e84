/*
 * Keeps the container entries of one compatibility definition, at most one per Id, and raises
 * CollectionChanged after each Add, Remove or Clear. Each of these mutations first passes
 * IsImmutable to Guard.State. Add also requires the entry's Owner to equal the collection's owner,
 * so entries must be built for this owner, either by the identifier overload of Add or by CopyTo
 * with this owner. Setting IsImmutable pushes the flag down to every held entry, and
 * RetrieveOrderedElements gives a name-sorted view of a snapshot.
 */
namespace MiriRa.View
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;

    public class CompatibleContainerElementCollection : IEnumerable<CompatibleContainerElement>, INotifyCollectionChanged
    {
        private readonly IList<CompatibleContainerElement> containerElements;
        /// <summary>
        /// Only entries whose Owner equals this object may be added; the identifier overload of Add
        /// checks it with Guard.Null before building an entry.
        /// </summary>
        private readonly IViewElementCompatibility ownerCompatibilityDefinition;
        private bool isImmutable;

        public bool IsImmutable
        {
            get => isImmutable;
            set
            {
                // There is no equality short-circuit, so every assignment, even of the same value,
                // is pushed to all current entries, including false to unlock them.
                isImmutable = value;

                foreach (var containerElement in containerElements)
                    containerElement.IsImmutable = isImmutable;
            }
        }

        public CompatibleContainerElementCollection(IViewElementCompatibility ownerCompatibilityDefinition)
        {
            this.ownerCompatibilityDefinition = ownerCompatibilityDefinition;

            containerElements = new List<CompatibleContainerElement>();
        }

        public IEnumerator<CompatibleContainerElement> GetEnumerator()
        {
            return containerElements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable<CompatibleContainerElement> RetrieveOrderedElements()
        {
            try
            {
                // ToList takes a snapshot, so later Add or Remove calls do not change a sequence
                // already returned. Sorting is deferred until enumeration, ordering first by the
                // container element's Name and then by the compatible property's Name, both looked
                // up per entry.
                return containerElements.ToList().OrderBy(containerElement => containerElement.ContainerViewElement.Name).ThenBy(containerElement => containerElement.CompatibleProperty.Name);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving ordered locale entries for [{0}]", new object[] { this });
                throw;
            }
        }

        public void Add(CompatibleContainerElement containerElement)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");

                // Compared with Equals, so an entry copied with CopyTo(otherDefinition) belongs to
                // otherDefinition and is refused here.
                Guard.State(!Equals(containerElement.Owner, ownerCompatibilityDefinition), "Invalid owner.");

                // Any entry with an equal Id, built from the same container and property ids, is
                // dropped first, so adding a pair again replaces the old entry; the event still
                // reports only an Add.
                containerElements.RemoveWhere(currentContainer => currentContainer.Id == containerElement.Id);

                containerElements.Add(containerElement);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, containerElement));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding CompatibleContainerElement[{0}]", new object[] { containerElement });
                throw;
            }
        }

        /// <summary>
        /// Builds an entry for this collection's own owner, so the owner check in the other
        /// overload passes for it, and adds it, replacing any entry with the same Id.
        /// </summary>
        public CompatibleContainerElement Add(Identifier containerViewElementId, Identifier compatiblePropertyId)
        {
            try
            {
                Guard.Null(ownerCompatibilityDefinition, "Owner is not present");

                // Checked here as well, so an immutable collection fails before an entry is built;
                // the inner Add repeats the check.
                Guard.State(IsImmutable, "Cannot modify an immutable view element.");

                var containerElement = new CompatibleContainerElement(containerViewElementId, compatiblePropertyId, ownerCompatibilityDefinition);

                Add(containerElement);

                return containerElement;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding compatible container for ViewElement[{0}] for Property[{1}]", new object[] { containerViewElementId, compatiblePropertyId });
                throw;
            }
        }

        public void Remove(CompatibleContainerElement containerElement)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");

                containerElements.Remove(containerElement);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { containerElement }));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing CompatibleContainerElement[{0}]", new object[] { containerElement });
                throw;
            }
        }

        public void Clear()
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable collection.");

                // The snapshot is taken before clearing so the event can carry every entry that
                // was removed.
                var containerElementsCopy = containerElements.ToList();

                containerElements.Clear();

                // Reported as Remove with the full list rather than Reset, so listeners see
                // exactly which entries left.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, containerElementsCopy));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "clearing View Element Compatibility", Array.Empty<object>());
                throw;
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            CollectionChanged?.Invoke(this, eventArgs);
        }
    }
}
