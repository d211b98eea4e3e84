// ReSharper disable InconsistentNaming

namespace VelroLor.Grammar.View.Grammar
{
  /// <summary>
  /// Holds the literal source text of the view language's keywords and punctuation as compile-time
  /// constants. ViewTerminal.Initialize passes these to ToTerm to build its KeyTerm properties, so
  /// changing a value here changes the text that the matching term recognises.
  /// </summary>
  public static class TerminalKeyWord
  {
    public const string BaseProcessMap = "BaseProcessMap";
    public const string ChangeListItemType = "ChangeListItemType";
    public const string ChangeType = "ChangeType";
    public const string ChoiceDetail = "ChoiceDetail";
    public const string CloseAngleBracket = ">";
    public const string CloseBracket = "}";
    public const string CloseParenthese = ")";
    public const string Colon = ":";
    public const string Comma = ",";
    public const string Container = "Container";
    public const string Content = "Content";
    public const string DataTransfer = "DataTransfer";
    public const string DerivedProcessMap = "DerivedProcessMap";
    /// <summary>
    /// Ascending and descending sort directions are two separate keywords rather than one keyword
    /// with an argument.
    /// </summary>
    public const string DirectionAscending = "DirectionAscending";
    public const string DirectionDescending = "DirectionDescending";
    public const string DownloadMap = "DownloadMap";
    public const string Element = "Element";
    public const string ElementList = "ElementList";
    public const string ElementPack = "ElementPack";
    public const string EndView = "EndView";
    public const string EndElement = "EndElement";
    public const string Entity = "Entity";
    /// <summary>
    /// ViewTerminal stores the term built from this constant in its property named Equal.
    /// </summary>
    public const string Equals = "=";
    public const string Footer = "Footer";
    public const string Group = "Group";
    public const string Header = "Header";
    public const string Id = "Id";
    public const string List = "List";
    public const string NoSecurity = "NoSecurity";
    /// <summary>
    /// OpenAngleBracket and OpenAngle hold the same text, as do CloseAngleBracket and CloseAngle,
    /// and ViewTerminal builds a separate property from each of the four.
    /// </summary>
    public const string OpenAngleBracket = "<";
    public const string OpenBracket = "{";
    public const string OpenParenthese = "(";
    public const string OptionDetail = "OptionDetail";
    public const string OrderBy = "OrderBy";
    public const string ProcessMap = "ProcessMap";
    public const string QueryService = "QueryService";
    public const string Region = "Region";
    public const string Single = "Single";
    public const string SingleContainer = "SingleContainer";
    public const string To = "To";
    public const string UploadMap = "UploadMap";
    public const string Uses = "Uses";
    public const string View = "View";
    /// <summary>
    /// The entries from here on fall outside the alphabetical order above and match the group that
    /// ViewTerminal.Initialize assigns last.
    /// </summary>
    public const string AppSetting = "AppSetting";
    public const string OpenAngle = "<";
    public const string CloseAngle = ">";
    public const string RetrieveInteger = "RetrieveInteger";
    public const string RetrieveDecimal = "RetrieveDecimal";
    public const string RetrieveDate = "RetrieveDate";
    public const string RetrieveText = "RetrieveText";
    public const string RetrieveYesNoQuestion = "RetrieveYesNoQuestion";
  }
}
