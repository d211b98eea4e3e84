namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.UserInterface;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.WebService;
    using Renravel.UI.View;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="SoapReferenceDetailListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface ISoapReferenceDetailListEditorViewModel : IServiceReferenceDetailListEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}
