/*
 * Wraps one configuration name as an immutable key. Its equality, hash and text depend only on
 * that name, so separate instances built from equal names match as dictionary or set keys.
 */
namespace ConfigurationKeys
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;

    internal sealed class ConfigurationNameKey<TConfigurationName>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TConfigurationName _configurationName;

        public TConfigurationName ConfigurationName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._configurationName;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public ConfigurationNameKey(TConfigurationName ConfigurationName)
        {
            this._configurationName = ConfigurationName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ConfigurationNameKey<TConfigurationName> i = value as ConfigurationNameKey<TConfigurationName>;
            // A reference match returns true at once. An argument of any other type becomes null
            // through the as cast and yields false. Otherwise the default comparer decides, and it
            // treats two null names as equal.
            return this == i || (i != null && EqualityComparer<TConfigurationName>.Default.Equals(this._configurationName, i._configurationName));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Adds the name's default hash to a fixed seed product, so equal names always hash
            // alike, and a null name adds zero.
            return unchecked(166095857 * -1521134295) + EqualityComparer<TConfigurationName>.Default.GetHashCode(this._configurationName);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces, giving text like { ConfigurationName = Debug
            // }. The null format provider means the current culture formats the name.
            FormattableString s = FormattableStringFactory.Create("{{ ConfigurationName = {0} }}", this._configurationName);
            return s.ToString(null);
        }
    }
}
