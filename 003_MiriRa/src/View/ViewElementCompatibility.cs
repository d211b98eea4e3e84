/*
 * Holds, for one library, the model named Compatibilities, which lists container elements and
 * their view element compatibility entries. Its id is keyed on the library id. Its persistence
 * path is built from the current project, the library, the component and model types and the fixed
 * name. Clone makes a copy by round-tripping the whole model through an XML serializer from the
 * service factory. PerformModelSpecificUpdateFrom instead rebuilds the container list from another
 * model, giving each copied container this model as owner.
 */
namespace MiriRa.View
{
  #region Using Directives

  using System;
  using System.Diagnostics.CodeAnalysis;

  using Renravel.Common;
  using Renravel.Common.Identifiers;
  using Renravel.Common.ServiceLocation;
  using Renravel.Common.Utility;
  using Renravel.Dal.Interface.DataCarrier;
  using Renravel.Dal.Interface.DataCarrier.Project;
  using MiriRa.BoundedContext;
  using MiriRa.Common;
  using MiriRa.Project;
  using MiriRa.TypeDefinition;

  #endregion

  /// <summary>
  /// Holds the compatibility rules for a <see cref="ViewElementDefinition"/>.
  /// </summary>
  public class ViewElementCompatibility : ModelDefinition<IViewElementCompatibility>, IViewElementCompatibility
  {
    #region Fields
    /// <summary>
    /// Stays null until the Serializer property first needs it, then is reused.
    /// </summary>
    private IViewElementCompatibilityXmlSerializer serializer;
    private CompatibleContainerElementCollection containerElements;

    /// <summary>
    /// The view element compatibilities of one library, stored as its "Compatibilities" model.
    /// </summary>
    public ViewElementCompatibility(LibraryDco libraryDco)
      : base("Compatibilities", CompoundIdentifier.CreateKeyed("Compatibilities", libraryDco.Id), libraryDco, new NamespaceInfo(new LazyLibraryDefinition(libraryDco), ModelType.ViewElementCompatibility))
    {
      // The collection is given this model as its owner.
      containerElements = new CompatibleContainerElementCollection(this);
    }
    #endregion

    #region Properties
    public override ModelType ModelType => ModelType.ViewElementCompatibility;

    /// <summary>
    /// Gets the persistence path details
    /// </summary>
    /// <value>The persistence path details.</value>
    public override PersistencePathDetailsDco PersistencePathDetails
    {
      // A new details object is built on every read, using ProjectDefinition.Current as it stands
      // at that moment.
      get { return new PersistencePathDetailsDco(ProjectDefinition.Current.ProjectDco, this.LibraryDefinition.LibraryDco, this.ComponentType, this.ModelType, new StringIdentifier("Compatibilities")); }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is immutable.
    /// </summary>
    /// <value><c>true</c> if this instance is immutable; otherwise, <c>false</c>.</value>
    public override bool IsImmutable
    {
      get { return base.IsImmutable; }
    }

    public CompatibleContainerElementCollection ContainerElements
    {
      get { return this.containerElements; }
      // Raises a property change only when a different collection is assigned.
      private set
      {
        if (Equals(this.containerElements, value))
        {
          return;
        }

        this.containerElements = value;
        this.OnPropertyChanged();
      }
    }

        #endregion

        #region Methods

        /// <summary>
        /// The service factory is asked once per instance, on first use, and the result is cached
        /// in the field.
        /// </summary>
        private IViewElementCompatibilityXmlSerializer Serializer => serializer ?? (serializer = ServiceFactory.Current.Create<IViewElementCompatibilityXmlSerializer>());

    [SuppressMessage("ReSharper", "RedundantCatchClause")]
    public override object Clone()
    {
      try
      {
        // Serializing and then deserializing against this model's library yields a separate model
        // built from the serialized form.
        var clone = (ViewElementCompatibility)this.Serializer.Deserialize(this.Serializer.Serialize(this), LibraryDefinition.LibraryDco);
        // The clone is made mutable and marked as a clone, whatever this model's own state is.
        clone.SetImmutability(false);
        clone.IsClone = true;
        return clone;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating clone of view element compatibility [{0}]", this);
        throw;
      }
    }

    /// <summary>
    /// Creates the type definition adapter.
    /// </summary>
    /// <param name="operatingContext">The operating context.</param>
    [SuppressMessage("ReSharper", "RedundantCatchClause")]
    public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
    {
      try
      {
        // Returns null, so callers get no adapter for this model.
        return null;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating type definition");
        throw;
      }
    }

    public override string ToString()
    {
      return string.Format("Library: {0}, Id: {1}", this.LibraryDefinition, this.Id);
    }

    [SuppressMessage("ReSharper", "PossibleUnintendedReferenceComparison")]
    protected override void PerformModelSpecificUpdateFrom(IViewElementCompatibility sourceModelDefinition, IOperatingContext operatingContext)
    {
      // Clearing first drops containers that the source lacks. Each source container is then
      // copied with CopyTo(this), so the copy belongs to this model rather than to the source.
      this.ContainerElements.Clear();
      foreach (var containerElement in sourceModelDefinition.ContainerElements)
      {
        this.ContainerElements.Add(containerElement.CopyTo(this));
      }
    }

    private bool ImmutableMemberHelper(CompatibleContainerElementCollection containers)
    {
      // Assigns this model's flag to the given collection and returns the value that was assigned.
      return containers.IsImmutable = this.IsImmutable;
    }
    #endregion
  }
}
