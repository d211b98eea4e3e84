/*
 * Edits a page instruction node that downloads files, keeping the node's files expression as
 * editable text. InitializeNodeEditorViewModel copies the node's expression, action and
 * instruction into the editor, and falls back to "Download" and "File" when the node names none
 * that match. PerformCommitChanges writes the selections back and parses the text into an
 * expression. The constructor registers FilesExpressionText with ChangeMonitor.
 */
using System.Collections.Generic;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Expression;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ProcessEditor
{
    public class DownloadInstructionEditorViewModel : PageInstructionEditorViewModelBase, IDownloadInstructionEditorViewModel
    {
        public string FilesExpressionText
        {
            get => _FilesExpressionText;
            set
            {
                // Ordinal comparison means only an exact text change, including case, raises
                // notifications; two nulls count as equal.
                if (string.Equals(_FilesExpressionText, value, StringComparison.Ordinal))
                    return;
                
                OnPropertyChanging(nameof(FilesExpressionText));

                _FilesExpressionText = value;
                this.RaisePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(FilesExpressionText)));
            }
        }

        /// <summary>
        /// Built once on first access and then reused. It offers one action, "Download", with one
        /// instruction, "File", so the fallback lookups during initialization match these entries.
        /// </summary>
        public override List<PageInstructionActionDetail> AvailableActions => mAvailableActions ?? (mAvailableActions = 
            new List<PageInstructionActionDetail>{new PageInstructionActionDetail("Download"){Instructions = new List<PageInstructionDetail>{new PageInstructionDetail("File")} }});
        
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DownloadInstructionEditorViewModel(IDownloadInstructionEditorView view) : base(view)
        {
            ChangeMonitor.MonitorProperties(this, model => model.FilesExpressionText);
            
            
        }

        protected override void PerformCommitChanges()
        {
            // A null selection stores null rather than throwing.
            PageInstructionNode.Action = SelectedAction.IfNotNull(x => x.ActionName);
            PageInstructionNode.Instruction = SelectedInstruction == null ? null : SelectedInstruction.InstructionName;
            // The text is parsed only here on commit, against the current variables and the
            // diagram's operating context, not while the user types.
            PageInstructionNode.FilesExpression = ExpressionParser.Current.Parse(FilesExpressionText, AvailableVariables, DiagramContext.OperatingContext);
        }

        protected override void OnInstructionActionChanged()
        {
        }

        protected override void InitializeNodeEditorViewModel()
        {
            FilesExpressionText = Convert.ToString(PageInstructionNode.FilesExpression);
            // When the node is null or its stored action name matches nothing, this yields null
            // and the check below selects "Download".
            SelectedAction = AvailableActions.FirstOrDefault(o => PageInstructionNode != null && o.ActionName == PageInstructionNode.Action);
            // AvailableInstructions comes from the base class and may be null, so instruction
            // selection is skipped entirely then.
            if (AvailableInstructions != null)
            {
                SelectedInstruction = AvailableInstructions.FirstOrDefault(o => PageInstructionNode != null && o.InstructionName == PageInstructionNode.Instruction);
            }
            if (SelectedAction == null)
            {
                SelectedAction = AvailableActions.FirstOrDefault(action => action.ActionName == "Download");
            }
            if (SelectedInstruction == null && AvailableInstructions != null)
            {
                SelectedInstruction = AvailableInstructions.FirstOrDefault(action => action.InstructionName == "File");
            }


        }

        private List<PageInstructionActionDetail> mAvailableActions;

        private string _FilesExpressionText;
    }
}
