/*
 * Keeps the in-memory set of view element definitions for the loaded project and answers
 * structural questions about it: which definitions derive from which through BasedOn, which
 * properties hold other view elements, and which definitions depend on which, directly or
 * transitively. LoadModelDefinitions deserializes XML records into the base class's
 * ModelDefinitions store, and Persist serializes a definition back to its persistence path.
 * Placeholder definitions for ids that could not be resolved are created on demand and numbered
 * from a shared counter. They are dropped again when a project load begins or all definitions are
 * removed. A dependency map is built lazily under a lock and discarded whenever the timestamp
 * updates or definitions are cleared, so the next query rebuilds it from current data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
   /// <summary>
   /// Registered as a singleton, and Current fetches that instance from ServiceFactory, so the
   /// placeholder map, the counter and the dependency cache are shared by every caller that goes
   /// through it.
   /// </summary>
   [Singleton]
   public class ViewElementDefinitionService : PropertiesProviderModelDefinitionServiceBase<IViewElementDefinition>,
                                               IViewElementDefinitionService
   {
      #region Construction

      /// <summary>
      /// All fields the project-load handler touches are set before the subscription, which is the
      /// last step, so the handler never finds the placeholder map or the counter lock unset.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public ViewElementDefinitionService(IViewElementDefinitionXmlSerializer viewElementDefinitionXmlSerializer)
      {
         _mLock = new object();
         _mNonDependentViewElementDefinitionsLock = new object();
         _mViewElementDefinitionXmlSerializer = viewElementDefinitionXmlSerializer;
         _missingViewElementsById = new ConcurrentDictionary<Identifier, IViewElementDefinition>();

         // Each project load begins by discarding placeholders left from the previous project, so
         // their ids and numbers do not carry over into the new one.
         ProjectLoadBeginEvent.SubscribeUsing(OnProjectLoadBeginEvent);
      }
      #endregion

      #region Properties

      public static IViewElementDefinitionService Current
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            // Resolves the shared instance through the service factory on every read rather than
            // holding it in a static field.
            return ServiceFactory.Current.GetSingleton<IViewElementDefinitionService>();
         }
      }

      /// <inheritdoc />
      public override ModelType ModelType
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            return ModelType.ViewElement;
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition PageViewElementDefinition
      {
         // Like every named getter in this region, this looks the definition up by a fixed name
         // through FindByName on each read, and nothing is cached here. Any failure is logged with
         // a description of the lookup and the same exception is rethrown.
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("Page");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the page element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition EventElementViewElementDefinition
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("EventElement");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the event element view element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition ContainerElementViewElementDefinition
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("ContainerElement");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the container element view element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition ElementPackViewElementDefinition
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("ElementPack");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the element pack element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition ViewElement
      {
         // This 'ViewElement' definition is the root that FindRootViewElementContainerProperties
         // and DerivesFromViewElementType both resolve to a type definition by its Id.
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("ViewElement");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the ViewElement element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition FieldElement
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("Field");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the Field element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition NotificationInstruction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("NotificationInstruction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the NotificationInstruction element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition DownloadInstruction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("DownloadInstruction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the DownloadInstruction element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition ContentInstruction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("ContentInstruction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the ContentInstruction element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition DisplayInstruction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("DisplayInstruction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the DisplayInstruction element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition NavigateInstruction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("NavigateInstruction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the NavigateInstruction element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition ValueInstruction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("ValueInstruction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the ValueInstruction element definition");
               throw;
            }
         }
      }

       /// <inheritdoc />
      public IViewElementDefinition VideoViewElementDefinition
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("Video");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the Video element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition FormViewElementDefinition
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("Form");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the Form element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition PageInstruction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("PageInstruction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the PageInstruction element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition UiAction
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("UiAction");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the UiAction element definition");
               throw;
            }
         }
      }

      /// <inheritdoc />
      public IViewElementDefinition OptionDetailViewElementDefinition
      {
         // IsOptionDetailProperty reads this getter once for each property it tests, so every test
         // repeats the name lookup.
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get
         {
            try
            {
               return FindByName("OptionDetail");
            }
            catch (Exception exception)
            {
               ExceptionLogger.LogException(exception, "finding the option detail element definition");
               throw;
            }
         }
      }

       #endregion

      #region Methods

      #region Main Methods

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public override void SaveAll(IEnumerable<IViewElementDefinition> modelsToSave,
                                   IOperatingContext operatingContext,
                                   Action<IViewElementDefinition> postSaveAction = null)
      {
         try
         {
            // Models are saved one at a time in the order OrderByInheritanceDesc yields, and the
            // callback runs right after each save. A failure stops the loop, leaves the models
            // saved so far as they are, and is logged with the interface name before being
            // rethrown.
            foreach (IViewElementDefinition modelToSave in modelsToSave.OrderByInheritanceDesc())
            {
               Save(modelToSave, operatingContext);

               if (postSaveAction != null)
               {
                  postSaveAction(modelToSave);
               }
            }
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "saving all models of type [{0}]", typeof(IViewElementDefinition).Name);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> RetrieveViewElementsWithOptionDetails(IOperatingContext operatingContext)
      {
         try
         {
            // Returns a deferred query, so the filter runs when the caller enumerates. That
            // happens outside this try block, so an exception raised by the filter is not logged
            // by this method.
            return RetrieveDefinitions(operatingContext).Where(HasOptionDetailProperty);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "retrieving view elements with options");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> RetrieveViewElementsWithWebConfigParameterProviders(IOperatingContext operatingContext)
      {
         try
         {
            // Keeps only definitions flagged as web config parameter providers. The result is lazy
            // and reflects the definitions present when it is enumerated, not when it was
            // requested.
            return RetrieveDefinitions(operatingContext).Where(viewElementDefinition => viewElementDefinition.IsWebConfigParameterProvider);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "retrieving view elements with web config providers");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos,
                                                IOperatingContext operatingContext)
      {
         try
         {
            // We need to import these as well, because when we add model references we need to look up the referenced model definitions in the project.
            // Since we need to translate the library names we need to translate the definitions in a way that we can determine the library and we can
            // only do this at this time using that information from the dco's.
            IEnumerable<Identifier> allDcoIds = modelDefinitionDcos.Select(m => m.Id).Concat(EntityDefinitionService.Current.RetrieveDefinitions(operatingContext).Select(model => model.Id));
            // Libraries come only from the incoming records, while ids also include every
            // already-loaded entity definition. Building hash sets removes repeats, so ten records
            // from two libraries give a library set of two.
            IEnumerable<LibraryDco> allLibraryDcoIds = modelDefinitionDcos.Select(m => m.Library);

            // The callback below captures this one context, so every deserialization in this load
            // sees the same id and library sets.
            ModelLoadContext loadContext = new ModelLoadContext(allDcoIds.ToHashSet(), allLibraryDcoIds.ToHashSet());
            // PerformDependencyLoad receives the serializer and a callback. The callback
            // deserializes one record's XML with its library and the shared context, then
            // registers the result under its own Id. Records that deserialize to null are skipped
            // and never added.
            PerformDependencyLoad(modelDefinitionDcos, _mViewElementDefinitionXmlSerializer, modelDefinitionDco =>
                                  {
                                     IViewElementDefinition loadedDefinition =
                                        _mViewElementDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library, loadContext);
                                     if (loadedDefinition != null)
                                     {
                                        ModelDefinitions.Add(loadedDefinition.Id, loadedDefinition, operatingContext);
                                     }
                                  });
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "loading view elements");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public override void RemoveAllDefinitions()
      {
         try
         {
            // Drops the cached dependency map so the next RetrieveDependencies call rebuilds it
            // from whatever definitions exist at that time.
            InvalidateCaches();

            // Since missing view elements are not true definitions we need
            // to clear these definitions above and beyond the base definition service method.
            RemoveMissingViewElements();

            // The base removal runs last, after the placeholders have already been taken out one
            // by one through RemoveDefinition and their counter reset.
            base.RemoveAllDefinitions();
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "removing all view element definitions");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IViewElementDefinition CreateMissingViewElement(Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
      {
         try
         {
            // A repeated call with the same id returns the placeholder stored the first time. Only
            // a new id makes the factory build one, number it with the next counter value and
            // register it in ModelDefinitions under the current project's context, so lookups by
            // that id reach it.
            IViewElementDefinition viewElementDefinition = _missingViewElementsById.GetOrAdd(missingModelId, currentModelId =>
                                                                                             {
                                                                                                var missingViewElement =
                                                                                                   new MissingViewElementDefinition(currentModelId, libraryDco, GetNextMissingId());
                                                                                                ModelDefinitions.Add(currentModelId, missingViewElement, ProjectDefinition.Current.Context);
                                                                                                return missingViewElement;
                                                                                             });

            var baseViewElementDefinition = baseModelDefinition as IViewElementDefinition;
            if (baseModelDefinition != null)
            {
               viewElementDefinition.BasedOn = baseViewElementDefinition;
            }

            // The same instance is handed out for this id on every call, so a BasedOn value set by
            // any call is visible to every earlier holder of it.
            return viewElementDefinition;
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "creating missing view element for ID [{0}]", missingModelId);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindAncestors(IViewElementDefinition viewElement)
      {
         try
         {
            Guard.NullArgument(viewElement, "viewElement");
            // Walks BasedOn links upward from the given element and collects each one into a set
            // that also holds the element itself. For C based on B based on A, the result is {C,
            // B, A}, and the set gives no order guarantee.
            var ancestorViewElement = viewElement;
            var viewElements = new HashSet<IViewElementDefinition> { ancestorViewElement };
            while (ancestorViewElement.BasedOn != null)
            {
               ancestorViewElement = ancestorViewElement.BasedOn;
               viewElements.Add(ancestorViewElement);
            }

            return viewElements;
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding ancestors of [{0}]", viewElement);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindViewElementContainers(IOperatingContext operatingContext)
      {
         try
         {
            // Keeps definitions that have at least one container property as
            // FindAllViewElementContainerProperties defines it. Any stops at the first property
            // that qualifies, so the inner check, with its descendant search, runs only until
            // then.
            return RetrieveDefinitions(operatingContext).Where(viewElementDefinition => FindAllViewElementContainerProperties(viewElementDefinition, operatingContext).Any());
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding container view elements");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindNonDependentViewElementDefinitions(IViewElementDefinition viewElementDefinition,
                                                                                        IOperatingContext operatingContext)
      {
         try
         {
            // Since there is a possibility of derivation loops or other messed up configuration, don't worry about them for this call.
            // If the absolute set of view elements isn't regenerated, it is likely a graph issue and caches wouldn't be flushed anyway.
            List<IViewElementDefinition> nonDependentViewElements = RetrieveDefinitions(operatingContext).ToList();
            // When the element is among the current definitions, it and all its descendants are
            // removed from the copied list; otherwise the full list comes back unchanged. With A,
            // B based on A, C based on B, and D, asking for B returns A and D.
            if (nonDependentViewElements.Any(viewElement => Equals(viewElement, viewElementDefinition)))
            {
               IEnumerable<IViewElementDefinition> dependentModelDefinitions = FindDescendants(viewElementDefinition, operatingContext, true);
               // The inclusive descendant set already contains the element itself, and List.Remove
               // simply returns false for items no longer present.
               foreach (IViewElementDefinition viewElement in dependentModelDefinitions.ToList())
               {
                  nonDependentViewElements.Remove(viewElement);
               }
               nonDependentViewElements.Remove(viewElementDefinition);
            }

            return nonDependentViewElements;
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding view elements that are not derived from the view element [{0}]", viewElementDefinition);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public HashSet<IViewElementDefinition> RetrieveDependencies(IViewElementDefinition viewElementDefinition)
      {
         try
         {
            // Looks the element up in the lazily built dependency map. An element that was not in
            // ModelDefinitions when the map was built yields null rather than an empty set. A
            // found set is the cached instance itself, shared with later calls until the cache is
            // invalidated.
            GetDependencyCache().TryGetValue(viewElementDefinition, out var viewElementDefinitions);
            return viewElementDefinitions;
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "retrieving dependencies of [{0}]", viewElementDefinition);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindDescendants(IViewElementDefinition baseViewElement,
                                                                 IOperatingContext operatingContext)
      {
         try
         {
            // Non-inclusive, so the result leaves out the base element itself and holds only
            // elements derived from it at any depth.
            return FindDescendants(baseViewElement, operatingContext, false);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding descendants of view element [{0}]", baseViewElement);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IList<string> FindAggregateTranslationKeys(ILibraryDefinition libraryDefinition)
      {
         try
         {
            // Only view element definitions in the library contribute. The set merges keys that
            // several definitions share, so two definitions using one key add it once, and the
            // returned list follows the set's enumeration order.
            HashSet<string> translationKeys = new HashSet<string>();
            foreach (IViewElementDefinition viewElementDefinition in libraryDefinition.ModelDefinitions.OfType<IViewElementDefinition>())
            {
               translationKeys.AddRange(viewElementDefinition.LocalTranslationKeys.Select(translationKey => translationKey.Key));
            }

            return translationKeys.ToList();
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding translation keys for view element in library [{0}]", libraryDefinition);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindDescendants(IViewElementDefinition baseViewElement,
                                                                 IOperatingContext operatingContext,
                                                                 bool inclusive)
      {
         try
         {
            var viewElements = new HashSet<IViewElementDefinition>();
            // Inclusive affects only this top call. Recursive calls go through the two-argument
            // overload, which passes false, so deeper levels never add their own base twice.
            if (inclusive)
            {
               viewElements.Add(baseViewElement);
            }

            // Depth-first: each direct child is added, then its whole subtree. For B and C based
            // on A and D based on B, the descendants of A are {B, C, D}. Each level scans all
            // definitions again through FindDirectDescendants, so the cost grows with depth times
            // the number of definitions.
            foreach (IViewElementDefinition viewElement in FindDirectDescendants(baseViewElement, operatingContext))
            {
               viewElements.Add(viewElement);
               viewElements.AddRange(FindDescendants(viewElement, operatingContext));
            }

            return viewElements;
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding descendants of view element [{0}] [inclusive: [{1}]]", baseViewElement, inclusive);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindDirectDescendants(IViewElementDefinition baseViewElement,
                                                                       IOperatingContext operatingContext)
      {
         try
         {
            return FindDirectDescendants(baseViewElement, operatingContext, false);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding direct descendants of view element [{0}]", baseViewElement);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindDirectDescendants(IViewElementDefinition baseViewElement,
                                                                       IOperatingContext operatingContext,
                                                                       bool inclusive)
      {
         try
         {
            // Matches definitions whose BasedOn equals the base, plus the base itself when
            // inclusive is true; grandchildren never match. Because of the BasedOn null check, a
            // null base matches nothing rather than every root definition, since
            // object.Equals(null, null) would otherwise be true.
            return RetrieveDefinitions(operatingContext).Where(definition => (inclusive && Equals(definition, baseViewElement)) ||
                                                                             (definition.BasedOn != null && Equals(definition.BasedOn, baseViewElement)));
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding direct descendants of view element [{0}] [inclusive: [{1}]]", baseViewElement, inclusive);
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<IViewElementDefinition> FindViewElementsThatSerializeValues(IOperatingContext operatingContext)
      {
         try
         {
            // A definition qualifies if any of its display field details is marked as a serialized
            // field container provider. A definition with no display field details never
            // qualifies.
            return RetrieveDefinitions(operatingContext).Where(viewElementDefinition => viewElementDefinition.DisplayFieldDetails.Any(displayField => displayField.SerializedFieldContainerProvider));
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding view elements that serialize values");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<SimpleEntityDefinitionProperty> FindAllViewElementContainerProperties(IViewElementDefinition viewElementDefinition,
                                                                                               IOperatingContext operatingContext)
      {
         // A property counts as a container when its inner type carries the ViewElement
         // classification flag and maps to a view element definition that is either not a system
         // element or has at least one non-system descendant. Thus a property typed as system
         // element S qualifies only if some element derived from S, at any depth, is non-system.
         bool IsViewElementContainerProperty(SimpleEntityDefinitionProperty property, IOperatingContext context)
         {
            ITypeDefinition innerTypeDefinition = property.DataType.InnerTypeDefinition;
            if (innerTypeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElement) && innerTypeDefinition.ModelDefinition is IViewElementDefinition viewElement &&
                (viewElement.IsSystemElement == false ||
                 FindDescendants(viewElement, context).Any(descendentElement => descendentElement.IsSystemElement == false)))
            {
               return true;
            }

            return false;
         }

         try
         {
            // The filter is deferred. The local function, including its FindDescendants search,
            // runs for each property only when the caller enumerates, which happens outside this
            // try block.
            return viewElementDefinition.Properties.SimpleProperties.Where(property => IsViewElementContainerProperty(property, operatingContext));
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding all view element container properties");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<SimpleEntityDefinitionProperty> FindListPropertiesForListViewElementNodes(IViewElementDefinition viewElementDefinition)
      {
         try
         {
            // Applies two filters. The unwrapped data type must be a list, and the list's inner
            // type must be classified as a view element and derive from the root ViewElement type
            // through its base chain. A list of the root type itself does not pass, because the
            // derivation walk starts one level above the inner type.
            return viewElementDefinition.Properties.SimpleProperties.Where(property => property.DataType.Unwrap() is ListTypeDefinition).Where(IsViewElementListNodeProperty);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding view element properties for list view element nodes");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public IEnumerable<SimpleEntityDefinitionProperty> FindRootViewElementContainerProperties(IViewElementDefinition viewElementDefinition)
      {
         try
         {
            // The root type definition is resolved once per call, before the query is built, and
            // the lambda then compares each list property's inner type with it directly.
            ITypeDefinition viewElementRootType = TypeDefinitionService.Current.FindById(ViewElement.Id);
            IEnumerable<SimpleEntityDefinitionProperty> properties = viewElementDefinition.Properties.SimpleProperties.Where(property => property.DataType.Unwrap() is ListTypeDefinition);
            // Unlike FindListPropertiesForListViewElementNodes, only lists whose inner type is
            // exactly the root type match, and lists of derived types are left out.
            return properties.Where(property => property.DataType.InnerTypeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElement) &&
                                                Equals(property.DataType.InnerTypeDefinition, viewElementRootType));
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "finding view element container properties");
            throw;
         }
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public override void Persist(IViewElementDefinition modelToPersist)
      {
         try
         {
            // Serializes with the same serializer used for loading. The base Persist overload then
            // writes the XML to the path given by the model's persistence details.
            var definitionXml = _mViewElementDefinitionXmlSerializer.Serialize(modelToPersist);
            Persist(definitionXml, modelToPersist.PersistencePathDetails.GetPersistencePath());
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "persisting [{0}]", modelToPersist);
            throw;
         }
      }

       #endregion

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected override void OnTimestampUpdated()
      {
         // The base update runs first, and then the dependency map is dropped so the next query
         // rebuilds it against the changed data.
         base.OnTimestampUpdated();

         InvalidateCaches();
      }

      #region Methods

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private int GetNextMissingId()
      {
         // Post-increment under the lock hands out 0, 1, 2 and so on, each value once, until
         // ResetMissingIdCounter sets the counter back to zero. Sharing one lock with the reset
         // keeps a reset from interleaving with an increment.
         lock (_mNonDependentViewElementDefinitionsLock)
         {
            return _mMissingIdCounter++;
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void ResetMissingIdCounter()
      {
         lock (_mNonDependentViewElementDefinitionsLock)
         {
            _mMissingIdCounter = 0;
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void InvalidateCaches()
      {
         // Only clears the reference. A map already returned to a caller stays usable but is no
         // longer reached through GetDependencyCache, which builds a new one on its next call.
         lock (_mLock)
         {
            _mDependencyCache = null;
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private IDictionary<IViewElementDefinition, HashSet<IViewElementDefinition>> GetDependencyCache()
      {
         // The volatile field is read once without locking, and an existing map is returned as is.
         // Otherwise the field is read again under the lock, so only one thread builds the map.
         // Threads that waited on the lock then pick up the finished one instead of building
         // another.
         var dependencyCache = _mDependencyCache;
         if (dependencyCache == null)
         {
            lock (_mLock)
            {
               dependencyCache = _mDependencyCache;
               if (dependencyCache == null)
               {
                  dependencyCache = new ConcurrentDictionary<IViewElementDefinition, HashSet<IViewElementDefinition>>();
                  // The first pass runs in parallel over every current definition and records its
                  // direct dependencies. These are the BasedOn element and each definition that a
                  // simple property's inner type id resolves to through FindById. Ids that
                  // FindById does not resolve add nothing.
                  ModelDefinitions.Values.ForEachParallel(definition =>
                                                          {
                                                             if (!dependencyCache.TryGetValue(definition, out var ancestors))
                                                             {
                                                                ancestors = new HashSet<IViewElementDefinition>();
                                                                dependencyCache.TryAdd(definition, ancestors);

                                                                if (definition.BasedOn != null)
                                                                {
                                                                   ancestors.Add(definition.BasedOn);
                                                                }

                                                                if (definition.Properties != null)
                                                                {
                                                                   foreach (SimpleEntityDefinitionProperty localProperty in definition.Properties.SimpleProperties)
                                                                   {
                                                                      Identifier innerTypeId = localProperty.DataType.InnerTypeDefinition.Id;
                                                                      IViewElementDefinition childElement = FindById(innerTypeId);
                                                                      if (childElement != null)
                                                                      {
                                                                         ancestors.Add(childElement);
                                                                      }
                                                                   }
                                                                }
                                                             }
                                                          });

                  bool changed;
                  // The second pass repeats until nothing grows, merging each dependency's own set
                  // into the dependent's set to reach the transitive closure. Example: A is based
                  // on B, and B has a property of type C. The first pass gives A {B}, B {C}, C {}.
                  // One loop adds C to A and sets changed, and the next loop finds no growth and
                  // stops.
                  do
                  {
                     changed = false;
                     foreach (KeyValuePair<IViewElementDefinition, HashSet<IViewElementDefinition>> kvp in dependencyCache)
                     {
                        HashSet<IViewElementDefinition> definitionDependencies = kvp.Value;
                        // ToList copies the set before iterating because UnionWith grows that same
                        // set inside the loop, which would otherwise invalidate the enumerator.
                        foreach (IViewElementDefinition dependencyModel in definitionDependencies.ToList())
                        {
                           // Comparing the count before and after UnionWith is the only change
                           // signal. A union that adds nothing leaves changed untouched, so the
                           // loop ends once a full pass adds no element anywhere.
                           int count = definitionDependencies.Count;
                           definitionDependencies.UnionWith(dependencyCache[dependencyModel]);
                           int newSetCount = definitionDependencies.Count;
                           if (count != newSetCount)
                           {
                              changed = true;
                           }
                        }
                     }
                  }
                  while (changed);

                  // The map is published only after the closure is complete, so the lock-free read
                  // at the top never sees a half-built map.
                  _mDependencyCache = dependencyCache;
               }
            }
         }

         return dependencyCache;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private bool DerivesFromViewElementType(ITypeDefinition typeDefinition)
      {
         // Walks the base type chain starting one level above the given type and returns true at
         // the first ancestor whose Id equals the root ViewElement type's Id. A type with no base
         // returns false, and so does the root type itself.
         ITypeDefinition viewElementRootType = TypeDefinitionService.Current.FindById(ViewElement.Id);
         for (ITypeDefinition baseTypeDefinition = typeDefinition.BaseTypeDefinition; baseTypeDefinition != null; baseTypeDefinition = baseTypeDefinition.BaseTypeDefinition)
         {
            if (baseTypeDefinition.Id == viewElementRootType.Id)
            {
               return true;
            }
         }

         return false;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void RemoveMissingViewElements()
      {
         foreach (IViewElementDefinition missingViewElement in _missingViewElementsById.Values)
         {
            // Need to remove the definition so that it doesn't break persistence.
            RemoveDefinition(missingViewElement);
         }

         // The counter restarts at zero and the map is emptied after the removals, so the next
         // placeholder created gets number 0 and a fresh entry for its id.
         ResetMissingIdCounter();
         _missingViewElementsById.Clear();
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void OnProjectLoadBeginEvent(ProjectLoadBeginEventData eventArgs)
      {
         // Runs at the start of each project load so placeholders from a previous project never
         // remain registered in ModelDefinitions.
         RemoveMissingViewElements();
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private bool HasOptionDetailProperty(IViewElementDefinition viewElementDefinition)
      {
         // True when any simple property has the OptionDetail definition's Id as its property type
         // id. A definition without simple properties gives false.
         return viewElementDefinition.Properties.SimpleProperties.Any(IsOptionDetailProperty);
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private bool IsOptionDetailProperty(SimpleEntityDefinitionProperty property)
      {
         return Equals(property.PropertyTypeId, OptionDetailViewElementDefinition.Id);
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private bool IsViewElementListNodeProperty(SimpleEntityDefinitionProperty property)
      {
         // Both conditions must hold: the inner type carries the ViewElement classification flag,
         // and it derives from the root view element type through its base types.
         return property.DataType.InnerTypeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElement) &&
                DerivesFromViewElementType(property.DataType.InnerTypeDefinition);
      }
       #endregion
      #endregion

      #region Fields

      /// <summary>
      /// Guards building and clearing of the dependency map in GetDependencyCache and
      /// InvalidateCaches.
      /// </summary>
      private readonly object _mLock;
      /// <summary>
      /// Guards the placeholder counter and is taken only in GetNextMissingId and
      /// ResetMissingIdCounter.
      /// </summary>
      private readonly object _mNonDependentViewElementDefinitionsLock;
      /// <summary>
      /// Placeholders keyed by the unresolved id. It is filled by CreateMissingViewElement and
      /// emptied by RemoveMissingViewElements.
      /// </summary>
      private readonly ConcurrentDictionary<Identifier, IViewElementDefinition> _missingViewElementsById;
      /// <summary>
      /// Shared by LoadModelDefinitions for reading definition XML and by Persist for writing it.
      /// </summary>
      private readonly IViewElementDefinitionXmlSerializer _mViewElementDefinitionXmlSerializer;
      /// <summary>
      /// Volatile for the lock-free first read in GetDependencyCache, and null means not built yet
      /// or invalidated. Each key maps to every definition it depends on, directly or transitively.
      /// </summary>
      private volatile ConcurrentDictionary<IViewElementDefinition, HashSet<IViewElementDefinition>> _mDependencyCache;
      /// <summary>
      /// Next placeholder number, read and written only under the counter lock.
      /// </summary>
      private int _mMissingIdCounter;
      #endregion
   }
}
