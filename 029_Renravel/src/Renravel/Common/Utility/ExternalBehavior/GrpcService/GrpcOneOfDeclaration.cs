/*
 * Holds only the name of a oneof declaration, which ToString prints.
 */
namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcOneOfDeclaration
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return $"Name: {Name}";
        }
    }
}
