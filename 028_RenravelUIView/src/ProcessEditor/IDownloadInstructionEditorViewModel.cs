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
    /// The members of <see cref="DownloadInstructionEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IDownloadInstructionEditorViewModel : IPageInstructionEditorViewModel
    {
        string FilesExpressionText { get; set; }
    }
}
