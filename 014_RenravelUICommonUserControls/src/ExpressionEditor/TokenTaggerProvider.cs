using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
  /// <summary>
  /// Provides services for text tags.
  /// </summary>
  public class TokenTaggerProvider : TaggerProviderBase<RenravelTokenTagger>, ICodeDocumentTaggerProvider
  {
    private readonly ClassificationTypeProvider _classificationTypeProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="TokenTaggerProvider"/> class.
    /// </summary>
    /// <exception cref="System.ArgumentNullException"><paramref name="classificationTypeProvider"/> is <c>null</c>.</exception>
    public TokenTaggerProvider(ClassificationTypeProvider classificationTypeProvider)
    {
      if (classificationTypeProvider == null) throw new System.ArgumentNullException("classificationTypeProvider");

      _classificationTypeProvider = classificationTypeProvider;
    }

    public ITagger<TTagger> GetTagger<TTagger>(ICodeDocument document) where TTagger : ITag
    {
      // Only answers requests for tag types that RenravelTokenTagger can serve; all others get
      // null.
      if (typeof(ITagger<TTagger>).IsAssignableFrom(typeof(RenravelTokenTagger)))
      {
        TaggerFactory taggerFactory = new TaggerFactory(this, document);
        // One tagger per document, stored in the document properties under the ITagger<ITokenTag>
        // key, so repeated requests reuse the same instance.
        return (ITagger<TTagger>)document.Properties.GetOrCreateSingleton<RenravelTokenTagger>(typeof(ITagger<ITokenTag>), taggerFactory.CreateTagger);
      }

      return null;
    }

    /// <summary>
    /// Holds the provider and document so CreateTagger can be passed as a parameterless factory
    /// delegate.
    /// </summary>
    public class TaggerFactory
    {
      private readonly ICodeDocument _document;
      private readonly TokenTaggerProvider _provider;

      internal TaggerFactory(TokenTaggerProvider provider, ICodeDocument document)
      {
        _provider = provider;
        _document = document;
      }

      public RenravelTokenTagger CreateTagger()
      {
        return new RenravelTokenTagger(_document, _provider._classificationTypeProvider);
      }
    }
  }
}
