/*
 * Represents a parameter of a SOAP service process as a usage location. It pairs the parameter
 * with the process definition that owns it, so the location can report a model definition and a
 * readable name. Visitors reach the overload for this type through Accept.
 */
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class SoapProcessParameterUsageLocation : UsageLocation<SoapServiceProcessParameter>
	{
		public SoapServiceProcessParameter SoapProcessParameter { get; set; }
		/// <summary>
		/// Owning process; ModelDefinition returns it, and DisplayName reads its display name.
		/// </summary>
		private ISoapServiceProcessDefinition mSoapServiceProcessDefinition;

		public override IModelDefinition ModelDefinition => this.mSoapServiceProcessDefinition;

		/// <summary>
		/// For a parameter named id on a process displayed as Orders, this gives "Parameter id on
		/// Orders".
		/// </summary>
		public override string DisplayName => "Parameter " + this.SoapProcessParameter.Name + " on " + this.ModelDefinition.DisplayName;

		public SoapProcessParameterUsageLocation([NotNull] ISoapServiceProcessDefinition soapServiceProcessDefinition, [NotNull] SoapServiceProcessParameter soapProcessParameter) : base(UsageLocationType.SoapServiceProcessParameter, soapProcessParameter)
		{
			Guard.Null(soapServiceProcessDefinition);
			Guard.Null(soapProcessParameter);
			this.mSoapServiceProcessDefinition = soapServiceProcessDefinition;
			this.SoapProcessParameter = soapProcessParameter;
		}

		public override void Accept([NotNull] IUsageLocationVisitor usageLocationVisitor)
		{
			try
			{
				// The null check sits inside the try, so a missing visitor is logged before the
				// exception propagates to the caller.
				Guard.NullArgument(usageLocationVisitor, nameof(usageLocationVisitor));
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
