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
    /// Defines the view model for the SOAP reference detail list editor
    /// </summary>
    public interface ISoapReferenceDetailListEditorViewModel : IServiceReferenceDetailListEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}
