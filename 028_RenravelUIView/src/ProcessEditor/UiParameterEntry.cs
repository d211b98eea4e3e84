using System.ComponentModel;
using MiriRa.View;
using PropertyChanged;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Property setters carry no raise calls; the PropertyChanged using and the suppressed
    /// unused-event warning show the event is raised by woven code.
    /// </summary>
    public class UiParameterEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the target view diagram node of the parameter.
        /// </summary>
        public ViewDiagramNode TargetViewDiagramNode { get; set; }

        public string ValueExpressionText { get; set; }

        #region Automatic code

#pragma warning disable CS0067

        /// <summary>
        /// Implementation of INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

#pragma warning restore CS0067
        #endregion
    }
}
