/*
 * Maps protobuf field types to C# type names for the gRPC model. The integer overload switches on
 * the FieldDescriptorProto.Type value. The string overload handles message-typed fields by name
 * first: it maps well-known wrapper types to nullable primitives and returns other names as their
 * last segment. Every other case falls back to the integer overload.
 */
using Google.Protobuf.Reflection;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcTypeResolver
    {
        /// <summary>
        /// Several encodings share one C# type: for example, int32, sint32 and sfixed32 all give
        /// "int". Message, enum and group give the marker words "custom", "enum" and "group" rather
        /// than a concrete type, and any unlisted value gives "UnknownType".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Resolve(int type)
        {
            switch (type)
            {
                case (int)FieldDescriptorProto.Type.TypeDouble: return "double";
                case (int)FieldDescriptorProto.Type.TypeFloat: return "float";
                case (int)FieldDescriptorProto.Type.TypeInt64: return "long";
                case (int)FieldDescriptorProto.Type.TypeUint64: return "ulong";
                case (int)FieldDescriptorProto.Type.TypeInt32: return "int";
                case (int)FieldDescriptorProto.Type.TypeFixed64: return "ulong";
                case (int)FieldDescriptorProto.Type.TypeFixed32: return "uint";
                case (int)FieldDescriptorProto.Type.TypeBool: return "bool";
                case (int)FieldDescriptorProto.Type.TypeString: return "string";
                case (int)FieldDescriptorProto.Type.TypeGroup: return "group";
                case (int)FieldDescriptorProto.Type.TypeMessage: return "custom";
                case (int)FieldDescriptorProto.Type.TypeBytes: return "ByteString";
                case (int)FieldDescriptorProto.Type.TypeUint32: return "uint";
                case (int)FieldDescriptorProto.Type.TypeEnum: return "enum";
                case (int)FieldDescriptorProto.Type.TypeSfixed32: return "int";
                case (int)FieldDescriptorProto.Type.TypeSfixed64: return "long";
                case (int)FieldDescriptorProto.Type.TypeSint32: return "int";
                case (int)FieldDescriptorProto.Type.TypeSint64: return "long";
                default: return "UnknownType";
            }
        }

        /// <summary>
        /// isNullable is only ever set to true here and never reset, so each caller must start it
        /// at false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Resolve(string currentValue, int typeIndex, ref bool isNullable)
        {
            // Non-message types, and message fields with an empty name, go to the integer switch;
            // a nameless message field therefore resolves to "custom".
            if (!string.IsNullOrEmpty(currentValue) && typeIndex == (int)FieldDescriptorProto.Type.TypeMessage)
            {
                if (currentValue.Contains("."))
                {
                    // Only the last dotted segment is compared. For example,
                    // ".google.protobuf.Int32Value" becomes "Int32Value", which returns "int" with
                    // isNullable set.
                    currentValue = currentValue.Split('.').Last();
                }

                // The comparison ignores case, so "Timestamp" matches. It maps to DateTime without
                // marking it nullable.
                if (currentValue.Equals("TimeStamp", StringComparison.OrdinalIgnoreCase))
                {
                    return "DateTime";
                }
                else if (currentValue.Equals("BoolValue", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "bool";
                }
                else if (currentValue.Equals("DoubleValue", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "double";
                }
                else if (currentValue.Equals("FloatValue", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "float";
                }
                else if (currentValue.Equals("Int32Value", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "int";
                }
                else if (currentValue.Equals("Int64Value", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "long";
                }
                else if (currentValue.Equals("UInt32Value", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                   return "uint";
                }
                else if (currentValue.Equals("UInt64Value", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "ulong";
                }
                else if (currentValue.Equals("StringValue", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "string";
                }
                else if (currentValue.Equals("BytesValue", StringComparison.OrdinalIgnoreCase))
                {
                    isNullable = true;
                    return "ByteString";
                }
                else if (currentValue.Contains("Nullable"))
                {
                    isNullable = true;
                }

                // Any other message name comes back as its bare last segment; for example,
                // ".shop.Order" gives "Order".
                return currentValue;
            }

            return Resolve(typeIndex);
        }
    }
}
