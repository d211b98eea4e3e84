/*
 * Collects what is known about one SOAP service, its namespace and its entities, methods and
 * simple types, on top of ExternalBehaviorInformation, whose Name is what ToString shows.
 */
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.SoapService
{
    public class SoapServiceInformation : ExternalBehaviorInformation
    {
        public SoapServiceInformation()
        {
            // All three lists start empty rather than null, so callers can add to them directly.
            SoapEntities = new List<SoapEntity>();
            SoapMethods = new List<SoapMethod>();
            SoapSimpleTypes = new List<SoapSimpleType>();

            // This default namespace stays in place until a caller assigns another one.
            ServiceNamespace = "http://tempuri.org/";
        }

        public string ServiceNamespace { get; set; }

        public List<SoapEntity> SoapEntities { get; set; }
        public List<SoapMethod> SoapMethods { get; set; }

        public List<SoapSimpleType> SoapSimpleTypes { get; set; }

        public override string ToString()
        {
            return $"Name: {Name}";
        }
    }
}
