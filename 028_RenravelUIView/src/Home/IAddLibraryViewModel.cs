/*
 * Declares the add-library view model, an editor that accepts AddLibraryNavigationParameters and
 * exposes the library's name, description, parent library and country code for binding.
 */
namespace Renravel.UI.View.Home
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Project;
    using Prism.Regions;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the add library view
    /// </summary>
    public interface IAddLibraryViewModel : IDataEditorViewModel, IAcceptsParameters<AddLibraryNavigationParameters>
    {
        string LibraryName { get; set; }
        string LibraryDescription { get; set; }
        /// <summary>
        /// Read-only through this interface, unlike the settable ParentLibrary and CountryCode next
        /// to it.
        /// </summary>
        bool IsLocalized { get; }
        /// <summary>
        /// Typed as ILibraryDefinition, while the navigation parameters carry only an Identifier.
        /// </summary>
        ILibraryDefinition ParentLibrary { get; set; }
        string CountryCode { get; set; }
    }
}
