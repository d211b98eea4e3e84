/*
 * Usage location for a service address. The address is exposed as a model definition resource
 * rather than a model definition, so ModelDefinition is always null and callers must read
 * ModelDefinitionResource instead.
 */
using Renravel.Common.Attribute;
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class ServiceAddressUsageLocation : UsageLocation<IServiceAddress>
	{
		public override string DisplayName { get => Location.Name; }

		public override IModelDefinition ModelDefinition { get => null; }

		public override IModelDefinitionResource ModelDefinitionResource { get => Location; }

		public ServiceAddressUsageLocation([NotNull]IServiceAddress location) : base(UsageLocationType.ServiceAddressDefinition, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
				// There is no null check on the visitor here; any exception is logged with the
				// visitor and the location, then rethrown.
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
