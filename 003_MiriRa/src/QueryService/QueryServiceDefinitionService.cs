using MiriRa.BoundedContext;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Events;
using MiriRa.Project;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MiriRa.QueryService
{
   /// <summary>
   /// Provides services managing <see cref="IQueryServiceDefinition" />.
   /// </summary>
   /// <seealso cref="MiriRa.Common.PropertiesProviderModelDefinitionServiceBase{IQueryServiceDefinition}" />
   /// <seealso cref="MiriRa.QueryService.IQueryServiceDefinitionService" />
   [Singleton]
   // ReSharper disable once ClassCanBeSealed.Global
   public class QueryServiceDefinitionService : PropertiesProviderModelDefinitionServiceBase<IQueryServiceDefinition>, IQueryServiceDefinitionService
   {
      #region Fields

      /// <summary>
      /// This lock guards only missingModelCounter.
      /// </summary>
      private readonly object sync;
      private readonly ConcurrentDictionary<Identifier, IQueryServiceDefinition> missingQueryServiceDefinitions;
      private readonly IQueryServiceDefinitionXmlSerializer queryServiceDefinitionXmlSerializer;
      private int missingModelCounter;

      #endregion

      #region Public members

      /// <summary>
      /// Gets the current service instance.
      /// </summary>
      /// <value>The current instance.</value>
      public static IQueryServiceDefinitionService Current => ServiceFactory.Current.GetSingleton<IQueryServiceDefinitionService>();

      /// <summary>
      /// Gets the type of the model definition.
      /// </summary>
      /// <value>The model definition type.</value>
      public override ModelType ModelType => ModelType.QueryService;

      #endregion

      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="QueryServiceDefinitionService"/> class.
      /// </summary>
      /// <param name="queryServiceDefinitionXmlSerializer">The query service definition XML serializer.</param>
      public QueryServiceDefinitionService(IQueryServiceDefinitionXmlSerializer queryServiceDefinitionXmlSerializer)
      {
         sync = new object();
         this.queryServiceDefinitionXmlSerializer = queryServiceDefinitionXmlSerializer;
         missingQueryServiceDefinitions = new ConcurrentDictionary<Identifier, IQueryServiceDefinition>();
         ProjectLoadBeginEvent.SubscribeUsing(OnLoadProjectBegin);
      }

      #endregion

      #region Public members

      /// <summary>
      /// Loads the model definitions from the data contained in the specified collection of <see cref="ModelDefinitionDco" />.
      /// </summary>
      /// <param name="modelDefinitionDcos">The collection of <see cref="ModelDefinitionDco"/>.</param>
      /// <param name="operatingContext">The operating context.</param>
      public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
      {
         try
         {
            // Loop through the collection of data carriers provided.
            foreach (var modelDefinitionDco in modelDefinitionDcos)
            {
               // Convert the data.
               var modelDefinition = queryServiceDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
               // A data carrier that deserializes to null is skipped rather than added.
               if (modelDefinition != null)

               {
                  // Add the new definition to the library.
                  ModelDefinitions.Add(modelDefinition.Id, modelDefinition, operatingContext);
               }
            }
         }
         catch (Exception exception)
         {
            // A single failing carrier aborts the whole load. Definitions added before it stay in
            // ModelDefinitions.
            ExceptionLogger.LogException(exception, "loading query service definitions");
            throw;
         }
      }

      /// <summary>
      /// Creates the missing query service.
      /// </summary>
      /// <param name="missingModelId">The missing model identifier.</param>
      /// <param name="libraryDco">The library in which library the query service is declared.</param>
      /// <returns>IQueryServiceDefinition.</returns>
      public IQueryServiceDefinition CreateMissingQueryService(Identifier missingModelId, LibraryDco libraryDco)
      {
         // Determine whether we have already created a missing definition for this model, or if not create a new one.
         try
         {
            // Under concurrent calls for the same ID the factory can run more than once, but the
            // dictionary keeps and returns only one result.
            return missingQueryServiceDefinitions.GetOrAdd(missingModelId, currentModelId =>
            {
               var missingModelQueryServiceDefinition = new MissingQueryServiceDefinition(currentModelId, libraryDco, GetNextMissingModelIndex());

               // Add the missing model to the ModelDefinition collection.
               ModelDefinitions.Add(missingModelQueryServiceDefinition.Id, missingModelQueryServiceDefinition, ProjectDefinition.Current.Context);

               // Make sure to flag the missing model as immutable right away.
               if (!missingModelQueryServiceDefinition.IsImmutable)
               {
                  missingModelQueryServiceDefinition.IsImmutable = true;
               }

               return missingModelQueryServiceDefinition;
            });
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "creating missing model for ID [{0}]", missingModelId);
            throw;
         }
      }

      /// <summary>
      /// Determines the query result property names.
      /// </summary>
      /// <param name="query">The query.</param>
      /// <returns>IEnumerable&lt;System.String&gt;.</returns>
      public IEnumerable<string> DetermineQueryResultPropertyNames(string query)
      {
         try
         {
            // Column names are derived only from the SQL text, so no database is contacted. Parse
            // failures are logged and rethrown.
            return SqlUtil.DetermineSelectedColumnNamesFromQuery(query);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "determining result property names");
            throw;
         }
      }

      /// <summary>
      /// Persists the specified model definition.
      /// </summary>
      /// <param name="modelDefinition">The model definition.</param>
      public override void Persist(IQueryServiceDefinition modelDefinition)
      {
         try
         {
            // The definition is serialized to XML and written to the path given by its persistence
            // details.
            Persist(queryServiceDefinitionXmlSerializer.Serialize(modelDefinition), modelDefinition.PersistencePathDetails.GetPersistencePath());
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "persisting [{0}]", modelDefinition);
            throw;
         }
      }

      /// <summary>
      /// Removes all definitions.
      /// </summary>
      public override void RemoveAllDefinitions()
      {
         try
         {
            ClearMissingModelDefinitions();
            base.RemoveAllDefinitions();
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "removing all model definitions");
            throw;
         }
      }

      #endregion

      #region Private members

      private int GetNextMissingModelIndex()
      {
         int result;

         lock (sync)
         {
            // The counter is incremented inside the lock, and the value returned is the one from
            // before the increment.
            result = missingModelCounter++;
         }

         return result;
      }

      private void ClearMissingModelDefinitions()
      {
         foreach (var queryServiceDefinition in missingQueryServiceDefinitions.Values)
         {
            RemoveDefinition(queryServiceDefinition);
         }

         missingQueryServiceDefinitions.Clear();
         ResetMissingModelIndex();
      }

      private void ResetMissingModelIndex()
      {
         lock (sync)
         {
            missingModelCounter = 0;
         }
      }

      private void OnLoadProjectBegin(ProjectLoadBeginEventData e)
      {
         ClearMissingModelDefinitions();
      }

      #endregion
   }
}
