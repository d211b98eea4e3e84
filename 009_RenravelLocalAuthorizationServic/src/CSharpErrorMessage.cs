/*
 * Carries one compiler diagnostic across the service boundary as a data contract. Each public
 * property is a plain get/set wrapper over its private field and is marked [DataMember], so all
 * six values travel with the message. A list of these makes up the error part of a build result.
 */
namespace Renravel.LocalAuthorizationService.Api
{
    #region Using Directives

    using System;
    using System.Runtime.Serialization;


    #endregion

    [Serializable]
    [DataContract]
    public class CSharpErrorMessage
    {
        #region Fields

        private string library;

        private string componentDisplay;

        private string subCategory;

        /// <summary>
        /// Line and column are plain ints with no range check, so an unset position arrives as 0.
        /// </summary>
        private int columnNumber;

        private int lineNumber;

        private string errorMessage;

        #endregion

        #region Properties

        [DataMember]
        public string Library
        {
            get { return library; }
            set { library = value; }
        }

        [DataMember]
        public string ComponentDisplay
        {
            get { return componentDisplay; }
            set { componentDisplay = value; }
        }

        [DataMember]
        public string SubCategory
        {
            get { return subCategory; }
            set { subCategory = value; }
        }

        [DataMember]
        public int ColumnNumber
        {
            get { return columnNumber; }
            set { columnNumber = value; }
        }

        [DataMember]
        public int LineNumber
        {
            get { return lineNumber; }
            set { lineNumber = value; }
        }

        [DataMember]
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        #endregion
    }
}
