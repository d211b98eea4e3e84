using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Process
{
    /// <summary>
    /// A node that used for querying a list.
    /// </summary>
    public sealed class ListLookupNode : VariableOriginatingLookupNode
    {
        private IExpression m_source;

        /// <summary>
        /// Gets the type definition of the lookup member provider.  This is the list item type definition
        /// of <see cref="Source" />.
        /// </summary>
        public override ITypeDefinition LookupMemberProviderTypeDefinition
        {
            get
            {
                // Null when Source is not a complex type, so callers must handle a missing item
                // type rather than assume one.
                return ((Source?.DataType as IComplexTypeDefinition)?.ListItemTypeDefinition);
            }
        }
        
        /// <summary>
        /// Gets the node's friendly name.
        /// </summary>
        public override string FriendlyName
        {
            get{ return "List Lookup"; }
        }
        
        /// <summary>
        /// Gets the text that should be displayed on the diagram node when no text has been specified.
        /// </summary>
        public override string DefaultNodeText
        {
            get
            {
                // Without both a target and a source there is nothing meaningful to describe, so
                // the generic name is shown instead.
                if (TargetVariable.IsNullOrEmpty() || Source == null)
                    return FriendlyName;

                // A node with sort criteria but no filter criteria only reorders the list, so it
                // reads as "Sort"; any filter criteria make it "Find".
                var lookupType = !CriteriaCollection.Any() && SortCriteriaCollection.Any() ? "Sort" : "Find";

                return $"{lookupType} {EnumFriendlyNameRetriever.RetrieveFriendlyName(ResultType).ToLower()} {ExpressionFriendlyNameRetriever.RetrieveFriendlyName(TargetVariable, false)}{RetrieveCriteriaValue()}";
            }
        }

        /// <summary>
        /// Gets the effective data type of the query result.
        /// </summary>
        /// <returns>
        ///   Effective data type.
        /// </returns>
        public override ITypeDefinition EffectiveDataType
        {
            get
            {
                ITypeDefinition typeDefinition = null;
                if (Source != null)
                {
                    // First and Last yield a single list item; Array yields the list itself. Any
                    // other result type leaves the type null.
                    switch (ResultType)
                    {
                        case ResultType.First:
                        case ResultType.Last:
                            // If the source is not complex, First or Last has no item type and the
                            // result stays null.
                            IComplexTypeDefinition complexTypeDefinition = Source.DataType as IComplexTypeDefinition;
                            if (complexTypeDefinition != null)
                            {
                                typeDefinition = complexTypeDefinition.ListItemTypeDefinition;
                            }
                            break;

                        case ResultType.Array:
                            typeDefinition = Source.DataType;
                            break;
                    }
                }

                return typeDefinition;
            }
        }

        /// <summary>
        /// Gets or sets the source object for the lookup.
        /// </summary>
        public IExpression Source
        {
            get { return m_source; }
            set
            {
                // Skipping equal values avoids raising change notifications and rebuilding the
                // destination variable for no change.
                if (Equals(m_source, value))
                { 
                    return;
                }
                m_source = value;

                // The item type, display text and result type all derive from Source, so each is
                // re-announced when it changes.
                OnPropertyChanged("LookupMemberProviderTypeDefinition");
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(EffectiveDataType));
                OnPropertyChanged(nameof(Source));

                // Passing the same variable as old and new refreshes the destination variable so
                // it picks up the new effective type.
                UpdateDestinationVariable(TargetVariable, TargetVariable);
            }
        }

        /// <summary>
        /// Creates an instance of the node type.
        /// </summary>
        public ListLookupNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        /// <summary>
        /// Creates an instance of the node type for deserialization.
        /// </summary>
        public ListLookupNode()
        {
        }

        #region Implementation of IsNodeVisitable<in IProcessNodeVisitor>

        /// <summary>
        /// Accepts the specified project process visitor.
        /// </summary>
        /// <param name="processNodeVisitor">The project process visitor.</param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                // The exception is logged with the node for context and then rethrown unchanged,
                // so callers still see the failure.
                ExceptionLogger.LogException(ex, "processing list lookup node [{0}]", this);

                throw;
            }
        }

        #endregion
    }
}
