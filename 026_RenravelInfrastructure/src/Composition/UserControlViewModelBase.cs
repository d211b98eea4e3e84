using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Base for user control view models; PropertyChanged is declared with no raiser here.
    /// </summary>
    public class UserControlViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
