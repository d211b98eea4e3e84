/*
 * Event data that carries a name and a dependency as plain strings. The constructor assigns both
 * through the public setters, and because the setters stay public, a handler holding the instance
 * can change either value later. Neither value is checked, so null or empty strings pass through
 * unchanged.
 */
namespace MiriRa.Entity {
    using System;
    using System.Runtime.CompilerServices;

    public class UnprocessedDependencyEventArgs : EventArgs {

        private string dependency;
        private string name;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnprocessedDependencyEventArgs(string name, string dependency) {
            Name = name;
            Dependency = dependency;
        }

        public string Name {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return name; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { name = value; }
        }

        public string Dependency {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dependency; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { dependency = value; }
        }
    }
}
