namespace Renravel.Infrastructure
{
    /// <summary>
    /// Static class containing constant values that identify the string names of Renravel regions.
    /// This class also provides documentation concerning where each named region is located.
    /// </summary>
    public static class RegionNames
    {
        #region UTILITY REGIONS
        /// <summary>
        /// Represents the region of a view that supports a placeholder for interchangeable sub views.
        /// This region is used with PrismHidingAdapter.
        /// </summary>
        public static string SubView => "SubView";

        /// <summary>
        /// Represents the region where all the primary work-places are supported.
        /// </summary>
        public static string PrimaryWorkSpace => "PrimaryWorkspaceRegion";

        /// <summary>
        /// Represents the region where all modal dialogs are displayed.
        /// </summary>
        public static string DialogRegion => "DialogRegion";

        /// <summary>
        /// Represents the region where all message dialogs are displayed.
        /// </summary>
        public static string MessageRegion => "MessageRegion";

        /// <summary>
        /// Represents the region where hidden views are placed.
        /// </summary>
        public static string HiddenRegion => "HiddenRegion";
        #endregion

        /// <summary>
        /// Represents the region where view editor properties are displayed.
        /// </summary>
        public static string ViewEditorPropertiesRegion => "ViewEditorPropertiesRegion";

        /// <summary>
        /// Represents the region where the list of model properties are displayed.
        /// </summary>
        public static string ModelEditorPropertyListTabRegion => "ModelEditorPropertyListTabRegion";

        /// <summary>
        /// Represents the region where the list of model behaviors are displayed.
        /// </summary>
        public static string ModelEditorBehaviorListTabRegion => "ModelEditorBehaviorListTabRegion";

        /// <summary>
        /// Represents the region where the list of model templates are displayed.
        /// </summary>
        public static string EntityEditorTemplateListTabRegion => "EntityEditorTemplateListTabRegion";

        /// <summary>
        /// Represents the region where the entity diagram is displayed.
        /// </summary>
        public static string EntityEditorDiagramTabRegion => "EntityEditorDiagramTabRegion";

        /// <summary>
        /// Represents the region where the data transfer diagram is displayed. 
        /// </summary>
        public static string DataTransferEditorDiagramTabRegion => "DataTransferEditorDiagramTabRegion";

        /// <summary>
        /// Represents the region where the view element diagram is displayed. 
        /// </summary>
        public static string ViewElementEditorDiagramTabRegion => "ViewElementEditorDiagramTabRegion";

        /// <summary>
        /// Represents the region where the list of model tags are displayed.
        /// </summary>
        public static string ModelEditorTagListTabRegion => "ModelEditorTagListTabRegion";

        /// <summary>
        /// Represents the region where the list of entity events are displayed.
        /// </summary>
        public static string EntityEditorEventListTabRegion => "EntityEditorEventListTabRegion";

        /// <summary>
        /// Represents the region where all entity data details are displayed.
        /// </summary>
        public static string EntityEditorDataTabRegion => "EntityEditorDataTabRegion";

        /// <summary>
        /// Represents the region where the list of entity enumerations are displayed.
        /// </summary>
        public static string EntityEditorEnumerationListTabRegion => "EntityEditorEnumerationListTabRegion";

        /// <summary>
        /// Represents the region where the view element editor options are displayed.
        /// </summary>
        public static string ViewElementEditorOptionsTabRegion => "ViewElementEditorOptionsTabRegion";

        /// <summary>
        /// Represents the region where the list of displayed fields are displayed.
        /// </summary>
        public static string ViewElementEditorDisplayFieldListTabRegion => "ViewElementEditorDisplayFieldListTabRegion";

        /// <summary>
        /// Represents the region where test summary information appears.
        /// </summary>
        public static string UnitTestSummaryTabRegion => "UnitTestSummaryTabRegion";

        /// <summary>
        /// Represents the region where a window is bound to a view.
        /// </summary>
        public static string ViewBoundModalWindow => "ViewBoundModalWindow";

        /// <summary>
        /// Represents the region where test advanced options appear.
        /// </summary>
        public static string UnitTestAdvancedTabRegion => "UnitTestAdvancedTabRegion";

        /// <summary>
        /// Represents the region where exception errors are displayed.
        /// </summary>
        public static string ExceptionErrorsTabRegion => "ExceptionErrorsTabRegion";

        /// <summary>
        /// Represents the region where the query service editor's query details are displayed.
        /// </summary>
        public static string QueryServiceEditorQueryTabRegion => "QueryServiceEditorQueryTabRegion";

        /// <summary>
        /// Represents the region where external reference editor reference details are displayed.
        /// </summary>
        public static string ExternalReferenceEditorReferenceTabRegion => "ExternalReferenceEditorReferenceTabRegion";

        /// <summary>
        /// Represents the region where service reference editor reference details are displayed.
        /// </summary>
        public static string ServiceReferenceEditorReferenceTabRegion => "ServiceReferenceEditorReferenceTabRegion";

        /// <summary>
        /// Represents the region where service reference editor data details are displayed.
        /// </summary>
        public static string ServiceReferenceEditorDataTransferTabRegion => "ServiceReferenceEditorDataTransferTabRegion";

        /// <summary>
        /// Represents the region where service parameter editor parameter details are displayed.
        /// </summary>
        public static string ServiceParameterRegion => "ServiceParameterRegion";

        /// <summary>
        /// Represents the region where external reference editor data details are displayed.
        /// </summary>
        public static string ExternalReferenceEditorDataTransferTabRegion => "ExternalReferenceEditorDataTransferTabRegion";

        /// <summary>
        /// Represents the region where security list details are displayed.
        /// </summary>
        public static string SecurityListEditorTabRegion => "SecurityListEditorTabRegion";

        /// <summary>
        /// Represents the region containing the list of security membership relationships.
        /// </summary>
        public static string SecurityListRegion => "SecurityListRegion";
    }
}
