/*
 * An empty child that stands in under a complex item while its real children are being fetched.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Runtime.CompilerServices;

    #endregion

    public class LoadingPlaceholderInspectorItem : ObjectInspectorItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoadingPlaceholderInspectorItem(ObjectInspectorItem parent)
            : base(parent)
        {
        }
    }
}
