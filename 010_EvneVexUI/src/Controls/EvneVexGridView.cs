using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Specifies a view mode of data to be used in a <see cref="EvneVexListView"/>. This class differs from the
    /// WPF class only in its default style.
    /// </summary>
    public class EvneVexGridView
        : GridView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexGridView"/> class.
        /// </summary>
        public EvneVexGridView()
            :base()
        {
        }

        #region DefaultStyleKey

        /// <summary>
        /// Gets the ResourceKey used to locate the <see cref="Style"/> and <see cref="ControlTemplate"/> 
        /// to use with a <see cref="EvneVexGridView"/>.
        /// </summary>
        public static ResourceKey EvneVexGridViewStyleKey { get; } =
            new ComponentResourceKey()
            {
                TypeInTargetAssembly = typeof(EvneVexListView)
            };


        /// <summary>
        /// Gets the ResourceKey used to locate the <see cref="Style"/> and <see cref="ControlTemplate"/> to use for an item in a <see cref="EvneVexListView" />.
        /// </summary>
        public static ResourceKey EvneVexGridViewItemContainerStyleKey { get; } =
            new ComponentResourceKey()
            {
                TypeInTargetAssembly = typeof(EvneVexListViewItem)
            };

        /// <summary>
        /// Gets the key used to locate the <see cref="Style"/> and <see cref="ControlTemplate"/> to use on a <see cref="EvneVexGridView"/>.
        /// </summary>
        protected override object DefaultStyleKey
        {
            get
            {
                // GridView is not a FrameworkElement, so its default style is chosen through this
                // key rather than DefaultStyleKeyProperty metadata.
                return EvneVexGridViewStyleKey;
            }
        }

        /// <summary>
        /// Gets the key used to locate the <see cref="Style" /> and <see cref="ControlTemplate" /> to use when an item appears in an <see cref="EvneVexGridView" />.
        /// </summary>
        protected override object ItemContainerDefaultStyleKey
        {
            get
            {
                return EvneVexGridViewItemContainerStyleKey;
            }
        }
        #endregion
    }
}
