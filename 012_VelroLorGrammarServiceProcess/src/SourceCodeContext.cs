/*
 * Parser context for the service process grammar that adds typed copying on top of
 * SourceCodeContextBase. Clone builds a fresh instance with the parameterless constructor and
 * passes it, viewed as the base type, to the base Clone with this instance as the source.
 * CreateCopy hides the base method so that it returns that clone typed as SourceCodeContext.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.ServiceProcess;

public class SourceCodeContext : SourceCodeContextBase
{
    public SourceCodeContext()
    {
    }

    public SourceCodeContext(IParserSettings parserSettings) : base(parserSettings)
    {
    }

    public new SourceCodeContext CreateCopy()
    {
        return (SourceCodeContext)Clone();
    }

    public override object Clone()
    {
        SourceCodeContext newSourceCodeContext = new SourceCodeContext();
        Clone(ref newSourceCodeContext, this);
        return newSourceCodeContext;
    }

    protected void Clone(ref SourceCodeContext newSourceCodeContext, SourceCodeContext originalSourceCodeContext)
    {
        SourceCodeContextBase baseSourceCodeContext = newSourceCodeContext;
        base.Clone(ref baseSourceCodeContext, originalSourceCodeContext);
    }
}
