/*
 * Describes one gRPC field or extension by its number, label, type data and default value, and can
 * copy itself through ICloneable.
 */
using System;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcProperty:ICloneable
    {       
        public string Name { get; set; }
        public int Number { get; set; }
        public int Label { get; set; }
        public string VariableName { get; set; }
        public int OneOfIndex { get; set; }
        public int TypeIndex { get; set; }

        public string TypeName { get; set; }
        public string Extendee { get; set; }
        public string DefaultValue { get; set; }
        public string Type { get; set; }
        public bool IsNullable { get; set; }
        /// <summary>
        /// True only when Label equals 3. Any other value, including the unset default 0, gives
        /// false, and ToString reports this value.
        /// </summary>
        public bool IsList { get {
                if (Label == 3)
                    return true;
                return false;
            } }

        /// <summary>
        /// Copies every settable property into a new instance, so the copy's IsList matches the
        /// source's. The result is typed object, so callers must cast it back to GrpcProperty.
        /// </summary>
        public object Clone()
        {
            var ret = new GrpcProperty();
            ret.Name = Name;
            ret.Number = Number;
            ret.Label = Label;
            ret.OneOfIndex = OneOfIndex;
            ret.TypeIndex = TypeIndex;
            ret.TypeName = TypeName;
            ret.Type = Type;
            ret.Extendee = Extendee;
            ret.DefaultValue = DefaultValue;
            ret.VariableName = VariableName;
            ret.IsNullable = IsNullable;
            return ret;
        }

        public override string ToString()
        {
            return $"Name: {Name}, Type: {Type}, IsList: {IsList}";
        }
    }

}
