/*
 * Pairs an enum member name with its number; ToString gives e.g. "Name: OK, Number: 0".
 */
namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcEnumValue
    {
        public string Name { get; set; }

        public int Number { get; set; }

        public override string ToString()
        {
            return string.Format("Name: {0}, Number: {1}", Name, Number);
        }
    }
}
