/*
 * Holds one service operation: its name, SOAP version, action and reply action, its input and
 * output properties, its configuration name, its default address, and its operation style and use,
 * while ToString shows only the name.
 */
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.SoapService
{
    public class SoapMethod
    {
        public string Name { get; set; }
        public string SoapVersion { get; set; }
        public string Action { get; set; }
        public string ReplyAction { get; set; }

        /// <summary>
        /// Inputs and Outputs both start as empty lists, so parameters can be added without a null
        /// check.
        /// </summary>
        public List<SoapProperty> Inputs { get; set; } = new List<SoapProperty>();

        public List<SoapProperty> Outputs { get; set; } = new List<SoapProperty>();

        public string ConfigurationName { get; set; }
        public string DefaultAddress { get; set; }

        public string OperationStyle { get; set; }
        public string OperationUse { get; set; }

        public override string ToString()
        {
            return $"Name: {Name}";
        }
    }
}
