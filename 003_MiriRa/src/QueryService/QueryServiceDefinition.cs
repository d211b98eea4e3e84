using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using System;

namespace MiriRa.QueryService
{
   /// <summary>
   /// Defines a query service.
   /// </summary>
   public class QueryServiceDefinition : ModelDefinition<IQueryServiceDefinition>, IQueryServiceDefinition
   {
      #region Fields

      /// <summary>
      /// The serializer is resolved on the first Clone call and reused by later calls on the same
      /// instance.
      /// </summary>
      private IQueryServiceDefinitionXmlSerializer queryServiceDefinitionXmlSerializer;
      private string queryServiceQuery;
      private IEntityDefinition innerEntityDefinition;

      #endregion

      #region Public members

      /// <summary>
      /// Gets the type of the model definition.
      /// </summary>
      /// <value>The type of the model definition.</value>
      public override ModelType ModelType => ModelType.QueryService;

      /// <summary>
      /// Gets the process properties (to write to, for instance).
      /// </summary>
      /// <value>The process properties.</value>
      public ProcessPropertyCollection ProcessProperties => innerEntityDefinition.ProcessProperties;

      /// <summary>
      /// Gets the properties available on this <see cref="ModelDefinition" />.
      /// </summary>
      /// <value>The properties.</value>
      public EntityDefinitionPropertyCollection Properties => innerEntityDefinition.Properties;

      /// <summary>
      /// Gets the property namespace.
      /// </summary>
      /// <value>The property namespace.</value>
      public NamespaceInfo PropertyNamespace => new DynamicModelQualifiedNamespaceInfo(Id);

      /// <summary>
      /// Gets or sets the query.
      /// </summary>
      /// <value>The query.</value>
      public string Query
      {
         get => queryServiceQuery;
         set
         {
            // The comparison is ordinal, so only an exact text match suppresses the change
            // notification.
            if (string.Equals(queryServiceQuery, value, StringComparison.Ordinal))
            {
               return;
            }

            queryServiceQuery = value;
            OnPropertyChanged(nameof(Query));
         }
      }

      /// <summary>
      /// Gets or sets the inner entity definition.
      /// </summary>
      /// <value>The inner entity definition.</value>
      protected IEntityDefinition InnerEntityDefinition
      {
         get => innerEntityDefinition;
         set
         {
            // Object Equals handles null on either side. Assigning the current instance again
            // raises no notifications.
            if (Equals(innerEntityDefinition, value))
            {
               return;
            }

            innerEntityDefinition = value;
            // ProcessProperties and Properties simply forward to the inner entity definition, so
            // replacing it has to announce them as well.
            OnPropertyChanged(nameof(ProcessProperties));
            OnPropertyChanged(nameof(Properties));
            OnPropertyChanged(nameof(InnerEntityDefinition));
         }
      }

      #endregion

      #region Private members

      private IQueryServiceDefinitionXmlSerializer GetQueryServiceDefinitionXmlSerializer()
      {
         // The serializer comes from the service factory.
         return queryServiceDefinitionXmlSerializer ?? (queryServiceDefinitionXmlSerializer = ServiceFactory.Current.Create<IQueryServiceDefinitionXmlSerializer>());
      }

      #endregion

      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="QueryServiceDefinition"/> class.
      /// </summary>
      /// <param name="name">The query service name.</param>
      /// <param name="identifier">The query service ID.</param>
      /// <param name="innerEntityDefinition">The inner entity definition.</param>
      /// <param name="libraryDco">The library declaring this query service.</param>
      /// <param name="namespaceInfo">The canonical declaration namespace.</param>
      public QueryServiceDefinition(string name, Identifier identifier, QueryServiceEntityDefinition innerEntityDefinition, LibraryDco libraryDco, NamespaceInfo namespaceInfo) : base(name, identifier, libraryDco, namespaceInfo)
      {
         // This assigns through the property rather than the field, so the change notifications
         // also fire during construction.
         InnerEntityDefinition = innerEntityDefinition;
      }

      #endregion

      #region Public methods

      /// <summary>
      /// Clones this instance.
      /// </summary>
      /// <returns>An copy of this instance.</returns>
      public override object Clone()
      {
         try
         {
            var queryServiceDefinitionXmlSerializer = GetQueryServiceDefinitionXmlSerializer();
            // The clone is made by a serialize and deserialize round trip into the same library.
            // It therefore carries exactly what the serializer writes and shares no object with
            // this instance.
            var clone = (QueryServiceDefinition)queryServiceDefinitionXmlSerializer.Deserialize(queryServiceDefinitionXmlSerializer.Serialize(this), LibraryDefinition.LibraryDco);
            // The copy is always made editable, even when the source is immutable, and it is
            // flagged as a clone afterwards.
            clone.SetImmutability(false);
            clone.IsClone = true;
            return clone;
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "cloning [{0}]", this);
            throw;
         }
      }

      /// <summary>
      /// Creates the type definition adapter.
      /// </summary>
      /// <param name="operatingContext">The operating context.</param>
      /// <returns>TypeDefinitionAdapter.</returns>
      public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
      {
         try
         {
            return new QueryServiceTypeDefinitionAdapter(Id, operatingContext);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
            throw;
         }
      }

      /// <summary>
      /// Returns a <see cref="System.String" /> that represents this instance.
      /// </summary>
      /// <returns>The textual representation of this model.</returns>
      public override string ToString()
      {
         return string.Format("Name: {0}, Namespace: {1}, ModelType: {2}, Id: {3}", Name, Namespace, ModelType, Id);
      }

      #endregion

      #region Protected members

      /// <summary>
      /// Performs the actual model specific update.
      /// </summary>
      /// <param name="sourceModelDefinition">The source model definition.</param>
      /// <param name="operatingContext">The operating context.</param>
      protected override void PerformModelSpecificUpdateFrom(IQueryServiceDefinition sourceModelDefinition, IOperatingContext operatingContext)
      {
         // The query text is copied before the entity properties are updated from the source.
         Query = sourceModelDefinition.Query;
         // The cast requires the source to be a QueryServiceDefinition. Any other implementation
         // of IQueryServiceDefinition throws InvalidCastException here.
         InnerEntityDefinition.UpdateFrom(((QueryServiceDefinition)sourceModelDefinition).InnerEntityDefinition, operatingContext);
      }

      #endregion
   }
}
