namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System;
    using System.Runtime.CompilerServices;
    using Renravel.Common.Extension;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;
    using Renravel.Common.Utility.ExternalBehavior.RestService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="RestReferenceDetailListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IRestReferenceDetailListEditorViewModel : IServiceReferenceDetailListEditorViewModel<IRestServiceReferenceDefinition>
    {

    }
}
