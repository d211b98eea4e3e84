/*
 * Supplies the keyword and punctuation terms of the external-process grammar on top of the
 * terminals inherited from TerminalBase. Initialize creates one KeyTerm per text through ToTerm.
 * ExternalProcessGrammar combines these terms into rules and passes the Text of several of them to
 * MarkReservedWords.
 */
using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Grammar
{
    public class ExternalProcessTerminal : TerminalBase
    {
        public KeyTerm CloseAngleTerm { get; set; }
        public KeyTerm CommaTerm { get; set; }

        public KeyTerm EndExternalProcessTerm { get; set; }
        public KeyTerm EndExternalProcessInputsTerm { get; set; }
        public KeyTerm EndExternalProcessOutputsTerm { get; set; }
        public KeyTerm EqualTerm { get; set; }
        public KeyTerm ExternalProcessTerm { get; set; }
        public KeyTerm ExternalProcessInputsTerm { get; set; }
        public KeyTerm ExternalProcessOutputsTerm { get; set; }
        public KeyTerm InputsTerm { get; set; }

        public KeyTerm ListTerm { get; set; }
        public KeyTerm OpenAngleTerm { get; set; }
        public KeyTerm OutputsTerm { get; set; }
        public KeyTerm VarTem { get; set; }

        public KeyTerm UsesTerm { get; set; }
        public KeyTerm MapsToTerm { get; set; }

        public override void Initialize()
        {
            // Identifier and StringLiteral, which the rules use, are not created here and come
            // from the base class.
            base.Initialize();
            
            // Each text below becomes the exact keyword or symbol the source must contain; < and >
            // appear only around the single type argument of List.
            CloseAngleTerm = ToTerm(">");
            CommaTerm = ToTerm(",");
            EndExternalProcessTerm = ToTerm("EndExternalProcess");
            EndExternalProcessInputsTerm = ToTerm("EndExternalProcessInputs");
            EndExternalProcessOutputsTerm = ToTerm("EndExternalProcessOutputs");
            EqualTerm = ToTerm("=");
            ExternalProcessTerm = ToTerm("ExternalProcess");
            ExternalProcessInputsTerm = ToTerm("ExternalProcessInputs");
            ExternalProcessOutputsTerm = ToTerm("ExternalProcessOutputs");
            InputsTerm = ToTerm("Inputs");
            ListTerm = ToTerm("List");
            OpenAngleTerm = ToTerm("<");
            OutputsTerm = ToTerm("Outputs");
            VarTem = ToTerm("var");
            UsesTerm = ToTerm("Uses");
            MapsToTerm = ToTerm("MapsTo");
        }
    }
}
