using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging;
using MiriRa.Expression;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
  /// <summary>
  /// Tags syntax elements in a document with Renravel token information.
  /// </summary>
  public class RenravelTokenTagger : TokenTagger
  {
    private readonly ClassificationTypeProvider _classificationTypeProvider;

    public ClassificationTypeProvider ClassificationTypeProvider
    {
      get { return _classificationTypeProvider; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RenravelTokenTagger"/> class.
    /// </summary>
    /// <param name="document">A reference to the <see cref="ICodeDocument"/> with which the token tagger is associated.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="classificationTypeProvider"/> is <c>null</c>.</exception>
    public RenravelTokenTagger(ICodeDocument document, ClassificationTypeProvider classificationTypeProvider)
      : base(document)
    {
      if (classificationTypeProvider == null) throw new System.ArgumentNullException("classificationTypeProvider");

      _classificationTypeProvider = classificationTypeProvider;
    }

    /// <summary>
    /// Classifies the specified tag.
    /// </summary>
    /// <param name="token">The token to classify.</param>
    /// <returns>
    /// A <see cref="IClassificationType"/> instance that represents the classification type of the specified
    /// tag.
    /// </returns>
    public override IClassificationType ClassifyToken(IToken token)
    {
      switch (token.Id)
      {
        case 10:
        case 11:
        case 33:
        case 34:
        case 35:
        case 36:
        case 37:
        case 38:
        case 39:
          return ClassificationTypeProvider.Keyword;
      }

      return null;
    }
  }
}
