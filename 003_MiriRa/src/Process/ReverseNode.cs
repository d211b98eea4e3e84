/*
 * Represents a reverse step in a process diagram that carries a list of entity definitions to
 * exclude. The list starts empty in the constructor, grows through AddExcludedEntity, is emptied
 * by ClearExcludedEntities, and is exposed for reading through ExcludedEntities. Both mutators and
 * Accept log any exception with the node and rethrow it.
 */
using System;
using System.Collections.Generic;
using Mindscape.WpfDiagramming.Foundation;
using MiriRa.Entity;
using Renravel.Common;

namespace MiriRa.Process
{
    public sealed class ReverseNode : NestableNode
    {
        private readonly List<IEntityDefinition> excludedEntities;

        public override string FriendlyName => "Reverse";

        public override string DefaultNodeText => "Reverse";

        public IEnumerable<IEntityDefinition> ExcludedEntities => excludedEntities;

        public ReverseNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            excludedEntities = new List<IEntityDefinition>();
            CreateConnectionPoints();
        }

        public void AddExcludedEntity(IEntityDefinition entityDefinition)
        {
            try
            {
                // No duplicate or null check is made, so the same entity can appear more than
                // once.
                excludedEntities.Add(entityDefinition);
            }
            catch (Exception exception)
            {
                exception.LogException("adding entity [{0}] to list of excluded entities on node [{1}]", entityDefinition, this);
                throw;
            }
        }

        public void ClearExcludedEntities()
        {
            try
            {
                excludedEntities.Clear();
            }
            catch (Exception exception)
            {
                exception.LogException("clearing excluded entities on node [{0}]", this);
                throw;
            }
        }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                // Double dispatch: the visitor's Visit overload for ReverseNode handles this node.
                processNodeVisitor.Visit(this);
            }
            catch (Exception exception)
            {
                exception.LogException("processing [{0}]", this);
                throw;
            }
        }
    }
}
