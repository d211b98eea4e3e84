/*
 * Describes one field or parameter: its names, a Type normalized through SoapTypeResolver whenever
 * it is set, nullability, and occurrence bounds kept as strings, from which IsList is derived.
 */
using System;

namespace Renravel.Common.Utility.ExternalBehavior.SoapService
{
    public class SoapProperty : ICloneable
    {
        public string Name { get; set; }
        public string VariableName { get; set; }

        public string Type
        {
            get { return _type; }
            // The resolver's output is stored, not the raw value, so reading Type can return
            // something other than what was assigned.
            set { _type = SoapTypeResolver.Resolve(value); }
        }

        public bool IsNullable { get; set; }

        public bool IsList
        {
            get
            {
                // Example: a MaximumOccurrences of "unbounded" or "3" gives true, while "1", null
                // or a non-numeric string gives false.
                if (MaximumOccurrences == "unbounded") return true;
                int value;
                return int.TryParse(MaximumOccurrences, out value) && value > 1;
            }
        }

        public string MinimumOccurrences { get; set; }
        public string MaximumOccurrences { get; set; }

        public object Clone()
        {
            return new SoapProperty
            {
                MaximumOccurrences = MaximumOccurrences,
                MinimumOccurrences = MinimumOccurrences,
                Name = Name,
                VariableName = VariableName,
                Type = Type,
                IsNullable = IsNullable
            };
        }

        private string _type;

        public override string ToString()
        {
            return $"Name: {Name}, Type: {Type}, IsList: {IsList}, MinimumOccurrences: {MinimumOccurrences}, MaximumOccurrences: {MaximumOccurrences}";
        }
    }
}
