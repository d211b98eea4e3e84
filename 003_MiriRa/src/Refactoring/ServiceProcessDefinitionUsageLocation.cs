/*
 * Usage location for a web service process definition. The definition is itself the model
 * definition, so ModelDefinition returns the location and DisplayName reuses its display name.
 */
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class ServiceProcessDefinitionUsageLocation : UsageLocation<IWebServiceProcessDefinition>
	{
		public override IModelDefinition ModelDefinition { get => Location; }

		public override string DisplayName { get => Location.DisplayName; }

		public ServiceProcessDefinitionUsageLocation(IWebServiceProcessDefinition location) : base(UsageLocationType.ServiceProcessDefinition, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
				// Dispatches to the visitor's overload for this type; failures are logged with
				// visitor and location, then rethrown unchanged.
				usageLocationVisitor.Visit(this);
			}
			catch (System.Exception exc)
			{
				Renravel.Common.ExceptionLogger.LogException(exc, "[{0}] visiting [{1}]", usageLocationVisitor, this);
				throw;
			}
		}

		public override string ToString()
		{
			return string.Format("{0}, DisplayName: {1}", base.ToString(), this.DisplayName);
		}

	}
}
