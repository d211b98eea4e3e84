/*
 * Generates the C# source for one view process class and writes it to a file. OutputProcessClass
 * derives the target path from the output root and the process's qualified name. GenerateSource
 * then assembles the whole text in a StringWriter by calling the writer methods in a fixed order,
 * and that order is the order of members in the generated file. Indentation is carried by
 * SourceCodeContext objects: most writers call CreateCopy and raise and lower the tab level on
 * that object around each block. Several branches read static flags on ViewProcessDeclarationNode,
 * and methods emitted under one flag call methods emitted under another, so those conditions must
 * stay in step.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    /// <summary>
    /// Static helper class with no fields; every member takes the contexts and syntax nodes it
    /// needs as arguments.
    /// </summary>
    internal class ViewProcessWriter
    {
        #region Public Methods 

        /// <summary>
        /// Public entry point. The source is built completely in memory before FileWriter.Write is
        /// called, so a failure anywhere in generation throws before the file is written. The three
        /// nodes pass unchanged to GenerateSource, and sourceCodeContext supplies the process name,
        /// project, output root and starting indentation.
        /// </summary>
        public static void OutputProcessClass(SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode)
        {
            var fullyQualifiedPathOfFileToWrite = PopulateOutputFilePath(sourceCodeContext, viewProcessDeclarationNode);
            var stringToOutput                  = GenerateSource(sourceCodeContext, viewProcessDeclarationNode, processInputsNode, processOutputsNode);

            FileWriter.Write(fullyQualifiedPathOfFileToWrite, stringToOutput);
        }

        #endregion
        #region Protected Methods 

        /// <summary>
        /// Writes the fixed using directives the generated class needs, then one using per model
        /// namespace supplied by the project, then the project-specific ones. None of these lines
        /// is padded, so they start at column zero. The IncreaseTab/DecreaseTab pairs around the
        /// conditional usings have no effect on what is written here.
        /// </summary>
        protected static void WriteUsingSection(TextWriter outputFile, SourceCodeContext sourceCodeContext)
        {
            outputFile.WriteLine("using System;");
            outputFile.WriteLine("using System.IO;");
            outputFile.WriteLine("using System.Linq;");
            outputFile.WriteLine("using System.Text;");
            outputFile.WriteLine("using System.Transactions;");
            outputFile.WriteLine("using System.Collections.Generic;");
            outputFile.WriteLine("using System.Xml.Serialization;");
            outputFile.WriteLine();
            outputFile.WriteLine("using Configuration;");
            outputFile.WriteLine();
            outputFile.WriteLine("using VelroLor.Core.Configuration;");
            outputFile.WriteLine("using VelroLor.Core.Common.Model;");
            outputFile.WriteLine("using VelroLor.Core.CustomException;");
            outputFile.WriteLine("using VelroLor.Core.Event;");
            outputFile.WriteLine("using VelroLor.Core.Model;");
            outputFile.WriteLine("using VelroLor.Core.Repository;");
            outputFile.WriteLine("using VelroLor.Core.Process;");
            outputFile.WriteLine("using VelroLor.Core.Utility;");
            outputFile.WriteLine("using VelroLor.Core.View.Element.Model;");
            outputFile.WriteLine("using VelroLor.Data;");
            outputFile.WriteLine();
            // The generated file chooses its JSON attribute namespace at compile time:
            // Newtonsoft.Json on NET472 and System.Text.Json.Serialization on NET5_0. The
            // JsonIgnore attribute written by WriteOutputsClass resolves through whichever of
            // these the build selects.
            outputFile.WriteLine("#if NET472");
            sourceCodeContext.IncreaseTab();
              outputFile.WriteLine("using Newtonsoft.Json;");
            sourceCodeContext.DecreaseTab();
            outputFile.WriteLine("#elif NET5_0");
            sourceCodeContext.IncreaseTab();
              outputFile.WriteLine("using System.Text.Json.Serialization;");
            sourceCodeContext.DecreaseTab();
            outputFile.WriteLine("#endif");
            outputFile.WriteLine();

            // Records the namespaces already covered, so each namespace yields at most one using
            // line. The list starts with one core namespace, so qualified names living there never
            // add a using of their own.
            var alreadyUsingList = new List<string>{ "VelroLor.Core.Common"};

            // The duplicate check is on Namespace, but the directive written uses
            // ModelSpecificNamespace. Example: two provided names that both have Namespace
            // "Billing" produce one using line, built from the first name's
            // ModelSpecificNamespace. The second name is skipped.
            foreach (var qualifiedName in sourceCodeContext.Project.RenravelProvidedQualifiedNames)
            {
                if (!alreadyUsingList.Contains(qualifiedName.Namespace))
                {
                    outputFile.WriteLine("using {0};", qualifiedName.ModelSpecificNamespace);
                    alreadyUsingList.Add(qualifiedName.Namespace);
                }
            }
            
            outputFile.WriteLine();
            outputFile.WriteLine("using {0}.CustomException;", sourceCodeContext.Project.ProjectName);

            // The project's own Model namespace is written only when no provided qualified name
            // had the project name as its Namespace. Example: with project "Shop" and a provided
            // name whose Namespace is "Shop", the loop above already wrote that name's
            // model-specific using, and "using Shop.Model;" is left out.
            if (!alreadyUsingList.Contains(sourceCodeContext.Project.ProjectName))
            {
                outputFile.WriteLine("using {0}.Model;", sourceCodeContext.Project.ProjectName);
            }

            outputFile.WriteLine("using {0}.UiModel;", sourceCodeContext.Project.ProjectName);
            outputFile.WriteLine("using {0}.Process;", sourceCodeContext.Project.ProjectName);
            outputFile.WriteLine("using {0}.Utility;", sourceCodeContext.Project.ProjectName);
            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes using aliases inside the namespace block, at the context's current indentation.
        /// GenerateSource calls this after raising the tab one level. Each alias maps the
        /// statement's short Name to the type-specific qualified name, which is chosen by the
        /// statement's UsesStatementType.
        /// </summary>
        protected static void WriteInternalUsingSection(SourceCodeContext sourceCodeContext, TextWriter cSharpOutput, IEnumerable<UsesStatementNode> usesStatementNodes)
        {
            var localNames = new List<string>();

            // Populate as aliases.
            foreach (var usesStatementNode in usesStatementNodes)
            {
                // Duplicates are detected by FullyQualifiedName. When two statements share a fully
                // qualified name, only the first one writes an alias.
                if (!localNames.Contains(usesStatementNode.QualifiedNameNode.FullyQualifiedName))
                {
                    cSharpOutput.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0} = {1};", usesStatementNode.QualifiedNameNode.Name, usesStatementNode.QualifiedNameNode.GetTypeSpecificQualifiedName(usesStatementNode.UsesStatementType));
                    localNames.Add(usesStatementNode.QualifiedNameNode.FullyQualifiedName);
                }
            }

            // With view security enabled, the generated file gets an alias
            // "{Project}SecurityGroup" for the project-provided SecurityGroup type. First throws
            // InvalidOperationException when no provided qualified name has the Name
            // "SecurityGroup", so that entry is required whenever this flag is set.
            if (sourceCodeContext.IdentityToken.IsViewSecurityEnabled)
            {
                var securityGroupQualifiedName = sourceCodeContext.Project.RenravelProvidedQualifiedNames.First(qualifiedName => qualifiedName.Name == "SecurityGroup").ModelSpecificQualifiedName;
                cSharpOutput.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}SecurityGroup = {1};", sourceCodeContext.Project.ProjectName, securityGroupQualifiedName);
            }

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes the strongly typed properties of the process class. Inputs and Outputs are
        /// declared with "new" to hide the base members. Each getter casts the base value to the
        /// process-specific type, and each setter stores into the base, so each pair of properties
        /// has one backing value. For process "EditCustomer" the first property line is "public new
        /// EditCustomerInputs Inputs {", and its getter casts with "( EditCustomerInputs
        /// )base.Inputs".
        /// </summary>
        protected static void WriteClassProperties(SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            #region Inputs

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// View process inputs");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // Lines written with format arguments go through String.Format, so literal braces in
            // them must be doubled. Lines written without arguments, such as the setter, keep
            // single braces. A single brace in a line with arguments throws FormatException, and a
            // doubled brace in a line without arguments is emitted as two braces.
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public new {0}Inputs Inputs {{", sourceCodeContext.ProcessName);

            uiSourceCodeContext.IncreaseTab();
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "get {{ return ( {0}Inputs )base.Inputs; }}", sourceCodeContext.ProcessName);
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "set { base.Inputs = value; }");
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();

            #endregion
            #region Outputs

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// View process outputs");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public new {0}Outputs Outputs {{", sourceCodeContext.ProcessName);

            uiSourceCodeContext.IncreaseTab();
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "get {{ return ( {0}Outputs )base.Outputs; }}", sourceCodeContext.ProcessName);
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "set { base.Outputs = value; }");
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");

            #endregion
            #region UiOutputs Conditional

            // Only entry-point processes get a UiOutputs property. Its getter builds a new
            // {Process}UiOutputs from Outputs on every read. That class exists in the file only
            // because WriteUiOutputsClass tests the same IsViewProcessEntryPoint flag.
            if (viewProcessDeclarationNode.IsViewProcessEntryPoint)
            {
                outputFile.WriteLine();
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// UI outputs");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public {0}UiOutputs UiOutputs {{", sourceCodeContext.ProcessName);

                uiSourceCodeContext.IncreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "get {{ return new {0}UiOutputs( Outputs ); }}", sourceCodeContext.ProcessName);
                uiSourceCodeContext.DecreaseTab();

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            }

            #endregion

            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes the ProcessUiParameters override. The body is generated first into a string, so
        /// the method can fall back to an empty override when no input maps to a UI parameter.
        /// </summary>
        protected static void WriteProcessUiParameters(SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();
            // The body is produced two levels deeper than the method header: one level for the
            // method body and one for the generated "if" that wraps it. Example: with the header
            // at depth 2, the if line is at depth 3 and the body lines are at depth 4.
            uiSourceCodeContext.IncreaseTab();
              uiSourceCodeContext.IncreaseTab();
                var bodyOfProcessUiParameters = WriteProcessUiParametersBody(uiSourceCodeContext, viewProcessDeclarationNode, processInputsNode);
              uiSourceCodeContext.DecreaseTab();
            uiSourceCodeContext.DecreaseTab();

            // IsNotEmpty decides which of the two forms is written. In the generated code, the
            // body lines run only when UiParameters is non-null and holds at least one entry.
            if (bodyOfProcessUiParameters.IsNotEmpty())
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Converts UI parameters to view process inputs");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "protected override void ProcessUiParameters() {");

                uiSourceCodeContext.IncreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if( Inputs.UiParameters != null && Inputs.UiParameters.Count > 0 ) {");
                  outputFile.Write(bodyOfProcessUiParameters);
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                uiSourceCodeContext.DecreaseTab();

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            }
            else
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Converts UI parameters to view process inputs");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "protected override void ProcessUiParameters() {}");
            }

            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes the InitializeInputs override, which rebuilds Inputs from a name/value
        /// collection. The generated method always creates a fresh Inputs and sets its
        /// EventRegistration. With a null collection it stops there. Otherwise each declared input
        /// is copied only when its name is present as a key, so a missing key leaves that property
        /// at the value the fresh Inputs gave it.
        /// </summary>
        protected static void WriteInitializeInputsMethod(SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessInputsNode processInputsNode)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Initialize view process inputs");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "internal override void InitializeInputs( NameValuePairInputCollection processInputCollection, EventRegistration eventRegistration ) {");

            uiSourceCodeContext.IncreaseTab();
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs = new {0}Inputs();", uiSourceCodeContext.ProcessName);
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.EventRegistration = eventRegistration;");
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection != null ) {");
              uiSourceCodeContext.IncreaseTab();
                
                // Each declared input maps to a typed extraction helper by its declared type name.
                // Both spellings of a nullable type, such as "int?" and "NullableInteger", map to
                // the same helper. Example: an input "Age" of type "int" becomes a ContainsKey(
                // "Age" ) check around "Inputs.Age = ExtractIntegerInput( processInputCollection,
                // "Age" );".
                foreach (var variableDeclarationNode in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes)
                {
                    var variableName = variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext);

                    switch (variableDeclarationNode.VariableType)
                    {
                        case "string":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractStringInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break; 
                        case "DateTime":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractDateInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break;
                        case "DateTime?":
                        case "NullableDate":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractNullableDateInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break;
                        case "Decimal":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractDecimalInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break; 
                        case "Decimal?":
                        case "NullableDecimal":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractNullableDecimalInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break; 
                        case "int":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractIntegerInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break;
                        case "int?":
                        case "NullableInteger":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractNullableIntegerInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break; 

                        case "SecuredText":
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ExtractSecuredTextInput( processInputCollection, \"{0}\" );", variableName);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break; 

                        // Any other type, including "Currency" and entity types, is copied with a
                        // direct cast of the collection entry to the declared type. Example:
                        // "Inputs.Customer = ( Customer )processInputCollection["Customer"];".
                        default:
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"{0}\" ) ) {{", variableName);
                            uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = ( {1} )processInputCollection[\"{0}\"];", variableName, variableDeclarationNode.VariableType);
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            break;
                    }
                }

              // UiParameters is copied after the declared inputs, with a cast to
              // List<UiParameter>. WriteInputsClass never declares it as a property of the
              // generated Inputs class.
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( processInputCollection.ContainsKey( \"UiParameters\" ) ) {");
              uiSourceCodeContext.IncreaseTab();
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.UiParameters = ( List<UiParameter> )processInputCollection[\"UiParameters\"];");
              uiSourceCodeContext.DecreaseTab();
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");

            // The first DecreaseTab undoes the level raised for "if ( processInputCollection !=
            // null )", and the second undoes the method-body level. This places the two closing
            // braces on the if column and the method column.
            uiSourceCodeContext.DecreaseTab();
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();
        }

        #endregion
        #region Private Methods 

        /// <summary>
        /// Builds the target path with backslash separators from the output root, an optional
        /// library folder, the fixed View\Process folders, an optional owner group folder and the
        /// owner name. Example: root "Out", library "Sales", group "Admin", owner "Customer" and
        /// process "EditCustomer" give
        /// "Out\Library\Sales\View\Process\Admin\Customer\EditCustomer.cs". With a null library and
        /// an empty group the result is "Out\Library\View\Process\Customer\EditCustomer.cs".
        /// </summary>
        private static string PopulateOutputFilePath(SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode)
        {
            var path = sourceCodeContext.OutputPath + "\\Library";
            var libraryName = viewProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName(sourceCodeContext.Build.IsImplementation);

            if (libraryName != null)
            {
                path += "\\" + libraryName;
            }

            path += "\\View" + @"\Process";

            if (viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName.IsNotEmpty())
            {
                path += @"\" + viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName;
            }

            path += @"\" + viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName + @"\" + sourceCodeContext.ProcessName + ".cs";

            return path;
        }

        /// <summary>
        /// Assembles the complete generated file. The using section and namespace line are written
        /// at column zero, the internal usings and class header one level in, and the class members
        /// two levels in. The class is then closed, and the Inputs, Outputs and UiOutputs classes
        /// follow as siblings inside the namespace before the namespace brace is closed. Reordering
        /// these calls reorders the generated members, and the tab raises and lowers on source must
        /// stay paired or later braces shift.
        /// </summary>
        private static string GenerateSource(SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode)
        {
            var outputFile = new StringWriter();
            // source is the context every writer below receives; only WriteUsingSection is given
            // the original sourceCodeContext.
            var source     = sourceCodeContext.CreateCopy();

            WriteUsingSection(outputFile, sourceCodeContext);
            WriteNamespace(outputFile, viewProcessDeclarationNode);

            source.IncreaseTab();
              WriteInternalUsingSection(source, outputFile, viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes);
              WriteClassDefinition(source, outputFile);
              source.IncreaseTab();
                WriteClassProperties(source, outputFile, viewProcessDeclarationNode);
                WriteProcessConstructor(source, outputFile, viewProcessDeclarationNode);
                WriteExecuteProcessMethod(source, outputFile);
                // The process body itself comes from the declaration node's own GenerateSource. It
                // is placed between ExecuteProcess and RegisterEventListeners, at the member
                // indentation.
                outputFile.WriteLine(viewProcessDeclarationNode.GenerateSource(source));
                WriteRegisterEventListenersMethod(source, outputFile);
                WriteProcessUiParameters(source, outputFile, viewProcessDeclarationNode, processInputsNode);
                WriteInitializeInputsMethod(source, outputFile, processInputsNode);
                WriterRetrieveInputCollectionMethod(source, outputFile, processInputsNode);
                WriteStoreOutputsMethod(source, outputFile, viewProcessDeclarationNode, processOutputsNode);
                WriteStoreEntitiesMethod(source, outputFile);
                WritePersistEntitiesMethod(source, outputFile, viewProcessDeclarationNode);
              source.DecreaseTab();

            // Closes the process class opened by WriteClassDefinition, one level in.
            outputFile.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();

            // These three classes sit in the namespace, not inside the process class. They are
            // named {Process}Inputs, {Process}Outputs and {Process}UiOutputs, which are the names
            // the members above refer to.
            WriteInputsClass(source, outputFile, processInputsNode);
            WriteOutputsClass(source, outputFile, viewProcessDeclarationNode, processOutputsNode);
            WriteUiOutputsClass(source, outputFile, viewProcessDeclarationNode, processOutputsNode);
            source.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");

            return outputFile.ToString();
        }

        /// <summary>
        /// The namespace comes from ProcessSpecificNamespace. The opening brace is closed by the
        /// last line GenerateSource writes.
        /// </summary>
        private static void WriteNamespace(TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode)
        {
            outputFile.WriteLine("namespace {0} {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificNamespace);
        }

        /// <summary>
        /// Writes the doc comment and the opening line of the process class, which derives from a
        /// base named after the project. Example: project "Shop" and process "EditCustomer" give
        /// "public class EditCustomer : ShopViewProcess {". The brace is left open for
        /// GenerateSource to close.
        /// </summary>
        private static void WriteClassDefinition(SourceCodeContext sourceCodeContext, TextWriter outputFile)
        {
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Class housing the logic for {0}", sourceCodeContext.ProcessName);
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public class {0} : {1}ViewProcess {{", sourceCodeContext.ProcessName, sourceCodeContext.Project.ProjectName);
        }

        /// <summary>
        /// Writes a parameterless constructor that names the process and seeds its typed Inputs and
        /// Outputs. Name is set to ProcessSpecificQualifiedName, not to the bare class name.
        /// </summary>
        private static void WriteProcessConstructor(SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode)
        {
            var constructorSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "/// Default parameter-less constructor");
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "public {0}() {{", constructorSourceCodeContext.ProcessName);
            constructorSourceCodeContext.IncreaseTab();
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "Name = \"{0}\";", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName);
            // Inputs and Outputs are assigned through the typed "new" properties, and base.Inputs
            // and base.Outputs are set from them. From construction on, the typed and base
            // properties therefore hold the same instances.
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "Inputs = new {0}Inputs();", constructorSourceCodeContext.ProcessName);
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "Outputs = new {0}Outputs();", constructorSourceCodeContext.ProcessName);
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "base.Outputs = Outputs;");
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "base.Inputs = Inputs;");
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "DelayedPropertyAssignments = new List<DelayedPropertyAssignment>();");
            constructorSourceCodeContext.DecreaseTab();
            outputFile.WriteLine(string.Empty.PadLeft(constructorSourceCodeContext.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes RegisterEventListeners, which hooks ProcessDelayedPropertyAssignment to an
        /// UpdateSavedEntitiesEvent. The branch is fixed at generation time by a flag read through
        /// the ViewProcessDeclarationNode type, not from the node passed to the writers.
        /// </summary>
        private static void WriteRegisterEventListenersMethod(SourceCodeContext sourceCodeContext, TextWriter outputFile)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Register event Listeners");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "protected override void RegisterEventListeners() {");

            uiSourceCodeContext.IncreaseTab();
            // A process that itself calls save-entities subscribes to its own event. Otherwise it
            // subscribes to the event of {Project}ViewProcessCaller, and because of the generated
            // null check, a process with no caller registers nothing.
            if (ViewProcessDeclarationNode.ContainsSaveEntitiesMethodCallNode)
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "UpdateSavedEntitiesEvent += ProcessDelayedPropertyAssignment;");
            }
            else
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( {0}ViewProcessCaller != null ) {{", uiSourceCodeContext.Project.ProjectName);
                uiSourceCodeContext.IncreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "{0}ViewProcessCaller.UpdateSavedEntitiesEvent += ProcessDelayedPropertyAssignment;", uiSourceCodeContext.Project.ProjectName);
                uiSourceCodeContext.DecreaseTab();
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            }
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();
        }

        /// <summary>
        /// Builds, in a separate StringWriter, the statements that copy each declared input out of
        /// Inputs.UiParameters. It returns an empty string when no input produces a statement. The
        /// context passed in is already two levels deep, so every line is indented for its place
        /// inside the "if" of ProcessUiParameters.
        /// </summary>
        private static string WriteProcessUiParametersBody(SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessInputsNode processInputsNode)
        {
            var outputFile = new StringWriter();

            foreach (var variableDeclarationNode in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes)
            {
                var variableName = variableDeclarationNode.VariableNameNode.GenerateSource(sourceCodeContext);

                // An input named CurrentUser is never taken from UI parameters.
                if (variableName == "CurrentUser")
                {
                    continue;
                }
                else if (variableDeclarationNode.EntityDeclarationNode != null)
                {
                    // Entity inputs are handled by their entity declaration type: UiEntity loads
                    // one UI model, UiEntityList loads a list, and Entity loads from an encrypted
                    // id. Any other declaration type writes nothing for the input.
                    switch (variableDeclarationNode.EntityDeclarationNode.EntityDeclarationType)
                    {
                        case "UiEntity":
                            WriteUiEntityLoad(sourceCodeContext, outputFile, variableName, variableDeclarationNode.EntityDeclarationNode.DataType, viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes, processInputsNode.InputAnnotationsNode.RetrievePageVersion);
                            break;
                        case "UiEntityList":
                            // Lists of ValidationResult never use the historic-version loader.
                            // Every other list follows the RetrievePageVersion annotation on the
                            // inputs.
                            WriteUiListLoad(sourceCodeContext, outputFile, variableName, variableDeclarationNode.EntityDeclarationNode.DataType, viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes, variableDeclarationNode.EntityDeclarationNode.DataType == "ValidationResult" ? false : processInputsNode.InputAnnotationsNode.RetrievePageVersion);
                            break;
                        case "Entity":
                            // Entity inputs typed EventDetail or ValidationResult also never use
                            // the historic loader, whatever the annotation says.
                            if (variableDeclarationNode.VariableType == "EventDetail" || variableDeclarationNode.VariableType == "ValidationResult")
                            {
                                WriteUiParameterLoad(sourceCodeContext, outputFile, variableName, variableDeclarationNode.VariableType, viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes, retrievePageVersion: false);
                            }
                            else
                            {
                                WriteUiParameterLoad(sourceCodeContext, outputFile, variableName, variableDeclarationNode.VariableType, viewProcessDeclarationNode.ProcessBodyNode.UsesStatementsNode.UsesStatementNodes, processInputsNode.InputAnnotationsNode.RetrievePageVersion);
                            }
                            break;
                    }
                }
                else if (variableDeclarationNode.ListDeclarationNode != null)
                {
                    // List inputs are mapped only for the UiParameter and string element types,
                    // through GetUiParameters and GetStrings. Lists of any other type write
                    // nothing here.
                    switch (variableDeclarationNode.ListDeclarationNode.ListType)
                    {
                        case "UiParameter":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetUiParameters( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "string":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetStrings( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                    }
                }
                else
                {
                    // Scalars map by declared type to a UiParameter getter named after that type,
                    // and each call passes the input's current value as the third argument.
                    // Example: "Decimal? Price" gives "Inputs.Price =
                    // UiParameter.GetNullableDecimal( Inputs.UiParameters, "Price", Inputs.Price
                    // );". Types not listed, such as "bool", write nothing.
                    switch (variableDeclarationNode.VariableType)
                    {
                        case "DateTime?":
                        case "NullableDate":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetNullableDate( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "DateTime":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetDate( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "Currency?":
                        case "NullableCurrency":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetNullableCurrency( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "Currency":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetCurrency( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "Decimal?":
                        case "NullableDecimal":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetNullableDecimal( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "Decimal":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetDecimal( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "int?":
                        case "NullableInteger":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetNullableInteger( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "int":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetInteger( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "string":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetString( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                        case "SecuredText":
                            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = UiParameter.GetSecuredText( Inputs.UiParameters, \"{0}\", Inputs.{0} );", variableName);
                            break;
                    }
                }
            }

            return outputFile.ToString();
        }

        /// <summary>
        /// Writes a guarded load of one UI entity from the UI parameters named after the input. The
        /// generated class is addressed as {namespace}.UiModel.Ui{Type}, with the namespace taken
        /// from the uses statement whose Name equals the entity type. Example: type "Customer"
        /// imported from namespace "Sales" gives "Sales.UiModel.UiCustomer.LoadFromUiParameters(
        /// ... )", or LoadHistoricVersionFromUiParameters when retrievePageVersion is true.
        /// </summary>
        private static void WriteUiEntityLoad(SourceCodeContext sourceCodeContext, TextWriter outputFile, string variableName, string variableType, IEnumerable<UsesStatementNode> usesStatementNodes, bool retrievePageVersion)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            // First throws InvalidOperationException when no uses statement names the entity type,
            // so a UiEntity input requires a matching uses statement. WriteUiListLoad does not
            // require one.
            var packageName         = usesStatementNodes.First(targetUsesStatementNode => targetUsesStatementNode.QualifiedNameNode.Name == variableType).QualifiedNameNode.Namespace;

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if (Inputs.UiParameters.Exists(uiParameter => uiParameter.Name == \"{0}\")) {{", variableName);

            uiSourceCodeContext.IncreaseTab();
            if (retrievePageVersion)
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.UiModel.Ui{2}.LoadHistoricVersionFromUiParameters( UiParameter.GetUiParameters( Inputs.UiParameters, \"{0}\", null ) );", variableName, packageName, variableType);
            }
            else
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.UiModel.Ui{2}.LoadFromUiParameters( UiParameter.GetUiParameters( Inputs.UiParameters, \"{0}\", null ) );", variableName, packageName, variableType);
            }
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// Same shape as WriteUiEntityLoad, but for entity lists and with the List loaders. When no
        /// uses statement names the type, the class is referenced unqualified as Ui{Type} and has
        /// to resolve through the usings already in the generated file.
        /// </summary>
        private static void WriteUiListLoad(SourceCodeContext sourceCodeContext, TextWriter outputFile, string variableName, string variableType, IEnumerable<UsesStatementNode> usesStatementNodes, bool retrievePageVersion)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();
            var usesStatementNode   = usesStatementNodes.FirstOrDefault(targetUsesStatementNode => targetUsesStatementNode.QualifiedNameNode.Name == variableType);

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if (Inputs.UiParameters.Exists(uiParameter => uiParameter.Name == \"{0}\")) {{", variableName);

            uiSourceCodeContext.IncreaseTab();
            if (retrievePageVersion)
            {
                if (usesStatementNode == null)
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = Ui{1}.LoadHistoricVersionListFromUiParameters( UiParameter.GetUiParameters( Inputs.UiParameters, \"{0}\", null ) );", variableName, variableType);
                } 
                else
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.UiModel.Ui{2}.LoadHistoricVersionListFromUiParameters( UiParameter.GetUiParameters( Inputs.UiParameters, \"{0}\", null ) );", variableName, usesStatementNode.QualifiedNameNode.Namespace, variableType);
                }
            }
            else
            {
                if (usesStatementNode == null)
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = Ui{1}.LoadListFromUiParameters( UiParameter.GetUiParameters( Inputs.UiParameters, \"{0}\", null ) );", variableName, variableType);
                }
                else
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.UiModel.Ui{2}.LoadListFromUiParameters( UiParameter.GetUiParameters( Inputs.UiParameters, \"{0}\", null ) );", variableName, usesStatementNode.QualifiedNameNode.Namespace, variableType);
                }
            }
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// Writes the load of a persisted entity whose UI parameter holds an encrypted string. The
        /// generated code decrypts it with DateTimeAwareCryptographer and reads Id and
        /// SavedDateTime from the result. With retrievePageVersion it loads the version saved at
        /// that time and stamps LoadedTime on a non-null result; otherwise it loads by Id alone.
        /// </summary>
        private static void WriteUiParameterLoad(SourceCodeContext sourceCodeContext, TextWriter outputFile, string variableName, string variableType, List<UsesStatementNode> usesStatementNodes, bool retrievePageVersion)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if( Inputs.UiParameters.Exists( uiParameter => uiParameter.Name == \"{0}\" ) ) {{", variableName);
            uiSourceCodeContext.IncreaseTab();

            // Without a uses statement for the type, the class is referenced by its bare name.
            // With one, it is qualified as {namespace}.Model.{Type}. Example: "Customer" from
            // namespace "Sales" gives "Sales.Model.Customer.Load( entityVersionData.Id )".
            var usesStatementNode = usesStatementNodes.FirstOrDefault(currentUsesStatementNode => currentUsesStatementNode.QualifiedNameNode.Name == variableType);

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "var entityVersionData = DateTimeAwareCryptographer.DecryptString( UiParameter.GetString( Inputs.UiParameters, \"{0}\" ) );", variableName);

            if (retrievePageVersion)
            {
                if (usesStatementNode == null)
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.LoadHistoricVersion( entityVersionData.Id, entityVersionData.SavedDateTime );", variableName, variableType);
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( Inputs.{0} != null ) {{", variableName);
                    uiSourceCodeContext.IncreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0}.LoadedTime =  entityVersionData.SavedDateTime;", variableName);
                    uiSourceCodeContext.DecreaseTab();

                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                }
                else
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.Model.{2}.LoadHistoricVersion( entityVersionData.Id, entityVersionData.SavedDateTime );", variableName, usesStatementNode.QualifiedNameNode.Namespace, variableType);
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( Inputs.{0} != null ) {{", variableName);
                    uiSourceCodeContext.IncreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0}.LoadedTime =  entityVersionData.SavedDateTime;", variableName);
                    uiSourceCodeContext.DecreaseTab();

                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                }
            }
            else
            {
                if (usesStatementNode == null)
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.Load( entityVersionData.Id );", variableName, variableType);
                }
                else
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.{0} = {1}.Model.{2}.Load( entityVersionData.Id );", variableName, usesStatementNode.QualifiedNameNode.Namespace, variableType);
                }
            }

            uiSourceCodeContext.DecreaseTab();
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// Writes RetrieveInputCollection, which packs every declared input back into a
        /// NameValuePairInputCollection keyed by input name. It is emitted under the same
        /// save-or-delete condition as the StoreEntities body that calls it. The two conditions
        /// must stay identical for the generated class to compile.
        /// </summary>
        private static void WriterRetrieveInputCollectionMethod(SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessInputsNode processInputsNode)
        {
            if (ViewProcessDeclarationNode.ContainsSaveEntitiesMethodCallNode || ViewProcessDeclarationNode.ContainsDeleteEntitiesMethodCallNode)
            {
                var uiSourceCodeContext = sourceCodeContext.CreateCopy();

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Retrieves process input collection");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "private NameValuePairInputCollection RetrieveInputCollection() {");

                uiSourceCodeContext.IncreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "var processInputCollection = new NameValuePairInputCollection {");
                  uiSourceCodeContext.IncreaseTab();

                    // i counts entries from 1, so the last initializer line, where i equals the
                    // input count, gets no trailing comma. Example: with inputs A, B and C, the
                    // lines for A and B end in "}," and the line for C ends in "}". With no inputs
                    // the initializer is empty.
                    var i = 1;
                    foreach (var variableDeclarationNode in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes)
                    {
                        var variableName = variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext);
                        if (i == processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Count)
                        {
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "{{ \"{0}\", Inputs.{0} }}", variableName);
                        }
                        else
                        {
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "{{ \"{0}\", Inputs.{0} }},", variableName);
                        }

                        i++;
                    }

                  uiSourceCodeContext.DecreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "};");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "return processInputCollection;");
                uiSourceCodeContext.DecreaseTab();

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                outputFile.WriteLine();
            }
        }

        /// <summary>
        /// Writes StoreOutputs. Entry-point processes get a body holding only a comment. Other
        /// processes gather their entity outputs into Outputs.SavedEntities and then call
        /// PersistEntities, which WritePersistEntitiesMethod emits for every non-entry-point
        /// process.
        /// </summary>
        private static void WriteStoreOutputsMethod(SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessOutputsNode processOutputsNode)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Store view process outputs");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "internal override void StoreOutputs() {");

            uiSourceCodeContext.IncreaseTab();
            if (viewProcessDeclarationNode.IsViewProcessEntryPoint)
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "// Not implemented for \"On\" behaviors");
            }
            else
            {
                // Only outputs declared with an entity declaration are considered, so plain values
                // are never added to SavedEntities.
                var entityVariableDeclarationNodes = processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Where((variableDeclarationNode) => variableDeclarationNode.EntityDeclarationNode != null);

                foreach (var entityVariableDeclarationNode in entityVariableDeclarationNodes)
                {
                    var variableName = entityVariableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext);
                    // A single entity is a type that RenravelType.IsKnownType rejects, that does
                    // not start with "List<" and that does not contain "Nullable"; such an output
                    // is added when it is non-null. For a list output, "List<" and ">" are
                    // stripped to get the element type, e.g. "List<Order>" becomes "Order". The
                    // list is added with AddRange when that element type is not known and the list
                    // is non-empty. Outputs matching neither test are skipped.
                    if (RenravelType.IsKnownType(entityVariableDeclarationNode.VariableType) == false && !entityVariableDeclarationNode.VariableType.StartsWith("List<") && !entityVariableDeclarationNode.VariableType.Contains("Nullable"))
                    {
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( Outputs.{0} != null ) {{", variableName);
                        uiSourceCodeContext.IncreaseTab();
                          outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Outputs.SavedEntities.Add( Outputs.{0} );", variableName);
                        uiSourceCodeContext.DecreaseTab();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                    }
                    else if (entityVariableDeclarationNode.VariableType.StartsWith("List<") && !RenravelType.IsKnownType(entityVariableDeclarationNode.VariableType.Replace("List<", string.Empty).Replace(">", string.Empty)))
                    {
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( Outputs.{0} != null && Outputs.{0}.Any() ) {{", variableName);
                        uiSourceCodeContext.IncreaseTab();
                          outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Outputs.SavedEntities.AddRange( Outputs.{0} );", variableName);
                        uiSourceCodeContext.DecreaseTab();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                    }
                }
                // PersistEntities is called even when the loop added nothing. The generated method
                // then still updates the event registration and completes its transaction.
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "PersistEntities();");
            }
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes StoreEntities. When the process calls save- or delete-entities, the generated
        /// body acts only if SavedEntities or DeletedEntities holds something. It first creates an
        /// event entry for this execution from the process Name, the event registration user and
        /// RetrieveInputCollection(), then calls PersistEntities. On this path, PersistEntities
        /// works with the newly created registration.
        /// </summary>
        private static void WriteStoreEntitiesMethod(SourceCodeContext sourceCodeContext, StringWriter outputFile)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Store Entities");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "protected override void StoreEntities() {");

            uiSourceCodeContext.IncreaseTab();
            if (ViewProcessDeclarationNode.ContainsSaveEntitiesMethodCallNode || ViewProcessDeclarationNode.ContainsDeleteEntitiesMethodCallNode)
            {
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( Outputs.SavedEntities.Any() || Outputs.DeletedEntities.Any() ) {");
                uiSourceCodeContext.IncreaseTab();

                // The user argument is whatever source EventRegistrationUser generates at this
                // indentation. It is read from the ViewProcessDeclarationNode type, not from a
                // node passed in.
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.EventRegistration = EventProcess.CreateEventEntryForExecution( Name, {0}, RetrieveInputCollection() );", ViewProcessDeclarationNode.EventRegistrationUser.GenerateSource(uiSourceCodeContext));
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "PersistEntities();");

                uiSourceCodeContext.DecreaseTab();
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            }
            else
            {
                // When neither call exists, the override holds only a comment, so the base
                // implementation is not invoked and nothing is stored.
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "// Contains no entities to be stored");
            }
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();
        }

        /// <summary>
        /// Writes PersistEntities under a condition that covers both of its callers: StoreEntities
        /// calls it when save or delete calls exist, and StoreOutputs calls it for every
        /// non-entry-point process. Narrowing this condition would leave a generated call without a
        /// method to call.
        /// </summary>
        private static void WritePersistEntitiesMethod(SourceCodeContext sourceCodeContext, StringWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode)
        {
            if (ViewProcessDeclarationNode.ContainsSaveEntitiesMethodCallNode || ViewProcessDeclarationNode.ContainsDeleteEntitiesMethodCallNode || !viewProcessDeclarationNode.IsViewProcessEntryPoint)
            {
                var uiSourceCodeContext = sourceCodeContext.CreateCopy();

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Persist Entities");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///  ");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "private void PersistEntities() {");

                uiSourceCodeContext.IncreaseTab();
                  // The generated transaction uses ReadCommitted isolation and a TimeSpan.Zero
                  // timeout. TransactionScopeOption.Required joins an ambient transaction when one
                  // exists and starts a new one otherwise.
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "var transactionOptions = new TransactionOptions {");
                  uiSourceCodeContext.IncreaseTab();
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Timeout = TimeSpan.Zero,");
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "IsolationLevel = IsolationLevel.ReadCommitted");
                  uiSourceCodeContext.DecreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "};");

                  outputFile.WriteLine();

                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "using ( var transactionScope = new TransactionScope( TransactionScopeOption.Required, transactionOptions ) ) {");

                  uiSourceCodeContext.IncreaseTab();
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "try {");

                    uiSourceCodeContext.IncreaseTab();
                      // Entities are deleted and stored only when no validation is an error that
                      // has not been overridden, so an overridden error does not block saving.
                      // Either way, the event registration gets its end time and is updated, the
                      // validations are stored and the transaction is completed.
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( !Outputs.Validations.Exists( validation => validation.IsError && !validation.IsOverridden ) ) {");
                      uiSourceCodeContext.IncreaseTab();
                        // EventRegistration is reloaded by its id before any change, so the
                        // deletes and stores below receive the instance loaded from storage.
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.EventRegistration = EventRegistration.Load( Inputs.EventRegistration.EventRegistrationId );");
                        outputFile.WriteLine();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "// Delete any Relationship list members that have been removed.");
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "DeletedChildrenManager.DeleteChildren( Inputs.EventRegistration );");
                        outputFile.WriteLine();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "// Delete Entities");
                        // Deletions are generated before stores, and null entries in either list
                        // are skipped.
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var entity in Outputs.DeletedEntities ) {");

                        uiSourceCodeContext.IncreaseTab();
                          outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( entity != null ) {");
                          uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "entity.Delete( Inputs.EventRegistration );");
                          uiSourceCodeContext.DecreaseTab();
                          outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                        uiSourceCodeContext.DecreaseTab();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");

                        outputFile.WriteLine();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "// Store Entities");
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var entity in Outputs.SavedEntities ) {");

                        uiSourceCodeContext.IncreaseTab();
                          outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( entity != null ) {");
                          uiSourceCodeContext.IncreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "entity.Store( Inputs.EventRegistration );");
                          uiSourceCodeContext.DecreaseTab();
                          outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                        uiSourceCodeContext.DecreaseTab();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");

                        outputFile.WriteLine();
                        // IsComplete is set only on the path where entities were written; a run
                        // blocked by validation errors leaves it untouched.
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.EventRegistration.IsComplete = true;");
                      uiSourceCodeContext.DecreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");

                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "Inputs.EventRegistration.ExecutionEndTime = DateTime.Now;");
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "EventRegistration.Update( Inputs.EventRegistration );");
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "ValidationResult.Store( Outputs.Validations, Inputs.EventRegistration );");
                      // Complete is the last statement of the try. Any exception in the deletes,
                      // stores or updates therefore leaves the scope uncompleted, and the
                      // transaction rolls back when the using block disposes the scope.
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "transactionScope.Complete();");
                    uiSourceCodeContext.DecreaseTab();
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                    // The generated catches rethrow ALDENORException unchanged and wrap every
                    // other exception in an ApplicationException that names the process, for
                    // example "Error storing entities of EditCustomer.". The narrower catch must
                    // stay before the catch for Exception.
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "catch ( ALDENORException ) {");
                    uiSourceCodeContext.IncreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "throw;");
                    uiSourceCodeContext.DecreaseTab();

                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "catch ( Exception exception ) {");
                    uiSourceCodeContext.IncreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "throw new ApplicationException( \"Error storing entities of {0}.\", exception );", sourceCodeContext.ProcessName);
                    uiSourceCodeContext.DecreaseTab();

                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                  uiSourceCodeContext.DecreaseTab();

                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                  outputFile.WriteLine();

                  // These steps run after the using block, outside the transaction, and only when
                  // no exception propagated. Each non-null saved entity refreshes its event
                  // registration, and then ProcessUpdateSavedEntitiesEvent is called.
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "// Refresh the saved entities event registration");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var entity in Outputs.SavedEntities ) {");

                  uiSourceCodeContext.IncreaseTab();
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( entity != null ) {");
                    uiSourceCodeContext.IncreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "entity.RefreshEventRegistration();");
                    uiSourceCodeContext.DecreaseTab();
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                  uiSourceCodeContext.DecreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                  outputFile.WriteLine();

                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "// Process the update saved entities event");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "ProcessUpdateSavedEntitiesEvent();");
                uiSourceCodeContext.DecreaseTab();
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                outputFile.WriteLine();
            }
        }

        /// <summary>
        /// Writes the {Process}Inputs class as auto-properties, one per declared input except
        /// UiParameters. Each line is built from the declared type and name and then passed through
        /// SyntaxReplacer.PerformKeywordReplacements. Example: "int Age" gives "public int Age {
        /// get; set; }" before replacement.
        /// </summary>
        private static void WriteInputsClass(SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessInputsNode processInputsNode)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// View process inputs");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public class {0}Inputs : ViewProcessInputs {{", uiSourceCodeContext.ProcessName);
            uiSourceCodeContext.IncreaseTab();

            foreach (var variableDeclarationNode in processInputsNode.InputVariableDeclarationsNode.VariableDeclarationNodes.Where((variableDeclarationNode) => variableDeclarationNode.VariableNameNode.Name != "UiParameters"))
            {
                var outputString = "public " + variableDeclarationNode.VariableType + " " + variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext) + " { get; set; }";
                outputString     = SyntaxReplacer.PerformKeywordReplacements(outputString);

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + outputString);
            }

            uiSourceCodeContext.DecreaseTab();
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// Writes the {Process}Outputs class. It holds one auto-property per declared output, a
        /// constructor that creates the SavedEntities and DeletedEntities lists used by
        /// StoreOutputs and PersistEntities, an optional ApplySecurity method and a ToString
        /// override.
        /// </summary>
        private static void WriteOutputsClass(SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessOutputsNode processOutputsNode)
        {
            var uiSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine();
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// View process outputs");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public class {0}Outputs : ViewProcessOutputs {{", uiSourceCodeContext.ProcessName);

            uiSourceCodeContext.IncreaseTab();
            foreach (var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes)
            {
                // The PageInstructions output is excluded from both XML and JSON serialization.
                if (variableDeclarationNode.VariableNameNode.Name == "PageInstructions")
                {
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "[XmlIgnore, JsonIgnore]");
                }

                // Output types listed by the view element context are emitted as dynamic: listed
                // list types become List<dynamic> and listed base element types become dynamic,
                // checked in that order. All other types are kept as declared.
                var outputVariableType = uiSourceCodeContext.ViewElementContext.ViewElementDynamicListTypes.Contains(variableDeclarationNode.VariableType)    ? "List<dynamic>"
                                       : uiSourceCodeContext.ViewElementContext.BaseViewElementDynamicTypes.Contains(variableDeclarationNode.VariableType) ? "dynamic"
                                       : variableDeclarationNode.VariableType;

                var outputString = string.Format("public {0} {1} {{ get; set; }}", outputVariableType, variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext));
                outputString     = SyntaxReplacer.PerformKeywordReplacements(outputString);

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + outputString);
            }
            outputFile.WriteLine();

            #region Constructor

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Default parameter-less constructor");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The constructor gives each instance empty SavedEntities and DeletedEntities lists,
            // so the Any, Add and AddRange calls generated elsewhere start from empty lists rather
            // than null.
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public {0}Outputs() {{", uiSourceCodeContext.ProcessName);

            uiSourceCodeContext.IncreaseTab();
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "DeletedEntities = new List<BaseEntity>();");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "SavedEntities = new List<BaseEntity>();");
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            #endregion
            #region Apply Security Method

            // ApplySecurity is generated only for entry-point processes with view-element-level
            // security. The generated method does nothing when any group has the Description
            // "PrimeMover". Its parameter type {Project}SecurityGroup is the alias that
            // WriteInternalUsingSection writes when IsViewSecurityEnabled is set.
            if (viewProcessDeclarationNode.IsViewProcessEntryPoint && uiSourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled)
            {
                outputFile.WriteLine();
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Apply security to outputs");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public void ApplySecurity( List<{0}SecurityGroup> securityGroups ) {{", sourceCodeContext.Project.ProjectName);

                uiSourceCodeContext.IncreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( !securityGroups.Exists( securityGroup => securityGroup.Description == \"PrimeMover\" ) ) {");
                  uiSourceCodeContext.IncreaseTab();
                    // A view load process delegates to View.ApplySecurity. Other processes walk
                    // whichever of PageInstructions and UiActions they declare, and call
                    // ApplySecurity on each view element by name through DynamicDelegate.Invoke.
                    if (viewProcessDeclarationNode.IsViewLoadProcess)
                    {
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "View.ApplySecurity( securityGroups );");
                    }
                    else
                    {
                        // Only ContentInstruction entries among PageInstructions are walked. Other
                        // instruction types and null ViewElements lists are skipped.
                        var pageInstructionVariableExists = processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Exists((variable) => variable.VariableNameNode.Name == "PageInstructions");
                        if (pageInstructionVariableExists)
                        {
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( PageInstructions != null ) {");
                            uiSourceCodeContext.IncreaseTab();
                              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var pageInstruction in PageInstructions ) {");
                              uiSourceCodeContext.IncreaseTab();
                                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "var contentInstruction = pageInstruction as ContentInstruction;");
                                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( contentInstruction != null && contentInstruction.ViewElements != null ) {");
                                uiSourceCodeContext.IncreaseTab();
                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var viewElement in contentInstruction.ViewElements ) {");
                                  uiSourceCodeContext.IncreaseTab();
                                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "DynamicDelegate.Invoke( viewElement, \"ApplySecurity\", new[] { securityGroups } );");
                                  uiSourceCodeContext.DecreaseTab();
                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                                uiSourceCodeContext.DecreaseTab();

                                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                              uiSourceCodeContext.DecreaseTab();

                              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            uiSourceCodeContext.DecreaseTab();

                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                        }

                        // For each non-null UiAction, both its single ViewElement and every
                        // element of its ViewElements list are secured, each after its own null
                        // check.
                        var uiActionsVariableExists = processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes.Exists((variable) => variable.VariableNameNode.Name == "UiActions");
                        if (uiActionsVariableExists)
                        {
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( UiActions != null ) {");
                            uiSourceCodeContext.IncreaseTab();
                              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var uiAction in UiActions ) {");
                              uiSourceCodeContext.IncreaseTab();
                                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( uiAction != null) {");
                                uiSourceCodeContext.IncreaseTab();
                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( uiAction.ViewElement != null ) {");
                                  uiSourceCodeContext.IncreaseTab();
                                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "DynamicDelegate.Invoke( uiAction.ViewElement, \"ApplySecurity\", new[] { securityGroups } );");
                                  uiSourceCodeContext.DecreaseTab();
                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");

                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( uiAction.ViewElements != null ) {");
                                  uiSourceCodeContext.IncreaseTab();
                                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var viewElement in uiAction.ViewElements ) {");
                                    uiSourceCodeContext.IncreaseTab();
                                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "DynamicDelegate.Invoke( viewElement, \"ApplySecurity\", new[] { securityGroups } );");
                                    uiSourceCodeContext.DecreaseTab();
                                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                                  uiSourceCodeContext.DecreaseTab();
                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                                uiSourceCodeContext.DecreaseTab();
                                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                              uiSourceCodeContext.DecreaseTab();
                              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                            uiSourceCodeContext.DecreaseTab();
                            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                        }
                    }
                  uiSourceCodeContext.DecreaseTab();
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                uiSourceCodeContext.DecreaseTab();

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                outputFile.WriteLine();
            }
            #endregion
            #region ToString Method

            // The generated ToString writes a pseudo-XML dump of the outputs, wrapped in <Outputs>
            // tags, in the order the outputs are declared.
            outputFile.WriteLine();
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// ToString override");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public override string ToString() {");

            uiSourceCodeContext.IncreaseTab();
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "var xmlStringWriter = new StringWriter();");
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<Outputs>\" );");

              foreach (var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes)
              {
                  // A list output that is null is skipped entirely. Otherwise the list is wrapped
                  // in an element named by the variable's FullyQualifiedName; scalar outputs use
                  // the generated variable name instead.
                  if (variableDeclarationNode.IsList)
                  {
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "if ( {0} != null ) {{", variableDeclarationNode.VariableNameNode.FullyQualifiedName);
                      uiSourceCodeContext.IncreaseTab();
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<{0}>\" );", variableDeclarationNode.VariableNameNode.FullyQualifiedName);
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "foreach ( var item in {0} ) {{", variableDeclarationNode.VariableNameNode.FullyQualifiedName);

                        uiSourceCodeContext.IncreaseTab();
                          switch (variableDeclarationNode.ListType)
                          {
                              case "string":
                              case "int":
                              case "DateTime":
                              case "Decimal":
                              case "Currency":
                              case "NullableDate":
                              case "NullableCurrency":
                              case "NullableDecimal":
                              case "NullableInteger":
                                  // Items of simple list types are wrapped in an element named
                                  // after the list type. Example: list type "int" gives the
                                  // generated line xmlStringWriter.WriteLine( "<int>{0}</int>",
                                  // item); and items 5 and 7 print as <int>5</int> and
                                  // <int>7</int>.
                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", item);", variableDeclarationNode.ListType);
                                  break;
                              default:
                                  // This line is written without format arguments, so the
                                  // generated code keeps "{0}" literally and each item prints
                                  // through its own ToString at run time.
                                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"{0}\", item );");
                                  break;
                          }
                        uiSourceCodeContext.DecreaseTab();

                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"</{0}>\" );", variableDeclarationNode.VariableNameNode.FullyQualifiedName);
                      uiSourceCodeContext.DecreaseTab();

                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                  }
                  else
                  {
                      switch (variableDeclarationNode.VariableType)
                      {
                          case "string":
                          case "int":
                          case "DateTime":
                          case "Decimal":
                          case "Currency":
                          case "NullableDate":
                          case "NullableCurrency":
                          case "NullableDecimal":
                          case "NullableInteger":
                              // A simple scalar output becomes one element named after the
                              // variable; e.g. a Decimal "Total" of 12.5 prints
                              // <Total>12.5</Total>. Other scalars print their ToString, and a
                              // null value prints an empty line.
                              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", {0} );", variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext));
                              break;
                          default:
                              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"{{0}}\", {0} );", variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext));
                              break;
                      }
                  }
              }

              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"</Outputs>\" );");
              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "return xmlStringWriter.ToString();");
            uiSourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            #endregion

            uiSourceCodeContext.DecreaseTab();
            outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// Writes the {Process}UiOutputs class, for entry-point processes only, matching the
        /// UiOutputs property written by WriteClassProperties. It exposes a fixed subset of the
        /// outputs plus some UI settings, and its constructor copies that subset from a
        /// {Process}Outputs instance.
        /// </summary>
        private static void WriteUiOutputsClass(SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, ProcessOutputsNode processOutputsNode)
        {
            if (viewProcessDeclarationNode.IsViewProcessEntryPoint)
            {
                var uiSourceCodeContext = sourceCodeContext.CreateCopy();

                outputFile.WriteLine();
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// UI outputs");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public class {0}UiOutputs : ViewProcessUiOutputs {{", uiSourceCodeContext.ProcessName);

                uiSourceCodeContext.IncreaseTab();
                  foreach (var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes)
                  {
                      var variableName      = variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext);
                      // Only outputs named View, PageInstructions, UiActions or IdentityToken are
                      // carried over; every other output stays off the UI class. The constructor
                      // loop below tests the same names, so a property is declared exactly when it
                      // is assigned.
                      switch (variableName)
                      {
                          case "View":
                          case "PageInstructions":
                          case "UiActions":
                          case "IdentityToken":
                              var outputString = "public " + variableDeclarationNode.VariableType + " " + variableName + " { get; set; }";
                              outputString     = SyntaxReplacer.PerformKeywordReplacements(outputString);

                              outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + outputString);
                              break;
                      }
                  }

                  // TimeoutRedirect, AuthenticationMode and UiValidation are declared on every
                  // UiOutputs class, whatever outputs the process declares.
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public string TimeoutRedirect { get; set; }");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public string AuthenticationMode { get; set; }");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public UiValidation UiValidation { get; set; }");

                  // NotificationInstructions exists only for view load processes, and the
                  // constructor populates it under the same flag.
                  if (viewProcessDeclarationNode.IsViewLoadProcess)
                  {
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public List<NotificationInstruction> NotificationInstructions { get; set; }");
                  }
                  outputFile.WriteLine();

                  #region Constructor

                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// Constructor");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "///");
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                  // The constructor takes the process's own Outputs type, which is what the
                  // UiOutputs getter from WriteClassProperties passes in.
                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "public {0}UiOutputs( {0}Outputs outputs ) {{", uiSourceCodeContext.ProcessName);

                  uiSourceCodeContext.IncreaseTab();
                    foreach (var variableDeclarationNode in processOutputsNode.OutputVariableDeclarationsNode.VariableDeclarationNodes)
                    {
                        var variableName = variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext);
                        switch (variableName)
                        {
                            case "View":
                            case "PageInstructions":
                            case "UiActions":
                            case "IdentityToken":
                                var outputString = string.Format("{0} = outputs.{0};", variableDeclarationNode.VariableNameNode.GenerateSource(uiSourceCodeContext));
                                outputString     = SyntaxReplacer.PerformKeywordReplacements(outputString);

                                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + outputString);
                                break;
                        }
                    }

                    // IdentityTokenTimeout and TimeoutRedirect are read from SystemConfiguration
                    // on NET472 and from AppSettings on NET5_0. The choice is made when the
                    // generated file is compiled.
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "#if NET472");
                    uiSourceCodeContext.IncreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "IdentityTokenTimeout = SystemConfiguration.Instance.GetSettingInteger( \"IdentityTokenTimeout\" );");
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "TimeoutRedirect = SystemConfiguration.Instance.GetSettingString( \"TimeoutRedirect\" );");
                    uiSourceCodeContext.DecreaseTab();
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "#elif NET5_0");
                    uiSourceCodeContext.IncreaseTab();
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "IdentityTokenTimeout = AppSettings.Instance.GetSettingInteger( \"IdentityTokenTimeout\" );");
                      outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "TimeoutRedirect = AppSettings.Instance.GetSettingString( \"TimeoutRedirect\" );");
                    uiSourceCodeContext.DecreaseTab();
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "#endif");
                    outputFile.WriteLine();

                    // AuthenticationMode comes from GetAuthenticationMode, and UiValidation wraps
                    // the Validations of the outputs passed in.
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "AuthenticationMode = GetAuthenticationMode();");
                    outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "UiValidation = new UiValidation( outputs.Validations );");

                    if (viewProcessDeclarationNode.IsViewLoadProcess)
                    {
                        outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "NotificationInstructions = AddLicenseNotificationInstruction( NotificationInstructions );");
                    }
                  uiSourceCodeContext.DecreaseTab();

                  outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
                  #endregion
                uiSourceCodeContext.DecreaseTab();

                outputFile.WriteLine(string.Empty.PadLeft(uiSourceCodeContext.CurrentIndentationAmount) + "}");
            }
        }

        /// <summary>
        /// Writes the ExecuteProcess override, which forwards to the base implementation with
        /// Inputs.EventRegistration. This writer raises and lowers the tab on the context it
        /// receives, not on a copy. Because GenerateSource passes the same context to every later
        /// writer, the pair must stay balanced.
        /// </summary>
        private static void WriteExecuteProcessMethod(SourceCodeContext sourceCodeContext, TextWriter outputFile)
        {
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Entry point for event processing");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "protected override VelroLorProcess ExecuteProcess( ALDENOREventRegistration executingEventRegistration ) {");

            sourceCodeContext.IncreaseTab();
              outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "return base.ExecuteProcess( Inputs.EventRegistration );");
            sourceCodeContext.DecreaseTab();

            outputFile.WriteLine(string.Empty.PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            outputFile.WriteLine();
        }

        #endregion
    }
}
