namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using Renravel.Infrastructure;
    using Renravel.Common;
    using MiriRa.WebService;
    using MiriRa.Common;
    using Renravel.Infrastructure.Composition;
    using Renravel.Common.Identifiers;
    using Renravel.Infrastructure.Navigation;
    using Renravel.UI.View.ServiceProcess;
    using MiriRa.Refactoring;
    using Renravel.UI.Common.UserControls.Refactoring;
    using Renravel.UI.View.Refactoring;

    /// <summary>
    /// Defines the view model for the gRPC service process list editor
    /// </summary>
    public interface IGrpcServiceProcessListEditorViewModel : IServiceReferenceProcessListEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}
