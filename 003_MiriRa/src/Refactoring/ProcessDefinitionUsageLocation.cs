/*
 * Marks a usage found on a process definition as a whole. The definition itself is both the
 * location and the owning model, and its display name is shown for the usage. Accept dispatches to
 * the visitor overload for this location kind.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class ProcessDefinitionUsageLocation : UsageLocation<IProcessDefinition>
    {
        public override IModelDefinition ModelDefinition
        {
            get { return Location; }
        }

        public override string DisplayName
        {
            get { return Location.DisplayName; }
        }

        public ProcessDefinitionUsageLocation(IProcessDefinition location)
            : base(UsageLocationType.ProcessDefinition, location)
        {
        }

        public override void Accept(IUsageLocationVisitor usageLocationVisitor)
        {
            try
            {
                usageLocationVisitor.Visit(this);
            }
            catch (Exception exception)
            {
                // Both the visitor and this location are logged; ToString adds the display name to
                // the base text.
                ExceptionLogger.LogException(exception, "[{0}] visiting [{1}]", usageLocationVisitor, this);
                throw;
            }
        }

        public override string ToString()
        {
            return $"{base.ToString()}, DisplayName: {DisplayName}";
        }
    }
}
