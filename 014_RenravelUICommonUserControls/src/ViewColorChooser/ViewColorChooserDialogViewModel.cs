using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls.ViewColorChooser
{
    /// <summary>
    /// The class representing the view color picker dialog view model implementation.
    /// </summary>
    /// <seealso cref="Renravel.Infrastructure.UserInterface.DataEditorViewModel" />
    /// <seealso cref="IViewColorChooserDialogViewModel" />
    public class ViewColorChooserDialogViewModel :
        DataEditorViewModel,
        IViewColorChooserDialogViewModel,
        IAcceptsParameters<ViewColorChooserNavigationParameters>
    {
        /// <summary>
        /// Backing field for current item.
        /// </summary>
        private ViewColorGradientData currentGradient;

        /// <summary>
        /// Backing field for is gradient.
        /// </summary>
        private bool isGradient;

        /// <summary>
        /// Backing field for the selected color as solid color.
        /// </summary>
        private Color selectedColorData;

        /// <summary>
        /// Backing field for the selected color as text string.
        /// </summary>
        private string selectedColorText;

        /// <summary>
        /// Backing field for the selected color type.
        /// </summary>
        private ColorType selectedColorType;

        /// <summary>
        /// Backing field for the gradient start color.
        /// </summary>
        private Color startGradientColor;

        /// <summary>
        /// Backing field for the gradient start color.
        /// </summary>
        private string startGradientText;

        /// <summary>
        /// Backing field for the gradient end color.
        /// </summary>
        private Color stopGradientColor;

        /// <summary>
        /// Backing field for the gradient end color.
        /// </summary>
        private string stopGradientText;

        /// <summary>
        /// Delegate color selected event handler.
        /// </summary>
        private EventHandler<ColorSelectedEventArgs> colorSelectedEventHandler;

        /// <summary>
        /// Backing field for the edit gradient start command.
        /// </summary>
        private DelegateCommand<ViewColorGradientData> editGradientStopCommand;

        /// <summary>
        /// Backing field for the collection of gradients.
        /// </summary>
        private ObservableCollection<ViewColorGradientData> gradients;

        /// <summary>
        /// Backing field for the selected color.
        /// </summary>
        private Color selectedColor;

        /// <summary>
        /// Event fired when color is selected.
        /// </summary>
        public event EventHandler<ColorSelectedEventArgs> ColorSelected
        {
            // Delegate.Combine keeps every subscriber, so a handler added twice is invoked twice;
            // Remove drops only its last occurrence.
            add => colorSelectedEventHandler = (EventHandler<ColorSelectedEventArgs>)Delegate.Combine(colorSelectedEventHandler, value);

            remove => colorSelectedEventHandler = (EventHandler<ColorSelectedEventArgs>)Delegate.Remove(colorSelectedEventHandler, value);
        }

        /// <summary>
        /// Gets the <see cref="DelegateCommand{ViewColorGradientData}"/> used to edit selected gradient.
        /// </summary>
        public DelegateCommand<ViewColorGradientData> EditGradientStopCommand
        {
            get => editGradientStopCommand;
            set
            {
                OnPropertyChanging(nameof(EditGradientStopCommand));
                // The changing notification is raised before the equality check, so even an
                // unchanged assignment reports a pending change.
                if (Equals(EditGradientStopCommand, value))
                {
                    return;
                }

                editGradientStopCommand = value;
                OnPropertyChanged(nameof(EditGradientStopCommand));
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether gradient.
        /// </summary>
        public bool IsGradient
        {
            get => isGradient;

            set
            {
                if (isGradient == value)
                {
                    return;
                }

                // Turning gradient mode on always resets both stops to the default color,
                // discarding any earlier stop values. Turning it off keeps the list as it is.
                if (value)
                {
                    InitializeGradients(ColorUtil.DefaultColor, ColorUtil.DefaultColor);
                }

                // IsColorEdit depends on IsGradient, so it is notified together with it to keep
                // bindings that switch editors in step.
                OnPropertyChanging(nameof(IsColorEdit));
                OnPropertyChanging(nameof(IsGradient));
                isGradient = value;
                OnPropertyChanged(nameof(IsColorEdit));
                OnPropertyChanged(nameof(IsGradient));

                // Any stop still being edited is deselected and released when the mode flips, so
                // no edit outlives the mode it began in.
                if (CurrentGradient != null)
                {
                    CurrentGradient.IsSelected = false;
                }

                CurrentGradient = null;
            }
        }

        /// <summary>
        /// Gets or sets the collection of gradients.
        /// </summary>
        public ObservableCollection<ViewColorGradientData> Gradients
        {
            get => gradients;
            set
            {
                OnPropertyChanging(nameof(Gradients));
                if (Equals(Gradients, value))
                {
                    return;
                }

                gradients = value;
                OnPropertyChanged(nameof(Gradients));
            }
        }

        /// <summary>
        /// Gets or sets the currently editing gradient.
        /// </summary>
        public ViewColorGradientData CurrentGradient
        {
            get => currentGradient;
            set
            {
                if (Equals(currentGradient, value))
                {
                    return;
                }

                // IsGradientEdit and IsColorEdit are derived from CurrentGradient and must be
                // notified whenever it changes.
                OnPropertyChanging(nameof(IsGradientEdit));
                OnPropertyChanging(nameof(IsColorEdit));
                OnPropertyChanging(nameof(CurrentGradient));
                currentGradient = value;
                OnPropertyChanged(nameof(IsGradientEdit));
                OnPropertyChanged(nameof(IsColorEdit));
                OnPropertyChanged(nameof(CurrentGradient));
                // The edit command may run only while no stop is being edited, so its availability
                // is re-evaluated on every change. This assumes ConfigureCommands has already
                // created the command.
                EditGradientStopCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether editing a gradient.
        /// </summary>
        public bool IsGradientEdit => CurrentGradient != null;

        /// <summary>
        /// Gets a boolean indicating whether editing a color is available.
        /// </summary>
        public bool IsColorEdit => IsGradientEdit || !IsGradient;

        /// <summary>
        /// Gets or sets the selected color.
        /// </summary>
        public Color SelectedColor
        {
            get => selectedColor;
            set
            {
                if (Color.Equals(selectedColor, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(SelectedColor));
                selectedColor = value;
                OnPropertyChanged(nameof(SelectedColor));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewColorChooserDialogViewModel"/> class.
        /// </summary>
        /// <param name="view">The view in which this view model is bound.</param>
        public ViewColorChooserDialogViewModel(IViewColorChooserDialogView view)
            : base(view)
        {
        }

        /// <summary>
        /// Model initialization implementation.
        /// </summary>
        /// <param name="navigationContext">Context of the navigation.</param>
        public override void InitializeModel(Prism.Regions.NavigationContext navigationContext)
        {
            var parameters = new ViewColorChooserNavigationParameters(navigationContext.Parameters);
            if (!parameters.SelectedColor.IsNullOrEmpty())
            {
                // A colon marks a gradient: "start:stop". Text without a colon is one solid color,
                // and anything after a second colon is ignored.
                var colors = parameters.SelectedColor.Split(':');
                if (colors.Length > 1)
                {
                    // IsGradient is set first because its setter rebuilds Gradients with default
                    // colors. InitializeGradients then replaces them with the parsed stops.
                    IsGradient = true;
                    startGradientText = colors[0];
                    // Both parses write the same selectedColorType, so only the type of the stop
                    // color survives.
                    startGradientColor = ColorUtil.ConvertFromString(startGradientText, out selectedColorType);
                    stopGradientText = colors[1];
                    stopGradientColor = ColorUtil.ConvertFromString(stopGradientText, out selectedColorType);
                    InitializeGradients(startGradientColor, stopGradientColor);
                }
                else
                {
                    selectedColorText = colors[0];
                    selectedColorData = ColorUtil.ConvertFromString(selectedColorText, out selectedColorType);
                    SelectedColor = selectedColorData;
                }
            }
            else
            {
                // With no incoming color, black is shown. selectedColorData stays default, so
                // committing black still counts as a change.
                SelectedColor = Colors.Black;
            }
        }

        /// <summary>
        /// Configures the commands.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            EditGradientStopCommand =
                new DelegateCommand<ViewColorGradientData>(item => EditSelectedGradientStop(item), item => CanEditGradientStop(item));
        }

        /// <summary>
        /// Raises the <see cref="ColorSelected"/> event.
        /// </summary>
        /// <param name="selectedColor">The selected color.</param>
        protected void RaiseColorSelected(string selectedColor)
        {
            OnColorSelected(new ColorSelectedEventArgs(selectedColor));
        }

        /// <summary>
        /// Handles color selected event.
        /// </summary>
        /// <param name="eventArgs">Event arguments for the color selected event.</param>
        protected virtual void OnColorSelected(ColorSelectedEventArgs eventArgs)
        {
            colorSelectedEventHandler?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Performs the commitment of changes.
        /// </summary>
        /// <remarks>
        /// Applies changes to the specified collection.
        /// </remarks>
        protected override void PerformCommitChanges()
        {
            if (IsGradient)
            {
                // Gradient mode relies on exactly two stops, start at index 0 and stop at index 1,
                // as InitializeGradients builds them.
                var start = Gradients[0].ColorText;
                var stop = Gradients[1].ColorText;
                // The event fires only when either stop's text differs from the text received at
                // load. Stop texts are rewritten as hex, so a stop loaded in another format counts
                // as changed even when its color is the same.
                if (start != startGradientText || stop != stopGradientText)
                {
                    var selectedColor = $"{start}:{stop}";
                    RaiseColorSelected(selectedColor);
                }
            }
            else if (SelectedColor != selectedColorData)
            {
                // The solid color is written back in the format it was loaded in, so input given
                // by name or as hex comes back the same way.
                RaiseColorSelected(ColorUtil.ConvertToString(SelectedColor, selectedColorType));
            }
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <remarks>
        /// Saves the affirmative modal result and closes the window.
        /// </remarks>
        protected override void ExecuteOkCommand()
        {
            // While a stop is being edited, OK only applies the picked color to that stop, and the
            // dialog stays open.
            if (IsGradientEdit)
            {
                OnCompleteValueEdit();
            }
            else
            {
                base.ExecuteOkCommand();
            }
        }

        /// <summary>
        /// Executes the specified command without saving changes and closes the window.
        /// </summary>
        protected override void ExecuteCancelCommand()
        {
            // While a stop is being edited, Cancel only abandons that stop's edit; the stop keeps
            // its previous color and the dialog stays open.
            if (IsGradientEdit)
            {
                CurrentGradient.IsSelected = false;
                CurrentGradient = null;
            }
            else
            {
                base.ExecuteCancelCommand();
            }
        }

        /// <summary>
        /// Completes the edit.
        /// </summary>
        private void OnCompleteValueEdit()
        {
            // The stop's text is always stored as hex, whatever format the color was loaded in.
            CurrentGradient.Color = SelectedColor;
            CurrentGradient.ColorText = ColorUtil.ConvertToString(SelectedColor, ColorType.Hexadecimal);
            CurrentGradient.IsSelected = false;
            CurrentGradient = null;
        }

        /// <summary>
        /// Initializes the gradients.
        /// </summary>
        /// <param name="startColor">Color of the start gradient.</param>
        /// <param name="stopColor">Color of the stop gradient.</param>
        private void InitializeGradients(Color startColor, Color stopColor)
        {
            // An existing collection is cleared rather than replaced, so bindings to the current
            // instance keep working.
            if (Gradients != null)
            {
                Gradients.Clear();
            }
            else
            {
                Gradients = new ObservableCollection<ViewColorGradientData>();
            }

            var start = ColorUtil.ConvertToString(startColor, ColorType.Hexadecimal);
            var stop = ColorUtil.ConvertToString(stopColor, ColorType.Hexadecimal);
            Gradients.Add(new ViewColorGradientData("Start", startColor, start));
            Gradients.Add(new ViewColorGradientData("Stop", stopColor, stop));
        }

        /// <summary>
        /// Determines whether this instance [can edit gradient start] the specified instance.
        /// </summary>
        /// <param name="item">The instance containing the event data.</param>
        /// <returns>A boolean indicating whether able to edit the gradient start.</returns>
        private bool CanEditGradientStop(ViewColorGradientData item)
        {
            // The item is ignored; only one stop can be edited at a time.
            return !IsGradientEdit;
        }

        /// <summary>
        /// Edits selected gradient start.
        /// </summary>
        /// <param name="item">The instance containing the event data.</param>
        /// <remarks>
        /// Sets the current gradient to the selected data.
        /// </remarks>
        private void EditSelectedGradientStop(ViewColorGradientData item)
        {
            // CurrentGradient is set before the stop is marked, so the command's availability
            // already reflects the edit in progress.
            CurrentGradient = item;
            CurrentGradient.IsSelected = true;
            ColorType colorType;
            // The color picker is loaded from the stop's text, not its Color, so the text is the
            // value the edit starts from.
            SelectedColor = ColorUtil.ConvertFromString(CurrentGradient.ColorText, out colorType);
        }
    }
}
