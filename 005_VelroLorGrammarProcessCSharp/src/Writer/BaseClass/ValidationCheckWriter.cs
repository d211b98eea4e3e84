/*
 * Produces the C# source text of a generated ValidationCheck class and a ValidationCheckType enum,
 * then saves it under the project's Library Model folder. OutputClass builds the target path, asks
 * GenerateSource for the text and hands both to FileWriter. GenerateSource works on a copy of the
 * code context, so the indentation level it raises and lowers does not leak back to the caller.
 * Every IncreaseTab has a matching DecreaseTab, so the emitted braces line up and the context ends
 * at the level it started from. The generated Execute method returns a filled ValidationResult
 * only when the check's Test reports that all its conditions are true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Responsible for writing the ValidationCheck class to the project, the ValidationCheck class is used to execute a validation
    /// rule.
    /// </summary>
    public class ValidationCheckWriter
    {
        #region Public Methods

        /// <summary>
        /// Outputs the Validation Check class to the project.
        /// </summary>
        /// <param name="sourceCodeContext"></param>
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // Generate our source file name
            string sourceFileName = string.Format("{0}\\Library\\{1}\\Model\\ValidationCheck.cs",
                sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);

            // Generate our source 
            string source = ValidationCheckWriter.GenerateSource(sourceCodeContext);

            // And write the file
            FileWriter.Write(sourceFileName, source);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Generates the source file for the project.
        /// </summary>
        /// <param name="sourceCodeContext">Source Code Context</param>
        /// <returns>Returns the generated source for the model</returns>
        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // We'll use a StringWriter class to build our source code in here
            //   at the end we'll convert the StringWriter into a string
            StringWriter sourceCode = new StringWriter();

            // We use a copy of the source code context, so we can modify all we want
            SourceCodeContext workingSourceCodeContext = sourceCodeContext.CreateCopy();

            // Output our using directives
            //   only need a couple at this level
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Common.Model;");
            // A blank line separates the core using directive from the project's utility
            // directive. Every directive at this stage is padded by the starting indentation of
            // the copied context.
            sourceCode.WriteLine();

            // Need this using directive for the Common Libraries
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "using {0}.Utility;",
                workingSourceCodeContext.Project.ProjectName);

            // Using  series of namespaces, but we need to make sure we don't duplicate any

            // Our namespaces are always going to be in there
            List<String> namespaces = new List<String>() { "VelroLor.Core.Common", workingSourceCodeContext.Project.ProjectName };

            // Now work through the unique namespaces in our project
            foreach (QualifiedName projectNamespace in workingSourceCodeContext.Project.RenravelProvidedQualifiedNames)
            {
                // The duplicate check keys on the Namespace property, while the emitted directive
                // uses ModelSpecificNamespace. If two qualified names share Namespace "A.B", only
                // the first one's ModelSpecificNamespace is written. A name whose Namespace equals
                // "VelroLor.Core.Common" or the project name is skipped entirely, because the list
                // is seeded with those two values.
                if (!namespaces.Contains(projectNamespace.Namespace))
                {
                    // This directive is written without the PadLeft prefix that the surrounding
                    // lines use, so it always starts at column zero.
                    sourceCode.WriteLine("using {0};", projectNamespace.ModelSpecificNamespace);

                    // Recording the namespace after writing it makes later qualified names in the
                    // same namespace fail the Contains test above. That check is a linear scan of
                    // a list, which is adequate for the handful of namespaces a project is
                    // expected to have.
                    namespaces.Add(projectNamespace.Namespace);
                }
            }

            // A blank line closes the block of project namespace directives, including when the
            // loop wrote none.
            sourceCode.WriteLine();

            // Need to output the class namespace
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "namespace {0}.Model {{",
                workingSourceCodeContext.Project.ProjectName);
            // The tab is raised after the namespace's opening brace, so the alias directive and
            // the class that follow are indented one level inside it. The matching DecreaseTab
            // comes just before the namespace's closing brace at the end.
            workingSourceCodeContext.IncreaseTab();

            // Need to import probably a User class, however sometimes it might 
            //   be a DataTransfer User class
            if (workingSourceCodeContext.IdentityToken.ModelType == "DataTransfer")
            {
                // The comparison with "DataTransfer" is an exact, case-sensitive string match. Any
                // other ModelType, including null, falls through to the model-specific branch.
                // Either way the alias is named after the project, e.g. project "Acme" yields
                // "using AcmeUser = ...;", and OverriddenByUser below relies on that alias name.
                sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "using {0}User = {1};",
                    workingSourceCodeContext.Project.ProjectName, workingSourceCodeContext.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName);
            }
            else
            {
                // This is the default branch, pointing the same alias at the model-specific
                // qualified name of the identity token.
                sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "using {0}User = {1};",
                    workingSourceCodeContext.Project.ProjectName, workingSourceCodeContext.IdentityToken.QualifiedName.ModelSpecificQualifiedName);
            }

            // A blank line separates the alias directive from the class declaration.
            sourceCode.WriteLine();

            // Need to output the class
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public class ValidationCheck {");
            // From here on, members are written one level deeper than the class line. The class is
            // closed after Execute by a DecreaseTab followed by a brace.
            workingSourceCodeContext.IncreaseTab();

            // Now output the name
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            // Each property below is emitted as a five-line XML doc block, the auto-property
            // itself and a blank line. This WriteLine overload gets no format arguments, so braces
            // in these strings are written literally and need no doubling.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Name of validation check");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The Name value is copied into the ValidationResult that Execute builds.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public string Name { get; set; }");
            sourceCode.WriteLine();

            // Now output the description
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Description of validation check");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The Description value is also copied into the ValidationResult.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public string Description { get; set; }");
            sourceCode.WriteLine();

            // Now output validation level
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Severity of validation");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The Type property is not copied directly. Execute derives IsError and
            // IsSecurityError from it.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public ValidationCheckType Type { get; set; }");
            sourceCode.WriteLine();

            // Now output the user defined severity level
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// User defined level");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // SeverityLevel is a free-form string that is separate from the enum-typed Type above.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public string SeverityLevel { get; set; }");
            sourceCode.WriteLine();

            // Now output the message
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Validation Message");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The Message value is copied into the ValidationResult.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public string Message { get; set; }");
            sourceCode.WriteLine();

            // Now output the category
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Validation Category");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The Category value is copied into the ValidationResult.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public string Category { get; set; }");
            sourceCode.WriteLine();

            // Now output the fix
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Description of how to fix");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // This text is copied into the result's property of the same name.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public string Fix { get; set; }");
            sourceCode.WriteLine();

            // Now output the isSuppressed property
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Determines if the Validation is suppressed");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The IsSuppressed flag is only carried into the result. The generated Execute does
            // not consult it when deciding whether to produce one.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public bool IsSuppressed { get; set; }");
            sourceCode.WriteLine();

            // Now output the isOverridden property
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Determines if the Validation is overridden");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The IsOverridden flag is carried into the result unchanged. It does not stop Execute
            // from returning a result.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public bool IsOverridden { get; set; }");
            sourceCode.WriteLine();

            // Now output the overriddenByUser property
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Overridden by user");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // This call passes a format argument, so the property's braces must be doubled to come
            // out as single braces. The {0} placeholder becomes the project name, which matches
            // the alias emitted above.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public {0}User OverriddenByUser {{ get; set; }}",
                workingSourceCodeContext.Project.ProjectName);
            sourceCode.WriteLine();

            // Now output the isOverridable property
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Determines if the Validation is overridable");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // IsOverridable is the last of the flags copied into the result.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public bool IsOverridable { get; set; }");
            sourceCode.WriteLine();

            // Now output the Test
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Validation Test");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The type named Test is expected to be resolved through the core or project
            // namespaces imported at the top. Execute reads its AreAllTrue property and ToString
            // result.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public Test Test { get; set; }");
            sourceCode.WriteLine();

            // Write our public ValidationResult Execute() method
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Execute Validation Check");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The emitted method body is raised one tab inside the class, and the matching
            // DecreaseTab follows its closing brace.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public ValidationResult Execute() {");
            workingSourceCodeContext.IncreaseTab();

            // The result starts as null and is replaced only when the test passes. Callers of the
            // generated Execute therefore receive null when at least one condition is false.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "ValidationResult validationResult = null;");

            // Now write the test
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "if ( Test.AreAllTrue ) {");
            // The indentation is raised again for the body of the if block.
            workingSourceCodeContext.IncreaseTab();

            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "validationResult = new ValidationResult {");
            // One further level indents the object initializer's member assignments beneath "new
            // ValidationResult {".
            workingSourceCodeContext.IncreaseTab();

            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Name = Name,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Description = Description,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "SeverityLevel = SeverityLevel,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Message = Message,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Category = Category,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Fix = Fix,");
            // The Test is stored as its string form in TestXML rather than as an object.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "TestXML = Test.ToString(),");
            // Error and Security both count as errors, so Type Error gives IsError true and
            // IsSecurityError false. Type Security gives true for both. Warning gives false for
            // both.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "IsError = Type == ValidationCheckType.Error || Type == ValidationCheckType.Security,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "IsSecurityError = Type == ValidationCheckType.Security,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "IsSuppressed = IsSuppressed,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "IsOverridden = IsOverridden,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "OverriddenByUser = OverriddenByUser,");
            // As the final initializer entry, this line carries no trailing comma.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "IsOverridable = IsOverridable");

            // The tab is lowered before "};" so the initializer's closing brace aligns with the
            // line that opened it.
            workingSourceCodeContext.DecreaseTab();
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "};");
            // Lowering the tab a second time puts the next brace at the level of the "if" line
            // that it closes.
            workingSourceCodeContext.DecreaseTab();

            // This brace closes the if block. The return statement below runs whether or not the
            // test passed.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "}");

            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "return validationResult;");

            // This DecreaseTab brings the indentation back to class-member level for Execute's
            // closing brace.
            workingSourceCodeContext.DecreaseTab();
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "}");
            
            
            // End of the class
            workingSourceCodeContext.DecreaseTab();
            // This brace closes the class at namespace level, so the enum that follows is a
            // sibling of ValidationCheck inside the same namespace.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "}");
            sourceCode.WriteLine();

            // Now output the ValidationCheckType enum
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// Validation Types");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "///");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The enum is written after the class but within the same namespace. The class's Type
            // property and Execute's IsError comparisons refer to it by its short name.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "public enum ValidationCheckType {");
            workingSourceCodeContext.IncreaseTab();

            // No explicit values are given, so the C# defaults apply: Warning is 0, Error 1 and
            // Security 2. A ValidationCheck whose Type is never set is therefore a Warning.
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Warning,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Error,");
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "Security");

            // This DecreaseTab returns the indentation to namespace level for the enum's closing
            // brace.
            workingSourceCodeContext.DecreaseTab();
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "}");

            // The final DecreaseTab balances the one raised after the namespace line, leaving the
            // working copy at its starting level.
            workingSourceCodeContext.DecreaseTab();
            sourceCode.WriteLine("".PadLeft(workingSourceCodeContext.CurrentIndentationAmount) + "}");

            // The whole buffer is returned as one string, which OutputClass passes to
            // FileWriter.Write along with the path it built.
            return sourceCode.ToString();
        }

        #endregion
    }
}
