namespace VelroLor.Grammar.DataTransfer.Parser
{
    using Common.Parser;

    /// <summary>
    /// Main parser that is used when parsing source code.
    /// </summary>
    public abstract class DataTransferParserBase : ParserBase<SourceCodeContext>
    {
        /// <summary>
        /// Clears out and releases any data that is inside the namespace object.
        /// </summary>
        public abstract void Flush();
    }
}
