#region

using Renravel.Common.Identifiers;
using System.ComponentModel;
using System.Windows;
using Renravel.Common;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Common
{
    /// <summary>
    /// An interface representing a model that has a namespace associated with it.
    /// </summary>
    public interface INamespaceProvider : INotifyPropertyChanged, IIdentifierProvider
    {
        /// <summary>
        /// The display name is the same as the name, but without a leading token specifier or following array specifier.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The namespace qualified localized name
        /// </summary>
        string LocalizedQualifiedName { get; }

        /// <summary>
        /// The unqualified name; QualifiedName and DisplayName are based on it.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Combined with Name to form QualifiedName.
        /// </summary>
        NamespaceInfo Namespace { get; set; }

        /// <summary>
        /// The fully qualified name.
        /// </summary>
        string QualifiedName { get; }
    }
}
