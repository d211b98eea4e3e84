/*
 * Converts the address list of a service reference definition to and from XML, as a base for
 * concrete serializers. Serializing writes one ServiceAddresses element with a ServiceAddress
 * child per address: the element text holds the name, and Id and Address attributes hold the rest.
 * Deserializing reads that same shape back and appends new ServiceAddress objects tied to the
 * definition, its model type and the library. The two methods mirror each other, so renaming an
 * element or attribute means changing both.
 */
using System;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MiriRa.WebService
{
    /// <summary>
    /// Represents the service reference serializer.
    /// </summary>
    public abstract class ServiceReferenceDefinitionXmlSerializer
        : ModelDefinitionXmlSerializer
    {
        #region Methods

        /// <summary>
        /// Deserializes the service addresses from the specified root element.
        /// </summary>
        /// <param name="rootElement">The root element.</param>
        /// <param name="serviceReferenceDefinition">The service reference definition.</param>
        /// <param name="libraryDco">The library container.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void DeserializeServiceAddresses(
            XElement rootElement,
            ServiceReferenceDefinition serviceReferenceDefinition,
            LibraryDco libraryDco)
        {
            var serviceAddressesElement = rootElement.Element("ServiceAddresses");

            // A missing ServiceAddresses element leaves the definition's collection as it was.
            if (serviceAddressesElement != null)
            {
                IEnumerable<XElement> serviceAddressElements = serviceAddressesElement.
                    Elements("ServiceAddress");

                if (serviceAddressElements.IsNotEmpty())
                {
                    // Parsed addresses are added to whatever the collection already holds rather
                    // than replacing it, and each one gets the definition as its owner.
                    serviceReferenceDefinition.ServiceAddresses.AddRange(
                        serviceAddressElements.Select(
                            serviceAddressElement => new ServiceAddress(
                                serviceAddressElement.Value,
                                serviceAddressElement.RequiredAttribute("Address"),
                                Identifier.Parse(serviceAddressElement.RequiredAttribute("Id")),
                                serviceReferenceDefinition.ModelType,
                                libraryDco,
                                serviceReferenceDefinition)));
                }
            }
        }

        /// <summary>
        /// Serializes the service addresses.
        /// </summary>
        /// <param name="serviceReferenceDefinition">The service reference model definition.</param>
        /// <param name="serviceReferenceElement">The service reference element.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SerializeServiceAddresses(
            IServiceReferenceDefinition serviceReferenceDefinition,
            XElement serviceReferenceElement)
        {
            // An empty collection produces no ServiceAddresses element at all, which
            // deserialization reads back as no addresses.
            if (serviceReferenceDefinition.ServiceAddresses.IsNotEmpty())
            {
                var serviceAddressesElement = new XElement("ServiceAddresses");

                foreach (IServiceAddress serviceAddress in serviceReferenceDefinition.ServiceAddresses)
                {
                    // The name goes in the element text because deserialization reads it from
                    // Value.
                    var serviceAddressElement = new XElement("ServiceAddress",
                                                             serviceAddress.Name);
                    // This Id attribute is read back through Identifier.Parse.
                    serviceAddressElement.Add(new XAttribute("Id", 
                                              serviceAddress.Id));
                    serviceAddressElement.Add(new XAttribute("Address", 
                                              serviceAddress.Address));
                    serviceAddressesElement.Add(serviceAddressElement);
                }

                // The container is attached only once every child has been added to it.
                serviceReferenceElement.Add(serviceAddressesElement);
            }
        }
        #endregion //Methods
    }
}
