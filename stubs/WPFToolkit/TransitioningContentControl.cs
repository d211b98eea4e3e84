// Stand-in for System.Windows.Controls.TransitioningContentControl (WPF Toolkit): a content control that fades the
// new content in whenever its content changes.
using System.Windows.Media.Animation;

namespace System.Windows.Controls
{
    public class TransitioningContentControl : ContentControl
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is UIElement element)
                element.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300))));
        }
    }
}
