/*
 * Combines a service name and a namespace into one immutable key. Two instances are equal only
 * when both parts are equal under their default comparers, and the hash mixes both parts, so the
 * pair can key a dictionary or set.
 */
namespace ServiceKeys
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;

    internal sealed class ServiceNamespaceKey<TServiceName, TNamespace>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TServiceName _serviceName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TNamespace _namespace;

        public TServiceName ServiceName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._serviceName;
            }
        }

        public TNamespace Namespace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._namespace;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public ServiceNamespaceKey(TServiceName ServiceName, TNamespace Namespace)
        {
            this._serviceName = ServiceName;
            this._namespace = Namespace;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ServiceNamespaceKey<TServiceName, TNamespace> i = value as ServiceNamespaceKey<TServiceName, TNamespace>;
            // Both fields must match, and the && chain stops at the first mismatch. A null
            // argument or an argument of another type fails through the as cast.
            return this == i || (i != null && EqualityComparer<TServiceName>.Default.Equals(this._serviceName, i._serviceName) && EqualityComparer<TNamespace>.Default.Equals(this._namespace, i._namespace));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The service name's hash is added to the seed, and that sum is multiplied again
            // before the namespace hash is added. The two parts therefore carry different weights,
            // so swapping values between the fields generally changes the result.
            return (unchecked(-512254035 * -1521134295) + EqualityComparer<TServiceName>.Default.GetHashCode(this._serviceName)) * -1521134295 + EqualityComparer<TNamespace>.Default.GetHashCode(this._namespace);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces, giving text like { ServiceName = Orders,
            // Namespace = Sales }. A null format provider means the current culture.
            FormattableString s = FormattableStringFactory.Create("{{ ServiceName = {0}, Namespace = {1} }}", this._serviceName, this._namespace);
            return s.ToString(null);
        }
    }
}
