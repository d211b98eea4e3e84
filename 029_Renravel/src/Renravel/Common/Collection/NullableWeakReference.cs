using System;

namespace Renravel.Common.Collection
{
    /// <summary>
    /// A typed weak reference that may also hold no target at all (null).
    /// </summary>
    /// <typeparam name="T">Target type</typeparam>
    public class NullableWeakReference<T> where T : class
    {
        private readonly WeakReference<T> _reference;

        public NullableWeakReference() : this(null) { }

        public NullableWeakReference(T target)
        {
            if (target != null) _reference = new WeakReference<T>(target);
        }

        /// <summary>
        /// The target, or null once it has been collected (or when none was given).
        /// </summary>
        public T Target => _reference != null && _reference.TryGetTarget(out var target) ? target : null;

        public virtual bool IsAlive => Target != null;
    }
}
