/*
 * Generates the source of an abstract C# base class for a project's view processes and writes it
 * to disk. OutputClass builds the target path from the context's output path and project name,
 * asks GenerateSource for the text, and passes both to FileWriter. GenerateSource appends each
 * emitted line to a StringWriter, prefixing it with spaces from a copied context whose tab level
 * it raises before and lowers after every brace pair. Besides the base class, the emitted
 * namespace holds three abstract helper types. The UnitTestBuild flag decides whether one using
 * directive and the licensing notification member are emitted.
 */
using System.Collections.Generic;
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {

  public class ProjectViewProcessWriter {

    /// <summary>
    /// Entry point for this writer. The path is a verbatim format string, so the backslashes are
    /// literal and the project name fills both {1} slots. For example, OutputPath "C:\Out" and
    /// ProjectName "Shop" give "C:\Out\Library\Shop\Process\ShopViewProcess.cs".
    /// </summary>
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
      var processFilePath = string.Format( @"{0}\Library\{1}\Process\{1}ViewProcess.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
      var source = GenerateSource( sourceCodeContext );
      FileWriter.Write( processFilePath, source );
    }

    /// <summary>
    /// Builds the whole emitted file as one string in a single top-to-bottom pass with no other
    /// state. The shape of the output depends only on the project names and IDs, the qualified-name
    /// list and the UnitTestBuild flag read from the context.
    /// </summary>
    private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
      var sw = new StringWriter();

      // Need to clone the sourceCodeContext since we modify the tabbing in this class, which will ripple up to the shared context
      var clonedSourceCodeContext = sourceCodeContext.CreateCopy();

      #region USING Section
      // "".PadLeft(n) yields a string of n spaces, so every emitted line starts with the copied
      // context's current indentation. The using block is written at the starting level, before
      // any IncreaseTab call.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using System.Configuration;" );
      sw.WriteLine();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Event;" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Process;" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
      // This flag is read from the original context rather than the copy. The same flag gates the
      // licensing member of ViewProcessUiOutputs further down, so the two conditional blocks
      // appear or vanish together.
      if ( !sourceCodeContext.Build.UnitTestBuild ) {
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.View.Element.Model;" );
      }
      // When format arguments are passed, TextWriter.WriteLine treats the text as a composite
      // format string, so {0} becomes the project name. Literal braces in such lines have to be
      // doubled.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", clonedSourceCodeContext.Project.ProjectName );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", clonedSourceCodeContext.Project.ProjectName );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using {0}.UiModel;", clonedSourceCodeContext.Project.ProjectName );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", clonedSourceCodeContext.Project.ProjectName );

      // Tracks namespaces already covered, seeded with the project name so that entries in the
      // project's own namespace add nothing beyond the project usings above.
      var outputtedRenravelProvidedQualifiedNames = new List<string> { clonedSourceCodeContext.Project.ProjectName };
      foreach ( var renravelProvidedQualifiedName in clonedSourceCodeContext.Project.RenravelProvidedQualifiedNames ) {
        // Deduplication is keyed on Namespace, but the written directive uses
        // ModelSpecificNamespace. For example, two entries whose Namespace is "Billing" produce
        // only the first entry's ModelSpecificNamespace, and later ones are skipped.
        if ( !outputtedRenravelProvidedQualifiedNames.Contains( renravelProvidedQualifiedName.Namespace ) ) {
          sw.WriteLine( "using {0};", renravelProvidedQualifiedName.ModelSpecificNamespace );
          outputtedRenravelProvidedQualifiedNames.Add( renravelProvidedQualifiedName.Namespace );
        }
      }
      #endregion
      sw.WriteLine();
      // The doubled brace is needed because this call passes a format argument; with project
      // "Shop" the emitted line is "namespace Shop.Process {".
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Process {{", clonedSourceCodeContext.Project.ProjectName );
      #region Class
      // Raises the level once for everything inside the namespace. The matching DecreaseTab near
      // the end closes the namespace at the starting indentation.
      clonedSourceCodeContext.IncreaseTab();

      // Emits the abstract base class that derives from VelroLorViewProcess; generated per-process
      // classes are expected to inherit from it.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public abstract class {0}ViewProcess : VelroLorViewProcess {{", clonedSourceCodeContext.Project.ProjectName );

      #region Constructor
      // Member level of the base class; each member below is written at this level, and method
      // bodies go one level deeper.
      clonedSourceCodeContext.IncreaseTab();

      // Emits a static constructor. By C# rules it runs once for the class before first use, so
      // the three ALDENORSystem assignments happen before any view process of this project runs.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "static {0}ViewProcess() {{", clonedSourceCodeContext.Project.ProjectName );
      clonedSourceCodeContext.IncreaseTab();

      // The escaped quotes make each value a string literal in the emitted code, filled in from
      // the project's group name, project name and project ID in that order.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "ALDENORSystem.Group = \"{0}\";", clonedSourceCodeContext.Project.GroupName );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "ALDENORSystem.Name = \"{0}\";", clonedSourceCodeContext.Project.ProjectName );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "ALDENORSystem.Value = \"{0}\";", clonedSourceCodeContext.Project.ProjectId );

      // Drops back to member level before writing the constructor's closing brace, so the brace
      // lines up with the "static" line.
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      #endregion
      sw.WriteLine();

      #region Properties
      // Each emitted member gets an XML doc block in the same five-line shape: open tag, blank doc
      // line, text, blank doc line, close tag.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  View process inputs" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public ViewProcessInputs Inputs { get; set; }" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  View process outputs" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public ViewProcessOutputs Outputs { get; set; }" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Overridden Validation results" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public List<ValidationResult> OverriddenValidations { get; set; }" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// List of delayed property assignments" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // The internal list is consumed by the emitted ProcessDelayedPropertyAssignment below;
      // nothing in the emitted base class fills it.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "internal List<DelayedPropertyAssignment> DelayedPropertyAssignments { get; set; }" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Reference to the calling process" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // The format argument fills all three {0} slots, so project "Shop" gives "public
      // ShopViewProcess ShopViewProcessCaller { get; set; }", and the doubled braces become single
      // ones.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public {0}ViewProcess {0}ViewProcessCaller {{ get; set; }}", clonedSourceCodeContext.Project.ProjectName );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Delegate to update references to saved entities" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public delegate void UpdateSavedEntitiesEventHandler();" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Event to update references to saved entities" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // The event uses the parameterless delegate emitted just above;
      // ProcessUpdateSavedEntitiesEvent below is the emitted code that raises it.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public event UpdateSavedEntitiesEventHandler UpdateSavedEntitiesEvent;" );
      sw.WriteLine();

      #region Methods
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Initialize process inputs" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // Abstract members force every generated subclass to supply input initialisation and output
      // storage. They are internal, so only code in the same emitted assembly can call or override
      // them.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "internal abstract void InitializeInputs( NameValuePairInputCollection processInputCollection, EventRegistration eventRegistration );" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Store view process outputs" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "internal abstract void StoreOutputs();" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Entry point for event processing" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // Lines written without format arguments are not composite-formatted, so single braces here
      // come out exactly as typed.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteProcess( ALDENOREventRegistration executingEventRegistration ) {" );
      clonedSourceCodeContext.IncreaseTab();
      // The emitted method chooses between two paths. A non-null registration whose
      // ResetToPendingByEventRegistration is set goes to ExecuteRedoProcess. A null registration,
      // or one without that reset link, falls through to ExecuteForwardProcessing.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( executingEventRegistration != null ) {" );
      clonedSourceCodeContext.IncreaseTab();
      // The cast assumes every registration passed to a view process is the project's
      // EventRegistration; any other ALDENOREventRegistration subtype throws InvalidCastException at
      // run time.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "var eventRegistrationInstance = ( EventRegistration )executingEventRegistration;" );
      // Entered only after the emitted null check on the registration, so the cast above never
      // sees null. Its property is read only for the redo-or-forward choice.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( eventRegistrationInstance.ResetToPendingByEventRegistration != null ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "return ExecuteRedoProcess();" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      // Written after the closing brace of the null check at method-body level, so it is the
      // shared fallback for both the null and the not-reset cases.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "return ExecuteForwardProcessing();" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Triggers any registered events" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected void ProcessUpdateSavedEntitiesEvent() {" );
      clonedSourceCodeContext.IncreaseTab();
      // The emitted null check skips the call when no handler is subscribed. Invoking a null event
      // field in C# would throw NullReferenceException.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( UpdateSavedEntitiesEvent != null ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "UpdateSavedEntitiesEvent();" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Processes the delayed property assignments" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected void ProcessDelayedPropertyAssignment() {" );
      clonedSourceCodeContext.IncreaseTab();
      // The emitted loop runs over DelayedPropertyAssignments directly, so that list must be
      // assigned before the method is called. A null list throws when the foreach starts, and an
      // empty list does nothing.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var delayedPropertyAssignment in DelayedPropertyAssignments ) {" );
      clonedSourceCodeContext.IncreaseTab();
      // Each assignment's object is turned into an encrypted string by UiStringConverter.Encrypt,
      // and that string, not the object, is handed to the assignment's setter delegate.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "var encryptedString = UiStringConverter.Encrypt( delayedPropertyAssignment.ObjectInstance );" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "delayedPropertyAssignment.SetterDelegate( encryptedString );" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Evaluate validation check" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // Emits the per-check validation helper. The caller passes in the running result list, which
      // the helper both adds to and attaches to any exception it throws.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected void ProcessValidationCheck( List<ValidationResult> validations, ValidationCheck validationCheck ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + " // Determine if result has been overridden in the previous run" );
      // The override lookup runs before Execute, so a check flagged here executes already marked
      // as overridden. Find returns the first result with a matching Name, and a null
      // OverriddenValidations list skips the lookup entirely.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( OverriddenValidations != null ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "var overriddenValidation = OverriddenValidations.Find( validationResult => validationResult.Name == validationCheck.Name );" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( overriddenValidation != null ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "validationCheck.IsOverridden = true;" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "validationCheck.OverriddenByUser = overriddenValidation.OverriddenByUser;" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "// Execute Validation" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "var validation = validationCheck.Execute();" );
      // A null result from Execute means nothing is recorded and nothing is thrown for this check.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( validation != null ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "validations.Add( validation );" );
      // A result stops processing only when it is an error that is neither overridden nor
      // suppressed. Warnings, overridden errors and suppressed errors are added to the list and
      // processing continues.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( validation.IsError && !validation.IsOverridden && !validation.IsSuppressed ) {" );
      clonedSourceCodeContext.IncreaseTab();
      // This call has no format arguments, so the emitted line keeps string.Format with {0} and
      // Name as written. The name is resolved when the generated process runs, not while
      // generating. The thrown exception carries every result gathered so far, including the
      // failing one.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), validations );" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "// Place holder until we implement the ability to reverse View Events" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected override void ReverseImpactedTable( ImpactedTable impactedTable, ALDENOREventRegistration reversalEventRegistration, ALDENOREventRegistration eventRegistration ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "throw new NotImplementedException();" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "// Place holder until we implement the ability to reverse View Events" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected override void ReverseIntersectionTableEntry( IntersectionTableEntry intersectionTableEntry ) {" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "throw new NotImplementedException();" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      #endregion
      // Returns to namespace level to close the base class. The helper types that follow are
      // written as siblings of the class inside the namespace, not nested in it.
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();
      #endregion

      // Emits the abstract input container referenced by the base class's Inputs property: UI
      // parameters plus the event registration.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public abstract class ViewProcessInputs {" );
      clonedSourceCodeContext.IncreaseTab();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public List<UiParameter> UiParameters { get; set; }" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public EventRegistration EventRegistration { get; set; }" );

      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      // Emits the abstract output container referenced by Outputs, holding separate lists of
      // deleted and saved entities.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public abstract class ViewProcessOutputs {" );
      clonedSourceCodeContext.IncreaseTab();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public List<BaseEntity> DeletedEntities { get; set; }" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public List<BaseEntity> SavedEntities { get; set; }" );

      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      // Opens the UI output type. Its closing brace is written only after GetAuthenticationMode,
      // so both the licensing member and that method are emitted inside this type.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public abstract class ViewProcessUiOutputs {" );
      clonedSourceCodeContext.IncreaseTab();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "public int IdentityTokenTimeout { get; set; }" );

      if ( !sourceCodeContext.Build.UnitTestBuild ) {
        // The emitted static counter belongs to this abstract class, so a single counter is shared
        // by all of its subclasses rather than kept per instance.
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "private static int _count;" );
        sw.WriteLine();

        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Add notification for licensing" );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
        // The emitted method returns the list it was given, or a newly created one if it was null
        // and a notification was due. Callers should use the returned list.
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected List<NotificationInstruction> AddLicenseNotificationInstruction( List<NotificationInstruction> notificationInstructions ) {" );
        clonedSourceCodeContext.IncreaseTab();

        // The emitted counter gives one notification every fifth call. The first call sees 0, may
        // add the notification and leaves 1. Calls two to five leave 2 to 5 without notifying. The
        // sixth call resets 5 to 0 and notifies again.
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( _count == 5 ) {" );
        clonedSourceCodeContext.IncreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "_count = 0;" );
        clonedSourceCodeContext.DecreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );

        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( _count == 0 ) {" );
        clonedSourceCodeContext.IncreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "var remainingEvaluationDays = Licensing.RemainingEvaluationDays();" );
        // A null value from Licensing.RemainingEvaluationDays means no notification is added, but
        // the counter still advances below.
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( remainingEvaluationDays != null ) {" );
        clonedSourceCodeContext.IncreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "if ( notificationInstructions == null ) {" );
        clonedSourceCodeContext.IncreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "notificationInstructions = new List<NotificationInstruction>();" );
        clonedSourceCodeContext.DecreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "notificationInstructions.Add( new NotificationInstruction {" );
        clonedSourceCodeContext.IncreaseTab();
        // Every field of the emitted notification is wrapped in UiStringConverter.Convert,
        // including the number passed for Duration and the day count passed for Title.
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "Action = UiStringConverter.Convert( \"ShowNag\" )," );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "Instruction = UiStringConverter.Convert( \"SlideRight\" )," );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "Context = UiStringConverter.Convert( \"Parent\" )," );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "Duration = UiStringConverter.Convert( 6 )," );
        // Reached only after the emitted null check, so GetValueOrDefault yields the real
        // remaining day count, never the default.
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "Title = UiStringConverter.Convert( remainingEvaluationDays.GetValueOrDefault() )," );
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "Message = UiStringConverter.Convert( string.Empty )," );
        // This line passes a format argument, so {0} is replaced here during generation. Group
        // "Retail" emits "Retail:Theme:TrialExpired.png".
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "BackgroundImage = UiStringConverter.Convert( \"{0}:Theme:TrialExpired.png\" )", clonedSourceCodeContext.Project.GroupName );
        clonedSourceCodeContext.DecreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "} );" );
        clonedSourceCodeContext.DecreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        clonedSourceCodeContext.DecreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        // The increment sits outside both ifs, so it runs on every call whether or not a
        // notification was added.
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "_count++;" );
        sw.WriteLine();

        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "return notificationInstructions;" );

        clonedSourceCodeContext.DecreaseTab();
        sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }

      sw.WriteLine();

      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// Get Authentication Mode" );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "///  " );
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // Emits a helper inside ViewProcessUiOutputs that reads the "AuthenticationMode" setting
      // through a settings source chosen at compile time of the generated code.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "protected string GetAuthenticationMode() {" );
      clonedSourceCodeContext.IncreaseTab();

      // The preprocessor lines are written indented, which C# accepts. Under NET472 the setting
      // comes from SystemConfiguration, under NET5_0 from AppSettings. Only those two target
      // symbols declare authenticationMode for the return below.
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "#if NET472" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "var authenticationMode = SystemConfiguration.Instance.GetSettingString( \"AuthenticationMode\" );" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "#elif NET5_0" );
      clonedSourceCodeContext.IncreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "var authenticationMode = AppSettings.Instance.GetSettingString( \"AuthenticationMode\" );" );
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "#endif" );

      sw.WriteLine();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "return authenticationMode;" );

      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      // Closes ViewProcessUiOutputs, the last type written in the namespace.
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      #endregion

      // Back at the starting level to close the namespace. The IncreaseTab and DecreaseTab calls
      // above balance out, so the final brace sits at the copied context's original indentation.
      clonedSourceCodeContext.DecreaseTab();
      sw.WriteLine( "".PadLeft( clonedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      // The StringWriter is read only once, here. OutputClass passes the result straight to
      // FileWriter.
      return sw.ToString();
    }
  }
}
