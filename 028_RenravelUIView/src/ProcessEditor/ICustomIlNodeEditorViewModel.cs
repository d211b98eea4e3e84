/*
 * Declares the custom IL node editor, with the IL text, defined variables, models, input/output
 * variables and referenced model definitions, plus a ReferencesExpanded flag.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using JetBrains.Annotations;
    using MiriRa;
    using MiriRa.Common;
    using MiriRa.Entity;
    using MiriRa.Process;
    using MiriRa.QueryService;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;
    using Renravel.UI.Common.Converters;
    using Prism.Events;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the custom IL node editor
    /// </summary>
    public interface ICustomIlNodeEditorViewModel : IProcessNodeViewModel
    {
        IVariableDefinitionCollection DefinedVariables { get; set; }
        string IlText { get; set; }
        ObservableCollection<IModelDefinition> Models { get; set; }
        /// <summary>
        /// The only get-only collection here, while Models and ReferencedModelDefinitions can be
        /// replaced through their setters.
        /// </summary>
        ObservableCollection<IVariableDefinition> InputOutputVariables { get; }
        ObservableCollection<ReferencedModelDefinition> ReferencedModelDefinitions { get; set; }
        /// <summary>
        /// Uses the Boolean alias, which is the same type as bool.
        /// </summary>
        Boolean ReferencesExpanded { get; set; }
    }
}
