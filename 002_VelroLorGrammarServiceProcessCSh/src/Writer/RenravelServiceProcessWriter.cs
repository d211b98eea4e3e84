/*
 * Generates the C# source text of a service process class and writes it line by line into a
 * StringWriter. The generated code includes the using directives, the class header, typed Inputs
 * and Outputs properties, a constructor and the nested Inputs and Outputs classes. Each protected
 * static helper writes one section and none calls another, so the caller decides their order and
 * nesting. Every line is indented by the SourceCodeContext's current indentation.
 * WriteClassProperties moves that indentation on the passed context but restores it, while the
 * other helpers that indent do so on a copy from CreateCopy. WriteClassDeclaration leaves the
 * class brace open, and no helper here writes the matching brace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    /// <summary>
    /// Stateless set of section writers; all input arrives through parameters, and output goes only
    /// to the supplied StringWriter.
    /// </summary>
    public class RenravelServiceProcessWriter
    {
        /// <summary>
        /// Writes a fixed block of framework and VelroLor.Core namespaces, followed by four
        /// namespaces built from the project name, with blank lines between the groups.
        /// </summary>
        protected static void WriteUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
        {
            // "".PadLeft(n) yields n spaces, so every generated line starts at the context's
            // current indentation amount; this prefix pattern is repeated for every line in the
            // file.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.IO;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Model;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Process;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            stringWriter.WriteLine();
            // The project name is substituted into each namespace. For example, ProjectName
            // "Billing" gives "using Billing.CustomException;" and likewise for Model, Process and
            // Utility.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Process;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Turns each uses statement in the process body into a C# alias directive, in the order
        /// the nodes are listed.
        /// </summary>
        protected static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase )
        {
            foreach ( var usesStatementNode in serviceProcessDeclarationNodeBase.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes )
            {
                // The alias is the qualified name node's Name, and its target is the name resolved
                // for the statement's UsesStatementType. A node named "Rate" whose resolved name
                // is "Billing.Model.Rate" gives "using Rate = Billing.Model.Rate;".
                stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0} = {1};", usesStatementNode.QualifiedNameNode.Name,
                                        usesStatementNode.QualifiedNameNode.GetTypeSpecificQualifiedName( usesStatementNode.UsesStatementType ) );
            }
            // The trailing blank line is written even when there are no uses statements, so the
            // section always takes at least one line.
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes an XML doc summary and the opening line of the generated class, which derives
        /// from the project's service process base class.
        /// </summary>
        protected static void WriteClassDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // With ProjectName "Billing" and ProcessSpecificName "GetInvoice", this writes "public
            // class GetInvoice : BillingServiceProcess {". The doubled brace becomes a single one
            // because the line is formatted, and the body is left open for later sections.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1}ServiceProcess {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName,
                                    sourceCodeContext.Project.ProjectName );
        }

        /// <summary>
        /// Writes Inputs and Outputs properties that hide the base members with the
        /// process-specific types, then an IsServiceEvent auto-property.
        /// </summary>
        protected static void WriteClassProperties( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Service process inputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated "new" modifier hides the inherited Inputs property so that callers of
            // the generated class get the typed {Name}Inputs instead of the base type.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}Inputs Inputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            // Indentation is raised on the passed context itself and lowered again two lines
            // later, so the caller's indentation is unchanged when the method returns.
            sourceCodeContext.IncreaseTab();
            // The generated getter uses an explicit cast of base.Inputs. This succeeds for null or
            // a {Name}Inputs instance and throws InvalidCastException at run time for any other
            // type.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0}Inputs )base.Inputs; }}", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            // No format arguments are passed here, so the single braces are written literally,
            // unlike the formatted lines that need doubled braces.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set { base.Inputs = value; }" );
            sourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Service process outputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new {0}Outputs Outputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0}Outputs )base.Outputs; }}", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set { base.Outputs = value; }" );
            sourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Determines if the service will be called as an event" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Because a format argument is supplied, the string is run through formatting, and "{{
            // get; set; }}" is emitted as "{ get; set; }".
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public bool IsServiceEvent {{ get; set; }}", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes a parameterless constructor for the generated class that sets its Name and
        /// creates fresh typed Inputs and Outputs objects.
        /// </summary>
        protected static void WriteProcessConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase )
        {
            // Indentation for the constructor body is changed on the context returned by
            // CreateCopy rather than on the one passed in.
            SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            newSourceCodeContext.IncreaseTab();
            // The process name is written as a C# string literal. ProcessSpecificName "GetInvoice"
            // gives Name = "GetInvoice";.
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Name = \"{0}\";", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            // Assigning the typed Inputs and Outputs instances here means the casting getters
            // written by WriteClassProperties return these objects on a newly built process.
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Inputs = new {0}Inputs();", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Outputs = new {0}Outputs();", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the nested {Name}Inputs class, which derives from ServiceProcessInputs, from the
        /// given variable list. It adds an IsServiceEvent property only when the flag is set, and a
        /// constructor only when some inputs need to be created up front.
        /// </summary>
        protected static void WriteInputsClass( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase, List<VariableDeclarationNode> serviceProcessInputs, bool writeIsServiceEventProperty = false )
        {
            SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Service process inputs" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public class {0}Inputs : ServiceProcessInputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            newSourceCodeContext.IncreaseTab();
            // The flag defaults to false, and in that case the generated Inputs class has no
            // IsServiceEvent member of its own.
            if ( writeIsServiceEventProperty )
            {
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public bool IsServiceEvent { get; set; }" );
                stringWriter.WriteLine();
            }
            foreach ( VariableDeclarationNode variableDeclarationNode in serviceProcessInputs )
            {
                // Builds the auto-property from the raw declared type and name. For type
                // "Currency" and name "Amount", this gives "public Currency Amount { get; set; }"
                // before replacements.
                string property = $"public {variableDeclarationNode.VariableType} {variableDeclarationNode.VariableName} {{ get; set; }}";
                // Keyword replacement runs over the whole declaration line, not only the type, and
                // the replaced text is what gets written.
                property = SyntaxReplacer.PerformKeywordReplacements( property );
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + property );
            }
            // Picks inputs whose raw declared type is one of five fixed spellings. The match is
            // exact and case-sensitive on the text before keyword replacement.
            var writerVariableDeclarationNodes = serviceProcessInputs.Where( variableDeclarationNode =>
            {
                return variableDeclarationNode.VariableType == "Currency" ||
                       variableDeclarationNode.VariableType == "Currency?" ||
                       variableDeclarationNode.VariableType == "Date?" ||
                       variableDeclarationNode.VariableType == "Decimal?" ||
                       variableDeclarationNode.VariableType == "Integer?";
            } ).ToList();
            // The Inputs constructor is written only if at least one input matched. With no
            // matches, the generated class relies on the implicit default constructor.
            if ( writerVariableDeclarationNodes.Any() )
            {
                stringWriter.WriteLine();
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public {0}Inputs() {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
                newSourceCodeContext.IncreaseTab();
                foreach ( VariableDeclarationNode variableDeclarationNode in writerVariableDeclarationNodes )
                {
                    // Each matched input is set to a new instance of its keyword-replaced type, so
                    // the constructed type matches the one used in the property declaration above.
                    stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} = new {1}();", variableDeclarationNode.VariableName,
                                            SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
                }
                newSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                stringWriter.WriteLine();
            }
            // Indentation returns to the caller's level before the class's closing brace is
            // written, followed by a blank line.
            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the nested {Name}Outputs class, which derives from ServiceProcessOutputs. It
        /// contains one property per output declaration, optional JSON converter attributes, a
        /// constructor and a ToString override that lists the values in XML-like text.
        /// </summary>
        protected static void WriteOutputsClass( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase, ServiceProcessOutputsNode serviceProcessOutputsNode, bool writeJsonConverterAttributes = false )
        {
            SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Service process outputs" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public class {0}Outputs : ServiceProcessOutputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            newSourceCodeContext.IncreaseTab();
            foreach ( VariableDeclarationNode variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                string variableType;
                string mappedVariableType;
                // For list outputs, the element type and its mapped type are used in place of the
                // variable's own type. These two values only decide which converter attribute, if
                // any, is written.
                if ( variableDeclarationNode.ListDeclarationNode == null )
                {
                    variableType = variableDeclarationNode.VariableType;
                    mappedVariableType = variableDeclarationNode.MapToVariableType;
                }
                else
                {
                    variableType = variableDeclarationNode.ListType;
                    mappedVariableType = variableDeclarationNode.MapToListType;
                }
                // Converter attributes are written only when the caller asks for them, and at most
                // one applies to each property, because the two type tests cannot both be true.
                if ( writeJsonConverterAttributes )
                {
                    // If the type is "Currency" but it maps to, for example, "decimal", the
                    // property gets the CurrencyJsonConverter attribute. If it maps to "Currency"
                    // or "Currency?", no attribute is written.
                    if ( variableType == "Currency" && mappedVariableType != "Currency" && mappedVariableType != "Currency?" )
                    {
                        stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "[JsonConverter( typeof( CurrencyJsonConverter ) )]" );
                    }
                    if ( variableType == "Currency?" && mappedVariableType != "Currency" && mappedVariableType != "Currency?" )
                    {
                        stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "[JsonConverter( typeof( NullableCurrencyJsonConverter ) )]" );
                    }
                }
                // The property always uses VariableType, including for list outputs, so the list
                // or element choice above does not change the declared type.
                string property = $"public {variableDeclarationNode.VariableType} {variableDeclarationNode.VariableName} {{ get; set; }}";
                property = SyntaxReplacer.PerformKeywordReplacements( property );
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + property );
            }
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public {0}Outputs() {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName );
            newSourceCodeContext.IncreaseTab();
            // The Outputs constructor is always written, unlike the Inputs one, because it must at
            // least set Validations. It also creates instances for outputs whose raw type is one
            // of the same five spellings used for inputs.
            foreach ( VariableDeclarationNode variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Where( variableDeclarationNode =>
          {
              return variableDeclarationNode.VariableType == "Currency" ||
                     variableDeclarationNode.VariableType == "Currency?" ||
                     variableDeclarationNode.VariableType == "Date?" ||
                     variableDeclarationNode.VariableType == "Decimal?" ||
                     variableDeclarationNode.VariableType == "Integer?";
          } ) )
            {
                stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} = new {1}();", variableDeclarationNode.VariableName, SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
            }
            // The generated constructor sets Validations to an empty list, so it is never null on
            // a newly built outputs object.
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Validations = new List<ValidationResult>();" );
            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// ToString override" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // This line has no format arguments, so its single brace is written as is.
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public override string ToString() {" );
            newSourceCodeContext.IncreaseTab();
            // The generated ToString collects lines into a local StringWriter, wrapped in an
            // Outputs element, and returns the combined text.
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var xmlStringWriter = new StringWriter();" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<Outputs>\" );" );
            foreach ( VariableDeclarationNode variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                // List outputs get a null check, an element named after the variable, and one line
                // per item. Scalar outputs get a single line each.
                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    // The generated null check means a null list adds nothing to the text, not
                    // even its wrapping element.
                    stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null ) {{", variableDeclarationNode.VariableName );
                    newSourceCodeContext.IncreaseTab();
                    stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>\" );", variableDeclarationNode.VariableName );
                    stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var item in {0} ) {{", variableDeclarationNode.VariableName );
                    newSourceCodeContext.IncreaseTab();
                    // The list's element type decides whether each item is tagged. The tag is the
                    // element type name itself, not the variable name.
                    switch ( variableDeclarationNode.ListType )
                    {
                        case "string":
                        case "NullableInteger":
                        case "NullableDecimal":
                        case "NullableDate":
                        case "NullableCurrency":
                        case "int":
                        case "DateTime":
                        case "Decimal":
                        case "Currency":
                            // For a list "Codes" of ListType "string", this writes
                            // xmlStringWriter.WriteLine( "<string>{0}</string>", item);, so every
                            // item appears as <string>value</string>.
                            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", item);", variableDeclarationNode.ListType );
                            break;
                        default:
                            // Called without arguments, this line keeps "{0}" literally. The
                            // generated code therefore writes each item's own string form with no
                            // tag around it.
                            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"{0}\", item );" );
                            break;

                    }
                    newSourceCodeContext.DecreaseTab();
                    stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                    stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"</{0}>\" );", variableDeclarationNode.VariableName );
                    newSourceCodeContext.DecreaseTab();
                    stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

                }
                else
                {
                    // Scalars follow the same type list as list items, but the element is named
                    // after the variable, not the type.
                    switch ( variableDeclarationNode.VariableType )
                    {
                        case "string":
                        case "NullableInteger":
                        case "NullableDecimal":
                        case "NullableDate":
                        case "NullableCurrency":
                        case "int":
                        case "DateTime":
                        case "Decimal":
                        case "Currency":
                            // For scalar "Amount" of type "Currency", this writes
                            // xmlStringWriter.WriteLine( "<Amount>{0}</Amount>", Amount );, with
                            // doubled braces collapsing to the generated placeholder.
                            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", {0} );", variableDeclarationNode.VariableName );
                            break;
                        default:
                            // Untagged types are written through a bare "{0}" placeholder, so
                            // their text comes only from their own string conversion.
                            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"{{0}}\", {0} );", variableDeclarationNode.VariableName );
                            break;
                    }
                }
            }
            // Closes the generated Outputs element after all outputs, and then returns the built
            // string.
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "xmlStringWriter.WriteLine( \"</Outputs>\" );" );
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return xmlStringWriter.ToString();" );
            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // The first decrease closed ToString one level in. This one returns to the caller's
            // indentation for the class's closing brace, and no blank line follows it, unlike the
            // Inputs class.
            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
    }
}
