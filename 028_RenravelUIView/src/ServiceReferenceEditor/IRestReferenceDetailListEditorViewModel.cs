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
    /// Defines the view model for the REST reference detail list editor
    /// </summary>
    public interface IRestReferenceDetailListEditorViewModel : IServiceReferenceDetailListEditorViewModel<IRestServiceReferenceDefinition>
    {

    }
}
