namespace Renravel.UI.View.ProjectEditor
{
    /// <summary>This class models the status of the editability of the project.</summary>
    public class ProjectEditabilityStatus
    {
        /// <summary>Gets or sets a value indicating whether all of the project items are available for checkout.</summary>
        /// <value>
        ///   <c>true</c>if all of the project items are available for checkout; otherwise, <c>false</c>.</value>
        public bool AreAllItemsAvailableForCheckOut { get; set; }

        /// <summary>Gets or sets a value indicating whether the project is at the latest version.</summary>
        /// <value>
        ///   <c>true</c>if the project is at the latest version; otherwise, <c>false</c>.</value>
        public bool IsLatestVersion { get; set; }

        /// <summary>Gets a value indicating whether the project is editable.</summary>
        /// <value>
        ///   <c>true</c> if the project is editable; otherwise, <c>false</c>.</value>
        public bool IsProjectEditable => IsLatestVersion && AreAllItemsAvailableForCheckOut;

        /// <summary>Gets a value indicating whether the project is updatable.</summary>
        /// <value>
        ///   <c>true</c> if the project is updatable; otherwise, <c>false</c>.</value>
        public bool IsProjectUpdatable => AreAllItemsAvailableForCheckOut;

        /// <summary>Gets or sets the error message.</summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; set; }

        /// <summary>Gets or sets the error description.</summary>
        /// <value>The error description.</value>
        public string ErrorDescription { get; set; }

        /// <summary>Gets or sets the user list of users that have the project items that are checked out.</summary>
        public string UserList { get; set; }

        /// <summary>Initializes a new instance of the <see cref="ProjectEditabilityStatus" /> class.</summary>
        /// <param name="areAllItemsAvailableForCheckOut"><c>true</c> if all of the project items are available for checkout; otherwise, <c>false</c>.</param>
        /// <param name="isLatestVersion"><c>true</c> if the project is at the latest version; otherwise, <c>false</c>.</param>
        /// <param name="userList">The user list.</param>
        public ProjectEditabilityStatus(bool areAllItemsAvailableForCheckOut, bool isLatestVersion, string userList)
        {
            // ErrorMessage and ErrorDescription are not set here;
            // ProjectEditabilityStatusAssistant fills them in after construction.
            AreAllItemsAvailableForCheckOut = areAllItemsAvailableForCheckOut;
            IsLatestVersion = isLatestVersion;
            UserList = userList;
        }
    }
}
