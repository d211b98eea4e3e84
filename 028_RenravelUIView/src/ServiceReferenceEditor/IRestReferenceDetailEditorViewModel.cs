namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System;
    using System.Runtime.CompilerServices;
    using Renravel.Common.Extension;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;
    using Renravel.Common.Utility.ExternalBehavior.RestService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="RestReferenceDetailEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IRestReferenceDetailEditorViewModel : IServiceReferenceDetailEditorViewModel<IRestServiceReferenceDefinition>
    {

    }
}
