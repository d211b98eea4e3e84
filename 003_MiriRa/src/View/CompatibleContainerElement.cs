/*
 * Describes which view elements may go into one property of a container view element. It holds the
 * container's id, the property's id, the owning compatibility definition and a collection of
 * allowed elements. Its Id is a compound of the two ids, built once in the constructor. The
 * setters pass IsImmutable to Guard.State with a message forbidding changes to an immutable entry,
 * and they announce the values derived from them, which are looked up through
 * ViewElementDefinitionService on every read. CopyTo rebuilds the entry and its elements under a
 * new owner, then takes that owner's immutability.
 */
namespace MiriRa.View
{
    using System;
    using System.Linq;
    using System.ComponentModel;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using MiriRa.Common;
    using MiriRa.Entity;

    public partial class CompatibleContainerElement : IdentifierProvider, INotifyPropertyChanged
    {
        private Identifier containerViewElementId;
        private Identifier compatiblePropertyId;
        private CompatibleViewElementCollection compatibleViewElements;
        private IViewElementCompatibility owner;
        /// <summary>
        /// Starts false and can be set directly or by the collection that holds this entry; its own
        /// setter has no guard, so it can be cleared again.
        /// </summary>
        private bool isImmutable;

        /// <summary>
        /// The view elements allowed in one list property of a container view element; its id joins the two ids.
        /// </summary>
        public CompatibleContainerElement(Identifier containerViewElementId, Identifier compatiblePropertyId, IViewElementCompatibility owner)
            : base(new CompoundIdentifier(containerViewElementId, compatiblePropertyId))
        {
            this.containerViewElementId = containerViewElementId;
            this.compatiblePropertyId = compatiblePropertyId;
            this.owner = owner;
            // The element collection is given this entry, just as CopyTo gives each copied element
            // the new entry.
            compatibleViewElements = new CompatibleViewElementCollection(this);
        }

        public CompatibleViewElementCollection CompatibleViewElements
        {
            get => compatibleViewElements;
            private set
            {
                // The equality test runs before the immutability guard, so assigning the current
                // value returns early even on an immutable entry.
                if (Equals(compatibleViewElements, value)) return;

                Guard.State(IsImmutable, "Cannot modify an immutable entry.");

                compatibleViewElements = value;

                OnPropertyChanged(nameof(CompatibleViewElements));
            }
        }

        public bool IsImmutable
        {
            get => isImmutable;
            set
            {
                // An unchanged value raises no notification.
                if (isImmutable == value) return;

                isImmutable = value;

                OnPropertyChanged(nameof(IsImmutable));
            }
        }

        public IViewElementCompatibility Owner
        {
            get => owner;
            private set
            {
                if (Equals(owner, value)) return;

                Guard.State(IsImmutable, "Cannot modify an immutable entry.");

                owner = value;

                OnPropertyChanged(nameof(Owner));
            }
        }

        public Identifier ContainerViewElementId
        {
            get => containerViewElementId;
            set
            {
                if (containerViewElementId == value) return;

                Guard.State(IsImmutable, "Cannot modify an immutable entry.");

                containerViewElementId = value;

                // ContainerViewElement and CompatibleProperty are both computed from this id, so
                // listeners are told to re-read them as well.
                OnPropertyChanged(nameof(ContainerViewElement));
                OnPropertyChanged(nameof(CompatibleProperty));
                OnPropertyChanged(nameof(ContainerViewElementId));
            }
        }

        /// <summary>
        /// Resolved through the current definition service on every read, so it reflects whatever
        /// that service returns for the id at that moment.
        /// </summary>
        public IViewElementDefinition ContainerViewElement => ViewElementDefinitionService.Current.FindById(ContainerViewElementId);

        public Identifier CompatiblePropertyId
        {
            get => compatiblePropertyId;
            set
            {
                if (compatiblePropertyId == value) return;

                Guard.State(IsImmutable, "Cannot modify an immutable entry.");

                compatiblePropertyId = value;

                // Only CompatibleProperty depends on this id; ContainerViewElement does not, so it
                // is not re-announced.
                OnPropertyChanged(nameof(CompatibleProperty));
                OnPropertyChanged(nameof(CompatiblePropertyId));
            }
        }

        /// <summary>
        /// Picks the container's simple property whose Id equals CompatiblePropertyId, or null when
        /// none matches, for example when the id names a property that is not among the simple
        /// ones.
        /// </summary>
        public SimpleEntityDefinitionProperty CompatibleProperty => 
            ContainerViewElement.Properties.SimpleProperties.FirstOrDefault(o => Equals(o.Id, CompatiblePropertyId));

        public event PropertyChangedEventHandler PropertyChanged;

        public CompatibleContainerElement CopyTo(IViewElementCompatibility newOwner)
        {
            try
            {
                // The copy keeps both ids, so its compound Id is built from the same pair, but it
                // belongs to newOwner.
                var containerElement = new CompatibleContainerElement(ContainerViewElementId, CompatiblePropertyId, newOwner);

                foreach (var compatibleViewElement in CompatibleViewElements)
                    containerElement.CompatibleViewElements.Add(compatibleViewElement.CopyTo(containerElement));

                // Set after the loop, so the new entry's flag is still false while its elements
                // are added; only then does it take newOwner's immutability.
                containerElement.IsImmutable = newOwner.IsImmutable;

                return containerElement;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "copying container element [{0}] from [{1}]", new object[] { this, Owner });
                // Logs this entry and its current owner, then rethrows with the original stack
                // trace.
                throw;
            }
        }

        public override string ToString()
        {
            return $"ContainerViewElement: {ContainerViewElementId}, CompatibleProperty: {CompatiblePropertyId}, Owner: {Owner}";
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is invoked.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
