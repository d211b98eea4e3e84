/*
 * Usage location for a pack node on a view diagram. The node is not itself a model definition, so
 * ModelDefinition reports the node's OwnerModelDefinition, and its Name is the display name.
 */
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
	public class ViewElementPackNodeUsageLocation : UsageLocation<ViewElementPackDiagramNode>
	{
		public override IModelDefinition ModelDefinition { get => Location.OwnerModelDefinition; }

		public override string DisplayName { get => Location.Name; }

		public ViewElementPackNodeUsageLocation(ViewElementPackDiagramNode location) : base(UsageLocationType.ViewElementPackNode, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
				usageLocationVisitor.Visit(this);
			}
			catch (System.Exception exc)
			{
				// Only the location is named in the log message, not the visitor; the exception is
				// then rethrown unchanged.
				Renravel.Common.ExceptionLogger.LogException(exc, "visiting [{0}]", this);
				throw;
			}
		}

		public override string ToString()
		{
			return string.Format("{0}, DisplayName: {1}", base.ToString(), this.DisplayName);
		}

	}
}
