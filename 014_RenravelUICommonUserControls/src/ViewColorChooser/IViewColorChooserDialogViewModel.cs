/*
 * Dialog view-model contract for choosing a view color: it accepts navigation parameters, edits
 * gradient stops through a command, and raises ColorSelected with event arguments.
 */
using System;

using Prism;
using Prism.Regions;
using Prism.Commands;

using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using Renravel.Infrastructure.Navigation;


namespace Renravel.UI.Common.UserControls.ViewColorChooser
{
	public interface IViewColorChooserDialogViewModel : IDataEditorViewModel, IViewModel, IAcceptsParameters<ViewColorChooserNavigationParameters>
	{
		DelegateCommand<ViewColorGradientData> EditGradientStopCommand {get; set;}

		event EventHandler<ColorSelectedEventArgs> ColorSelected;
	}
}
