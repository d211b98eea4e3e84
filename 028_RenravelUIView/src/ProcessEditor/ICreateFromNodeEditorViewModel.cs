/*
 * Declares the create-from node editor, with a target variable, a type to create as and a source
 * expression, plus read-only choices of assignable variables and compatible types.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Common.Extension;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Common;
    using MiriRa.Expression;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;
    using MiriRa.Process;

    /// <summary>
    /// Defines the view model for the create from node editor
    /// </summary>
    public interface ICreateFromNodeEditorViewModel : IProcessNodeViewModel
    {
        String TargetVariable { get; set; }
        ITypeDefinition CreateAsType { get; set; }
        String FromExpressionText { get; set; }
        IVariableDefinitionCollection AssignableVariableDefinitions { get; }
        /// <summary>
        /// Read-only and typed as IEnumerable, so callers can only enumerate it.
        /// </summary>
        IEnumerable<ITypeDefinition> CompatibleDataTypes { get; }
    }
}
