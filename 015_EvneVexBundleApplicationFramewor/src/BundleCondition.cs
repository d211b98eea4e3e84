/*
 * Holds an immutable pair: a condition expression and the message that goes with it.
 */
namespace EvneVex.BundleApplicationFramework
{
    public class BundleCondition
    {
        internal BundleCondition(string condition, string message)
        {
            this.Condition = condition;
            this.Message = message;
        }

        public string Condition { get; }

        public string Message { get; }
    }
}
