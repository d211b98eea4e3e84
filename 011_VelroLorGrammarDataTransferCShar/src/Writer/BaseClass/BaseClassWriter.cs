/*
 * Creates one SourceCodeContext from the parser settings and passes that same instance to eight
 * writer classes in a fixed order, calling OutputClass on each.
 */
namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass {
    using VelroLor.Grammar.Common.Interface;

    /// <summary>
    /// The base class writer.
    /// </summary>
    public class BaseClassWriter {
        /// <summary>
        /// Writes the base classes.
        /// </summary>
        /// <param name="parserSettings">
        /// The parser settings.
        /// </param>
        public static void WriteBaseClasses(IParserSettings parserSettings) {
            // The context is built once and shared by every writer. CurrencyJsonConverterWriter
            // changes indentation only on the object returned by CreateCopy.
            var sourceCodeContext = new SourceCodeContext(parserSettings);

            JsonUtilityWriter.OutputClass(sourceCodeContext);
            NullableDateJsonConverterWriter.OutputClass(sourceCodeContext);
            NullableDecimalJsonConverterWriter.OutputClass(sourceCodeContext);
            NullableIntegerJsonConverterWriter.OutputClass(sourceCodeContext);
            YesNoQuestionJsonConverterWriter.OutputClass(sourceCodeContext);
            JsonUriStringConverterWriter.OutputClass(sourceCodeContext);

            // The two Currency converter writers run last and get the same context as the others.
            CurrencyJsonConverterWriter.OutputClass(sourceCodeContext);
            NullableCurrencyJsonConverterWriter.OutputClass(sourceCodeContext);
        }
    }
}
