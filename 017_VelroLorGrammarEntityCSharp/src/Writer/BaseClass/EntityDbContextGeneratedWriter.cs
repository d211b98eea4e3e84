/*
 * Generates the C# source of a partial EntityDbContext class for the target project and writes it
 * under the output path, but only once at least one entity is in
 * BaseEntityDeclarationNode.MappedEntities. OutputClass builds the file path and calls
 * GenerateSource, which emits using directives, a namespace, DbSet properties for five fixed types
 * plus one per mapped entity, and a BuildTableMaps method that calls each table map's BuildMap.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    using System.IO;

    using VelroLor.Grammar.Common.Utility;
    using VelroLor.Grammar.Common.CodeContext;
    using VelroLor.Grammar.Entity.Node;

    public class EntityDbContextGeneratedWriter
    {
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // With no mapped entities, neither the source nor the file is produced.
            if (BaseEntityDeclarationNode.MappedEntities.Count > 0)
            {
                // Separators are hard-coded backslashes; OutputPath "C:\out" and ProjectName
                // "Shop" give C:\out\Library\Shop\Repository\EntityDbContext.Generated.cs.
                string filePath = string.Format( @"{0}\Library\{1}\Repository\EntityDbContext.Generated.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
                string fileContent = GenerateSource( sourceCodeContext );
                FileWriter.Write( filePath, fileContent );
            }
        }

        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            StringWriter sw = new StringWriter();
            // Indentation changes are made on this copy from CreateCopy rather than on the passed
            // context.
            SourceCodeContext scc = sourceCodeContext.CreateCopy();

            sw.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using System;" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "using System.Collections.Generic;");
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "using System.Data.Entity;");
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "using System.Linq;" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "using System.Text;" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "using {0}.Model;", scc.Project.ProjectName );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "using {0}.Repository.EFConfiguration;", scc.Project.ProjectName );
            sw.WriteLine();

            // Doubled braces are needed here because this overload applies composite formatting;
            // lines written without arguments, such as the class header, use single braces.
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "namespace {0}.Repository {{", scc.Project.ProjectName ); scc.IncreaseTab();

            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "internal partial class EntityDbContext {" ); scc.IncreaseTab();
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "public DbSet<EventRegistration> EventRegistration { get; set; }");
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "public DbSet<EventProcess> EventProcess { get; set; }");
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "public DbSet<EventProcessHistory> EventProcessHistory { get; set; }");
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "public DbSet<ValidationResult> ValidationResult { get; set; }");
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "public DbSet<SequenceData> SequenceData { get; set; }");
            foreach( MappedEntity me in BaseEntityDeclarationNode.MappedEntities) {
                // Each mapped entity adds one DbSet, typed by ModelSpecificQualifiedName and named
                // by DbSetName; entries are written in list order without removing duplicates.
                sw.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public DbSet<{0}> {1} {{ get; set; }}", me.QualifiedName.ModelSpecificQualifiedName, me.DbSetName );
            }

            sw.WriteLine();
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "private static void BuildTableMaps(DbModelBuilder modelBuilder) {" ); scc.IncreaseTab();
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "CurrencyMap.BuildMap( modelBuilder );" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "NullableCurrencyMap.BuildMap( modelBuilder );" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "EventRegistrationMap.BuildMap( modelBuilder );" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "EventProcessMap.BuildMap( modelBuilder );" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "EventProcessHistoryMap.BuildMap( modelBuilder );" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "ValidationResultMap.BuildMap( modelBuilder );" );
            sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "SequenceDataMap.BuildMap( modelBuilder );" );
            foreach( MappedEntity me in BaseEntityDeclarationNode.MappedEntities ) {
                // The map class is fully qualified from the entity's namespace; Namespace
                // "Shop.Sales" and Name "Order" yield
                // Shop.Sales.Repository.EFConfiguration.OrderMap.BuildMap( modelBuilder );
                sw.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0}.Repository.EFConfiguration.{1}Map.BuildMap( modelBuilder );", me.QualifiedName.Namespace, me.QualifiedName.Name );
            }

            // The three DecreaseTab calls pair with the three IncreaseTab calls, closing the
            // method, the class and the namespace in that order.
            scc.DecreaseTab(); sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "}" );
            scc.DecreaseTab(); sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "}" );

            scc.DecreaseTab(); sw.WriteLine( "".PadLeft(scc.CurrentIndentationAmount) + "}" );

            return sw.ToString();
        }
    }

}
