using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using System;
using System.ComponentModel;
using System.Linq;

namespace MiriRa.QueryService
{
   /// <summary>
   /// Defines a missing query service definition.
   /// </summary>
   public class MissingQueryServiceDefinition : MissingModelDefinition, IQueryServiceDefinition
   {
      #region Fields

      private readonly IEntityDefinition innerEntityDefinition;
      private readonly LibraryDco libraryDco;
      private NamespaceInfo modelNamespace;
      private bool isClone;
      private bool isImmutable;
      private string modelDescription;
      private string modelQuery;

      #endregion

      #region Events

      /// <summary>
      /// Occurs when a property value changes.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      #endregion

      #region Public members

      /// <summary>
      /// Gets or sets a value indicating whether the model declaration is a clone (copy) from an existing one or not (for documentation / testing purposes).
      /// </summary>
      /// <value><c>true</c> if the model declaration is a clone; otherwise, <c>false</c>.</value>
      public bool IsClone
      {
         // The event is raised only when the value actually changes, so assigning the current
         // value again raises nothing.
         get => isClone;
         set
         {
            if (isClone != value)
            {
               isClone = value;
               RaisePropertyChanged(nameof(IsClone));
            }
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether this instance is immutable.
      /// </summary>
      /// <value><c>true</c> if this instance is immutable; otherwise, <c>false</c>.</value>
      public bool IsImmutable
      {
         get => isImmutable;
         set
         {
            if (isImmutable != value)
            {
               isImmutable = value;
               RaisePropertyChanged(nameof(IsImmutable));
            }
         }
      }

      /// <summary>
      /// Gets the display/localized qualified name.
      /// </summary>
      /// <value>The display qualified name.</value>
      public string LocalizedQualifiedName => Name;

      /// <summary>
      /// Gets the namespace.
      /// </summary>
      /// <value>The namespace.</value>
      public NamespaceInfo Namespace
      {
         // The namespace is created on first read and then cached until another one is set.
         get => modelNamespace ?? (modelNamespace = new NamespaceInfo(new LazyLibraryDefinition(libraryDco), ModelType));
         set
         {
            // This compares through the getter, so it creates the default namespace if nothing has
            // read it yet.
            if (Namespace == value)
            {
               return;
            }

            modelNamespace = value;

            // QualifiedName and PropertyNamespace are both derived from Namespace, so they are
            // announced along with it.
            RaisePropertyChanged(nameof(QualifiedName));
            RaisePropertyChanged(nameof(PropertyNamespace));
            RaisePropertyChanged(nameof(Namespace));
         }
      }

      /// <summary>
      /// Gets the qualified name.
      /// </summary>
      /// <value>The qualified name.</value>
      public string QualifiedName => Namespace != null ? Namespace.QualifyName(Name) : Name;

      /// <summary>
      /// Gets the type of the component.
      /// </summary>
      /// <value>The type of the component.</value>
      public ComponentType ComponentType => ComponentType.Undefined;

      /// <summary>
      /// Gets the library definition.
      /// </summary>
      /// <value>The library definition.</value>
      public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(libraryDco);

      /// <summary>
      /// Gets the persistence path details.
      /// </summary>
      /// <value>The persistence path details.</value>
      public PersistencePathDetailsDco PersistencePathDetails => null;

      /// <summary>
      /// Gets the model category.
      /// </summary>
      /// <seealso cref="IModelDefinition.Category"/>
      /// <value>The model category.</value>
      public Tag Category
      {
         get
         {
            // When there are no tags at all, Category is null rather than throwing.
            if (Tags == null)
            {
               return null;
            }

            // Only the first tag of type Category counts. The result is null when no tag has that
            // type.
            return Tags.FirstOrDefault(tag => tag.TagType == TagType.Category);
         }
      }

      /// <summary>
      /// Gets or sets the model description.
      /// </summary>
      /// <value>The model description.</value>
      public string Description
      {
         get => modelDescription;
         set
         {
            // The comparison is ordinal, so a change that only alters letter case still counts as
            // a change and raises the event.
            if (string.Equals(modelDescription, value, StringComparison.Ordinal))
            {
               return;
            }

            modelDescription = value;
            RaisePropertyChanged(nameof(Description));
         }
      }

      /// <summary>
      /// Gets a value indicating whether the component has a dependency that cannot be resolved.
      /// </summary>
      /// <value><c>true</c> if missing dependency otherwise, <c>false</c>.</value>
      public bool HasMissingDependency => true;

      /// <summary>
      /// Gets a value indicating whether the component is missing.
      /// </summary>
      /// <value><c>true</c> if missing otherwise, <c>false</c>.</value>
      public bool IsMissingModel => true;

      /// <summary>
      /// Gets a value indicating whether this instance is a test model.
      /// </summary>
      /// <value><c>true</c> if this instance is a test model; otherwise, <c>false</c>.</value>
      public bool IsTestModel => false;

      /// <summary>
      /// Gets the process properties (to write to, for instance).
      /// </summary>
      /// <value>The process properties.</value>
      public ProcessPropertyCollection ProcessProperties => innerEntityDefinition.ProcessProperties;

      /// <summary>
      /// Gets the properties.
      /// </summary>
      /// <value>The properties.</value>
      public EntityDefinitionPropertyCollection Properties => innerEntityDefinition.Properties;

      /// <summary>
      /// Gets the property namespace.
      /// </summary>
      /// <value>The property namespace.</value>
      public NamespaceInfo PropertyNamespace
      {
         get
         {
            // For example, namespace extension "Sales" and name "Orders" give "Sales.Orders". With
            // an empty extension the result is just "Orders".
            var viewNamespace = Name;
            if (Namespace.NamespaceExtension.IsNotEmpty())
            {
               viewNamespace = $"{Namespace.NamespaceExtension}.{Name}";
            }

            return new NamespaceInfo(viewNamespace, LibraryDefinition, ModelType);
         }
      }

      /// <summary>
      /// Gets or sets the query.
      /// </summary>
      /// <value>The query.</value>
      public string Query
      {
         get => modelQuery;
         set
         {
            // The comparison is ordinal and case-sensitive, so a case-only edit still raises the
            // event.
            if (string.Equals(modelQuery, value, StringComparison.Ordinal))
            {
               return;
            }

            modelQuery = value;
            RaisePropertyChanged(nameof(Query));
         }
      }

      #endregion

      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="MissingQueryServiceDefinition"/> class.
      /// </summary>
      /// <param name="modelId">The model ID.</param>
      /// <param name="libraryDco">The library in which library the query service is declared.</param>
      /// <param name="missingModelIndex">The missing model index.</param>
      public MissingQueryServiceDefinition(Identifier modelId, LibraryDco libraryDco, int missingModelIndex) : base(modelId, ModelType.QueryService, missingModelIndex)
      {
         // The inner entity definition is created once here and never replaced for the life of
         // this object.
         innerEntityDefinition = new EntityDefinition(modelId, libraryDco);
         this.libraryDco = libraryDco;
      }

      #endregion

      #region Public methods

      /// <summary>
      /// Clones this instance.
      /// </summary>
      /// <returns>An copy of this instance.</returns>
      public object Clone()
      {
         try
         {
            // The copy is rebuilt from ID, library and missing-model index only, so Description,
            // Query and IsImmutable start at their defaults. IsClone is set inside the
            // initializer, before any handler can subscribe, so no event reaches anyone.
            return new MissingQueryServiceDefinition(Id, libraryDco, MissingModelIndex)
            {
               IsClone = true
            };
         }
         catch (Exception exception)
         {
            // The failure is logged with this instance for context. The bare throw then rethrows
            // it with the original stack trace intact.
            ExceptionLogger.LogException(exception, "creating clone of missing query service definition [{0}]", this);
            throw;
         }
      }

      /// <summary>
      /// Updates the library in which the model is used.
      /// </summary>
      /// <param name="targetLibraryDefinition">The target library definition.</param>
      public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
      {
         // Nothing to do here.
      }

      /// <summary>
      /// Creates the type definition adapter.
      /// </summary>
      /// <param name="operatingContext">The operating context.</param>
      /// <returns>TypeDefinitionAdapter.</returns>
      public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
      {
         try
         {
            return new MissingQueryServiceTypeDefinitionAdapter(Id, operatingContext);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
            throw;
         }
      }

      /// <summary>
      /// Updates this instance with the details of the specified source model.
      /// </summary>
      /// <param name="sourceModelDefinition">The source model definition.</param>
      /// <param name="operatingContext">The operating context.</param>
      public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
      {
         // Nothing to do here.
      }

      /// <summary>
      /// Returns a <see cref="System.String" /> that represents this instance.
      /// </summary>
      /// <returns>The textual representation of this model.</returns>
      public override string ToString()
      {
         // Namespace is read here, which also creates the cached default namespace if it does not
         // exist yet.
         return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
      }

      #endregion

      #region Protected methods

      /// <summary>
      /// Raises the <see cref="PropertyChanged"/> event for the specified property.
      /// </summary>
      /// <param name="propertyName">The name of the changed property.</param>
      protected void RaisePropertyChanged(string propertyName)
      {
         // When nothing is subscribed the event is skipped instead of throwing.
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      #endregion
   }
}
