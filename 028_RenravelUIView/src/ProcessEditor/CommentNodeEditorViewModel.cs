/*
 * Edits a comment node. When the editor initializes, Comment and IsTodo are copied from the
 * CommentNode. They are then edited through change-notifying properties, and UpdateNode writes
 * them back to the node. After the initial copy, a PropertyChanged handler marks the editor dirty
 * whenever either property changes.
 */
using System;
using System.ComponentModel;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using MiriRa.Process;

namespace Renravel.UI.View.ProcessEditor
{
    public class CommentNodeEditorViewModel : ProcessNodeViewModelBase, ICommentNodeEditorViewModel
    {

        private string _Comment;
        public string Comment
        {
            get => _Comment;
            set
            {
                // Ordinal comparison means a change in letter case alone counts as an edit.
                if (string.Equals(_Comment, value, StringComparison.Ordinal)) return;

                OnPropertyChanging();
                _Comment = value;
                
                OnPropertyChanged(() => Comment);
            }
        }

        private bool _IsTodo;
        public bool IsTodo
        {
            get => _IsTodo;
            set
            {
                if (_IsTodo == value) return;

                OnPropertyChanging();
                _IsTodo = value;

                OnPropertyChanged(() => IsTodo);
            }
        }

        public new CommentNode SourceNode
        {
            get => (CommentNode)base.SourceNode;
            set
            {
                OnPropertyChanging();

                if (Equals(SourceNode, value)) return;

                base.SourceNode = value;

                OnPropertyChanged(() => SourceNode);
            }
        }

        public CommentNodeEditorViewModel(ICommentNodeEditorView view)
            : base(view)
        {

        }

        protected override void UpdateNode()
        {
            // Writes the edited values back onto the node.
            SourceNode.Comment = Comment;
            SourceNode.IsTodo = IsTodo;
        }

        protected override void InitializeNodeEditorViewModel()
        {
            // Values are copied before IsDirtyCheck is subscribed, so loading the node does not
            // mark the editor dirty.
            Comment = SourceNode.Comment;
            IsTodo = SourceNode.IsTodo;

            // Passes a subscribe delegate and the matching unsubscribe delegate as a pair.
            AutoCleanupAction(delegate
                {
                    PropertyChanged += IsDirtyCheck;
                },
            delegate
                {
                    PropertyChanged -= IsDirtyCheck;
                });
        }

        private void IsDirtyCheck(object o, PropertyChangedEventArgs s)
        {
            // Changes to any other property, such as SourceNode, do not mark the editor dirty.
            if (s.WasRaisedForProperty(nameof(Comment), nameof(IsTodo)))
                MarkDirty();
        }


    }
}
