/*
 * Turns an app-setting retrieval into a C# call expression on Settings.Instance. Which getter is
 * called depends on the method name, and the argument is the node's text. The result has no
 * semicolon or line break, so it can be embedded inside a larger statement.
 */
using System;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class RetrieveAppSettingMethodCallNode : VelroLor.Grammar.View.Node.RetrieveAppSettingMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // The literal is the default argument, and a present qualified name overrides it.
            // Either way the text is inserted verbatim, with no quoting added.
            var value = this.Literal;
            if (this.QualifiedNameNode != null)
            {

                value = this.QualifiedNameNode.FullyQualifiedName;
            }

            var stringWriter = new System.IO.StringWriter();
            // Matching is exact and case-sensitive. For example, RetrieveInteger with argument
            // "Port" yields Settings.Instance.GetSettingInteger( "Port" ).
            switch (this.RetrieveAppSettingMethod)
            {
                case "RetrieveText":
                    stringWriter.Write("Settings.Instance.GetSettingString( {0} )", value);
                    break;
                case "RetrieveInteger":
                    stringWriter.Write("Settings.Instance.GetSettingInteger( {0} )", value);
                    break;
                case "RetrieveDecimal":
                    stringWriter.Write("Settings.Instance.GetSettingDecimal( {0} )", value);
                    break;
                case "RetrieveDate":
                    stringWriter.Write("Settings.Instance.GetSettingDateTime( {0} )", value);
                    break;
                case "RetrieveYesNoQuestion":
                    stringWriter.Write("Settings.Instance.GetSettingYesNoQuestion( {0} )", value);
                    break;
                default:
                    // Any method name outside the five handled cases stops generation with an
                    // exception rather than emitting a call.
                    throw new Exception(string.Format("Unknown retrieve app setting method: {0}", this.RetrieveAppSettingMethod));
            }
            return stringWriter.ToString();
        }
    }
}
