using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Extension;

namespace Renravel.UI.Common.UserControls
{
	/// <summary>Restricts text input to the control that can be matched by the <see cref="AllowedCharactersRegex" />.</summary>
	/// <remarks>Handlers are hooked up in <see cref="OnApplyTemplate" />.  Derived classes should ensure that <see cref="AllowedCharactersRegex" /> not be set to null.</remarks>
	public abstract class RenravelFilterableTextBox : RenravelTextBox
	{
		#region Fields

		/// <summary>The regular expression used to filter text in the derived control.</summary>
		private Regex _allowedCharactersRegex;
		#endregion


		#region Properties

		/// <summary>Gets or sets the <see cref="Regex" /> to match against input.</summary>
		protected Regex AllowedCharactersRegex
		{
			get { return _allowedCharactersRegex; }
			set { _allowedCharactersRegex = value; }
		}
		#endregion


		#region Methods

		/// <summary>When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.</summary>
		public override void OnApplyTemplate()
		{
			// The base call must come first so that InputTextBox resolves from the applied
			// template.
			base.OnApplyTemplate();
			if ((AllowedCharactersRegex != null) && (InputTextBox != null))
			{
				InputTextBox.PreviewKeyDown += HandlePreviewKeyDownEvent;
				InputTextBox.PreviewTextInput += HandlePreviewTextInputEvent;
				DataObject.AddPastingHandler(InputTextBox, HandleTextBoxPasteEvent);
			}
			else
			{
				// With no filter, or no plain input box, the handlers go on a SyntaxEditor
				// template part with the same name. The handlers check the filter for null on that
				// path.
				var syntaxInputTextBox = GetTemplateChild("InputTextBox") as ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor;
				if (syntaxInputTextBox != null)
				{
					syntaxInputTextBox.PreviewKeyDown += HandlePreviewKeyDownEvent;
					syntaxInputTextBox.PreviewTextInput += HandlePreviewTextInputEvent;
					DataObject.AddPastingHandler(syntaxInputTextBox, HandleTextBoxPasteEvent);
				}
			}
		}

		/// <summary>Handles the PreviewKeyDown event so that a typed space is checked against the filter.</summary>
		/// <param name="sender">WPF control sending the event.</param>
		/// <param name="eventArgs">Instance containing the event data.</param>
		protected static void HandlePreviewKeyDownEvent(object sender, System.Windows.Input.KeyEventArgs eventArgs)
		{
			// Only Space is checked here, because PreviewTextInput may not report a typed space.
			// Other keys fall through to the text input handler.
			if (eventArgs.Key != System.Windows.Input.Key.Space) return;

			var textBox = sender as TextBox;
			var syntaxTextBox = sender as ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor;
			if (textBox != null)
			{
				var renravelTextBox = textBox.FindParentOfType<RenravelFilterableTextBox>();
				// The candidate text is the current text with a space inserted at the caret, and
				// the whole result must match, so "ab" with the caret at 1 is tested as "a b". The
				// selected text is not removed from the candidate.
				eventArgs.Handled = !renravelTextBox.AllowedCharactersRegex.IsMatch(textBox.Text.Insert(textBox.SelectionStart, " "));
			}
			else if (syntaxTextBox != null)
			{
				var renravelTextBox = syntaxTextBox.FindParentOfType<RenravelFilterableTextBox>();

				// A null Text is normalized to empty so that Insert can run.
				if (syntaxTextBox.Text == null) syntaxTextBox.Text = string.Empty;

				// While Left Ctrl is held, space is not filtered, which leaves Ctrl+Space key
				// combinations available.
				if (renravelTextBox.AllowedCharactersRegex != null && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
				{
					eventArgs.Handled = !renravelTextBox.AllowedCharactersRegex.IsMatch(syntaxTextBox.Text.Insert(syntaxTextBox.ActiveView.Selection.CaretPosition.Character, " "));
				}
			}
		}

		/// <summary>Handles the PreviewTextInput event that is raised when the TextBox has text input.</summary>
		/// <param name="sender">WPF control sending the event.</param>
		/// <param name="eventArgs">Instance containing the event data.</param>
		protected static void HandlePreviewTextInputEvent(object sender, System.Windows.Input.TextCompositionEventArgs eventArgs)
		{
			var textBox = sender as TextBox;
			var syntaxTextBox = sender as ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor;
			if (textBox != null)
			{
				var renravelTextBox = textBox.FindParentOfType<RenravelFilterableTextBox>();
				// Typed text is accepted only if the whole resulting string still matches. With
				// the alphanumeric filter, typing "1" into an empty box is rejected.
				eventArgs.Handled = !renravelTextBox.AllowedCharactersRegex.IsMatch(textBox.Text.Insert(textBox.SelectionStart, eventArgs.Text));
			}
			else if (syntaxTextBox != null)
			{
				var renravelTextBox = syntaxTextBox.FindParentOfType<RenravelFilterableTextBox>();
				
				if (syntaxTextBox.Text == null) syntaxTextBox.Text = string.Empty;

				if (renravelTextBox.AllowedCharactersRegex != null)
				{
					eventArgs.Handled = !renravelTextBox.AllowedCharactersRegex.IsMatch(syntaxTextBox.Text.Insert(syntaxTextBox.ActiveView.Selection.CaretPosition.Character, eventArgs.Text));
				}
			}
		}

		/// <summary>Handles the pasting event, cancelling the paste when the pasted text does not match the filter.</summary>
		/// <param name="sender">WPF control sending the event.</param>
		/// <param name="dataObjectPastingEventArgs">Instance containing the event data.</param>
		protected void HandleTextBoxPasteEvent(object sender, DataObjectPastingEventArgs dataObjectPastingEventArgs)
		{
			// Pastes with no text format, even after conversion, are left alone.
			if (!dataObjectPastingEventArgs.SourceDataObject.GetDataPresent(DataFormats.Text, true)) return;
			
			var text = dataObjectPastingEventArgs.SourceDataObject.GetData(DataFormats.Text) as string;
			// Only the pasted text is tested on its own, not the combined result, so a paste can
			// pass here that typing the same characters would not.
			if ((AllowedCharactersRegex != null) && (text != null) && (!AllowedCharactersRegex.IsMatch(text))) dataObjectPastingEventArgs.CancelCommand();
		}
		#endregion
	}
}
