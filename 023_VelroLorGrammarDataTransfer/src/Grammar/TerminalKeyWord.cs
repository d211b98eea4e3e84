/*
 * Holds the literal keywords and symbols of the data-transfer grammar as string constants,
 * extending the shared keyword base type.
 */
using VelroLor.Grammar.Common.Grammar;

namespace VelroLor.Grammar.DataTransfer.Grammar
{
    public class TerminalKeyWord : TerminalKeyWordBase
    {
        #region Public Constructors

        /// <summary>
        /// Has no body; the constants are reached through the type name, so an instance adds
        /// nothing.
        /// </summary>
        public TerminalKeyWord()
        {
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Word keywords hold text equal to their own names, while the symbol keywords CloseAngle,
        /// Colon, Equals and OpenAngle each hold a single character.
        /// </summary>
        public const string At = "At";
        public const string BaseProcessMap = "BaseProcessMap";
        public const string CloseAngle = ">";
        public const string Colon = ":";
        public const string DataTransfer = "DataTransfer";
        public const string DerivedProcessMap = "DerivedProcessMap";
        /// <summary>
        /// The End keywords match the opening keywords below, one for each block kind:
        /// ExternalReference, Rest, Soap and Grpc.
        /// </summary>
        public const string EndExternalReferenceDataTransfer = "EndExternalReferenceDataTransfer";
        public const string EndRestServiceDataTransfer = "EndRestServiceDataTransfer";
        public const string EndSoapServiceDataTransfer = "EndSoapServiceDataTransfer";
        public const string EndGrpcServiceDataTransfer = "EndGrpcServiceDataTransfer";
        public const string Entity = "Entity";
        /// <summary>
        /// A constant named Equals hides the inherited Equals methods for lookups through
        /// TerminalKeyWord, so TerminalKeyWord.Equals means this string.
        /// </summary>
        public const string Equals = "=";
        public const string ExternalReferenceDataTransfer = "ExternalReferenceDataTransfer";
        public const string From = "From";
        public const string List = "List";
        public const string MapsTo = "MapsTo";
        public const string OpenAngle = "<";
        public const string ProcessMap = "ProcessMap";
        public const string RestServiceDataTransfer = "RestServiceDataTransfer";
        public const string RootProcess = "RootProcess";
        public const string SoapServiceDataTransfer = "SoapServiceDataTransfer";
        public const string GrpcServiceDataTransfer = "GrpcServiceDataTransfer";
        public const string To = "To";
        public const string Uses = "Uses";
        public const string View = "View";

        #endregion
    }
}
