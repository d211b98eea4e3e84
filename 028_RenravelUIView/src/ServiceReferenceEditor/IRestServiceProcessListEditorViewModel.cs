namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Renravel.Common.Extension;
    using Renravel.Common.Utility;
    using Infrastructure;
    using Infrastructure.Navigation;
    using Infrastructure.UserInterface;
    using MiriRa.Common;
    using MiriRa.Refactoring;
    using MiriRa.WebService;
    using Refactoring;
    using ServiceProcess;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the REST service process list editor
    /// </summary>
    public interface IRestServiceProcessListEditorViewModel : IServiceReferenceProcessListEditorViewModel<IRestServiceReferenceDefinition>
    {

    }
}
