namespace Renravel.UI.View.ViewElementEditor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Renravel.Infrastructure.Composition;
    public class OptionsEditorView : ViewUserControlBase, IOptionsEditorView, IComponentConnector
    {
        internal System.Windows.Controls.Grid MainGrid;
        internal Renravel.UI.Common.UserControls.RenravelFieldSet ViewElementEditorOptionsFieldSet;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorListTypeBehaviorParameterTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelToggleButton ViewElementEditorListTypeBehaviorParameterToggle;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorIsBuiltInTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelToggleButton ViewElementEditorIsBuiltInToggle;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorAbstractTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelToggleButton ViewElementEditorAbstractToggle;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorGenerateOnPreviewTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelToggleButton ViewElementEditorGenerateOnPreviewToggle;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorAutoReferenceTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelToggleButton ViewElementEditorAutoReferenceToggle;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorValueProviderTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelToggleButton ViewElementEditorValueProviderToggle;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorDataTypeTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelComboBox OptionsDataTypeComboBox;
        internal Renravel.UI.Common.UserControls.RenravelTextBlock ViewElementEditorDownloadTextBlock;
        internal Renravel.UI.Common.UserControls.RenravelToggleButton ViewElementEditorDownloadToggle;

        bool _contentLoaded;

        public OptionsEditorView()
        {
            InitializeComponent();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Renravel;component/src/viewelementeditor/optionseditorview.xam" +
                    "l", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.ViewElementEditorOptionsFieldSet = ((Renravel.UI.Common.UserControls.RenravelFieldSet)(target));
            return;
            case 3:
            this.ViewElementEditorListTypeBehaviorParameterTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 4:
            this.ViewElementEditorListTypeBehaviorParameterToggle = ((Renravel.UI.Common.UserControls.RenravelToggleButton)(target));
            return;
            case 5:
            this.ViewElementEditorIsBuiltInTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 6:
            this.ViewElementEditorIsBuiltInToggle = ((Renravel.UI.Common.UserControls.RenravelToggleButton)(target));
            return;
            case 7:
            this.ViewElementEditorAbstractTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 8:
            this.ViewElementEditorAbstractToggle = ((Renravel.UI.Common.UserControls.RenravelToggleButton)(target));
            return;
            case 9:
            this.ViewElementEditorGenerateOnPreviewTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 10:
            this.ViewElementEditorGenerateOnPreviewToggle = ((Renravel.UI.Common.UserControls.RenravelToggleButton)(target));
            return;
            case 11:
            this.ViewElementEditorAutoReferenceTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 12:
            this.ViewElementEditorAutoReferenceToggle = ((Renravel.UI.Common.UserControls.RenravelToggleButton)(target));
            return;
            case 13:
            this.ViewElementEditorValueProviderTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 14:
            this.ViewElementEditorValueProviderToggle = ((Renravel.UI.Common.UserControls.RenravelToggleButton)(target));
            return;
            case 15:
            this.ViewElementEditorDataTypeTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 16:
            this.OptionsDataTypeComboBox = ((Renravel.UI.Common.UserControls.RenravelComboBox)(target));
            return;
            case 17:
            this.ViewElementEditorDownloadTextBlock = ((Renravel.UI.Common.UserControls.RenravelTextBlock)(target));
            return;
            case 18:
            this.ViewElementEditorDownloadToggle = ((Renravel.UI.Common.UserControls.RenravelToggleButton)(target));
            return;
            }
            this._contentLoaded = true;
        }

        public IOptionsEditorViewModel ViewModel
        {
            get
            {
                return (IOptionsEditorViewModel)DataContext;
            }
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnViewModelChanged(this.ViewModel);
            }
        }
    }
}
