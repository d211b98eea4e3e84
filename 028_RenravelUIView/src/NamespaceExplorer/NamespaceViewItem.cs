using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MiriRa.TypeDefinition;

namespace Renravel.UI.View.NamespaceExplorer
{
    public class NamespaceViewItem : INotifyPropertyChanged
    {
        private NamespaceInfo m_Namespace;
        private string m_DisplayName;
        private IEnumerable<NamespaceViewItem> m_ChildNamespaces;

        public NamespaceViewItem(NamespaceInfo namespaceInfo)
        {
            Namespace = namespaceInfo;
        }

        public NamespaceInfo Namespace
        {
            get { return m_Namespace; }
            set
            {
                if (m_Namespace == value)
                {
                    return;
                }

                m_Namespace = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Namespace)));
            }
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            set
            {
                if (string.Equals(m_DisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                m_DisplayName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayName)));
            }
        }

        public IEnumerable<NamespaceViewItem> ChildNamespaces
        {
            get { return m_ChildNamespaces; }
            set
            {
                if (Equals(ChildNamespaces, value))
                {
                    return;
                }

                m_ChildNamespaces = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ChildNamespaces)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [System.Diagnostics.DebuggerNonUserCode]
        [GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
