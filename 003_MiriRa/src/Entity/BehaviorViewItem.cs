/*
 * Wraps a process entity definition property as a bindable row item: every display property reads
 * straight through to the wrapped property or its process definition, so no values are cached
 * here. Change notifications come from two paths: replacing the wrapped property raises
 * PropertyChanged for each derived value plus itself, and the constructor's subscription relays
 * only the wrapped property's own IsOverridden changes. The version control status is a separate
 * value held locally and announced on its own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Dal.Interface;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    public class BehaviorViewItem : IEntityDataItem, INotifyPropertyChanged
    {
        private ProcessEntityDefinitionProperty processProperty;
        private VersionControlStatus processVersionControlStatus;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BehaviorViewItem(ProcessEntityDefinitionProperty processProperty, VersionControlStatus versionControlStatus)
        {
            // Assigned through the setter, which raises notifications, but nothing can have
            // subscribed yet during construction, so those notifications reach no one.
            ProcessProperty = processProperty;
            // Subscribes to the instance passed in; a null processProperty makes the setter return
            // early with the field still null, and this line then throws NullReferenceException.
            ProcessProperty.PropertyChanged += OnProcessPropertyChanged;
            ProcessVersionControlStatus = versionControlStatus;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsOverridden is relayed; any other change announced by the wrapped property
            // reaches listeners only when ProcessProperty itself is replaced.
            if (e.PropertyName == nameof(IsOverridden))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOverridden)));
            }
        }

        public ProcessEntityDefinitionProperty ProcessProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return processProperty; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The static object.Equals handles null on either side and defers to the value's
                // Equals override, so assigning an equal instance raises nothing.
                if (Equals(processProperty, value))
                {
                    return;
                }

                processProperty = value;
                // Every pass-through getter below reads processProperty, so all of them are
                // announced as changed; a new pass-through property needs its own line here.
                NotifyOfPropertyChange(nameof(Name));
                NotifyOfPropertyChange(nameof(IsInherited));
                NotifyOfPropertyChange(nameof(IsLocalImplementation));
                NotifyOfPropertyChange(nameof(IsMerged));
                NotifyOfPropertyChange(nameof(IsOverridden));
                NotifyOfPropertyChange(nameof(Namespace));
                NotifyOfPropertyChange(nameof(IsSignatureProvider));
                NotifyOfPropertyChange(nameof(AdditionalInformation));
                NotifyOfPropertyChange(nameof(ProcessProperty));
            }
        }

        public VersionControlStatus ProcessVersionControlStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return processVersionControlStatus; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Setting the current status again raises no notification.
                if (processVersionControlStatus == value)
                {
                    return;
                }

                processVersionControlStatus = value;
                NotifyOfPropertyChange(nameof(ProcessVersionControlStatus));
            }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.Name; }
        }

        public bool IsInherited
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.IsInherited; }
        }

        public bool IsLocalImplementation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.IsLocalImplementation; }
        }

        public bool IsMerged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.IsMerged; }
        }

        public bool IsOverridden
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.IsOverridden; }
        }

        public NamespaceInfo Namespace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.ProcessDefinition.Namespace; }
        }

        public bool IsSignatureProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.IsSignatureProvider; }
        }

        public string AdditionalInformation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProcessProperty.ProcessDefinition.IsUnitTest ? "Test" : null; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void NotifyOfPropertyChange(string propertyName)
        {
            // The null-conditional invoke makes this a no-op when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
