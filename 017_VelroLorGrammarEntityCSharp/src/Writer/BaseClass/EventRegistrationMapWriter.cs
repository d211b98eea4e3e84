/*
 * Generates the C# source of an Entity Framework 6 mapping class for the EventRegistration entity
 * and writes it to disk. OutputClass works out the target path, asks GenerateSource for the text,
 * and hands both to FileWriter.Write. GenerateSource emits the text line by line into a
 * StringWriter, prefixing each line with spaces from the context's CurrentIndentationAmount.
 * Nesting is tracked by pairing IncreaseTab and DecreaseTab calls on a context obtained from
 * CreateCopy, so every level opened must be closed before the closing braces are written. Apart
 * from the project name, every line of the generated output is fixed text.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
  using VelroLor.Grammar.Common.CodeContext;
  using VelroLor.Grammar.Common.Utility;
  using System.IO;

  public class EventRegistrationMapWriter
  {
    /// <summary>
    /// Entry point for this writer. The output path is assembled with backslash separators, and the
    /// project name is used both as a folder and, inside the generated code, as the namespace root.
    /// For example, OutputPath "C:\Out" and ProjectName "Sample" give
    /// "C:\Out\Library\Sample\Repository\EFConfiguration\EventRegistrationMap.cs".
    /// </summary>
    public static void OutputClass(SourceCodeContext sourceCodeContext)
    {
      string targetFilename = string.Format(@"{0}\Library\{1}\Repository\EFConfiguration\EventRegistrationMap.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);
      string source = GenerateSource(sourceCodeContext);
      FileWriter.Write(targetFilename, source);
    }

    /// <summary>
    /// Builds the whole generated file as one string. Indentation is "".PadLeft(n), which yields n
    /// spaces, where n is the current indentation amount of innerSourceCodeContext. Only the lines
    /// that pass ProjectName as an argument are treated as format strings, so only those lines need
    /// literal braces doubled.
    /// </summary>
    private static string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      StringWriter stringWriter = new StringWriter();

      // All tab changes below go through this object returned by CreateCopy, not through the
      // sourceCodeContext parameter.
      SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

      // The using lines and the namespace line are written at the starting indentation level, L0.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "using System.ComponentModel.DataAnnotations.Schema;");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "using System.Data.Entity;");
      stringWriter.WriteLine();
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "using {0}.Model;", innerSourceCodeContext.Project.ProjectName);
      stringWriter.WriteLine();
      // "{{" is needed here because this call formats the string with ProjectName; it outputs a
      // single opening brace. The namespace matches the Repository\EFConfiguration folder used in
      // OutputClass.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "namespace {0}.Repository.EFConfiguration {{", innerSourceCodeContext.Project.ProjectName);
      innerSourceCodeContext.IncreaseTab();

      // The class and BuildMap are generated as internal, so only code in the same assembly can
      // call BuildMap with its DbModelBuilder. Each IncreaseTab here opens one nesting level:
      // namespace body L1, class body L2, method body L3.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "internal class EventRegistrationMap {");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "internal static void BuildMap( DbModelBuilder modelBuilder ) {");
      innerSourceCodeContext.IncreaseTab();

      // Each mapping statement follows the same pattern:
      // "modelBuilder.Entity<EventRegistration>()" at L3, then IncreaseTab so the fluent calls sit
      // at L4, then DecreaseTab to return to L3. Any new block must keep this pair balanced, or
      // the closing braces at the end will be misaligned.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.EventRegistrationId )");

      // Tells EF that the database generates EventRegistrationId as an identity value on insert,
      // so EF reads it back rather than sending it.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasDatabaseGeneratedOption( DatabaseGeneratedOption.Identity );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      // The generated mapping gives TimeStamp the SQL Server "timestamp" (rowversion) type and
      // marks it as computed and as a concurrency token. EF then includes its original value in
      // UPDATE and DELETE conditions, and a row changed by someone else since it was read causes a
      // concurrency exception.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.TimeStamp )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"timestamp\" )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".IsConcurrencyToken()");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasDatabaseGeneratedOption( DatabaseGeneratedOption.Computed );");

      stringWriter.WriteLine();

      // This DecreaseTab closes the TimeStamp block after the blank line instead of before it. The
      // blank line carries no indentation, so the output is the same and the level is back at L3.
      innerSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      // Each of the three optional self-references maps a nullable foreign key on the same table
      // back to EventRegistration. WithMany() with no argument gives the reverse side no
      // navigation property. WillCascadeOnDelete(false) keeps a deleted row from also deleting the
      // rows that point to it through that key.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasOptional( eventRegistration => eventRegistration.ReversedEventRegistration  )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".WithMany()");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasForeignKey(eventRegistration => eventRegistration.ReversedEventRegistrationId)");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".WillCascadeOnDelete( false );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasOptional( eventRegistration => eventRegistration.ResetToPendingEventRegistration )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".WithMany()");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasForeignKey( eventRegistration => eventRegistration.ResetToPendingEventRegistrationId )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".WillCascadeOnDelete( false );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasOptional( eventRegistration => eventRegistration.ScheduledByEventRegistration )");
      // Unlike the two references above, this one names ScheduledEventRegistrations as the
      // collection on the other end, so EF links both navigation properties to the
      // ScheduledByEventRegistrationId key.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".WithMany( eventRegistration => eventRegistration.ScheduledEventRegistrations )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasForeignKey( eventRegistration => eventRegistration.ScheduledByEventRegistrationId )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".WillCascadeOnDelete( false );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      // The generated mapping stores this and the following date properties as SQL Server
      // datetime2. EF6 maps DateTime to datetime by default, whose range starts in 1753, while
      // datetime2 covers the full .NET DateTime range, including DateTime.MinValue.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.EffectiveDate )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.AddedTime )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.ModifiedTime )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.ExecutedDate )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.ExecutionStartTime )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.ExecutionEndTime )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnType( \"datetime2\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      // The generated mapping makes each of the three user id properties nullable with IsOptional
      // and fixes its column name explicitly. The matching AddedByUser, ExecutedByUser and
      // ModifiedByUser navigation properties are ignored further down, so EF sees these ids only
      // as plain columns and sets up no relationship from them.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.AddedByUserId )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"AddedByUserId\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.ExecutedByUserId )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"ExecutedByUserId\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Property( eventRegistration => eventRegistration.ModifiedByUserId )");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".IsOptional()");
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".HasColumnName( \"ModifiedByUserId\" );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      // Ignore removes a property from the EF model, so it gets no column and no relationship.
      // ReversedByEventRegistration is not the inverse of the ReversedEventRegistration mapping
      // above, because that mapping uses WithMany() without a navigation property.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.ReversedByEventRegistration );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.DeletedByEventRegistration );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.AddedToCreateIntersectionEntry );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.ResetToPendingByEventRegistration );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      // From here, the remaining Ignore blocks are written with no blank line between them. This
      // changes only the layout of the generated file, not its meaning.
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.EventInformation );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.AddedByUser );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.ExecutedByUser );");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "modelBuilder.Entity<EventRegistration>()");
      innerSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + ".Ignore( eventRegistration => eventRegistration.ModifiedByUser );");
      innerSourceCodeContext.DecreaseTab();

      // Closing sequence: this DecreaseTab drops from L3 to L2 before writing the brace that
      // closes BuildMap. The next DecreaseTab drops to L1 for the class brace, and the last drops
      // to L0 for the namespace brace. These closing lines are not format calls, so a single "}"
      // is output as written.
      innerSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
      innerSourceCodeContext.DecreaseTab();

      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");

      innerSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");

      // Returns everything written so far. Each WriteLine ended its line with the environment's
      // default line terminator.
      return stringWriter.ToString();
    }
  }
}
