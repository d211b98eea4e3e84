/*
 * Holds a diagram node's custom IL text and the models it references, and raises a property-change
 * notification whenever either value actually changes. The diagram-context constructor builds the
 * connection points, while the parameterless one leaves that to deserialization. Accept hands the
 * node to a visitor; if the visitor throws, it logs the failure with the node and rethrows the
 * original exception.
 */
using System.Collections.Generic;

using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public sealed class CustomIlNode : ProcessNodeBase
    {
        public override string FriendlyName
        {
            get { return "Custom IL"; }
        }

        private string _ilText;
        public string IlText
        {
            get { return _ilText; }
            set
            {
                if (_ilText == value) return;
                _ilText = value;
                OnPropertyChanged("IlText");
            }
        }

        private IEnumerable<ReferencedModelDefinition> _referencedModelDefinitions;
        public IEnumerable<ReferencedModelDefinition> ReferencedModelDefinitions
        {
            get { return _referencedModelDefinitions; }
            set
            {
                // object.Equals decides whether the value is the same. For collection types that
                // don't override Equals, only a different instance counts as a change, so a new
                // list with identical items still notifies.
                if (Equals(ReferencedModelDefinitions, value)) return;
                _referencedModelDefinitions = value;
                OnPropertyChanged("ReferencedModelDefinitions");
            }
        }

        public CustomIlNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        // used for initial deserialization
        public CustomIlNode() { }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (System.Exception ex)
            {
                ex.LogException("processing custom IL node [{0}]", this);
                throw;
            }
        }
    }
}
