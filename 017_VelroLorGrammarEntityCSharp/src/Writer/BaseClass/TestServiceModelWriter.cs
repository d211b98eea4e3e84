/*
 * Generates the source text of a data-contract class named Test and writes it under the project's
 * Service\Model folder. OutputClass builds the target path, asks GenerateSource for the text and
 * hands both to FileWriter.Write. GenerateSource emits the generated file line by line into a
 * StringWriter and prefixes each line with spaces counted from a working context's current
 * indentation. Every IncreaseTab before a nested block is matched by a DecreaseTab before that
 * block's closing brace, so the last brace lands back at the starting indent. The emitted class
 * copies a project-side Test object into serializable properties through Initialize, and Convert
 * turns one back into the project type.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {

    public class TestServiceModelWriter {

        public static void OutputClass ( SourceCodeContext sourceCodeContext ) {

            // The path is joined with literal backslashes rather than Path.Combine, so OutputPath
            // "C:\out" and ProjectName "Sample" give C:\out\Library\Sample\Service\Model\Test.cs.
            var fileName = string.Format ( "{0}\\Library\\{1}\\Service\\Model\\Test.cs",

                sourceCodeContext.OutputPath,
                sourceCodeContext.Project.ProjectName );

            var writerContent = GenerateSource ( sourceCodeContext );

            // The whole text is built in memory first, and FileWriter.Write receives it only once
            // generation has finished.
            FileWriter.Write ( fileName, writerContent );
        }

        /// <summary>
        /// Returns the full text of the generated Test.cs; nothing is written to disk here.
        /// </summary>
        private static string GenerateSource ( SourceCodeContext sourceCodeContext ) {

            var writer = new StringWriter ();

            // Indentation changes below are made on this copy and not on sourceCodeContext itself,
            // while ProjectName is still read from the original context.
            var workingContext = sourceCodeContext.CreateCopy ();

            // "".PadLeft(n) yields n spaces, which is how every emitted line gets its indent; here
            // the indent is whatever the context started with.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using System.Linq;" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            writer.WriteLine ();

            // This WriteLine overload treats its first argument as a composite format string, so
            // the literal brace is written as "{{". Lines written without arguments, such as the
            // plain brace lines below, use single braces.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "namespace {0}.Service.Model {{",

                sourceCodeContext.Project.ProjectName );

            // One tab deeper for everything inside the generated namespace.
            workingContext.IncreaseTab ();
            // For ProjectName "Sample", the alias lets the generated code refer to the project's
            // Utility Test type as SampleTest, which keeps it apart from the generated class that
            // is also named Test.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using {0}Test = {0}.Utility.Test;", sourceCodeContext.Project.ProjectName );
            writer.WriteLine ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// Test Data Contract" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            // [DataContract] together with the [DataMember] attributes below marks which members a
            // DataContractSerializer includes.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "[DataContract]" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public class Test {" );

            workingContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public Test() {}" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// Parameterized Constructor" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated constructor accepts the project-side type through the alias and copies
            // from it only when it is non-null; otherwise every property keeps its default value.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public Test( {0}Test test ) {{",

                sourceCodeContext.Project.ProjectName );

            workingContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "if ( test != null ) {" );

            workingContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "Initialize( test );" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// TestAssertions Auto-Property" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The Order values 1 to 4 fix the order in which the four members are serialized.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "[DataMember( Order = 1 )]" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public List<TestAssertion> TestAssertions { get; set; }" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// AreAllTrue Auto-Property" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "[DataMember( Order = 2 )]" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public bool AreAllTrue { get; set; }" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// AreAllFalse Auto-Property" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "[DataMember( Order = 3 )]" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public bool AreAllFalse { get; set; }" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// IsInconclusive Auto-Property" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "[DataMember( Order = 4 )]" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public bool IsInconclusive { get; set; }" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// Initialize Test" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated Initialize reads test.TestAssertions and the flags without its own
            // null check on test, so the constructor's guard above is what keeps a null argument
            // away from it.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "protected void Initialize( {0}Test test ) {{",

                sourceCodeContext.Project.ProjectName );

            workingContext.IncreaseTab ();
            // Each source assertion is wrapped by a TestAssertion constructor call, and a null
            // list stays null instead of becoming an empty list.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "TestAssertions = test.TestAssertions == null ? null : test.TestAssertions.Select( entity => new TestAssertion( entity ) ).ToList();" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "AreAllTrue = test.AreAllTrue;" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "AreAllFalse = test.AreAllFalse;" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "IsInconclusive = test.IsInconclusive;" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// <summary>" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// Convert from Service Entity Test" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "///" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Convert goes the other way, from this data contract back to the aliased project
            // type, and is emitted as static so callers need no instance.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "public static {0}Test Convert( Test test ) {{",

                sourceCodeContext.Project.ProjectName );

            workingContext.IncreaseTab ();
            // A null input maps to null rather than to an empty object.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "if ( test == null ) {" );

            workingContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "return null;" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "var rehydratedTest = new {0}Test();", sourceCodeContext.Project.ProjectName );

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "if ( test.TestAssertions != null ) {" );

            workingContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "foreach ( var testAssertion in test.TestAssertions ) {" );

            workingContext.IncreaseTab ();
            // Assertions are not assigned as a list. Each one is converted by
            // TestAssertion.Convert and passed to Add together with its TestAssertionName. The
            // three boolean flags are not copied back by this method.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "rehydratedTest.Add( testAssertion.TestAssertionName, TestAssertion.Convert( testAssertion ) );" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "return rehydratedTest;" );

            // Three closing braces follow, for Convert, the class and the namespace. Each is
            // preceded by a DecreaseTab, so the last one returns to the starting indent.
            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );

            workingContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "}" );

            return writer.ToString ();
        }
    }
}
