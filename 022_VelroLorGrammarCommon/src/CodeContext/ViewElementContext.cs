/*
 * Holds the type names for dynamic view elements, taken from IViewElementSettings, along with a
 * derived list of their generic List forms. The settings constructor fills the four collections.
 * Clone makes a new instance whose properties point to the same collection objects as the
 * original.
 */
using VelroLor.Grammar.Common.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelroLor.Grammar.Common.CodeContext
{
    public class ViewElementContext : ICloneable
    {
        public List<string> ViewElementDynamicTypes { get; set; }

        public List<string> ViewElementDynamicListTypes { get; set; }

        public List<string> BaseViewElementDynamicTypes { get; set; }

        public Dictionary<string, List<string>> SingleViewElementDynamicTypes { get; set; }

        public ViewElementContext()
        {
        }
        /// <summary>
        /// A null viewElementSettings leaves all four properties null. Otherwise each null
        /// collection becomes an empty one. ViewElementDynamicListTypes is built from the already
        /// defaulted ViewElementDynamicTypes, so a type "Foo" becomes "List&lt;Foo&gt;", and an
        /// empty input gives an empty list.
        /// </summary>
        public ViewElementContext(IViewElementSettings viewElementSettings)
        {
            if (viewElementSettings != null)
            {
                ViewElementDynamicTypes = viewElementSettings.ViewElementDynamicTypes ?? new List<string>();
                ViewElementDynamicListTypes = ViewElementDynamicTypes.Select(dynamicType => $"List<{dynamicType}>").ToList();
                BaseViewElementDynamicTypes = viewElementSettings.BaseViewElementDynamicTypes ?? new List<string>();
                SingleViewElementDynamicTypes = viewElementSettings.SingleViewElementDynamicTypes ?? new Dictionary<string, List<string>>();
            }
        }

        public virtual object Clone()
        {
            ViewElementContext newViewElementContext = new ViewElementContext();
            Clone(ref newViewElementContext, this);
            return newViewElementContext;
        }

        /// <summary>
        /// Copies only the references, so adding to or removing from a list or the dictionary
        /// through either context is visible through both. A derived list is not rebuilt, so it
        /// keeps matching only as long as the source list is left unchanged.
        /// </summary>
        protected void Clone(ref ViewElementContext newViewElementContext, ViewElementContext origViewElementContext)
        {
            newViewElementContext.ViewElementDynamicTypes = origViewElementContext.ViewElementDynamicTypes;
            newViewElementContext.BaseViewElementDynamicTypes = origViewElementContext.BaseViewElementDynamicTypes;
            newViewElementContext.ViewElementDynamicListTypes = origViewElementContext.ViewElementDynamicListTypes;
            newViewElementContext.SingleViewElementDynamicTypes = origViewElementContext.SingleViewElementDynamicTypes;
        }
    }
}
