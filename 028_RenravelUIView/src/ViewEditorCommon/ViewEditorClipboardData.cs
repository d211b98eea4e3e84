using System;
using System.Collections.Generic;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Utility;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// View editor ClipboardData object for clipboard copy & move operation
    /// </summary>
    [Serializable]
    public class ViewEditorClipboardData
    {
        #region Constructor
        /// <summary>Constructor</summary>
        /// <param name="viewDiagramNodeXmlList">The viewDiagramNodeXmlList</param>
        /// <param name="viewDiagramConnectionXmlList">The viewDiagramConnectionXmlList</param>
        /// <param name="clipboardOperation">The clipboard operation</param>
        /// <param name="ownerModelId">Owner view id</param>
        public ViewEditorClipboardData(
            List<string> viewDiagramNodeXmlList,
            List<string> viewDiagramConnectionXmlList,
            ClipboardOperation clipboardOperation,
            string ownerModelId)
        {
            // The lists are stored as given, not copied, so later changes by the caller show
            // through; null is kept as null.
            this.ViewDiagramNodeXmlList = viewDiagramNodeXmlList;
            this.ViewDiagramConnectionXmlList = viewDiagramConnectionXmlList;
            this.OwnerModelId = ownerModelId;
            // The owner id and operation travel with the data so a paste can tell a copy from a
            // move and which view the items came from.
            this.ClipboardOperation = clipboardOperation;
        }
        #endregion

        #region Public Properties
        /// <summary>Gets the view diagram node xml list</summary>
        public List<string> ViewDiagramNodeXmlList
        {
            // Each entry is one node serialized as XML; the type is [Serializable], so every
            // member must stay serializable for clipboard transfer.
            get;
            set;
        }

        /// <summary>Gets the view diagram connection xml list</summary>
        public List<string> ViewDiagramConnectionXmlList
        {
            get;
            set;
        }

        /// <summary>Gets the clipboard operation</summary>
        public ClipboardOperation ClipboardOperation
        {
            get;
            set;
        }

        /// <summary>Gets the owner model id</summary>
        public string OwnerModelId
        {
            get;
            set;
        }
        #endregion
    }
}
