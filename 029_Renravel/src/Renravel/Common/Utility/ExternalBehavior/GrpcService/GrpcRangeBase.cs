/*
 * Holds an integer Start and End pair as a base for range types, and ToString prints both.
 */
namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcRangeBase
    {
        public int Start { get; set; }
        public int End { get; set; }
        public override string ToString()
        {
            return $"Start: {Start}, End: {End}";
        }
    }

}
