/*
 * Holds a REST model type's name, abstract flag, base class name and property list, all freely
 * settable.
 */
using System.Collections.Generic;




namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestEntity
    {
        public string Name { get; set; }
        public bool IsAbstract { get; set; }
        public string BaseClass { get; set; }
        public List<RestProperty> RestProperties { get; set; }

        public override string ToString()
        {
            // A null Name prints as "Name: ".
            return "Name: " + Name;
        }
    }
}
