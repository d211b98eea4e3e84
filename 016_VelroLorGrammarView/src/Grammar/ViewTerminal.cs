/*
 * Turns the keyword and punctuation texts from TerminalKeyWord into Irony KeyTerm objects, one per
 * property, using the ToTerm helper inherited from TerminalBase. Within this class, Initialize is
 * the only place the properties are filled. It runs the base set-up first and then assigns each
 * property in turn, so every property is null until it has run. The property names repeat the
 * constant names, except Equal, which takes the text of TerminalKeyWord.Equals.
 */
using Irony.Parsing;

// ReSharper disable InconsistentNaming

namespace VelroLor.Grammar.View.Grammar
{
  /// <summary>
  /// The purpose of this class is to map the key word tokens to a terminal
  /// </summary>
  public class ViewTerminal : Common.Grammar.TerminalBase
  {
    public KeyTerm BaseProcessMap { get; set; }

    public KeyTerm ChangeListItemType { get; set; }

    public KeyTerm ChangeType { get; set; }

    /// <summary>
    /// Unlike the other properties, ChoiceDetail has a private setter, so only code in this class,
    /// which here means Initialize, can assign it.
    /// </summary>
    public KeyTerm ChoiceDetail { get; private set; }

    public KeyTerm CloseAngleBracket { get; set; }

    public KeyTerm CloseBracket { get; set; }

    public KeyTerm CloseParenthese { get; set; }

    public KeyTerm Colon { get; set; }

    public KeyTerm Comma { get; set; }

    public KeyTerm Container { get; set; }

    public KeyTerm Content { get; set; }

    public KeyTerm DerivedProcessMap { get; set; }

    public KeyTerm DirectionAscending { get; set; }

    public KeyTerm DirectionDescending { get; set; }

    public KeyTerm DownloadMap { get; set; }

    public KeyTerm Element { get; set; }

    public KeyTerm ElementList { get; set; }

    public KeyTerm ElementPack { get; set; }

    public KeyTerm EndElement { get; set; }

    public KeyTerm EndView { get; set; }

    /// <summary>
    /// Holds the term built from TerminalKeyWord.Equals, the = sign.
    /// </summary>
    public KeyTerm Equal { get; set; }

    public KeyTerm Footer { get; set; }

    public KeyTerm Group { get; set; }

    public KeyTerm Header { get; set; }

    public KeyTerm Id { get; set; }

    public KeyTerm List { get; set; }

    public KeyTerm NoSecurity { get; set; }

    public KeyTerm OpenAngleBracket { get; set; }

    public KeyTerm OpenBracket { get; set; }

    public KeyTerm OpenParenthese { get; set; }

    public KeyTerm OptionDetail { get; set; }

    public KeyTerm OrderBy { get; set; }

    public KeyTerm ProcessMap { get; set; }

    public KeyTerm QueryService { get; set; }

    public KeyTerm Region { get; set; }

    public KeyTerm Single { get; set; }

    public KeyTerm SingleContainer { get; set; }

    public KeyTerm To { get; set; }

    public KeyTerm UploadMap { get; set; }

    public KeyTerm Uses { get; set; }

    public KeyTerm View { get; set; }

    public KeyTerm AppSetting { get; set; }

    public KeyTerm OpenAngle { get; set; }

    public KeyTerm CloseAngle { get; set; }

    public KeyTerm RetrieveInteger { get; set; }

    public KeyTerm RetrieveDecimal { get; set; }

    public KeyTerm RetrieveDate { get; set; }

    public KeyTerm RetrieveText { get; set; }

    public KeyTerm RetrieveYesNoQuestion { get; set; }

    /// <summary>
    /// Overrides the base Initialize, so a call made through a TerminalBase reference reaches this
    /// version and sets up the view keywords along with whatever the base prepares.
    /// </summary>
    public override void Initialize()
    {
      // Runs before any ToTerm call below, so the base class set-up is complete when the view
      // keywords are created.
      base.Initialize();

      // Each ToTerm call turns a keyword text into a KeyTerm, the Irony terminal that matches
      // exactly that text. For example, the Uses property below ends up with a term for the word
      // Uses.
      BaseProcessMap = ToTerm(TerminalKeyWord.BaseProcessMap);
      ChangeListItemType = ToTerm(TerminalKeyWord.ChangeListItemType);
      ChangeType = ToTerm(TerminalKeyWord.ChangeType);
      ChoiceDetail = ToTerm(TerminalKeyWord.ChoiceDetail);
      CloseAngleBracket = ToTerm(TerminalKeyWord.CloseAngleBracket);
      CloseBracket = ToTerm(TerminalKeyWord.CloseBracket);
      CloseParenthese = ToTerm(TerminalKeyWord.CloseParenthese);
      Colon = ToTerm(TerminalKeyWord.Colon);
      Comma = ToTerm(TerminalKeyWord.Comma);
      Container = ToTerm(TerminalKeyWord.Container);
      Content = ToTerm(TerminalKeyWord.Content);
      DerivedProcessMap = ToTerm(TerminalKeyWord.DerivedProcessMap);
      DirectionAscending = ToTerm(TerminalKeyWord.DirectionAscending);
      DirectionDescending = ToTerm(TerminalKeyWord.DirectionDescending);
      DownloadMap = ToTerm(TerminalKeyWord.DownloadMap);
      Element = ToTerm(TerminalKeyWord.Element);
      ElementList = ToTerm(TerminalKeyWord.ElementList);
      ElementPack = ToTerm(TerminalKeyWord.ElementPack);
      EndView = ToTerm(TerminalKeyWord.EndView);
      EndElement = ToTerm(TerminalKeyWord.EndElement);
      Equal = ToTerm(TerminalKeyWord.Equals);
      Footer = ToTerm(TerminalKeyWord.Footer);
      Group = ToTerm(TerminalKeyWord.Group);
      Header = ToTerm(TerminalKeyWord.Header);
      Id = ToTerm(TerminalKeyWord.Id);
      List = ToTerm(TerminalKeyWord.List);
      NoSecurity = ToTerm(TerminalKeyWord.NoSecurity);
      OpenAngleBracket = ToTerm(TerminalKeyWord.OpenAngleBracket);
      OpenBracket = ToTerm(TerminalKeyWord.OpenBracket);
      OpenParenthese = ToTerm(TerminalKeyWord.OpenParenthese);
      OptionDetail = ToTerm(TerminalKeyWord.OptionDetail);
      OrderBy = ToTerm(TerminalKeyWord.OrderBy);
      ProcessMap = ToTerm(TerminalKeyWord.ProcessMap);
      QueryService = ToTerm(TerminalKeyWord.QueryService);
      Region = ToTerm(TerminalKeyWord.Region);
      Single = ToTerm(TerminalKeyWord.Single);
      SingleContainer = ToTerm(TerminalKeyWord.SingleContainer);
      To = ToTerm(TerminalKeyWord.To);
      UploadMap = ToTerm(TerminalKeyWord.UploadMap);
      Uses = ToTerm(TerminalKeyWord.Uses);
      View = ToTerm(TerminalKeyWord.View);

      // This last group covers AppSetting, a second pair of angle-bracket terms and the five
      // Retrieve keywords. It is assigned after the alphabetical block but uses nothing from it.
      AppSetting = ToTerm(TerminalKeyWord.AppSetting);
      // Uses the same text as OpenAngleBracket above, and CloseAngle on the next line uses the
      // same text as CloseAngleBracket, so each text is passed to ToTerm twice.
      OpenAngle = ToTerm(TerminalKeyWord.OpenAngle);
      CloseAngle = ToTerm(TerminalKeyWord.CloseAngle);
      RetrieveInteger = ToTerm(TerminalKeyWord.RetrieveInteger);
      RetrieveDecimal = ToTerm(TerminalKeyWord.RetrieveDecimal);
      RetrieveDate = ToTerm(TerminalKeyWord.RetrieveDate);
      RetrieveText = ToTerm(TerminalKeyWord.RetrieveText);
      RetrieveYesNoQuestion = ToTerm(TerminalKeyWord.RetrieveYesNoQuestion);
    }
  }
}
