/*
 * Names the XML elements and attributes of a serialized service process definition, so the code
 * that writes it and the code that reads it spell them the same way.
 */
namespace MiriRa.WebService
{
	/// <summary>
	/// Element and attribute names of the serialized service process definitions.
	/// </summary>
	public static class XmlConstants
	{
		/// <summary>
		/// Element names; each value matches its constant's name after the ElementName_ prefix.
		/// </summary>
		public const string ElementName_ServiceProcessDefinition = "ServiceProcessDefinition";
		public const string ElementName_WebService = "WebService";
		public const string ElementName_Service = "Service";
		public const string ElementName_Method = "Method";

		/// <summary>
		/// Attribute names; XML names are case-sensitive, so changing any value stops matching the
		/// attributes in definitions already written with the old spelling.
		/// </summary>
		public const string AttributeName_ServiceProcessId = "ServiceProcessId";
		public const string AttributeName_Name = "Name";
		public const string AttributeName_NamespaceExtension = "NamespaceExtension";
		public const string AttributeName_Description = "Description";
		public const string AttributeName_ServiceName = "ServiceName";
		public const string AttributeName_GrpcServiceName = "GrpcServiceName";
		public const string AttributeName_ServiceNamespace = "ServiceNamespace";
		public const string AttributeName_DefaultAddress = "DefaultAddress";
		public const string AttributeName_MethodName = "MethodName";
		public const string AttributeName_IsRenravelWebService = "IsRenravelWebService";
		public const string AttributeName_ServiceReferenceId = "ServiceReferenceId";
		public const string AttributeName_ServiceAddressId = "ServiceAddressId";
		public const string AttributeName_ContractName = "ContractName";
		public const string AttributeName_ContractType = "ContractType";
		public const string AttributeName_DataType = "DataType";
		public const string AttributeName_Classification = "Classification";
		public const string AttributeName_ParameterId = "ParameterId";
	}
}
