/*
 * A WPF tab that also carries a title, a default image, an active image and a tab type; the type
 * can be given to the constructor or set later.
 */
using System.Windows.Media.Imaging;

namespace Renravel.UI.View
{
    public class ModelEditorTabItem : System.Windows.Controls.TabItem
    {
        public ModelEditorTabItem(ModelEditorTabItemType tabItemType)
        {
            TabItemType = tabItemType;
        }

        public ModelEditorTabItem()
        {
        }

        public BitmapImage ActiveImage { get; set; }
        public BitmapImage DefaultImage { get; set; }
        public string Title { get; set; }
        public ModelEditorTabItemType TabItemType { get; set; }
    }
}
