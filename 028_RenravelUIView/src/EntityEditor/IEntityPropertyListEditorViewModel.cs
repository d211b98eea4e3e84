namespace Renravel.UI.View.EntityEditor
{
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Common.Events;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Data;
    using MiriRa.Entity;
    using MiriRa.Project;
    using MiriRa.TypeDefinition;
    using Renravel.UI.Common.UserControls.EntityEditorComponent;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the entity property list editor
    /// </summary>
    public interface IEntityPropertyListEditorViewModel : IPropertyListEditorViewModel<IEntityDefinition>
    {

    }
}
