/*
 * Describes a view made of four fixed regions: Header, Region, Content and Footer, each holding
 * its own diagram model. Most queries visit every region and merge what each returns. Dependency
 * queries use hash sets, so an item reached through several regions appears once. Cloning
 * serializes the view to XML and deserializes it again, then makes the result mutable. Updating
 * from a source replaces the group name, properties, regions and managed properties with copies.
 * Public operations log failures with context about the view and then rethrow them.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiriRa.View
{
   public class ViewDefinition : ViewElementContainerDefinition<IViewDefinition>, IViewDefinition
   {
      /// <summary>
      /// Filled with four regions in the constructor and replaced only by
      /// PerformModelSpecificUpdateFrom; this order sets which region GetQualifiedName checks first
      /// and the order of merged results.
      /// </summary>
      private readonly List<ViewDefinitionRegion> viewDefinitionRegions;

      /// <summary>
      /// Returns the type of this model instance
      /// </summary>
      public override ModelType ModelType
      {
         get { return ModelType.View; }
      }

      public override string DisplayName
      {
         // For example, GroupName "Admin" and Name "Users" give "Admin Users"; an empty group
         // gives just "Users".
         get { return GroupName.IsNotEmpty() ? $"{GroupName} {Name}" : Name; }
      }

      public string ViewUrl
      {
         // The default content path is joined directly to the rest, so any separator must already
         // be part of it; path "Content/", group "Admin", name "Users" and extension "html" give
         // "Content/Admin/Users.html".
         get { return GroupName.IsNotEmpty() ? $"{ProjectDefinition.Current.DisplaySettings.DefaultContentPath}{GroupName}/{Name}.{Settings.Current.ViewContentFileExtension}" :
                                             $"{ProjectDefinition.Current.DisplaySettings.DefaultContentPath}{Name}.{Settings.Current.ViewContentFileExtension}";
         }
      }

      public ReadOnlyCollection<ViewDefinitionRegion> ViewDefinitionRegions
      {
         // Callers receive a read-only collection, so regions can only be added or replaced
         // through this class.
         get { return viewDefinitionRegions.ToReadOnlyCollection(); }
      }

      public ViewDefinitionProperties ViewDefinitionProperties
      {
         // The constructor and PerformModelSpecificUpdateFrom both store a
         // ViewDefinitionProperties, which is what this cast relies on.
         get { return (ViewDefinitionProperties)ViewElementContainerProperties; }
         set
         {
            // Assigning an equal value returns before the immutability check, so such a no-op
            // neither throws on an immutable view nor raises a change notification.
            if (Equals(ViewDefinitionProperties, value))
               return;

            // A real change to an immutable definition is rejected here, before anything is
            // stored.
            Guard.State(!IsImmutable, "Cannot modify immutable object");

            ViewElementContainerProperties = value;

            OnPropertyChanged(o => o.ViewDefinitionProperties);
         }
      }

      /// <summary>
      /// Creates a new instance of this class
      /// </summary>
      /// <param name="name">name of this model instance</param>
      /// <param name="identifier">identifier of this model instance</param>
      /// <param name="innerEntityDefinition">entity definition of this model instance</param>
      /// <param name="namespaceInfo">namespace information</param>
      public ViewDefinition(string name, Identifier identifier, IEntityDefinition innerEntityDefinition, LibraryDco libraryDco, NamespaceInfo namespaceInfo) :
                                 base(name, identifier, innerEntityDefinition, libraryDco, namespaceInfo)
      {
         viewDefinitionRegions = new List<ViewDefinitionRegion>{ new ViewDefinitionRegion(this, "Header", true), 
                                                                 new ViewDefinitionRegion(this, "Region", true),
                                                                 new ViewDefinitionRegion(this, "Content", true),
                                                                 new ViewDefinitionRegion(this, "Footer", true) };

         // Set at construction so the ViewDefinitionProperties getter's cast is valid from the
         // start.
         ViewElementContainerProperties = new ViewDefinitionProperties();
      }

      public string GetQualifiedName(ViewDiagramNode node)
      {
         try
         {
            // Regions are searched in list order and the first one whose diagram contains the node
            // wins; a node found in no region yields null rather than an error.
            var currentRegion = viewDefinitionRegions.FirstOrDefault(region => region.ViewDiagramModel.Nodes.Contains(node));

            // For example, a node in the Content region whose own qualified name is "Grid1" gives
            // "Content.Grid1".
            return currentRegion != null ? $"{currentRegion.RegionName}.{node.GetQualifiedName()}" : null;
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "getting region for node [{0}] in view [{1}]", node, this);
            throw;
         }
      }

      public override IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext)
      {
         try
         {
            // The wrapper receives this instance and the given context rather than a copy of the
            // view.
            return new PreviewViewDefinition(this, operatingContext);
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "creating preview wrapper for [{0}]", this);
            throw;
         }
      }

      public override IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes()
      {
         try
         {
            // SelectMany is deferred: the regions are read only when the caller enumerates the
            // result, after this method has returned.
            return viewDefinitionRegions.SelectMany(region => region.ViewDiagramModel.ViewDiagramNodes);
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "retrieving all diagram nodes for [{0}]", this);
            throw;
         }
      }

      public override void RemoveDependency(IModelDefinition dependency)
      {
         try
         {
            // Each region removes the dependency from its own content; if one region throws, the
            // regions after it are not visited before the exception is logged and rethrown.
            foreach (var viewDefinitionRegion in viewDefinitionRegions)
            {
               viewDefinitionRegion.RemoveDependency(dependency);
            }
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "removing dependency [{0}] from [{1}]", dependency, this);
            throw;
         }
      }

      public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
      {
         try
         {
            // The adapter is built from the view's Id and the context, not from this instance.
            return new ViewTypeDefinitionAdapter(Id, operatingContext);
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "creating type definition adapter for [{0}]", this);
            throw;
         }
      }

      public override IEnumerable<IModelDefinition> RetrieveDependencies()
      {
         try
         {
            // A hash set collapses a dependency used by several regions into a single entry.
            var dependencies = new HashSet<IModelDefinition>();

            foreach (var viewDefinitionRegion in viewDefinitionRegions)
            {
               dependencies.AddRange(viewDefinitionRegion.RetrieveDependencies());
            }

            return dependencies;
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "retrieving dependencies for [{0}]", this);
            throw;
         }
      }

      public override IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
      {
         try
         {
            // A list keeps order and duplicates; each region is added before its own providers,
            // giving Header, its providers, Region, its providers, and so on.
            var dependencies = new List<IViewElementFieldValueProvider>();

            foreach (var viewDefinitionRegion in ViewDefinitionRegions)
            {
               dependencies.Add(viewDefinitionRegion);

               dependencies.AddRange(viewDefinitionRegion.RetrieveFieldValueProviders(includeElementPackContents));
            }

            return dependencies;
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "retrieving value providers contained in [{0}]", this);
            throw;
         }
      }

      private IViewDefinitionXmlSerializer CreateSerializer()
      {
         // A new serializer is created on each call; Clone asks for two.
         return ServiceFactory.Current.Create<IViewDefinitionXmlSerializer>();
      }

      #region IClonable

      /// <summary>
      /// Clones this instance
      /// </summary>
      public override object Clone()
      {
         try
         {
            // The XML round trip, resolved against this view's library DCO, produces a separate
            // object graph instead of sharing this view's regions.
            var clone = (ViewDefinition)CreateSerializer().Deserialize(CreateSerializer().Serialize(this), LibraryDefinition.LibraryDco);

            // The clone is made mutable whatever this instance's state, and is flagged as a clone.
            clone.SetImmutability(false);
            clone.IsClone = true;

            return clone;
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "cloning [{0}]", this);
            throw;
         }
      }

      #endregion

      #region IViewElementPackDependencyProvider implementation

      public override HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
      {
         try
         {
            var viewElementDefinitions = new HashSet<IViewElementPackDefinition>();

            // The regions come from the constructor or from an update's source, so this check
            // skips the loop when the source had none.
            if (ViewDefinitionRegions.IsNotEmpty())
            {
               foreach (var viewDefinitionRegion in ViewDefinitionRegions)
               {
                  viewElementDefinitions.AddRange(viewDefinitionRegion.ViewDiagramModel.RetrieveViewElementPackDependencies());
               }
            }

            return viewElementDefinitions;
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "retrieving view element pack dependencies");
            throw;
         }
      }

      #endregion

      #region IViewElementDependencyProvider implementation

      public override HashSet<IViewElementDefinition> RetrieveViewElementDependencies()
      {
         try
         {
            var viewElementDefinitions = new HashSet<IViewElementDefinition>();

            // The page root element and its dependencies are always included, even when no region
            // is present.
            var rootElement = ViewElementDefinitionService.Current.PageViewElementDefinition;

            AddWithDependencies(viewElementDefinitions, rootElement);

            if (ViewDefinitionRegions.IsNotEmpty())
            {
               foreach (var viewDefinitionRegion in ViewDefinitionRegions)
               {
                  // Each region's own element is added with its dependencies, then everything its
                  // diagram model reports.
                  AddWithDependencies(viewElementDefinitions, viewDefinitionRegion.ViewElement);

                  viewElementDefinitions.AddRange(viewDefinitionRegion.ViewDiagramModel.RetrieveViewElementDependencies());
               }
            }

            return viewElementDefinitions;
         }
         catch (Exception e)
         {
            ExceptionLogger.LogException(e, "retrieving view element dependencies");
            throw;
         }
      }

      private void AddWithDependencies(HashSet<IViewElementDefinition> viewElementDefinitions, IViewElementDefinition viewElementDefinition)
      {
         viewElementDefinitions.Add(viewElementDefinition);

         // Only what the service returns for this element is added; this method does not recurse
         // into those results.
         var viewElements = ViewElementDefinitionService.Current.RetrieveDependencies(viewElementDefinition);

         // An empty result adds nothing.
         if (viewElements.IsNotEmpty())
         {
            viewElementDefinitions.AddRange(viewElements);
         }
      }

      #endregion

      protected override void PerformModelSpecificUpdateFrom(IViewDefinition sourceModelDefinition, IOperatingContext operatingContext)
      {
         // The group name is read through the container interface, so it is copied without casting
         // the source to ViewDefinition.
         GroupName = ((IViewElementContainerDefinition)sourceModelDefinition).GroupName;

         // The source is cast to the concrete ViewDefinition, and its properties are cloned so the
         // two views do not share one properties object.
         ViewElementContainerProperties = (ViewDefinitionProperties)((ViewDefinition)sourceModelDefinition).ViewDefinitionProperties.Clone();
         
         // Clearing first makes the regions match the source exactly instead of being merged; each
         // source region is cloned.
         viewDefinitionRegions.Clear();
         viewDefinitionRegions.AddRange(sourceModelDefinition.ViewDefinitionRegions.Select(region => region.Clone()));

         // Managed properties are removed and then rebuilt from the source, each copied onto this
         // view, so none from before the update survive.
         Properties.RemoveManagedProperties();

         foreach (var property in sourceModelDefinition.Properties.ManagedProperties)
         {
            Properties.AddManagedProperty(property.CopyTo(this));
         }
      }

      protected override ViewElementResourceReferenceCollection RetrieveViewElementResourceReferences()
      {
         // Resource references are gathered from every view element the view depends on, including
         // the page root, and elements whose ReferencedResources is null are skipped.
         var viewElementDefinitions = RetrieveViewElementDependencies();

         var viewElementResourceReferenceCollection = new ViewElementResourceReferenceCollection();

         foreach (var viewElementDefinition in viewElementDefinitions)
         {
            if (viewElementDefinition.ReferencedResources != null)
            {
               foreach (var reference in viewElementDefinition.ReferencedResources)
               {
                  viewElementResourceReferenceCollection.Add(reference);
               }
            }
         }

         return viewElementResourceReferenceCollection;
      }
   }
}
