/*
 * Recognizes a fixed set of built-in type names and returns true only for an exact, case-sensitive
 * match of a listed spelling. Nullable forms are listed only for the numeric and date types, so
 * "string?" is not known, and null returns false.
 */
namespace VelroLor.Grammar.Common
{
    public class RenravelType
    {
        public static bool IsKnownType(string typeName)
        {
            switch (typeName)
            {
                case "string":
                case "int":
                case "int?":
                case "integer":
                case "integer?":
                case "Decimal":
                case "Decimal?":
                case "Currency":
                case "Currency?":
                case "DateTime":
                case "DateTime?":
                case "Test":
                case "Sequence":
                case "ALDENORFile":
                case "SecuredText":
                    return true;
                default:
                    return false;
            }
        }
    }
}
