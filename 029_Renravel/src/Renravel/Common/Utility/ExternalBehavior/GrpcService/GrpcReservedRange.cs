/*
 * Range subtype whose ToString output is the same as the base class's.
 */
namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcReservedRange:GrpcRangeBase
    {
        public override string ToString()
        {
            return $"Start: {Start}, End: {End}";
        }
    }

}
