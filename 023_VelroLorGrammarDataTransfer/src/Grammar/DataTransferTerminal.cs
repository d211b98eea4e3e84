using System.Globalization;
using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;

using IdOptions = Irony.Parsing.IdOptions;

namespace VelroLor.Grammar.DataTransfer.Grammar
{
    /// <summary>
    /// Represents the terminals for the <see cref="DataTransferGrammar{TNonTerminal,TTerminal}"/>.
    /// </summary>
    public class DataTransferTerminal : TerminalBase
    {
        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the At operator.
        /// </summary>
        public KeyTerm At
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Base Process Map operator.
        /// </summary>
        public KeyTerm BaseProcessMap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Close Angle bracket.
        /// </summary>
        public KeyTerm CloseAngle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Colon.
        /// </summary>
        public KeyTerm Colon
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Data Transfer keyword.
        /// </summary>
        public KeyTerm DataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Derived Process Map operator.
        /// </summary>
        public KeyTerm DerivedProcessMap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the End External Reference Data Transfer keyword.
        /// </summary>
        public KeyTerm EndExternalReferenceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the end REST data transfer service keyword.
        /// </summary>
        public KeyTerm EndRestServiceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the end SOAP data transfer service keyword.
        /// </summary>
        public KeyTerm EndSoapServiceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the end GRPC data transfer service keyword.
        /// </summary>
        public KeyTerm EndGrpcServiceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the assignment operator.
        /// </summary>
        public KeyTerm Equal
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Entity keyword.
        /// </summary>
        public KeyTerm Entity
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the External Reference Data Transfer keyword.
        /// </summary>
        public KeyTerm ExternalReferenceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the From keyword.
        /// </summary>
        public KeyTerm From
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the List keyword.
        /// </summary>
        public KeyTerm List
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Maps To operator.
        /// </summary>
        public KeyTerm MapsTo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Open Angle bracket.
        /// </summary>
        public KeyTerm OpenAngle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Process Map operator.
        /// </summary>
        public KeyTerm ProcessMap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Rest Data Transfer Service keyword.
        /// </summary>
        public KeyTerm RestServiceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Root Process operator.
        /// </summary>
        public KeyTerm RootProcess
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Soap Data Transfer Service keyword.
        /// </summary>
        public KeyTerm SoapServiceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the GRPC Data Transfer Service keyword.
        /// </summary>
        public KeyTerm GrpcServiceDataTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the To keyword.
        /// </summary>
        public KeyTerm To
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the Uses keyword.
        /// </summary>
        public KeyTerm Uses
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="KeyTerm"/> for the View keyword.
        /// </summary>
        public KeyTerm View
        {
            get;
            set;
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            // The base is initialized first because it sets up shared terminals such as
            // Identifier, Number and StringLiteral, which the grammar rules use together with the
            // keywords below.
            base.Initialize();
            // ToTerm returns one KeyTerm per distinct text, and keyword matching follows the
            // grammar's case-sensitivity setting, so a source text has to match these spellings
            // exactly.
            At = ToTerm("At");
            BaseProcessMap = ToTerm("BaseProcessMap");
            // "<" and ">" only delimit the element type of List<QualifiedName>; the grammar has no
            // comparison operators that could be confused with them.
            CloseAngle = ToTerm(">");
            Colon = ToTerm(":");
            DataTransfer = ToTerm("DataTransfer");
            DerivedProcessMap = ToTerm("DerivedProcessMap");
            EndExternalReferenceDataTransfer = ToTerm("EndExternalReferenceDataTransfer");
            EndRestServiceDataTransfer = ToTerm("EndRestServiceDataTransfer");
            EndSoapServiceDataTransfer = ToTerm("EndSoapServiceDataTransfer");
            EndGrpcServiceDataTransfer = ToTerm("EndGrpcServiceDataTransfer");
            // Entity, View and DataTransfer are created here but not used by any rule of
            // DataTransferGrammar, so they are tokens only when another grammar refers to them.
            Entity = ToTerm("Entity");
            Equal = ToTerm("=");
            ExternalReferenceDataTransfer = ToTerm("ExternalReferenceDataTransfer");
            From = ToTerm("From");
            List = ToTerm("List");
            MapsTo = ToTerm("MapsTo");
            OpenAngle = ToTerm("<");
            ProcessMap = ToTerm("ProcessMap");
            RestServiceDataTransfer = ToTerm("RestServiceDataTransfer");
            RootProcess = ToTerm("RootProcess");
            SoapServiceDataTransfer = ToTerm("SoapServiceDataTransfer");
            GrpcServiceDataTransfer = ToTerm("GrpcServiceDataTransfer");
            To = ToTerm("To");
            Uses = ToTerm("Uses");
            View = ToTerm("View");
        }

        /// <inheritdoc />
        public override IdentifierTerminal CreateCSharpIdentifier(string name)
        {
            // The C# identifier rules are repeated here so that a verbatim "@name" is read as an
            // identifier even when it spells a keyword, for example "@From". Escape sequences are
            // allowed as the first character.
            var terminal = new IdentifierTerminal(name, IdOptions.CanStartWithEscape);
            terminal.AddPrefix("@", IdOptions.IsNotKeyword);
            // DashPunctuation is added to the characters allowed at the start, so an identifier
            // may begin with a dash; CurrencySymbol is also allowed at the start.
            terminal.StartCharCategories.AddRange(new[]
            {
                UnicodeCategory.UppercaseLetter,
                UnicodeCategory.LowercaseLetter,
                UnicodeCategory.TitlecaseLetter,
                UnicodeCategory.ModifierLetter,
                UnicodeCategory.OtherLetter,
                UnicodeCategory.LetterNumber,
                UnicodeCategory.CurrencySymbol,
                UnicodeCategory.DashPunctuation
            });

            // Every character allowed at the start may also appear later; digits, connectors such
            // as "_", combining marks and format characters may only follow the first character.
            terminal.CharCategories.AddRange(terminal.StartCharCategories);
            terminal.CharCategories.AddRange(new[]
            {
                UnicodeCategory.DecimalDigitNumber,
                UnicodeCategory.ConnectorPunctuation,
                UnicodeCategory.SpacingCombiningMark,
                UnicodeCategory.NonSpacingMark,
                UnicodeCategory.Format
            });

            // Format characters are accepted while scanning but removed from the token text, so
            // two identifiers that differ only in invisible format characters end up with the same
            // name.
            terminal.CharsToRemoveCategories.Add(UnicodeCategory.Format);
            return terminal;
        }
    }
}
