using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Data;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Change
{
	/// <summary>
	/// The view security service.
	/// </summary>
	[Singleton]
	public class ViewSecurityService : IViewSecurityService
	{
		/// <summary>
		/// Gets the current <see cref="IViewSecurityService"/>.
		/// </summary>
		public static IViewSecurityService Current => ServiceFactory.Current.GetSingleton<IViewSecurityService>();

		/// <summary>
		/// Creates the view authentication.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed view authentication <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changedElementPack">The changed <see cref="IViewElementPackDefinition"/>.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <returns>A list of view authentication <see cref="IEntityDefinition"/>s.</returns>
		public IEnumerable<IEntityDefinition> CreateViewAuthentication(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IViewElementPackDefinition changedElementPack,
			IOperatingContext operatingContext)
		{
			// Delegates to the private overload, reading the project-wide element-level security
			// flag at call time so each call reflects the current project setting.
			try
			{
				return this.CreateViewAuthentication(
					originalDefinition,
					changedDefinition,
					originalEntities,
					changeEntities,
					changedElementPack,
					operatingContext,
					ProjectDefinition.Current.IsViewElementLevelSecurityEnabled);
			}
			catch (Exception ex)
			{
				// The exception is logged with the changed view for context and then rethrown
				// unchanged, so callers still see the failure.
				ExceptionLogger.LogException(ex, "updating the view authentication entities for [{0}]", changedDefinition);
				throw;
			}
		}

		/// <summary>
		/// Enables all view element level security.
		/// </summary>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		public void EnableAllViewElementLevelSecurity(IOperatingContext operatingContext)
		{
			try
			{
				// The enable path rebuilds the entries of every view into the changed set and uses
				// cleared copies as the original set, so the logged change reads as the entries
				// being added.
				this.UpdateSecurityForAllViews(true, operatingContext);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "enabling all view element level security");
				throw;
			}
		}

		/// <summary>
		/// Disables all view element level security.
		/// </summary>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		public void DisableAllViewElementLevelSecurity(IOperatingContext operatingContext)
		{
			try
			{
				// The disable path builds the full entries as the original set and uses cleared
				// copies as the changed set, so the logged change reads as the entries being
				// removed.
				this.UpdateSecurityForAllViews(false, operatingContext);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "disabling all view element level security");
				throw;
			}
		}

		/// <summary>
		/// Connects the nodes of element packs into the diagram model, walking all connected nodes.
		/// </summary>
		/// <param name="node">The <see cref="ViewDiagramNode"/> to start from.</param>
		/// <param name="diagramModel">The <see cref="ViewDiagramModel"/>.</param>
		/// <param name="elementPackDefinition">The changed <see cref="IViewElementPackDefinition"/>.</param>
		private static void ClearSecurityOnConnectedNodes(ViewDiagramNode node, ViewDiagramModel diagramModel, IViewElementPackDefinition elementPackDefinition = null)
		{
			// An element pack node has no children of its own in this diagram, so the root nodes
			// of the pack's own diagram are temporarily attached beneath it to let later path and
			// element walks see them.
			if (node is ViewElementPackDiagramNode elementPackNode)
			{
				if (elementPackNode.ElementPackDefinition != null)
				{
					// When the pack being edited is the one this node refers to, the edited copy
					// is used instead of the stored one, so unsaved element changes in the pack
					// are reflected. Either way a clone is taken so the pack's own diagram is not
					// altered.
					var elementPackDef = elementPackDefinition != null && elementPackDefinition.Id == elementPackNode.ElementPackDefinition.Id
						? (IViewElementPackDefinition)((ICloneable)elementPackDefinition).Clone()
						: (IViewElementPackDefinition)((ICloneable)elementPackNode.ElementPackDefinition).Clone();

					var connectedNodes = elementPackDef.ViewDiagramModel.RootLevelNodes.ToList();
					foreach (var childNode in connectedNodes)
					{
						var dimNodeAdded = false;
						// Only nodes not yet connected are added, so a node reached twice is not
						// connected a second time.
						if (node.OutboundConnectedNodes.All(childNode2 => childNode2.Id != childNode.Id))
						{
							dimNodeAdded = true;
							// Setting IsBeingDeserialized around the add and connect keeps the
							// diagram from treating these temporary edits as user edits. Both
							// models are flagged when the node lives in a different model than the
							// target.
							diagramModel.IsBeingDeserialized = true;
							diagramModel.Nodes.Add(childNode);

							if (node.DiagramModel != diagramModel)
							{
								node.DiagramModel.IsBeingDeserialized = true;
							}
							diagramModel.ConnectNodes(node, childNode);
							if (node.DiagramModel != diagramModel)
							{
								node.DiagramModel.IsBeingDeserialized = false;
							}
							diagramModel.IsBeingDeserialized = false;
						}

						// The walk recurses before the temporary node is removed, so nested packs
						// and children are expanded while their parent link still exists.
						ClearSecurityOnConnectedNodes(childNode, diagramModel, elementPackDefinition);

						if (dimNodeAdded)
						{
							// The temporarily added node is removed again after its subtree has
							// been visited. Only nodes added here are removed, and existing nodes
							// are left in place.
							childNode.DiagramModel.NodeRemover.RemoveNodes(childNode.DiagramModel, new List<IDiagramNode>() { childNode });
						}
					}
				}
			}
			else
			{
				foreach (var childNode in node.OutboundConnectedNodes)
				{
					var dimNodeAdded = false;
					// A child that lives in another diagram model is pulled into this model for
					// the walk, so every descendant ends up reachable from the same root.
					if (diagramModel != childNode.DiagramModel)
					{
						dimNodeAdded = true;
						diagramModel.IsBeingDeserialized = true;
						diagramModel.Nodes.Add(childNode);

						diagramModel.ConnectNodes(node, childNode);
						diagramModel.IsBeingDeserialized = false;
					}

					ClearSecurityOnConnectedNodes(childNode, diagramModel, elementPackDefinition);

					if (dimNodeAdded)
					{
						childNode.DiagramModel.NodeRemover.RemoveNodes(childNode.DiagramModel, new List<IDiagramNode>() { childNode });
					}
				}
			}
		}

		/// <summary>
		/// Retrieves the node path.
		/// </summary>
		/// <param name="node">The <see cref="ViewDiagramNode"/>.</param>
		/// <returns>The path to the node.</returns>
		private static string RetrieveNodePath(ViewDiagramNode node)
		{
			// The path starts with the node's own id. Each element pack node above it is then put
			// in front, so with pack P1 above pack P2 above node N the path becomes "P1P2N".
			var nodePath = new List<string>() { node.Id.Value };
			RetrieveNodePath(node, nodePath);

			// The parts are joined with no separator, so the result is only as distinct as the
			// concatenated ids are.
			return nodePath.Aggregate(string.Empty, (current, nodePropertyIdPart) => current + nodePropertyIdPart);
		}

		/// <summary>
		/// Retrieves the element pack identifier.
		/// </summary>
		/// <param name="node">The <see cref="ViewDiagramNode"/>.</param>
		/// <returns>The element pack <see cref="Identifier"/>.</returns>
		private static Identifier RetrieveElementPackIdentifier(ViewDiagramNode node)
		{
			// A pack node yields its own pack id; otherwise the inbound chain is searched upward
			// and the first pack found wins. Null means the node is not inside any pack.
			if (node is ViewElementPackDiagramNode elementPackNode)
			{
				return elementPackNode.ViewElementPackId;
			}

			// Inbound nodes are searched in order, and a match on any branch ends the search. A
			// node with several parents takes the pack of the first parent that has one.
			if (node.InboundConnectedNodes.IsNotEmpty())
			{
				foreach (var inboundConnectedNode in node.InboundConnectedNodes)
				{
					if (inboundConnectedNode is ViewElementPackDiagramNode elementPackNode2)
					{
						return elementPackNode2.ViewElementPackId;
					}

					var elementPackId = RetrieveElementPackIdentifier(inboundConnectedNode);
					if (elementPackId != null)
					{
						return elementPackId;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Retrieves the element pack identifier.
		/// </summary>
		/// <param name="viewProcess">The view process <see cref="ProcessEntityDefinitionProperty"/>.</param>
		/// <returns>The element pack <see cref="Identifier"/>.</returns>
		private static Identifier RetrieveElementPackIdentifier(ProcessEntityDefinitionProperty viewProcess)
		{
			if (viewProcess != null && viewProcess.ProcessDefinition != null)
			{
				// Only a process owned by an element pack yields an id. A process owned by the
				// view itself returns null.
				if (viewProcess.ProcessDefinition.Owner is ViewElementPackDefinition elementPackDef)
				{
					return elementPackDef.Id;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates a property name value from an original property name.
		/// </summary>
		/// <param name="originalPropertyName">The original property name.</param>
		/// <returns>The property name value.</returns>
		private static string CreatePropertyNameValue(string originalPropertyName)
		{
			// Entity names cannot include hyphens, so any hyphens are removed from the value string.
			return originalPropertyName.RemoveAll("-").ToUpper();
		}

		/// <summary>
		/// Retrieve node paths.
		/// </summary>
		/// <param name="node">The <see cref="ViewDiagramNode"/> to inspect.</param>
		/// <param name="nodePropertyIdParts">The node path parts, to which the element pack nodes that lead to this node are added.</param>
		private static void RetrieveNodePath(ViewDiagramNode node, List<string> nodePropertyIdParts)
		{
			// Every inbound branch is walked, and pack ids are inserted at the front as they are
			// met, so the ancestor nearest the root ends up first.
			if (node.InboundConnectedNodes.IsNotEmpty())
			{
				foreach (var inboundNode in node.InboundConnectedNodes)
				{
					if (inboundNode is ViewElementPackDiagramNode)
					{
						nodePropertyIdParts.Insert(0, inboundNode.Id.Value);
					}

					RetrieveNodePath(inboundNode, nodePropertyIdParts);
				}
			}
		}

		/// <summary>
		/// Determines whether a view has changed.
		/// </summary>
		/// <param name="currentDefinition">The current view <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed view <see cref="IViewDefinition"/>.</param>
		/// <returns>True if the view has changed; otherwise false.</returns>
		private static bool HasViewChanged(IViewDefinition currentDefinition, IViewDefinition changedDefinition)
		{
			var viewChanged = false;

			// A missing current definition means the view is new, so it always counts as changed.
			if (currentDefinition == null)
			{
				viewChanged = true;
			}
			else if (currentDefinition.Name != changedDefinition.Name)
			{
				viewChanged = true;
			}
			else if (currentDefinition.ViewDefinitionProperties.IsSecurityDisabled !=
			         changedDefinition.ViewDefinitionProperties.IsSecurityDisabled)
			{
				viewChanged = true;
			}
			else
			{
				// Node comparison is by id only. Renamed or moved nodes with the same ids do not
				// count as a view change here.
				var currentNodes = currentDefinition.RetrieveAllDiagramNodes().ToList();
				var changedNodes = changedDefinition.RetrieveAllDiagramNodes().ToList();

				// The view counts as changed when any node was added or removed, in either
				// direction.
				var missingNodes = currentNodes.Where(originalNode => changedNodes.All(changedNode => changedNode.Id != originalNode.Id)).ToList();
				if (changedNodes.Where(changedNode => currentNodes.All(originalNode => originalNode.Id != changedNode.Id)).ToList().IsNotEmpty() ||
				    missingNodes.IsNotEmpty())
				{
					viewChanged = true;
				}
			}

			return viewChanged;
		}

		/// <summary>
		/// Creates a view authentication.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed view authentication <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changedElementPack">The changed <see cref="IViewElementPackDefinition"/>.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <param name="isViewElementLevelSecurityEnabled">Determines whether view element level security is enabled.</param>
		/// <returns>A list of view authentication <see cref="IEntityDefinition"/>s.</returns>
		private IEnumerable<IEntityDefinition> CreateViewAuthentication(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IViewElementPackDefinition changedElementPack,
			IOperatingContext operatingContext,
			bool isViewElementLevelSecurityEnabled)
		{
			// Both definitions are cloned because RetrieveRootViewDiagramModel attaches and
			// detaches nodes on their diagrams, and that must not touch the caller's objects.
			var clonedCurrentDefinition = originalDefinition != null ? (ViewDefinition)originalDefinition.Clone() : null;
			var clonedChangedDefinition = changedDefinition != null ? (ViewDefinition)changedDefinition.Clone() : null;

			var clonedCurrentView = clonedCurrentDefinition != null ? (IViewDefinition)this.RetrieveRootViewDiagramModel(clonedCurrentDefinition, null) : null;
			// Only the changed view is expanded with the edited element pack. The current view
			// keeps the stored packs, so pack edits show up as differences.
			var clonedChangedView = clonedChangedDefinition != null ? (IViewDefinition)this.RetrieveRootViewDiagramModel(clonedChangedDefinition, changedElementPack) : null;

			// An empty or missing change list is replaced with a new list. When there are no
			// originals either, all three authorization entities are seeded from their
			// definitions, so later steps always find them.
			if (changeEntities.IsNullOrEmpty())
			{
				changeEntities = new List<IEntityDefinition>();
				if (originalEntities.IsNullOrEmpty())
				{
					this.EnsureViewAuthorizationEntityExists(null, changeEntities, operatingContext);
					this.EnsureViewElementAuthorizationEntityExists(null, changeEntities, operatingContext);
					this.EnsureViewBehaviorAuthorizationEntityExists(null, changeEntities, operatingContext);
				}
			}

			// The view is kept secured and its entries are updated.
			if (clonedChangedView != null && !clonedChangedView.ViewDefinitionProperties.IsSecurityDisabled)
			{
				// update the security as needed
				this.CreateChangeViewAuthentication(
					clonedCurrentView,
					clonedChangedView,
					originalEntities,
					changeEntities,
					operatingContext,
					isViewElementLevelSecurityEnabled);
			}
			else if ((clonedCurrentView != null && clonedChangedView == null) ||
				     (clonedCurrentView != null && !clonedCurrentView.ViewDefinitionProperties.IsSecurityDisabled && clonedChangedView.ViewDefinitionProperties.IsSecurityDisabled))
			{
				// The view was deleted, or security was switched off on a view that had it, so all
				// of its entries are removed.
				this.CreateCurrentViewAuthentication(clonedCurrentView, originalEntities, changeEntities, operatingContext);
			}

			return changeEntities;
		}

		/// <summary>
		/// Creates cleared copies of the view authentication entities.
		/// </summary>
		/// <param name="originalEntities">The original view authentication entities.</param>
		/// <param name="changeEntities">The changed view authentication entities.</param>
		/// <returns>A list of view authentication entities.</returns>
		private IEnumerable<IEntityDefinition> InitializeViewAuthenticationEntities(List<IEntityDefinition> originalEntities, List<IEntityDefinition> changeEntities)
		{
			var viewEntityDefinition = EntityDefinitionService.Current.FindById(SystemIdentifiers.ViewAuthorizationId);
			// The most derived entity for the project context is used, so a derived authorization
			// entity is matched by id instead of the base one.
			var viewAuthenticationEntityDefinition = EntityDefinitionService.Current.FindMostDerivedEntity(viewEntityDefinition.Name, ProjectDefinition.Current.Context);

			foreach (var originalEntity in originalEntities)
			{
				var changedEntity = (IEntityDefinition)originalEntity.Clone();
				changeEntities.Add(changedEntity);

				// clear all of the data entries
				if (changedEntity.Id != viewAuthenticationEntityDefinition.Id)
				{
					changedEntity.DataEntries.RemoveAll();
				}

				// default to enabled
				if (changedEntity.Id == viewAuthenticationEntityDefinition.Id)
				{
					foreach (var dataEntry in changedEntity.DataEntries)
					{
						// Clearing the four region lists leaves the view entries with no element
						// restrictions.
						dataEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewHeaderAuthorizationsId].Value = null;
						dataEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewContentAuthorizationsId].Value = null;
						dataEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewRegionAuthorizationsId].Value = null;
						dataEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewFooterAuthorizationsId].Value = null;
					}
				}
			}

			return changeEntities;
		}

		/// <summary>
		/// Removes the view authentication of a view that is disabled or deleted.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication entities.</param>
		/// <param name="changeEntities">The changed view authentication entities.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		private void CreateCurrentViewAuthentication(
			IViewDefinition originalDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			// since the view is currently disabled or is being deleted, delete all of the view authentication
			this.DeleteViewBehaviorAuthorization(
				originalDefinition,
				null,
				originalEntities,
				changeEntities,
				operatingContext);
			// Behaviors are removed before elements because behavior deletion strips behavior ids
			// from element entries that are about to be deleted. Removing the view entry comes
			// last.
			this.DeleteViewElementAuthorization(
				originalDefinition,
				null,
				originalEntities,
				changeEntities,
				operatingContext);
			this.DeleteViewAuthorization(
				originalDefinition,
				originalEntities,
				changeEntities,
				operatingContext);
		}

		/// <summary>
		/// Deletes the view authorization entry for the view.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed view authentication <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		private void DeleteViewAuthorization(
			IViewDefinition originalDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			var viewAuthenticationEntity = this.EnsureViewAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);
			// The view entry is matched on its upper-case, hyphen-free property name value rather
			// than on its entry id.
			var viewEntry = viewAuthenticationEntity.DataEntries.FirstOrDefault(entry => (string)entry.DataValues[SystemIdentifiers.ViewAuthorizationPropertyId].Value == CreatePropertyNameValue(originalDefinition.Id.Value));
			if (viewEntry != null)
			{
				viewAuthenticationEntity.DataEntries.Remove(viewEntry);
			}
		}

		/// <summary>
		/// Deletes the view behavior authorization entries of the deleted view behaviors.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication entities.</param>
		/// <param name="changeEntities">The changed view authentication entities.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		private void DeleteViewBehaviorAuthorization(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			if (originalDefinition != null)
			{
				List<ProcessEntityDefinitionProperty> deletedOriginalProcesses;

				if (changedDefinition == null)
				{
					deletedOriginalProcesses = this.RetrieveProcesses(originalDefinition);
				}
				else
				{
					var originalProcesses = this.RetrieveProcesses(originalDefinition);
					var changedProcesses = this.RetrieveProcesses(changedDefinition);
					// A behavior counts as deleted when its process id no longer appears among the
					// processes of the changed view.
					deletedOriginalProcesses = originalProcesses.Where(originalProcess => changedProcesses.All(changedProcess => changedProcess.Id != originalProcess.Id)).ToList();
				}

				if (deletedOriginalProcesses.IsNotEmpty())
				{
					var viewBehaviorEntity = this.EnsureViewBehaviorAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);
					foreach (var originalProcess in deletedOriginalProcesses)
					{
						// A behavior entry id is the view id joined with the process id, so the
						// same process in two views gets two entries.
						var behavior = viewBehaviorEntity.DataEntries.FirstOrDefault(entry =>
							object.Equals(
								entry.Id,
								this.RetrievePropertyValue(originalDefinition, originalProcess.Id)));
						if (behavior != null)
						{
							viewBehaviorEntity.DataEntries.Remove(behavior);

							var viewElementAuthenticationEntity = this.EnsureViewElementAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);

							foreach (var elementAuthentication in viewElementAuthenticationEntity.DataEntries)
							{
								// Only element entries with a child-elements value are scanned for
								// references to the removed behavior. The behavior-id list is
								// edited in place and written back.
								if (elementAuthentication.DataValues[SystemIdentifiers.ViewElementAuthorizationChildViewElementAuthorizationsId] != null)
								{
									var viewBehaviorIds = (List<object>)elementAuthentication.DataValues[SystemIdentifiers.ViewElementAuthorizationViewBehaviorAuthorizationsId].Value;
									if (viewBehaviorIds.IsNotEmpty() && viewBehaviorIds.Contains(behavior.Id))
									{
										viewBehaviorIds.Remove(behavior.Id);
										elementAuthentication.DataValues[SystemIdentifiers.ViewElementAuthorizationViewBehaviorAuthorizationsId].Value = viewBehaviorIds;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the view authentication for a changed view.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication entities.</param>
		/// <param name="changeEntities">The changed view authentication entities.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <param name="isViewElementLevelSecurityEnabled">Determines whether view element level security is enabled.</param>
		private void CreateChangeViewAuthentication(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext,
			bool isViewElementLevelSecurityEnabled)
		{
			// With element-level security on, behaviors are created and pruned before elements, so
			// element entries can reference behavior entries that already exist.
			if (isViewElementLevelSecurityEnabled)
			{
				this.CreateViewBehaviorAuthorization(
					originalDefinition,
					changedDefinition,
					originalEntities,
					changeEntities,
					operatingContext);
				this.DeleteViewBehaviorAuthorization(
					originalDefinition,
					changedDefinition,
					originalEntities,
					changeEntities,
					operatingContext);
				this.CreateViewElementAuthentication(
					originalDefinition,
					changedDefinition,
					originalEntities,
					changeEntities,
					operatingContext);
				this.DeleteViewElementAuthorization(
					originalDefinition,
					changedDefinition,
					originalEntities,
					changeEntities,
					operatingContext);
			}
			else
			{
				// With element-level security off, every behavior and element entry of the view is
				// removed, and only the view-level entry is kept.
				this.DeleteViewBehaviorAuthorization(
					originalDefinition,
					null,
					originalEntities,
					changeEntities,
					operatingContext);
				this.DeleteViewElementAuthorization(
					originalDefinition,
					null,
					originalEntities,
					changeEntities,
					operatingContext);
			}

			// The view entry is updated last, so it can link to the root element entries created
			// above.
			this.UpdateViewAuthorization(
				originalDefinition,
				changedDefinition,
				originalEntities,
				changeEntities,
				operatingContext);
		}

		/// <summary>
		/// Creates or updates the view authorization entry when the view has changed.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication entities.</param>
		/// <param name="changeEntities">The changed view authentication entities.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		private void UpdateViewAuthorization(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			if (HasViewChanged(originalDefinition, changedDefinition))
			{
				var viewAuthenticationEntity = this.EnsureViewAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);
				// New entries get a value slot for every simple and child-entity property of the
				// entity.
				var entityProperties = viewAuthenticationEntity.Properties.SimpleProperties.Union<EntityDefinitionProperty>(viewAuthenticationEntity.Properties.ChildEntityProperties).ToList();

				var viewEntry = viewAuthenticationEntity.DataEntries.FirstOrDefault(entry => (string)entry.DataValues[SystemIdentifiers.ViewAuthorizationPropertyId].Value == CreatePropertyNameValue(changedDefinition.Id.Value));
				if (viewEntry == null)
				{
					// A new entry takes the view id as its entry id.
					viewEntry = new DataEntry(DataEntryType.DataEntry, changedDefinition.Id, entityProperties.Select(property => property.Id), viewAuthenticationEntity);
					viewAuthenticationEntity.DataEntries.Add(viewEntry);
				}

				viewEntry.OriginatingViewId = changedDefinition.Id;
				var displayName = changedDefinition.DisplayName.SplitCamelCase(true);
				viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationDisplayId].Value = displayName;
				viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationPropertyId].Value = CreatePropertyNameValue(changedDefinition.Id.Value);

				var viewElementAuthenticationEntity = this.EnsureViewElementAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);
				foreach (var region in changedDefinition.ViewDefinitionRegions)
				{
					// Only root nodes of each region are linked from the view entry. Deeper nodes
					// are reached through each element's child list.
					var rootNodeIds = region.ViewDiagramModel.RootLevelNodes.Select(node => node.Id).ToList();
					var elementIds = new List<object>();
					foreach (var elementEntry in viewElementAuthenticationEntity.DataEntries)
					{
						foreach (var rootNodeId in rootNodeIds)
						{
							if ((string)elementEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationPropertyId].Value == CreatePropertyNameValue(rootNodeId.Value))
							{
								elementIds.Add(elementEntry.Id);
							}
						}
					}

					// A region with no matching element entries keeps its previous list rather
					// than being cleared. Region names outside the four known ones are ignored.
					if (elementIds.IsNotEmpty())
					{
						switch (region.RegionName)
						{
							case "Header":
								viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewHeaderAuthorizationsId].Value = elementIds;
								break;
							case "Content":
								viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewContentAuthorizationsId].Value = elementIds;
								break;
							case "Footer":
								viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewFooterAuthorizationsId].Value = elementIds;
								break;
							case "Region":
								viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewRegionAuthorizationsId].Value = elementIds;
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Deletes the view element authorization entries of the deleted nodes.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication entities.</param>
		/// <param name="changeEntities">The changed view authentication entities.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		private void DeleteViewElementAuthorization(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			if (originalDefinition != null)
			{
				List<ViewDiagramNode> deletedNodes;
				if (changedDefinition == null)
				{
					// With no changed view, every node of the original counts as deleted.
					deletedNodes = originalDefinition.RetrieveAllDiagramNodes().ToList();
				}
				else
				{
					var originalNodes = originalDefinition.RetrieveAllDiagramNodes().ToList();
					var changedNodes = changedDefinition.RetrieveAllDiagramNodes().ToList();
					deletedNodes = originalNodes.Where(originalNode => changedNodes.All(changedNode => changedNode.Id != originalNode.Id)).ToList();
				}

				if (deletedNodes.IsNotEmpty())
				{
					var viewElementAuthenticationEntity = this.EnsureViewElementAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);
					var viewAuthenticationEntity = this.EnsureViewAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);
					foreach (var deletedNode in deletedNodes)
					{
						var nodePath = RetrieveNodePath(deletedNode);
						// Element entries are keyed by node path, so the path must be built the
						// same way as when the entry was created.
						var elementEntry = viewElementAuthenticationEntity.DataEntries.FirstOrDefault(entry => entry.Id.Value == nodePath);
						if (elementEntry != null)
						{
							if (deletedNode.InboundConnectedNodes.IsNotEmpty())
							{
								// remove the element from its parent element
								var parentNode = deletedNode.InboundConnectedNodes[0];
								var parentPath = RetrieveNodePath(parentNode);
								var parentEntry = viewElementAuthenticationEntity.DataEntries.FirstOrDefault(entry => entry.Id.Value == parentPath);
								if (parentEntry != null)
								{
									var childElementIds = (List<object>)parentEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationChildViewElementAuthorizationsId].Value;
									if (childElementIds.IsNotEmpty())
									{
										childElementIds.Remove(elementEntry.Id);
									}
								}
							}
							else
							{
								// remove the root element from the region of the view
								var viewEntry = viewAuthenticationEntity.DataEntries.FirstOrDefault(entry => entry.Id == originalDefinition.Id);
								if (viewEntry != null)
								{
									var removed = false;
									// The region lists are checked in the order Content, Header,
									// Footer, Region, and the id is removed from the first list
									// that holds it.
									var elementIds = (List<object>)viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewContentAuthorizationsId].Value;
									if (elementIds.IsNotEmpty() && elementIds.Any(item => (Identifier)item == elementEntry.Id))
									{
										elementIds.Remove(elementEntry.Id);
										removed = true;
									}

									elementIds = (List<object>)viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewHeaderAuthorizationsId].Value;
									if (!removed && elementIds.IsNotEmpty() && elementIds.Any(item => (Identifier)item == elementEntry.Id))
									{
										elementIds.Remove(elementEntry.Id);
										removed = true;
									}

									elementIds = (List<object>)viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewFooterAuthorizationsId].Value;
									if (!removed && elementIds.IsNotEmpty() && elementIds.Any(item => (Identifier)item == elementEntry.Id))
									{
										elementIds.Remove(elementEntry.Id);
										removed = true;
									}

									elementIds = (List<object>)viewEntry.DataValues[SystemIdentifiers.ViewAuthorizationViewRegionAuthorizationsId].Value;
									if (!removed && elementIds.IsNotEmpty() && elementIds.Any(item => (Identifier)item == elementEntry.Id))
									{
										elementIds.Remove(elementEntry.Id);
									}
								}
							}

							// The entry itself is removed after its references, whether or not a
							// parent or view reference was found.
							viewElementAuthenticationEntity.DataEntries.Remove(elementEntry);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates or updates the view element authentication of the added or modified nodes.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original view authentication entities.</param>
		/// <param name="changeEntities">The changed view authentication entities.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		private void CreateViewElementAuthentication(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			// Determine which nodes have been added or modified
			var definitionToAddUpdate = new HashSet<ViewDiagramNode>();
			// The naming is reversed here: originalDefinitionNodes holds the changed view's nodes
			// and changedDefinitionNodes holds the original view's nodes.
			var originalDefinitionNodes = changedDefinition.RetrieveAllDiagramNodes().ToList();

			// A new view, or one whose security was just switched on, has every node treated as
			// added.
			if (originalDefinition == null || (originalDefinition.ViewDefinitionProperties.IsSecurityDisabled && !changedDefinition.ViewDefinitionProperties.IsSecurityDisabled))
			{
				definitionToAddUpdate = new HashSet<ViewDiagramNode>(originalDefinitionNodes);
			}
			else
			{
				var changedDefinitionNodes = originalDefinition.RetrieveAllDiagramNodes().ToList();
				foreach (var originalNode in originalDefinitionNodes)
				{
					var isElementValueModified = false;

					var originalElement = changedDefinitionNodes.FirstOrDefault(element => element.Id == originalNode.Id);
					if (originalElement == null)
					{
						definitionToAddUpdate.Add(originalNode);

						this.PerformExtraValidationForListNode(originalNode, definitionToAddUpdate);
					}
					else
					{
						// A name or text change marks the node. The outbound link checks below run
						// only when that did not already mark it.
						if (originalNode.Name != originalElement.Name ||
						    originalNode.NodeText != originalElement.NodeText)
						{
							definitionToAddUpdate.Add(originalNode);

							isElementValueModified = true;
							this.PerformExtraValidationForListNode(originalNode, definitionToAddUpdate);
						}

						if (!isElementValueModified)
						{
							// Links are compared by count and by id in both directions, so a
							// swapped child is caught even when the count is the same.
							if (originalNode.OutboundConnectedNodes.Count != originalElement.OutboundConnectedNodes.Count)
							{
								definitionToAddUpdate.Add(originalNode);

								isElementValueModified = true;
								this.PerformExtraValidationForListNode(originalNode, definitionToAddUpdate);
							}

							foreach (var outboundNode in originalNode.OutboundConnectedNodes)
							{
								if (originalElement.OutboundConnectedNodes.Select(node => node.Id).Contains(outboundNode.Id) == false)
								{
									definitionToAddUpdate.Add(originalNode);

									isElementValueModified = true;
									this.PerformExtraValidationForListNode(originalNode, definitionToAddUpdate);
									break;
								}
							}

							foreach (var outboundNode in originalElement.OutboundConnectedNodes)
							{
								if (originalNode.OutboundConnectedNodes.Select(node => node.Id).Contains(outboundNode.Id) == false)
								{
									definitionToAddUpdate.Add(originalNode);

									isElementValueModified = true;
									this.PerformExtraValidationForListNode(originalNode, definitionToAddUpdate);
									break;
								}
							}
						}

						// Behavior assignments are compared only for nodes not already marked.
						// Only behaviors dropped from the changed node are detected in this
						// direction.
						if (!isElementValueModified)
						{
							ICollection<Identifier> originalElementDisplayFieldValues = new List<Identifier>();
							if (originalNode is ViewElementDiagramNode viewOriginalNodeElement)
							{
								originalElementDisplayFieldValues = RetrieveViewBehaviorDisplayFieldValues(viewOriginalNodeElement).Values;
							}

							ICollection<Identifier> modifiedElementDisplayFieldValues = new List<Identifier>();
							if (originalElement is ViewElementDiagramNode viewChangedNodeElement)
							{
								modifiedElementDisplayFieldValues = RetrieveViewBehaviorDisplayFieldValues(viewChangedNodeElement).Values;
							}

							foreach (var behaviorId in originalElementDisplayFieldValues)
							{
								if (modifiedElementDisplayFieldValues.Contains(behaviorId) == false)
								{
									definitionToAddUpdate.Add(originalNode);

									this.PerformExtraValidationForListNode(originalNode, definitionToAddUpdate);
									break;
								}
							}
						}
					}
				}
			}

			if (definitionToAddUpdate.IsNotEmpty())
			{
				foreach (var nodeToModify in definitionToAddUpdate)
				{
					// Each marked node is rebuilt with its whole subtree, so a child may be
					// rebuilt more than once. Rebuilding finds existing entries by path, so
					// repeats update rather than duplicate.
					this.CreateViewElementAuthentication(changedDefinition, nodeToModify, originalEntities, changeEntities, operatingContext);
				}
			}
		}

		/// <summary>
		/// Adds the parent node of a list node to the nodes to update.
		/// </summary>
		/// <param name="node">The <see cref="ViewDiagramNode"/>.</param>
		/// <param name="nodesToUpdate">The nodes to update.</param>
		private void PerformExtraValidationForListNode(ViewDiagramNode node, HashSet<ViewDiagramNode> nodesToUpdate)
		{
			// A list node has no entry of its own, so when it changes, its first parent is rebuilt
			// to refresh the child references that pass through the list.
			if (node is ListViewElementDiagramNode listNode && listNode.InboundConnectedNodes.Count > 0)
			{
				nodesToUpdate.Add(listNode.InboundConnectedNodes[0]);
			}
		}

		/// <summary>
		/// Creates or updates the view behavior authorization entries of the added or modified view behaviors.
		/// </summary>
		/// <param name="originalDefinition">The original <see cref="IViewDefinition"/>.</param>
		/// <param name="changedDefinition">The changed <see cref="IViewDefinition"/>.</param>
		/// <param name="originalEntities">The original behavior authentication entities.</param>
		/// <param name="changeEntities">The changed behavior authentication entities.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		private void CreateViewBehaviorAuthorization(
			IViewDefinition originalDefinition,
			IViewDefinition changedDefinition,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			// Determine which view behaviors have been added or modified
			var definitionToAddUpdate = new List<ProcessEntityDefinitionProperty>();
			var originalProcesses = this.RetrieveProcesses(changedDefinition);
			// A new view, or one whose security was just switched on, has every behavior treated
			// as added. Otherwise only new behaviors, or ones with a changed name or type, are
			// added.
			if (originalDefinition == null || (originalDefinition.ViewDefinitionProperties.IsSecurityDisabled && !changedDefinition.ViewDefinitionProperties.IsSecurityDisabled))
			{
				definitionToAddUpdate = originalProcesses;
			}
			else
			{
				var currentProcesses = this.RetrieveProcesses(originalDefinition);
				foreach (var process in originalProcesses)
				{
					var behavior = currentProcesses.FirstOrDefault(processProperty => processProperty.Id == process.Id);
					if (behavior == null)
					{
						definitionToAddUpdate.Add(process);
					}
					else if (behavior.Name != process.Name ||
						behavior.PropertyTypeId != process.PropertyTypeId)
					{
						definitionToAddUpdate.Add(process);
					}
				}
			}

			if (definitionToAddUpdate.IsNotEmpty())
			{
				var localEntity = this.EnsureViewBehaviorAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);
				var localEntityProperties = localEntity.Properties.SimpleProperties.Union<EntityDefinitionProperty>(localEntity.Properties.ChildEntityProperties).ToList();

				foreach (var viewBehavior in definitionToAddUpdate)
				{
					var id = this.RetrievePropertyValue(changedDefinition, viewBehavior.Id);
					var entry = localEntity.DataEntries.FirstOrDefault(dataEntry => object.Equals(dataEntry.Id, id));

					if (entry == null)
					{
						entry = new DataEntry(DataEntryType.DataEntry, id, localEntityProperties.Select(property => property.Id), localEntity);
						localEntity.DataEntries.Add(entry);
					}

					entry.OriginatingViewId = changedDefinition.Id;
					// Behaviors owned by an element pack record that pack. A behavior owned by the
					// view records null.
					entry.OriginatingElementPackId = RetrieveElementPackIdentifier(viewBehavior);
					var propertyName = viewBehavior.Name.SplitCamelCase(true);
					entry.DataValues[SystemIdentifiers.ViewBehaviorAuthorizationDisplayId].Value = propertyName;
					entry.DataValues[SystemIdentifiers.ViewBehaviorAuthorizationPropertyId].Value = CreatePropertyNameValue(viewBehavior.PropertyTypeId.Value);
					entry.DataValues[SystemIdentifiers.ViewBehaviorAuthorizationViewPropertyId].Value = CreatePropertyNameValue(changedDefinition.Id.Value);
				}
			}
		}

		/// <summary>
		/// Ensures the view authorization entity exists in the changed entities.
		/// </summary>
		/// <param name="originalEntities">The original <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <returns>The view authorization <see cref="IEntityDefinition"/>.</returns>
		private IEntityDefinition EnsureViewAuthorizationEntityExists(List<IEntityDefinition> originalEntities, List<IEntityDefinition> changeEntities, IOperatingContext operatingContext)
		{
			var viewEntityDefinition = EntityDefinitionService.Current.FindById(SystemIdentifiers.ViewAuthorizationId);
			var viewAuthenticationEntityDefinition = EntityDefinitionService.Current.FindMostDerivedEntity(viewEntityDefinition.Name, operatingContext);

			IEntityDefinition viewAuthenticationEntity;
			if (changeEntities.Any(entity => entity.Id == viewAuthenticationEntityDefinition.Id))
			{
				viewAuthenticationEntity = changeEntities.First(entity => entity.Id == viewAuthenticationEntityDefinition.Id);
			}
			else if (originalEntities.IsNotEmpty() &&
			         originalEntities.Any(entity => entity.Id == viewAuthenticationEntityDefinition.Id))
			{
				viewAuthenticationEntity = (IEntityDefinition)originalEntities.First(entity => entity.Id == viewAuthenticationEntityDefinition.Id).Clone();
				changeEntities.Add(viewAuthenticationEntity);
			}
			else
			{
				viewAuthenticationEntity = (IEntityDefinition)viewAuthenticationEntityDefinition.Clone();
				changeEntities.Add(viewAuthenticationEntity);
			}

			return viewAuthenticationEntity;
		}

		/// <summary>
		/// Ensures the view element authorization entity exists in the changed entities.
		/// </summary>
		/// <param name="originalEntities">The original <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <returns>The view element authorization <see cref="IEntityDefinition"/>.</returns>
		private IEntityDefinition EnsureViewElementAuthorizationEntityExists(List<IEntityDefinition> originalEntities, List<IEntityDefinition> changeEntities, IOperatingContext operatingContext)
		{
			var viewEntityDefinition = EntityDefinitionService.Current.FindById(SystemIdentifiers.ViewElementAuthorizationId);
			var viewAuthenticationEntityDefinition = EntityDefinitionService.Current.FindMostDerivedEntity(viewEntityDefinition.Name, operatingContext);

			IEntityDefinition viewElementAuthenticationEntity;
			if (changeEntities.Any(entity => entity.Id == viewAuthenticationEntityDefinition.Id))
			{
				viewElementAuthenticationEntity = changeEntities.First(entity => entity.Id == viewAuthenticationEntityDefinition.Id);
			}
			else if (originalEntities.IsNotEmpty() &&
			         originalEntities.Any(entity => entity.Id == viewAuthenticationEntityDefinition.Id))
			{
				viewElementAuthenticationEntity = (IEntityDefinition)originalEntities.First(entity => entity.Id == viewAuthenticationEntityDefinition.Id).Clone();
				changeEntities.Add(viewElementAuthenticationEntity);
			}
			else
			{
				viewElementAuthenticationEntity = (IEntityDefinition)viewAuthenticationEntityDefinition.Clone();
				changeEntities.Add(viewElementAuthenticationEntity);
			}

			return viewElementAuthenticationEntity;
		}

		/// <summary>
		/// Ensures the view behavior authorization entity exists in the changed entities.
		/// </summary>
		/// <param name="originalEntities">The original <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <returns>The view behavior authorization <see cref="IEntityDefinition"/>.</returns>
		private IEntityDefinition EnsureViewBehaviorAuthorizationEntityExists(List<IEntityDefinition> originalEntities, List<IEntityDefinition> changeEntities, IOperatingContext operatingContext)
		{
			var viewBehaviorEntityDefinition = EntityDefinitionService.Current.FindById(SystemIdentifiers.ViewBehaviorAuthorizationId);
			var viewAuthenticationBehaviorEntityDefinition = EntityDefinitionService.Current.FindMostDerivedEntity(viewBehaviorEntityDefinition.Name, operatingContext);

			IEntityDefinition viewBehaviorAuthenticationEntity;
			if (changeEntities.Any(entity => entity.Id == viewAuthenticationBehaviorEntityDefinition.Id))
			{
				viewBehaviorAuthenticationEntity = changeEntities.First(entity => entity.Id == viewAuthenticationBehaviorEntityDefinition.Id);
			}
			else if (originalEntities.IsNotEmpty() && originalEntities.Any(entity => entity.Id == viewAuthenticationBehaviorEntityDefinition.Id))
			{
				viewBehaviorAuthenticationEntity = (IEntityDefinition)originalEntities.First(entity => entity.Id == viewAuthenticationBehaviorEntityDefinition.Id).Clone();
				changeEntities.Add(viewBehaviorAuthenticationEntity);
			}
			else
			{
				viewBehaviorAuthenticationEntity = (IEntityDefinition)viewAuthenticationBehaviorEntityDefinition.Clone();
				changeEntities.Add(viewBehaviorAuthenticationEntity);
			}

			return viewBehaviorAuthenticationEntity;
		}

		/// <summary>
		/// Creates the view element authentication of a node, its children and its view behaviors.
		/// </summary>
		/// <param name="originalDefinition">The <see cref="IViewDefinition"/>.</param>
		/// <param name="viewDiagramNode">The <see cref="ViewDiagramNode"/>.</param>
		/// <param name="originalEntities">The original <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <returns>The <see cref="DataEntry"/>.</returns>
		private DataEntry CreateViewElementAuthentication(
			IViewDefinition originalDefinition,
			ViewDiagramNode viewDiagramNode,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			var result = this.CreateViewElementAuthenticationEntry(
				originalDefinition,
				viewDiagramNode,
				originalEntities,
				changeEntities,
				operatingContext);
			// Children are built before this node's behavior references, and each child returns
			// its entry so its id can be added to this node's child list.
			this.CreateChildElementEntries(originalDefinition, viewDiagramNode, originalEntities, changeEntities, operatingContext, result);
			this.CreateElementEntries(originalDefinition, viewDiagramNode, originalEntities, changeEntities, operatingContext, result);

			return result;
		}

		/// <summary>
		/// Creates the view behavior references of an element entry.
		/// </summary>
		/// <param name="originalDefinition">The <see cref="IViewDefinition"/>.</param>
		/// <param name="viewDiagramNode">The <see cref="ViewDiagramNode"/>.</param>
		/// <param name="originalEntities">The original <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <param name="dataEntry">The <see cref="DataEntry"/> to update.</param>
		private void CreateElementEntries(
			IViewDefinition originalDefinition,
			ViewDiagramNode viewDiagramNode,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext,
			DataEntry dataEntry)
		{
			if (viewDiagramNode is ViewElementDiagramNode viewElement)
			{
				var fieldLookup = RetrieveViewBehaviorDisplayFieldValues(viewElement);
				var viewBehaviorAuthenticationEntity = this.EnsureViewBehaviorAuthorizationEntityExists(originalEntities, changeEntities, operatingContext);

				var viewBehaviorIds = new List<object>();
				// Only behaviors that already have an entry are referenced, so behavior entries
				// must be created before element entries.
				foreach (var fieldEntry in fieldLookup)
				{
					var viewBehavior =
						viewBehaviorAuthenticationEntity.DataEntries.FirstOrDefault(
							entry => object.Equals(entry.Id, this.RetrievePropertyValue(originalDefinition, fieldEntry.Value)));
					if (viewBehavior != null)
					{
						viewBehaviorIds.Add(viewBehavior.Id);
					}
				}

				// An empty result leaves any earlier behavior list on the entry as it was.
				if (viewBehaviorIds.IsNotEmpty())
				{
					dataEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationViewBehaviorAuthorizationsId].Value = viewBehaviorIds;
				}
			}
		}

		/// <summary>
		/// Creates the view element authentication entry of a node.
		/// </summary>
		/// <param name="originalDefinition">The <see cref="IViewDefinition"/>.</param>
		/// <param name="viewDiagramNode">The <see cref="ViewDiagramNode"/>.</param>
		/// <param name="originalEntities">The original <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <returns>The <see cref="DataEntry"/>.</returns>
		private DataEntry CreateViewElementAuthenticationEntry(
			IViewDefinition originalDefinition,
			ViewDiagramNode viewDiagramNode,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext)
		{
			var viewElementAuthenticationEntity = this.EnsureViewElementAuthorizationEntityExists(
				originalEntities,
				changeEntities,
				operatingContext);
			var localEntity = viewElementAuthenticationEntity;
			var localEntityProperties = localEntity.Properties.SimpleProperties.Union<EntityDefinitionProperty>(localEntity.Properties.ChildEntityProperties).ToList();

			var id = RetrieveNodePath(viewDiagramNode);
			var dataEntry = localEntity.DataEntries.FirstOrDefault(entry => entry.Id.Value == id);
			if (dataEntry == null)
			{
				// The node path becomes the entry id, so the same node reached through different
				// pack chains gets separate entries.
				dataEntry = new DataEntry(DataEntryType.DataEntry, Identifier.Parse(id), localEntityProperties.Select(property => property.Id), localEntity);
				localEntity.DataEntries.Add(dataEntry);
			}

			dataEntry.OriginatingViewId = originalDefinition.Id;
			dataEntry.OriginatingElementPackId = RetrieveElementPackIdentifier(viewDiagramNode);
			var propertyName = viewDiagramNode.Name.SplitCamelCase(true);
			dataEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationDisplayId].Value = propertyName;
			dataEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationPropertyId].Value = CreatePropertyNameValue(id);
			if (viewDiagramNode.CorrespondingTypeDefinition != null && viewDiagramNode.CorrespondingTypeDefinition.InnerTypeDefinition != null)
			{
				dataEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationTypeId].Value =
					viewDiagramNode.CorrespondingTypeDefinition.InnerTypeDefinition.Name;
			}

			dataEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationViewPropertyId].Value =
				CreatePropertyNameValue(originalDefinition.Id.Value);

			// A list node's entry is filled and then taken out of the entity. The caller still
			// gets it back so the child ids can be lifted to the list's parent.
			if (viewDiagramNode is ListViewElementDiagramNode)
			{
				localEntity.DataEntries.Remove(dataEntry);
			}

			return dataEntry;
		}

		/// <summary>
		/// Retrieves the display field values.
		/// </summary>
		/// <param name="viewElement">The <see cref="ViewElementDiagramNode"/>.</param>
		/// <returns>The field lookup dictionary.</returns>
		private IDictionary<string, Identifier> RetrieveViewBehaviorDisplayFieldValues(ViewElementDiagramNode viewElement)
		{
			var fieldLookup = new Dictionary<string, Identifier>();
			var fieldLookupRows = viewElement.GetDisplayFieldPropertyValueLookup();
			foreach (var fieldLookupRow in fieldLookupRows)
			{
				var viewElementDisplayField = fieldLookupRow.Key;
				var propertyValueCollection = fieldLookupRow.Value;

				var displayFieldEditorMapper = ViewFieldEditorPropertyMapperFactory.Current.Create(viewElementDisplayField.EditorType);

				// Only fields edited with the behavior chooser count as behavior references. Keys
				// are field names, so one field maps to at most one behavior.
				if (displayFieldEditorMapper is ViewBehaviorChooserViewFieldEditorPropertyMapper)
				{
					// get the value for the behavior
					if (propertyValueCollection["ProcessId"] is IProcessDefinition behavior)
					{
						fieldLookup.Add(viewElementDisplayField.FieldName, behavior.Id);
					}
				}
			}

			return fieldLookup;
		}

		/// <summary>
		/// Retrieves the property value of a view behavior.
		/// </summary>
		/// <param name="viewDefinition">The <see cref="IViewDefinition"/>.</param>
		/// <param name="viewBehaviorPropertyId">The view behavior property <see cref="Identifier"/>.</param>
		/// <returns>The property value <see cref="Identifier"/>.</returns>
		private Identifier RetrievePropertyValue(IViewDefinition viewDefinition, Identifier viewBehaviorPropertyId)
		{
			// Example: view id "V1" with property id "P9" gives "V1P9". The parts are joined with
			// no separator.
			return Identifier.Parse($"{viewDefinition.Id.Value}{viewBehaviorPropertyId}");
		}

		/// <summary>
		/// Creates the view element authentication of the child nodes.
		/// </summary>
		/// <param name="originalDefinition">The <see cref="IViewDefinition"/>.</param>
		/// <param name="viewDiagramNode">The <see cref="ViewDiagramNode"/>.</param>
		/// <param name="originalEntities">The original <see cref="IEntityDefinition"/>s.</param>
		/// <param name="changeEntities">The changed <see cref="IEntityDefinition"/>s.</param>
		/// <param name="operatingContext">The <see cref="IOperatingContext"/>.</param>
		/// <param name="dataEntry">The <see cref="DataEntry"/> to update.</param>
		private void CreateChildElementEntries(
			IViewDefinition originalDefinition,
			ViewDiagramNode viewDiagramNode,
			List<IEntityDefinition> originalEntities,
			List<IEntityDefinition> changeEntities,
			IOperatingContext operatingContext,
			DataEntry dataEntry)
		{
			if (viewDiagramNode.HasChildren)
			{
				var viewBehaviorEntryIds = new List<object>();
				foreach (var outboundConnectedNode in viewDiagramNode.OutboundConnectedNodes)
				{
					var childDataEntry =
						this.CreateViewElementAuthentication(
							originalDefinition,
							outboundConnectedNode,
							originalEntities,
							changeEntities,
							operatingContext);

					// A list node's own child ids are lifted to this node in its place, so the
					// list itself never appears in a child list.
					if (outboundConnectedNode is ListViewElementDiagramNode)
					{
						if (outboundConnectedNode.HasChildren)
						{
							// A list node has no entry of its own; its child nodes are referenced directly.
							var childViewBehaviorEntryIds = (List<object>)childDataEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationChildViewElementAuthorizationsId].Value;
							if (childViewBehaviorEntryIds.IsNotEmpty())
							{
								viewBehaviorEntryIds.AddRange(childViewBehaviorEntryIds);
							}
						}
					}
					else
					{
						viewBehaviorEntryIds.Add(childDataEntry.Id);
					}
				}

				if (viewBehaviorEntryIds.IsNotEmpty())
				{
					dataEntry.DataValues[SystemIdentifiers.ViewElementAuthorizationChildViewElementAuthorizationsId].Value = viewBehaviorEntryIds;
				}
			}
		}

		/// <summary>
		/// Connects the element pack nodes of the root nodes into their diagram models.
		/// </summary>
		/// <param name="definition">The <see cref="IViewElementContainerDefinition"/>.</param>
		/// <param name="elementPackDefinition">The changed <see cref="IViewElementPackDefinition"/>.</param>
		/// <returns>The <see cref="IViewElementContainerDefinition"/>.</returns>
		private IViewElementContainerDefinition RetrieveRootViewDiagramModel(IViewElementContainerDefinition definition, IViewElementPackDefinition elementPackDefinition)
		{
			// Root nodes are those with no inbound links, taken top to bottom by their Y position,
			// and each one has its element packs expanded in place.
			var rootNodes = definition.RetrieveAllDiagramNodes().Where(node => !node.InboundConnectedNodes.Any()).OrderBy(node => node.Bounds.Y).ToList();
			foreach (var rootNode in rootNodes)
			{
				ClearSecurityOnConnectedNodes(rootNode, rootNode.DiagramModel, elementPackDefinition);
			}

			return definition;
		}

		/// <summary>
		/// Retrieves the view behavior processes used by the elements of a definition.
		/// </summary>
		/// <param name="definition">The <see cref="IViewElementContainerDefinition"/>.</param>
		/// <returns>The process <see cref="ProcessEntityDefinitionProperty"/>s.</returns>
		private List<ProcessEntityDefinitionProperty> RetrieveProcesses(IViewElementContainerDefinition definition)
		{
			var definitionProcesses = new List<ProcessEntityDefinitionProperty>();
			// The OnLoadView process is left out, so it never gets a behavior entry.
			var retrieveAllDefinitionProcesses = definition.ProcessProperties.Where(property => property.Name != "OnLoadView").ToList();
			foreach (var node in definition.RetrieveAllDiagramNodes())
			{
				if (node is ViewElementDiagramNode viewElement)
				{
					foreach (var field in RetrieveViewBehaviorDisplayFieldValues(viewElement))
					{
						var behavior = retrieveAllDefinitionProcesses.FirstOrDefault(property => object.Equals(property.Id, field.Value));
						if (behavior != null)
						{
							definitionProcesses.Add(behavior);
						}
					}
				}

				if (node is ViewElementPackDiagramNode elementPackNode)
				{
					if (elementPackNode.ElementPackDefinition != null)
					{
						// Processes inside element packs are gathered recursively, so pack
						// behaviors count toward the view. A process used by several elements
						// appears more than once.
						var elementPackProcesses = this.RetrieveProcesses(elementPackNode.ElementPackDefinition);
						definitionProcesses.AddRange(elementPackProcesses);
					}
				}
			}

			return definitionProcesses;
		}

		private void UpdateSecurityForAllViews(bool enabled, IOperatingContext operatingContext)
		{
			// The list includes an "(All)" placeholder view, so it gets its own view entry.
			var views = this.RetrieveViewDefinitions();
			var originalEntities = new List<IEntityDefinition>();
			var changeEntities = new List<IEntityDefinition>();

			if (enabled)
			{
				foreach (var viewDefinition in views)
				{
					// Each view is built as if it were new, and the same change list is passed on
					// through the loop so every view's entries collect in one set of entities.
					changeEntities = this.CreateViewAuthentication(null, viewDefinition, null, changeEntities, null, operatingContext, true).ToList();
				}

				originalEntities = this.InitializeViewAuthenticationEntities(changeEntities, originalEntities).ToList();
			}
			else
			{
				foreach (var viewDefinition in views)
				{
					originalEntities = this.CreateViewAuthentication(null, viewDefinition, null, originalEntities, null, operatingContext, true).ToList();
				}

				changeEntities = this.InitializeViewAuthenticationEntities(originalEntities, changeEntities).ToList();
			}

			// The change sets are logged before the project history is updated and checked in, so
			// the check-in includes them.
			this.CreateEntityChangedSets(originalEntities, changeEntities);
			ChangeHistoryService.Current.UpdateProjectChangeHistory(ProjectDefinition.Current.Context, ProjectDefinition.Current.ImplementationLibrary.LibraryDco, views, new List<Identifier>(), false);
#pragma warning disable 618
			var projectChangeHistory = ChangeHistoryService.Current.FindByChangeHistoryType(ChangeLogType.Project, ProjectDefinition.Current.Context, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
#pragma warning restore 618
			var changeHistories = new List<IEditableComponent>() { projectChangeHistory };
			var comment = enabled ? "View element security has been enabled." : "View element security has been disabled.";

			ProjectDefinitionService.Current.CheckIn(changeHistories, ProjectDefinition.Current, comment);
		}

		private List<IViewDefinition> RetrieveViewDefinitions()
		{
			// Views with security disabled are left out, and the rest are cloned, so building
			// entries does not alter the stored definitions.
			var views = ViewDefinitionService.Current.RetrieveDefinitions(ProjectDefinition.Current.Context).Where(view => view.ViewDefinitionProperties.IsSecurityDisabled == false).Select(view => (IViewDefinition)view.Clone()).ToList();

			// add view placeholder
			views.Add(new ViewDefinition("(All)", SystemIdentifiers.ViewAuthorizationAllViewPlaceholderId, new EntityDefinition(null, SystemIdentifiers.ViewAuthorizationAllViewPlaceholderId, ProjectDefinition.Current.ImplementationLibrary.LibraryDco, null), ProjectDefinition.Current.ImplementationLibrary.LibraryDco, null));

			return views;
		}

		private void CreateEntityChangedSets(List<IEntityDefinition> originalEntities, List<IEntityDefinition> changeEntities)
		{
			try
			{
				// The new change set follows the last one, with an index one higher. Example: last
				// index 7 gives 8.
				var changeLog = ChangeHistoryService.Current.FindByChangeHistoryType(ChangeLogType.Local, ProjectDefinition.Current.Context, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);

				// add new revision set for the changes
				var modelChangeSet = new ModelChangeSet(
					GuidIdentifier.NewGuid,
					changeLog.LastModelChangeSet.Id,
					changeLog.LastModelChangeSet.ChangeSetIndex + 1,
					ChangeType.None);
				changeLog.AddChangeSet(modelChangeSet);

				foreach (var changeEntity in changeEntities)
				{
					// An entity with no original match is logged with a null original, which
					// records it as added.
					var originalEntity = originalEntities.Find(entity => entity.Id == changeEntity.Id);
					ChangeHistoryService.Current.LogChange(originalEntity, changeEntity, ProjectDefinition.Current.Context);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating change history for view security");
				throw;
			}
		}
	}
}
