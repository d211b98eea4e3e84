/*
 * Generates the text of a C# source file that declares an abstract {ProjectName}ServiceProcess
 * class deriving from VelroLorServiceProcess, then saves it under the project's Library folder.
 * OutputClass works out the target path, asks GenerateSource for the text and passes both to
 * FileWriter.Write. GenerateSource writes each line into a StringWriter, prefixed by as many
 * spaces as the context's CurrentIndentationAmount. It calls IncreaseTab after each opening brace
 * and DecreaseTab before the matching close, so the paired calls set the nesting of the generated
 * code.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
  /// <summary>
  /// Writes the project-wide abstract base for service processes: {Project}ServiceProcess derives
  /// from VelroLorServiceProcess, plus empty abstract input and output classes in the same
  /// namespace.
  /// </summary>
  public class ProjectServiceProcessWriter {
    /// <summary>
    /// Entry point: derives the output path from the context, generates the source and writes it,
    /// so both OutputPath and Project must be set before the call.
    /// </summary>
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
      
      // Separators are hard-coded backslashes; with OutputPath "C:\out" and ProjectName "Shop"
      // this gives "C:\out\Library\Shop\Process\ShopServiceProcess.cs", the project name appearing
      // in both the folder and the file name.
      String outputFile = string.Format( "{0}\\Library\\{1}\\Process\\{1}ServiceProcess.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

      String source = GenerateSource( sourceCodeContext );

      FileWriter.Write( outputFile, source );
    }

    /// <summary>
    /// Returns the complete file text; it reads ProjectName, GroupName and ProjectId from the
    /// context's Project, and the generated class only compiles where the VelroLor.Core types and
    /// the project's CustomException and Model namespaces exist.
    /// </summary>
    private static String GenerateSource( SourceCodeContext sourceCodeContext ) {
      StringWriter writer = new StringWriter();

      // All IncreaseTab and DecreaseTab calls below act on this object returned by CreateCopy, not
      // on sourceCodeContext itself, and the indentation of every emitted line starts from its
      // CurrentIndentationAmount.
      SourceCodeContext localCodeContext = sourceCodeContext.CreateCopy();

      // using List
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System;" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Event;" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Process;" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
      // Only WriteLine calls that pass arguments go through composite formatting, so only those
      // lines double literal braces as "{{"; adding an argument to a line that holds a bare "{" or
      // "}" would make the format string invalid.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", localCodeContext.Project.ProjectName );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", localCodeContext.Project.ProjectName );
      
      writer.WriteLine();

      // Open namespace
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "namespace {0}.Process {{", localCodeContext.Project.ProjectName );
      // One level for the namespace body; it is undone by the DecreaseTab just before the final
      // closing brace, after the two abstract input and output classes.
      localCodeContext.IncreaseTab();

      // Open class
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public abstract class {0}ServiceProcess : VelroLorServiceProcess {{", localCodeContext.Project.ProjectName );
      // One level for the class body, undone just before the class's closing brace, so the static
      // constructor and all members are written at this depth.
      localCodeContext.IncreaseTab();

      // Create static constructor for service process
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "static {0}ServiceProcess() {{", localCodeContext.Project.ProjectName );
      // Body of the generated static constructor, which C# runs once before the type is first
      // used, so the three ALDENORSystem values are assigned before any member of the generated
      // class is reached.
      localCodeContext.IncreaseTab();
      // The escaped quotes make each project value a string literal in the output; GroupName,
      // ProjectName and ProjectId are inserted as they stand, with nothing escaped.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "ALDENORSystem.Group = \"{0}\";", localCodeContext.Project.GroupName );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "ALDENORSystem.Name = \"{0}\";", localCodeContext.Project.ProjectName );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "ALDENORSystem.Value = \"{0}\";", localCodeContext.Project.ProjectId );
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );

      writer.WriteLine();

      // Inputs
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///  Service process inputs" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

      // The property is typed with the abstract ServiceProcessInputs class that this method writes
      // after the main class is closed, in the same namespace.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public ServiceProcessInputs Inputs { get; set; }" );

      writer.WriteLine();

      // Outputs
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///  Service process outputs" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

      // Typed with the abstract ServiceProcessOutputs class written at the end of the namespace,
      // mirroring Inputs.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public ServiceProcessOutputs Outputs { get; set; }" );

      writer.WriteLine();

      // Main Entry Point For Service
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Entry point for event processing" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

      // The generated override ignores the registration it receives and hands control to
      // ExecuteForwardProcessing, returning its result unchanged.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteProcess( ALDENOREventRegistration executingEventRegistration ) {" );
      localCodeContext.IncreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "return ExecuteForwardProcessing();" );
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );

      writer.WriteLine();
      
      // Swagger Exception
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Creates a validation for a swagger exception" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "protected ValidationResult HandleSwaggerException( SwaggerException swaggerException ) {" );
      localCodeContext.IncreaseTab();
      
      // The generated check compares StatusCode as strings, so "401" or "403" marks a security
      // error and any other code, for example "404", does not; both cases go on to the
      // two-argument HandleException.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "return HandleException( swaggerException, swaggerException.StatusCode == \"401\" || swaggerException.StatusCode == \"403\" );" );
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
      
      writer.WriteLine();

      // Service Exception
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Creates a validation for a service exception" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "protected ValidationResult HandleException( Exception exception ) {" );
      localCodeContext.IncreaseTab();
      
      // The one-argument overload always passes false, so a plain exception is never reported as a
      // security error.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "return HandleException( exception, false );" );
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
      
      writer.WriteLine();

      // Service Exception
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Creates a validation for a service exception" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      
      // Both other generated handlers end in this overload, so it is the single place where
      // exceptions are logged and turned into a result.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "protected ValidationResult HandleException( Exception exception, bool isSecurityError ) {" );
      localCodeContext.IncreaseTab();

      // The exception is logged before the result is built, so every handled exception is logged
      // whichever overload was called.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "ALDENORLogger.LogException( exception );" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "return new ValidationResult {" );
      localCodeContext.IncreaseTab();

      // Every result built here has IsError set and the fixed Name "ServiceException" with
      // SeverityLevel "High"; only IsSecurityError and Message depend on the input.
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "IsError = true," );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "IsSecurityError = isSecurityError," );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "Message = exception.Message," );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "Name = \"ServiceException\"," );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "SeverityLevel = \"High\"" );
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "};" );
      // Two DecreaseTab calls in a row: the first closes the object initializer, this one the
      // method body, bringing the depth back to the class level.
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );

      writer.WriteLine();

      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "// Place holder until we implement the ability to reverse Service Events" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "protected override void ReverseImpactedTable( ImpactedTable impactedTable, ALDENOREventRegistration reversalEventRegistration, ALDENOREventRegistration eventRegistration ) {" );
      localCodeContext.IncreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "throw new NotImplementedException();" );
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
      
      writer.WriteLine();
      
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "// Place holder until we implement the ability to reverse Service Events" );
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "protected override void ReverseIntersectionTableEntry( IntersectionTableEntry intersectionTableEntry ) {" );
      localCodeContext.IncreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "throw new NotImplementedException();" );
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
      
      // Closes the class body; the four IncreaseTab calls made for the methods above are each
      // matched, so the depth is back to the namespace level.
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );

      // The abstract input and output classes are written after the class's closing brace, so they
      // sit directly in the namespace rather than nested inside the service process class.
      writer.WriteLine();

      // Inputs
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public abstract class ServiceProcessInputs {}" );

      writer.WriteLine();

      // Outputs
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public abstract class ServiceProcessOutputs {}" );

      // Leaves the depth where the copy started, matching the increase made when the namespace was
      // opened.
      localCodeContext.DecreaseTab();
      writer.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
      
      // StringWriter ends each WriteLine with Environment.NewLine, so the line endings in the
      // saved file follow the platform that runs the generator.
      return writer.ToString();
    }
  }
}
