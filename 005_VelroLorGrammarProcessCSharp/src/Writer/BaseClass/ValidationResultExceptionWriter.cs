/*
 * Writes the C# source of a ValidationResultException class into the project's
 * Library\CustomException folder. OutputClass builds the path and the file text, and
 * GenerateSource emits the class line by line, prefixing each line with spaces from the context's
 * CurrentIndentationAmount. Indentation comes from IncreaseTab and DecreaseTab calls on a copy of
 * the context, paired around each brace block. The generated class holds a list of
 * ValidationResult, can flag every error as overridden or suppressed, and reports whether any
 * error is neither.
 */
namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
    using System;
    using System.IO;

    using VelroLor.Grammar.Common.Utility;

    public class ValidationResultExceptionWriter {
        public static void OutputClass(SourceCodeContext sourceCodeContext) {
            // Backslash-separated path under OutputPath. For OutputPath "out" and project "Shop"
            // the file is out\Library\Shop\CustomException\ValidationResultException.cs.
            string pathLocation = string.Format("{0}\\Library\\{1}\\CustomException\\ValidationResultException.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);
            string code = GenerateSource(sourceCodeContext);

            FileWriter.Write(pathLocation, code);
        }

        static string GenerateSource(SourceCodeContext sourceCodeContext) {
            var classWriter = new StringWriter();
            // All indentation changes below go to scc, the object returned by CreateCopy, not to
            // the context that was passed in.
            var scc = sourceCodeContext.CreateCopy();

            classWriter.WriteLine("using System;");
            // Each emitted line is prefixed by PadLeft on an empty string, which gives
            // CurrentIndentationAmount spaces at the current level.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "using System.Collections.Generic;");
            classWriter.WriteLine();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "using VelroLor.Core.Common.Model;");
            classWriter.WriteLine();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "using {0}.Model;", scc.Project.ProjectName);
            classWriter.WriteLine();
            // WriteLine with arguments treats the text as a format string, so the literal opening
            // brace is doubled as {{ while {0} takes the project name.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "namespace {0}.CustomException {{", scc.Project.ProjectName);
            // Namespace contents sit one level deeper. Every IncreaseTab below is matched by a
            // DecreaseTab before the closing brace of its block.
            scc.IncreaseTab();
            // There are no format arguments here, so the single brace is written as it is.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "public class ValidationResultException : ApplicationException {");
            scc.IncreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// Validation Results");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// </summary>");
            // Generated public property holding the validation results the exception reports; the
            // generated constructor sets it.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "public List<ValidationResult> Validations { get; set; }");
            classWriter.WriteLine();

            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// Constructor");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// </summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <param name=\"message\"></param>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <param name=\"validations\"></param>");
            // The generated constructor passes the message to ApplicationException and keeps the
            // validation list as given.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "public ValidationResultException( string message, List<ValidationResult> validations ) : base( message ) {");
            scc.IncreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "Validations = validations;");
            // Stepping back before the closing brace lines it up with the constructor header.
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            classWriter.WriteLine();

            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// Overrides errors");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// </summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "public void OverrideError() {");
            scc.IncreaseTab();
            // The generated method selects entries with IsError set and marks each one
            // IsOverridden = YesNoQuestion.Yes. Entries without IsError are left unchanged.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "var errorValidations = Validations.FindAll( errorValidationResult => errorValidationResult.IsError );");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "foreach ( var errorValidation in errorValidations ) {");
            scc.IncreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "errorValidation.IsOverridden = YesNoQuestion.Yes;");
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            classWriter.WriteLine();

            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// Suppresses errors");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// </summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "public void SuppressError() {");
            scc.IncreaseTab();
            // Same selection as OverrideError, but this sets IsSuppressed, so an entry can carry
            // both flags.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "var errorValidations = Validations.FindAll( errorValidationResult => errorValidationResult.IsError );");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "foreach ( var errorValidation in errorValidations ) {");
            scc.IncreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "errorValidation.IsSuppressed = YesNoQuestion.Yes;");
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            classWriter.WriteLine();

            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// Determines if there are any errors that are not suppressed or overridden");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// </summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "public bool ContainsError() {");
            scc.IncreaseTab();
            // The instance method delegates to the static overload with its own Validations list.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "return ContainsError( Validations );");
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            classWriter.WriteLine();

            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// <summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// Determines if there are any errors that are not suppressed or overridden");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "///");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "/// </summary>");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "public static bool ContainsError( List<ValidationResult> validations ) {");
            scc.IncreaseTab();
            // An entry counts only if it is an error that is neither overridden nor suppressed.
            // For example, three errors with one overridden and one suppressed still leave one, so
            // the method returns true.
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "var errorValidations = validations.FindAll( validationResult => validationResult.IsError && !validationResult.IsOverridden && !validationResult.IsSuppressed );");
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "return errorValidations.Count > 0;");
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            // These two DecreaseTab calls close the class and then the namespace, which returns
            // scc to its starting level.
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            scc.DecreaseTab();
            classWriter.WriteLine("".PadLeft(scc.CurrentIndentationAmount) + "}");
            return classWriter.ToString();
        }

    }
}
