namespace Caching
{
    /// <summary>
    /// A typed weak reference whose target is always reported as alive.
    /// </summary>
    /// <typeparam name="T">Target type</typeparam>
    internal class AlwaysAliveWeakReference<T> : Renravel.Common.Collection.NullableWeakReference<T> where T : class
    {
        /// <summary>
        /// Generic statics give one shared instance per closed T.
        /// </summary>
        public static readonly AlwaysAliveWeakReference<T> Instance = new AlwaysAliveWeakReference<T>();

        /// <summary>
        /// Reported alive regardless of target, so never treated as collected.
        /// </summary>
        public override bool IsAlive => true;
    }
}
