/*
 * Declares the editor contract for a download page instruction, adding one editable text property
 * to the members shared by page instruction editors.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Collections.Generic;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Expression;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Defines the view model for the download instruction editor
    /// </summary>
    public interface IDownloadInstructionEditorViewModel : IPageInstructionEditorViewModel
    {
        /// <summary>
        /// The files expression, held as plain text that is read and written.
        /// </summary>
        string FilesExpressionText { get; set; }
    }
}
