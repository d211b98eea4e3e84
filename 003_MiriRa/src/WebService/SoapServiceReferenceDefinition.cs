/*
 * Defines the SOAP kind of service reference definition, which passes ServiceReferenceType.Soap to
 * its base and reports the matching model type. Clone builds a copy by serializing this definition
 * to XML and deserializing it against the same library. It then marks the copy as mutable and
 * flags it as a clone. The XML serializer is created through the service factory on first use and
 * cached per instance.
 */
using System;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using MiriRa.TypeDefinition;
using Renravel.Common.Attribute;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.WebService
{
	public class SoapServiceReferenceDefinition : ServiceReferenceDefinition, ISoapServiceReferenceDefinition
	{
		#region Constructors and Destructors

		public SoapServiceReferenceDefinition(string name, Identifier identifier, LibraryDco libraryDco, [NotNull] NamespaceInfo namespaceInfo)
			: base(name, identifier, ServiceReferenceType.Soap, libraryDco, namespaceInfo)
		{
		}

		#endregion

		#region Properties

		public override ModelType ModelType
		{
			get { return ModelType.SoapServiceReference; }
		}

		public ServiceReferenceType ReferenceType
		{
			get { return ServiceReferenceType.Soap; }
		}

		private ISoapServiceReferenceDefinitionXmlSerializer SoapServiceReferenceDefinitionXmlSerializer
		{
			get { return soapServiceReferenceDefinitionXmlSerializer ?? (soapServiceReferenceDefinitionXmlSerializer = ServiceFactory.Current.Create<ISoapServiceReferenceDefinitionXmlSerializer>()); }
		}

		#endregion

		#region Public Methods and Operators

		public override object Clone()
		{
			try
			{
				// The round trip rebuilds a separate object graph from the serialized form and
				// binds it to this definition's library.
				var clone = (SoapServiceReferenceDefinition) SoapServiceReferenceDefinitionXmlSerializer.Deserialize(
					SoapServiceReferenceDefinitionXmlSerializer.Serialize(this),
					LibraryDefinition.LibraryDco);
				// The copy is made mutable and flagged as a clone, whatever state the deserializer
				// left it in.
				clone.SetImmutability(false);
				clone.IsClone = true;
				return clone;
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating clone of Soap service reference [{0}]", this);
				throw;
			}
		}

		public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
		{
			try
			{
				return null;
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating type definition");
				throw;
			}
		}

		public override string ToString()
		{
			// ReferenceType is constant here, so this text always ends with Soap.
			return $"ModelType: {ModelType}, Name: {Name}, Id: {Id}, ReferenceType: {ReferenceType}";
		}

		#endregion

		#region Fields

		private ISoapServiceReferenceDefinitionXmlSerializer soapServiceReferenceDefinitionXmlSerializer;

		#endregion
	}
}
