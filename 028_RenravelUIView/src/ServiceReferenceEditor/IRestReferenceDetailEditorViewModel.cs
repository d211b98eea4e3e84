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
    /// Defines the view model for the REST reference detail editor
    /// </summary>
    public interface IRestReferenceDetailEditorViewModel : IServiceReferenceDetailEditorViewModel<IRestServiceReferenceDefinition>
    {

    }
}
