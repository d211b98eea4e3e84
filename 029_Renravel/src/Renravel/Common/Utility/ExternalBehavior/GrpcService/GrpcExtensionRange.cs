/*
 * Extension number range; inherited Start and End print as "Start: 1, End: 5".
 */
namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcExtensionRange : GrpcRangeBase
    {
        public override string ToString()
        {
            return string.Format("Start: {0}, End: {1}", Start, End);
        }
    }
}
