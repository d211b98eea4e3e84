/*
 * Stands in for an entity definition known only by its identifier: it resolves the real definition
 * through EntityDefinitionService.Current on first use and forwards nearly every member to it. The
 * private EntityDefinition property is the single point of resolution. The first access that needs
 * data calls FindById and stores the result in cachedEntityDefinition, and later calls reuse it.
 * Id, equality and hashing work from the stored identifier alone, so wrappers can be compared and
 * hashed without a lookup. Settable members skip writes that leave the value unchanged; otherwise
 * they pass the value on and raise PropertyChanged with this wrapper as sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Data;
using MiriRa.Enumeration;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.Dal.Interface.DataCarrier;

// ReSharper disable ExplicitCallerInfoArgument

namespace MiriRa.Entity
{
    public class LazyEntityDefinition : 
        IEntityDefinition
    {
        /// <summary>
        /// Set once by the constructor; it is both the key passed to FindById and the sole input to
        /// Equals and GetHashCode, so the wrapper's identity stays fixed for its lifetime.
        /// </summary>
        private readonly Identifier id;
        /// <summary>
        /// Stays null until the first member that needs the resolved definition is used; see the
        /// EntityDefinition property below.
        /// </summary>
        private IEntityDefinition cachedEntityDefinition;



        /// <summary>
        /// Raised by the setters in this class through RaisePropertyChanged, with the wrapper
        /// rather than the resolved definition as sender.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public IEntityDefinition BasedOn
        {
            get => EntityDefinition.BasedOn;
            set
            {
                // Reading BasedOn here resolves the wrapped definition if it is not yet loaded;
                // Equals is used, so two distinct objects that compare equal count as no change
                // and raise no event.
                if (Equals(BasedOn, value))
                {
                    return;
                }

                // Goes through the virtual SetBasedOn so that a subclass override also applies to
                // assignments made through the property; SetBasedOn itself raises no event.
                SetBasedOn(value);
                RaisePropertyChanged(nameof(BasedOn));
            }
        }

        public virtual void SetBasedOn(IEntityDefinition value)
        {
            EntityDefinition.SetBasedOn(value);
        }

        public Tag Category => EntityDefinition.Category;

        public IEnumerable<IEntityDefinition> Children => EntityDefinition.Children;

        public DataEntryCollection DataEntries => EntityDefinition.DataEntries;

        public string Description
        {
            get => EntityDefinition.Description;
            set
            {
                // Ordinal comparison in which null and an empty string differ, so switching a
                // description between them still writes through and raises the event.
                if (string.Equals(Description, value))
                {
                    return;
                }

                EntityDefinition.Description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Reads the description of the inheritance root from the resolved definition.
        /// </summary>
        public string RootDescription => EntityDefinition.RootDescription;

        public EnumerationEntryCollection EnumerationEntries
        {
            get => EntityDefinition.EnumerationEntries;
            set
            {
                if (Equals(EnumerationEntries, value))
                {
                    return;
                }

                EntityDefinition.EnumerationEntries = value;
                RaisePropertyChanged(nameof(EnumerationEntries));
            }
        }

        public EventCollection Events => EntityDefinition.Events;

        public bool HasEnumerationEntries => EntityDefinition.HasEnumerationEntries;

        /// <summary>
        /// Returns the stored identifier without resolving the wrapped definition, unlike almost
        /// every other member.
        /// </summary>
        public Identifier Id => id;

        public IEntityDefinition InheritanceRoot => EntityDefinition.InheritanceRoot;

        public bool IsClone
        {
            get => EntityDefinition.IsClone;
            set
            {
                if (IsClone == value)
                {
                    return;
                }
                
                EntityDefinition.IsClone = value;
                RaisePropertyChanged(nameof(IsClone));
            }
        }

        public bool IsDerived => EntityDefinition.IsDerived;

        public bool IsDifferentFromParent => EntityDefinition.IsDifferentFromParent;

        /// <summary>
        /// Held on the wrapper and not forwarded: reading or setting TargetChangeSetId never
        /// resolves the wrapped definition, and the resolved definition never receives this value.
        /// </summary>
        private Identifier isInChangeSet;
        public Identifier TargetChangeSetId
        {
            get => isInChangeSet;
            set
            {
                if (isInChangeSet == value) return;
                isInChangeSet = value;
                RaisePropertyChanged(nameof(TargetChangeSetId));
            }
        }

        public bool IsImmutable
        {
            get => EntityDefinition.IsImmutable;
            set
            {
                if (IsImmutable == value)
                {
                    return;
                }

                EntityDefinition.IsImmutable = value;
                RaisePropertyChanged(nameof(IsImmutable));
            }
        }

        public ComponentType ComponentType => EntityDefinition.ComponentType;

        public ILibraryDefinition LibraryDefinition => EntityDefinition.LibraryDefinition;

        public PersistencePathDetailsDco PersistencePathDetails => EntityDefinition.PersistencePathDetails;

        public string LocalizedQualifiedName => EntityDefinition.LocalizedQualifiedName;

        public ModelType ModelType => EntityDefinition.ModelType;

        public string Name
        {
            get => EntityDefinition.Name;
            set
            {
                if (string.Equals(Name, value))
                {
                    return;
                }

                EntityDefinition.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        
        public string DisplayName => EntityDefinition.DisplayName;

        public NamespaceInfo Namespace
        {
            get => EntityDefinition.Namespace;
            set
            {
                if (Namespace == value)
                {
                    return;
                }

                EntityDefinition.Namespace = value;
                RaisePropertyChanged(nameof(Namespace));
            }
        }

        public NamespaceInfo PropertyNamespace => EntityDefinition.PropertyNamespace;

        public EntityDefinitionPropertyCollection Properties => EntityDefinition.Properties;

        public ProcessPropertyCollection ProcessProperties => EntityDefinition.ProcessProperties;

        public string QualifiedName => EntityDefinition.QualifiedName;

        public bool HasMissingDependency => EntityDefinition.HasMissingDependency;

        public bool IsMissingModel => EntityDefinition.IsMissingModel;

        public bool IsTestModel => EntityDefinition.IsTestModel;

        public TagCollection Tags
        {
            get => EntityDefinition.Tags;
            set
            {
                if (Equals(Tags, value))
                {
                    return;
                }

                EntityDefinition.Tags = value;
                RaisePropertyChanged(nameof(Tags));
            }
        }

        /// <summary>
        /// Example: on a fresh wrapper, reading Name calls FindById(id) once and caches the result,
        /// and a later Description read reuses it. If FindById returns null, nothing is cached and
        /// the next access runs the lookup again.
        /// </summary>
        private IEntityDefinition EntityDefinition => cachedEntityDefinition ?? (cachedEntityDefinition = EntityDefinitionService.Current.FindById(id));

        public LazyEntityDefinition(Identifier entityId)
        {
            id = entityId;
        }

        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            EntityDefinition.UpdateLibrary(targetLibraryDefinition);
        }

        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                // The try also covers resolving the wrapped definition, so a failing lookup is
                // logged here as well as a failing search.
                return EntityDefinition.FindDescendants(operatingContext);
            }
            catch (Exception e)
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                ExceptionLogger.LogException(e, $"finding descendants [{this}]");
                // A bare throw keeps the original stack trace after the exception has been logged.
                throw;
            }
        }
        
        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            return EntityDefinition.CreateTypeDefinitionAdapter(operatingContext);
        }

        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            EntityDefinition.UpdateFrom(sourceModelDefinition, operatingContext);
        }

        public object Clone()
        {
            // Returns a clone of the resolved definition, not a new lazy wrapper around the same
            // identifier.
            return EntityDefinition.Clone();
        }

        public bool Equals(IIdentifierProvider other)
        {
            // Equality by identifier only: a lazy wrapper and a resolved definition with the same
            // Id compare equal, and no lookup takes place.
            return Id == other.Id;
        }

        public override bool Equals(object other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            
            // Objects that are not entity definitions never match, even if they expose the same
            // Id.
            return other is IEntityDefinition o && Equals(o);
        }

        public override int GetHashCode()
        {
            // Hashes the same identifier that Equals compares, which keeps the two consistent and
            // avoids resolving the wrapped definition.
            return id.GetHashCode();
        }

        public void Refresh()
        {
            EntityDefinition.Refresh();
        }

        public void RefreshProperties()
        {
            EntityDefinition.RefreshProperties();
        }

        public void RefreshProperty(Identifier propertyId)
        {
            EntityDefinition.RefreshProperty(propertyId);
        }

        public EventDefinition RetrieveAssociatedEvent(IViewDefinition viewDefinition)
        {
            return EntityDefinition.RetrieveAssociatedEvent(viewDefinition);
        }

        public IEntityDefinition Unwrap()
        {
            // Gives callers the resolved definition itself, resolving it first if it has not been
            // loaded yet.
            return EntityDefinition;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional invoke does nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The explicit implementations satisfy IEditableComponent and IInheritanceModel; BaseModel
        /// resolves the wrapped definition in the same way as the public members.
        /// </summary>
        Renravel.Common.ModelType IEditableComponent.ModelType => ModelType;

        IModelDefinition IInheritanceModel.BaseModel => EntityDefinition.BaseModel;
    }
}
