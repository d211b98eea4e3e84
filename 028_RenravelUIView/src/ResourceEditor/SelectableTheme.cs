/*
 * Represents one entry of the theme list: either a stored theme or the "(New)" placeholder, which
 * IsNew marks. Name and IsNew raise PropertyChanged only when their value actually changes.
 * DisplayName is worked out from Name, so a change of Name announces DisplayName as well.
 */
namespace Renravel.UI.View.ResourceEditor
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using MiriRa.Configuration;

    using JetBrains.Annotations;

    using PropertyChanged;

    public class SelectableTheme : INotifyPropertyChanged
    {
        private string name;
        private bool isNew;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (string.Equals(this.name, value))
                {
                    return;
                }

                this.name = value;
                this.OnPropertyChanged(nameof(this.DisplayName));
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The theme whose name matches Settings.Current.CommonThemeName is shown as
                // "(Common)"; any other name is shown as it is.
                return this.Name == Settings.Current.CommonThemeName ? "(Common)" : this.Name;
            }
        }

        public bool IsNew
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isNew;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.isNew == value)
                {
                    return;
                }

                this.isNew = value;
                this.OnPropertyChanged(nameof(this.IsNew));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot lead to invoking null.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
