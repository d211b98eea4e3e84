/*
 * Generates the C# source of a data-contract class named ALDENORFile for a project's service model
 * layer and writes it to disk. OutputClass builds the target path from the context's output path
 * and project name, gets the text from GenerateSource, and passes both to FileWriter.Write.
 * GenerateSource applies its indentation changes through IncreaseTab and DecreaseTab to the object
 * returned by CreateCopy, with nine increases matched by nine decreases, so each closing brace
 * lands at the same depth as its opener. The emitted class holds one serialized string property,
 * plus constructors and two Convert overloads that copy that property between the service type and
 * the core type reached through a project-prefixed alias.
 */
using System;
using System.IO;
using System.Linq;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    public class ALDENORFileServiceModelWriter
    {
        /// <summary>
        /// Generation finishes before FileWriter.Write is called, so an exception while building
        /// the text stops this method before any write is attempted.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            // The path is built with backslashes, so the output lands under
            // Library\<ProjectName>\Service\Model\ALDENORFile.cs only where that separator is
            // honoured; the file name must match the generated class name ALDENORFile.
            var sourceCodeFilePath = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Service\\Model\\ALDENORFile.cs";
            var sourceCode = GenerateSource( sourceCodeContext );
            FileWriter.Write( sourceCodeFilePath, sourceCode );
        }

        /// <summary>
        /// Each emitted line starts with "".PadLeft of the current indentation amount, which is
        /// that many spaces. For example, an amount of 4 yields four spaces before the text.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // The whole generated file is accumulated in memory here and returned as one string at
            // the end.
            var stringWriter = new StringWriter();
            var localSourceCodeContext = sourceCodeContext.CreateCopy();
            // The first line uses the copy's starting indentation unchanged, so the generated file
            // begins at whatever depth the incoming context held.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}using System.Runtime.Serialization;" );
            stringWriter.WriteLine();
            // Inside these interpolated strings, a doubled brace produces one literal brace in the
            // output, and single braces mark interpolation holes. For a project named Shop, this
            // line emits "namespace Shop.Service.Model {".
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}namespace {sourceCodeContext.Project.ProjectName}.Service.Model {{" );
            // Everything up to the matching DecreaseTab near the end, including the alias and the
            // class, is indented one level inside the namespace.
            localSourceCodeContext.IncreaseTab();
            // The alias lets the generated file name both the service ALDENORFile and the core ALDENORFile
            // in one scope; for a project named Shop it reads "using ShopALDENORFile =
            // VelroLor.Core.Model.ALDENORFile;" and every later reference to the core type must use
            // that same prefix.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}using {sourceCodeContext.Project.ProjectName}ALDENORFile = VelroLor.Core.Model.ALDENORFile;" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// ALDENORFile Data Contract" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // The attribute comes from the System.Runtime.Serialization using emitted at the top.
            // Under DataContractSerializer rules, only members marked DataMember are serialized.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}[DataContract]" );
            // Within the generated namespace, the bare name ALDENORFile means this service class.
            // The core type is only reachable through the project-prefixed alias.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}public class ALDENORFile {{" );
            // The extra level indents all members of the generated class.
            localSourceCodeContext.IncreaseTab();
            // Create the default parameter-less constructor
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// Default Parameterless Constructor" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // An instance made with this constructor leaves Base64Content null until the property
            // is set.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}public ALDENORFile() {{}}" );
            stringWriter.WriteLine();
            // Create the parameterized constructor
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// Parameterized Constructor" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // The parameter type uses the alias, so this constructor builds the service object
            // from a core object.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}public ALDENORFile( {sourceCodeContext.Project.ProjectName}ALDENORFile aldeNorFile ) {{" );
            // This level indents the constructor body. The next IncreaseTab indents the single
            // call inside the null check.
            localSourceCodeContext.IncreaseTab();
            // The generated constructor skips Initialize for null, because Initialize reads
            // aldeNorFile.Base64Content without its own check; a null argument yields an instance
            // whose Base64Content stays null.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}if ( aldeNorFile != null ) {{" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}Initialize( aldeNorFile );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );
            // These two closing braces must come in this order: first the if block, then the
            // constructor.
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// Base64Content Auto-Property" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // Base64Content is the only data member, so it is also the only value that crosses
            // serialization.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}[DataMember( Order = 1 )]" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}public string Base64Content {{ get; set; }}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// Initialize ALDENORFile" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // The method is protected, so only this class and its subclasses can call it. It
            // copies the single property from the core object into this instance.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}protected void Initialize( {sourceCodeContext.Project.ProjectName}ALDENORFile aldeNorFile ) {{" );
            localSourceCodeContext.IncreaseTab();
            // If more members are added to the class, each needs its own copy here, in both
            // Convert overloads and as a DataMember to stay in step.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}Base64Content = aldeNorFile.Base64Content;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// Convert from Service Entity ALDENORFile" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // This overload maps the service object to a new core object. A null input returns
            // null, and any other input gets a fresh instance, which requires the core type to
            // have an accessible parameterless constructor.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}public static {sourceCodeContext.Project.ProjectName}ALDENORFile Convert( ALDENORFile aldeNorFile ) {{" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}if ( aldeNorFile == null ) {{" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}return null;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );
            // The new core instance is created only after the null check, so a null input never
            // allocates one.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}var rehydratedALDENORFile = new {sourceCodeContext.Project.ProjectName}ALDENORFile();" );
            // Only Base64Content is copied, which matches the single member copied by Initialize
            // in the other direction.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}rehydratedALDENORFile.Base64Content = aldeNorFile.Base64Content;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}return rehydratedALDENORFile;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// Convert from Service Entity ALDENORFile" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // Unlike the first overload, this one fills an object the caller already holds and
            // returns that same object, so a null aldeNorFile leaves rehydratedALDENORFile untouched; a
            // null rehydratedALDENORFile with non-null input will throw when the property is assigned.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}public static {sourceCodeContext.Project.ProjectName}ALDENORFile Convert( ALDENORFile aldeNorFile, {sourceCodeContext.Project.ProjectName}ALDENORFile rehydratedALDENORFile ) {{" );
            localSourceCodeContext.IncreaseTab();
            // The null check comes before any access to aldeNorFile, so it is never dereferenced
            // when it is null.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}if ( aldeNorFile == null ) {{" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}return rehydratedALDENORFile;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );
            // The property on the caller's object is overwritten, and no other members of that
            // object are touched.
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}rehydratedALDENORFile.Base64Content = aldeNorFile.Base64Content;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}return rehydratedALDENORFile;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );

            // This DecreaseTab and closing brace end the class. The pair after them ends the
            // namespace, and that order restores the indentation to its starting amount.
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( localSourceCodeContext.CurrentIndentationAmount )}}}" );

            // The returned string is the complete file text that OutputClass passes on to
            // FileWriter.Write.
            return stringWriter.ToString();
        }
    }
}
