/*
 * Tree node for the namespace explorer that holds a display name, a root flag and the
 * NamespaceInfo it stands for. Each setter stores the new value and raises the inherited
 * property-changed notification only when the value differs, so bound views refresh without
 * redundant events.
 */
using System;
using MiriRa.TypeDefinition;
using Renravel.UI.View.Diagramming;

namespace Renravel.UI.View.NamespaceExplorer
{
    public class NamespaceNode :  HierarchicalNode
    {
        private string m_DisplayName;
        private bool m_IsRoot;
        private NamespaceInfo m_Namespace;

        #region Properties

        public string DisplayName
        {
            get { return m_DisplayName; }
            set
            {
                // The ordinal comparison means names that differ only in case still count as a
                // change and raise the notification.
                if (!string.Equals(m_DisplayName, value, StringComparison.Ordinal))
                {
                    m_DisplayName = value;
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        public bool IsRoot
        {
            get { return m_IsRoot; }
            set
            {
                if (m_IsRoot != value)
                {
                    m_IsRoot = value;
                    OnPropertyChanged(nameof(IsRoot));
                }
            }
        }

        public NamespaceInfo Namespace
        {
            get { return m_Namespace; }
            set
            {
                if (m_Namespace != value)
                {
                    m_Namespace = value;
                    OnPropertyChanged(nameof(Namespace));
                }
            }
        }

        #endregion
    }
}
