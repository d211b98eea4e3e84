/*
 * The completion item type that the CompletionItems factories return. It adds
 * INotifyPropertyChanged to CompletionItem. Each constructor passes its arguments unchanged to the
 * matching base constructor, so display text, icon, description, auto-complete text and tag behave
 * exactly as in the base item.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Renravel.Common.Attribute;
using System;
using System.ComponentModel;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
	/// <summary>
	/// An extended implementation of <see cref="CompletionItem"/> that supports property change notification.
	/// </summary>
	public class RenravelExpressionCompletionItem : CompletionItem, IRenravelExpressionCompletionItem, INotifyPropertyChanged
	{
		/// <summary>
		/// Raised through OnPropertyChanged with the name of the changed property.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		public RenravelExpressionCompletionItem(String text, IImageSourceProvider imageSourceProvider) : base(text, imageSourceProvider) { }

		public RenravelExpressionCompletionItem(String text, IImageSourceProvider imageSourceProvider, Object tag) : base(text, imageSourceProvider, tag) { }

		public RenravelExpressionCompletionItem(String text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider) : base(text, imageSourceProvider, descriptionProvider) { }

		/// <summary>
		/// This overload is the one Method items use to supply the text inserted before and after
		/// the caret.
		/// </summary>
		public RenravelExpressionCompletionItem(String text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, String autoCompletePreText, String autoCompletePostText) : base(text, imageSourceProvider, descriptionProvider, autoCompletePreText, autoCompletePostText) { }

		public RenravelExpressionCompletionItem(String text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, String autoCompletePreText, String autoCompletePostText, Object tag) : base(text, imageSourceProvider, descriptionProvider, autoCompletePreText, autoCompletePostText, tag) { }

		public RenravelExpressionCompletionItem() { }

		/// <summary>
		/// Virtual, so subclasses can raise or intercept notifications for their own properties.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copies the delegate into a local before the null check. A handler removed on another
			// thread between the check and the call then cannot cause a null reference.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
