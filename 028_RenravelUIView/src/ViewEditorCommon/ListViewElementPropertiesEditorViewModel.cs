/*
 * Shows and edits the properties of a list view element in the view editor. Name and IsDynamic are
 * not stored here: they read and write the current ListViewElementDiagramNode directly. So
 * ViewElementDiagramNode must be set before either property is used, and ChangeMonitor must be set
 * before any edit. A change to IsDynamic also needs ViewEditorViewModel, which it asks to refresh
 * its preview. Edits go into the node as they happen, so the commit step has nothing left to do.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class ListViewElementPropertiesEditorViewModel : DataEditorViewModel,
                                                            IListViewElementPropertiesEditorViewModel
    {
        private ListViewElementDiagramNode m_ListViewElementDiagramNode;
        private ViewElementContainerEditorViewModelBase m_Editor;
        private ChangeMonitor m_ChangeMonitor;

        public ListViewElementDiagramNode ViewElementDiagramNode
        {
            get
            {
                return m_ListViewElementDiagramNode;
            }
            set
            {
                // The same node again raises no notifications.
                if (Equals(m_ListViewElementDiagramNode, value))
                {
                    return;
                }
                // Name and IsDynamic are read through the node, so replacing the node changes them
                // too, and bindings are told about all three.
                this.OnPropertyChanging("Name");
                this.OnPropertyChanging("IsDynamic");
                this.OnPropertyChanging("ViewElementDiagramNode");

                m_ListViewElementDiagramNode = value;

                this.OnPropertyChanged("Name");
                this.OnPropertyChanged("IsDynamic");
                this.OnPropertyChanged("ViewElementDiagramNode");
            }
        }

        public ViewElementContainerEditorViewModelBase ViewEditorViewModel
        {
            get
            {
                return m_Editor;
            }
            set
            {
                if (Equals(m_Editor, value))
                {
                    return;
                }
                this.OnPropertyChanging("ViewEditorViewModel");

                m_Editor = value;

                this.OnPropertyChanged("ViewEditorViewModel");
            }

        }

        public ChangeMonitor ChangeMonitor
        {
            get
            {
                return m_ChangeMonitor;
            }
            set
            {
                if (Equals(m_ChangeMonitor, value))
                {
                    return;
                }
                this.OnPropertyChanging("ChangeMonitor");

                m_ChangeMonitor = value;

                this.OnPropertyChanged("ChangeMonitor");
            }
        }

        public string Name
        {
            get
            {
                return ViewElementDiagramNode.Name;
            }
            set
            {
                this.OnPropertyChanging("Name");
                if (string.Equals(Name, value))
                {
                    return;
                }

                ViewElementDiagramNode.Name = value;
                // Tells the change monitor that the node was edited, after the new name has been
                // stored.
                ChangeMonitor.RaiseChangeDetectedEvent();

                this.OnPropertyChanged("Name");
            }
        }

        public bool IsDynamic
        {
            get
            {
                // The IsElementList flag of the node is shown under the name IsDynamic.
                return ViewElementDiagramNode.IsElementList;
            }
            set
            {
                this.OnPropertyChanging("IsDynamic");
                if (IsDynamic == value)
                {
                    return;
                }

                ViewElementDiagramNode.IsElementList = value;
                // While the base reports that it is still initializing, the flag is only stored.
                // There is no preview refresh and no change event, so loading values does not
                // count as an edit.
                if (!IsInitializing)
                {
                    ViewEditorViewModel.ScheduleRefreshPreview();
                    ChangeMonitor.RaiseChangeDetectedEvent();
                }
                this.OnPropertyChanged("IsDynamic");
            }
        }

        public ListViewElementPropertiesEditorViewModel(IListViewElementPropertiesEditorView view) :
            base(view)
        {
        }

        /// <summary>
        /// Setters write straight into the node, so nothing is queued for commit.
        /// </summary>
        protected override void PerformCommitChanges()
        {
        }
    }
}
