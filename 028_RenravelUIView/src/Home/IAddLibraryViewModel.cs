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
    /// The members of <see cref="AddLibraryViewModel"/> its view and callers use.
    /// </summary>
    public interface IAddLibraryViewModel : IDataEditorViewModel, IAcceptsParameters<AddLibraryNavigationParameters>
    {
        string LibraryName { get; set; }
        string LibraryDescription { get; set; }
        bool IsLocalized { get; }
        ILibraryDefinition ParentLibrary { get; set; }
        string CountryCode { get; set; }
    }
}
