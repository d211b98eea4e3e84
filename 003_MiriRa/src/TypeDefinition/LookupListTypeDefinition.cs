/*
 * Builds a list type whose constructor registers a "SelectItem" method that returns the list's
 * item type.
 */
namespace MiriRa.TypeDefinition
{
    public class LookupListTypeDefinition : ListTypeDefinition
    {
        public string LookupMethodName { get { return "SelectItem"; } }

        public LookupListTypeDefinition(ITypeDefinition listItemTypeDefinition)
            : base(listItemTypeDefinition)
        {
            AddMethod(LookupMethodName, listItemTypeDefinition);
        }
    }
}
