namespace Renravel.Dal.Interface
{
	using System.Xml.Linq;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Writes an identity token into an XML element and reads one back from an element.
	/// </summary>
	public interface IIdentityTokenDao
	{
		void Serialize(IdentityTokenDco identityTokenDco, XElement identityTokenProvider);

		IdentityTokenDco Deserialize(XElement identityTokenSettingProvider);
	}
}
