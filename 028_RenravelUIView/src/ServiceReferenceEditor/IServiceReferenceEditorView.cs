/*
 * Declares the service reference editor view: disposable, raising property-change notifications,
 * and able to select a tab item.
 */
using Renravel.Infrastructure.Composition;
using System;
using System.ComponentModel;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IServiceReferenceEditorView
        : IView,
        INotifyPropertyChanged,
        IDisposable
    {
        void SelectTabItem();
    }
}
