/*
 * Describes one REST operation: its identifiers, route, HTTP verb and summary, its inputs grouped
 * by where each is sent, its outputs and its security requirements.
 */
using System.Collections.Generic;




namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestMethod
    {
        public string Name { get; set; }
        public string ClientName { get; set; }
        public string OperationId { get; set; }
        // Category
        public string Category { get; set; }
        public string Path { get; set; }
        public string HttpMethod { get; set; }
        public string Summary { get; set; }


        // Inputs to operations
        public List<RestProperty> ContentInputs { get; set; }
        /// <summary>
        /// None of these lists has an initializer, so each stays null until assigned; the groups
        /// are body content, form fields, path segments, query string and headers.
        /// </summary>
        public List<RestProperty> FormInputs { get; set; }
        public List<RestProperty> PathInputs { get; set; }
        public List<RestProperty> QueryInputs { get; set; }
        public List<RestProperty> HeaderInputs { get; set; }


        // Outputs to operations
        public List<RestProperty> Outputs { get; set; }

        // Security information
        public List<RestSecurityProperty> RestSecurityProperties { get; set; }


        public override string ToString()
        {
            // Shows only Name and OperationId.
            return "Name: " + Name + ", OperationId: " + OperationId;
        }
    }
}
