/*
 * Usage location for a view element container definition. The container doubles as the model
 * definition, and its Name is shown as the display name.
 */
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
	public class ViewElementContainerUsageLocation : UsageLocation<IViewElementContainerDefinition>
	{
		public override IModelDefinition ModelDefinition { get => Location; }

		public override string DisplayName { get => Location.Name; }

		public ViewElementContainerUsageLocation(IViewElementContainerDefinition location) : base(UsageLocationType.ViewElementContainerDefinition, location)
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
