/*
 * Holds one named, typed member of a REST model, with flags marking it as a list, nullable or
 * required.
 */
namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestProperty
    {
        public string Name { get; set; }
        public string VariableName { get; set; }
        public string Type { get; set; }
        public bool IsList { get; set; }
        public bool IsNullable { get; set; }
        public bool IsRequired { get; set; }

        public override string ToString()
        {
            // Leaves out VariableName and the nullable and required flags.
            return $"Name: {Name}, Type: {Type}, IsList: {IsList}";
        }
    }
}
