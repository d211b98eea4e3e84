/*
 * Usage location for a service reference definition, which serves as its own model definition; its
 * Name is used as the display name.
 */
using Renravel.Common.Attribute;
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class ServiceReferenceUsageLocation : UsageLocation<IServiceReferenceDefinition>
	{
		public override IModelDefinition ModelDefinition { get => Location; }

		public override string DisplayName { get => Location.Name; }

		public ServiceReferenceUsageLocation([NotNull]IServiceReferenceDefinition location) : base(UsageLocationType.ServiceReferenceDefinition, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
				// Dispatches to the visitor's overload for this type; any exception is logged with
				// visitor and location before being rethrown.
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
