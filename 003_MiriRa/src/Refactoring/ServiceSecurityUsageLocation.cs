/*
 * Usage location for a REST security parameter. The model definition is the parameter's Owner, and
 * the display name comes from the security definition the parameter belongs to, not from the
 * parameter itself.
 */
using Renravel.Common.Attribute;
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class ServiceSecurityUsageLocation : UsageLocation<IRestSecurityParameter>
	{
		public override string DisplayName { get => Location.RestSecurityDefinition.Name; }

		public override IModelDefinition ModelDefinition { get => Location.Owner; }

		public ServiceSecurityUsageLocation([NotNull] IRestSecurityParameter location) : base(UsageLocationType.RestServiceSecurityParameter, location)
		{
		}

		public override void Accept(IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
				// Exceptions raised by the visitor are logged with both objects and rethrown
				// unchanged.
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
