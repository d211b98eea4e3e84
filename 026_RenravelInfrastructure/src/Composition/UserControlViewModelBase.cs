/*
 * Gives view models a PropertyChanged event and a helper that raises it, naming the calling member
 * by default through CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Base for user control view models.
    /// </summary>
    public class UserControlViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
