/*
 * A process-diagram node that fills a select field variable with options drawn from a complex
 * source type. It holds a source type, a display property expression, a value property identifier,
 * an optional source list expression with its list flag, and the select field variable. Each
 * setter ignores a value equal to the current one and raises change notification for its own
 * property. Setters whose value feeds computed properties also notify those. SourceTypeDefinition
 * drives LookupMemberProviderTypeDefinition, EffectiveDataType and DefaultNodeText. Accept passes
 * the node to a visitor and logs any exception before rethrowing it.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using System;

namespace MiriRa.Process
{
    public sealed class SelectOptionsNode : LookupNode
    {
        private IExpression displayProperty;
        private Identifier valuePropertyId;
        private IExpression sourceList;
        private bool isListSource;
        private IComplexTypeDefinition sourceType;
        private IExpression selectFieldVariableId;

        /// <summary>
        /// Unlike the constructor that takes a diagram context, this one creates no connection
        /// points.
        /// </summary>
        public SelectOptionsNode()
        {
            
        }

        public SelectOptionsNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            // Connection points are built only once the base has received the diagram context.
            CreateConnectionPoints();
        }

        public override ITypeDefinition LookupMemberProviderTypeDefinition
        {
            get { return SourceTypeDefinition; }
        }

        public override ITypeDefinition EffectiveDataType
        {
            get
            {
                // Null until a source type is set, so callers get no data type for an unconfigured
                // node.
                ITypeDefinition effectiveDataType = null;
                if (SourceTypeDefinition != null)
                {
                    // For a source type named Customer, the result is a list of Customer.
                    effectiveDataType = new ListTypeDefinition(SourceTypeDefinition);
                }
                return effectiveDataType;
            }
        }

        public override string FriendlyName
        {
            get { return "Select Options"; }
        }

        public override string DefaultNodeText
        {
            get
            {
                // Falls back to FriendlyName while either part of the text is missing. With a
                // select field variable whose string form is CustomerSelect and a source type
                // named Customer, the text is "Fill CustomerSelect with Customer options".
                if (SelectFieldVariable.IsNullOrEmpty() || SourceTypeDefinition == null)
                {
                    return FriendlyName;
                }

                return string.Format("Fill {0} with {1} options", SelectFieldVariable, SourceTypeDefinition.Name);
            }
        }
        
        public IExpression DisplayProperty
        {
            get { return displayProperty; }
            set
            {
                // The static Equals copes with null on either side, and returning early avoids a
                // notification when nothing changed.
                if (Equals(displayProperty, value))
                    return;

                displayProperty = value;
                OnPropertyChanged("DisplayProperty");
            }
        }

        public Identifier ValuePropertyId
        {
            get { return valuePropertyId; }
            set
            {
                if (valuePropertyId == value)
                    return;

                valuePropertyId = value;
                OnPropertyChanged("ValuePropertyId");
            }
        }

        public IExpression SourceList
        {
            get { return sourceList; }
            set
            {
                if (Equals(sourceList, value))
                    return;

                sourceList = value;
                OnPropertyChanged("SourceList");
            }
        }

        public bool IsListSource
        {
            get { return isListSource; }
            set
            {
                if (isListSource == value)
                    return;

                isListSource = value;
                OnPropertyChanged("IsListSource");
            }
        }

        public IComplexTypeDefinition SourceTypeDefinition
        {
            get { return sourceType; }
            set
            {
                if (Equals(sourceType, value))
                    return;

                sourceType = value;
                // LookupMemberProviderTypeDefinition, EffectiveDataType and DefaultNodeText all
                // read sourceType, so each is notified along with the property itself.
                OnPropertyChanged("LookupMemberProviderTypeDefinition");
                OnPropertyChanged("EffectiveDataType");
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("SourceTypeDefinition");
            }
        }

        public IExpression SelectFieldVariable
        {
            get { return selectFieldVariableId; }
            set
            {
                if (Equals(selectFieldVariableId, value))
                    return;

                selectFieldVariableId = value;
                // DefaultNodeText embeds this value, so its text is refreshed too.
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("SelectFieldVariable");
            }
        }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The node is logged as context, and the bare throw rethrows the exception with
                // its original stack trace.
                ExceptionLogger.LogException(exception, "processing [{0}]", this);
                throw;
            }
        }
    }
}
