/*
 * Declares the keyword and punctuation tokens of a grammar built on the Irony parser library, and
 * keeps each one in a public property so rule-building code can refer to it by name. Every
 * property is null until Initialize runs. Initialize first performs the inherited setup, then
 * assigns each property, nearly all through the inherited ToTerm, whose string argument is the
 * exact source text that term stands for. Two steps differ: the inherited Dot terminal gets an
 * extra flag, and LineComment is built as a free-text literal that reads up to a line break. Rules
 * that read these properties therefore have to be created after Initialize has run.
 */
using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;
using System;
using System.Collections.Generic;

namespace VelroLor.Grammar.Process.Grammar
{
    /// <summary>
    /// ToTerm and Dot are not declared here, so they come from TerminalBase or its own bases, as
    /// does the virtual Initialize overridden below. The terms live in settable properties. A rule
    /// built from one holds that object, so assigning a new term to a property later does not
    /// change rules that were already built.
    /// </summary>
    public class ProcessTerminal : TerminalBase
    {
        /// <summary>
        /// Every property in this class stays null until Initialize assigns it, and each one
        /// declared here does get a value there. The assignments are not in the same order as these
        /// declarations, so find a property by name in Initialize to see the text it matches.
        /// </summary>
        public KeyTerm AddTerm { get; set; }

        public KeyTerm AmpersandTerm { get; set; }

        public KeyTerm AppSettingTerm { get; set; }

        public KeyTerm BaseTypeTerm { get; set; }

        public KeyTerm BeginBlockScopeTerm { get; set; }

        public KeyTerm BeginInstructionTerm { get; set; }

        public KeyTerm BeginProcessTerm { get; set; }

        public KeyTerm BeginScopeTerm { get; set; }

        public KeyTerm CalendarTerm { get; set; }

        public KeyTerm CaseInsensitiveContainsTerm { get; set; }

        public KeyTerm CaseInsensitiveEndsWithTerm { get; set; }

        public KeyTerm CaseInsensitiveEqualsTerm { get; set; }

        public KeyTerm CaseInsensitiveNotEqualsTerm { get; set; }

        public KeyTerm CaseInsensitiveStartsWithTerm { get; set; }

        public KeyTerm CastToTerm { get; set; }

        public KeyTerm ClearTerm { get; set; }

        public KeyTerm CloseAngleTerm { get; set; }

        public KeyTerm CloseBracketTerm { get; set; }

        public KeyTerm CloseParenthesisTerm { get; set; }

        public KeyTerm ColumnsTerm { get; set; }

        public KeyTerm CommaTerm { get; set; }

        public KeyTerm ConcatenateTerm { get; set; }

        public KeyTerm ContainsErrorTerm { get; set; }

        public KeyTerm ContainsNoErrorTerm { get; set; }

        public KeyTerm ContainsTerm { get; set; }

        public KeyTerm ConvertEventRegistrationArrayTerm { get; set; }

        public KeyTerm ConvertEventRegistrationTerm { get; set; }

        public KeyTerm ConvertTerm { get; set; }

        public KeyTerm ConvertToEventRegistrationTerm { get; set; }

        public KeyTerm ConvertToIdStringTerm { get; set; }

        public KeyTerm ConvertToIdentityTokenTerm { get; set; }

        public KeyTerm ConvertToUiStringTerm { get; set; }

        public KeyTerm ConvertToYesNoQuestionTerm { get; set; }

        public KeyTerm CopyTerm { get; set; }

        public KeyTerm CopyListTerm { get; set; }

        public KeyTerm CreateFromTerm { get; set; }

        public KeyTerm CreateInstanceTerm { get; set; }

        public KeyTerm CreateListTerm { get; set; }

        public KeyTerm CreateTerm { get; set; }

        public KeyTerm CurrencyTerm { get; set; }

        /// <summary>
        /// The four transport forms here, their Derived forms and their End forms line up by text.
        /// Each closing keyword is the opening keyword with End in front, so
        /// RestDataTransferProcess pairs with EndRestDataTransferProcess, and
        /// DerivedRestDataTransferProcess pairs with EndDerivedRestDataTransferProcess.
        /// </summary>
        public KeyTerm RestDataTransferProcessTerm { get; set; }

        public KeyTerm SoapDataTransferProcessTerm { get; set; }

        public KeyTerm GrpcDataTransferProcessTerm { get; set; }

        public KeyTerm ExternalDataTransferProcessTerm { get; set; }

        public KeyTerm DateTerm { get; set; }

        public KeyTerm DebugTerm { get; set; }

        public KeyTerm DecimalTerm { get; set; }

        public KeyTerm DeleteEntitiesTerm { get; set; }

        public KeyTerm DerivedRestDataTransferProcessTerm { get; set; }

        public KeyTerm DerivedSoapDataTransferProcessTerm { get; set; }

        public KeyTerm DerivedGrpcDataTransferProcessTerm { get; set; }

        public KeyTerm DerivedExternalDataTransferProcessTerm { get; set; }

        public KeyTerm DescriptionTerm { get; set; }

        public KeyTerm DifferenceInDaysTerm { get; set; }

        public KeyTerm DifferenceInMonthsTerm { get; set; }

        public KeyTerm DifferenceInYearsTerm { get; set; }

        public KeyTerm DynamicCreateInstanceTerm { get; set; }

        public KeyTerm DynamicCreateListTerm { get; set; }

        public KeyTerm DynamicOrderByTerm { get; set; }

        public KeyTerm ElseIfTerm { get; set; }

        public KeyTerm ElseTerm { get; set; }

        public KeyTerm EndBlockScopeTerm { get; set; }

        public KeyTerm EndRestDataTransferProcessTerm { get; set; }

        public KeyTerm EndDerivedRestDataTransferProcessTerm { get; set; }

        public KeyTerm EndSoapDataTransferProcessTerm { get; set; }

        public KeyTerm EndGrpcDataTransferProcessTerm { get; set; }

        public KeyTerm EndExternalDataTransferProcessTerm { get; set; }

        public KeyTerm EndDerivedSoapDataTransferProcessTerm { get; set; }

        public KeyTerm EndDerivedGrpcDataTransferProcessTerm { get; set; }

        public KeyTerm EndDerivedExternalDataTransferProcessTerm { get; set; }

        public KeyTerm EndHeaderInputsTerm { get; set; }

        public KeyTerm EndProcessTerm { get; set; }

        public KeyTerm EndQueryInputsTerm { get; set; }

        public KeyTerm EndRestServiceEndpointTerm { get; set; }

        public KeyTerm EndScopeTerm { get; set; }

        public KeyTerm EndGrpcServiceEndpointTerm { get; set; }

        public KeyTerm EndsWithTerm { get; set; }

        public KeyTerm EndViewProcessTerm { get; set; }

        public KeyTerm EntityFactoryTerm { get; set; }

        public KeyTerm EntityListTerm { get; set; }

        public KeyTerm EntityTerm { get; set; }

        public KeyTerm EnumerationTerm { get; set; }

        public KeyTerm EqualTerm { get; set; }

        public KeyTerm EventTerm { get; set; }

        public KeyTerm ExecuteAllScheduledEventsTerm { get; set; }

        public KeyTerm ExecuteAsyncTerm { get; set; }

        public KeyTerm ExecuteDataTransferProcessTerm { get; set; }

        public KeyTerm ExecuteDerivedProcessTerm { get; set; }

        public KeyTerm ExecuteDerivedDataTransferProcessTerm { get; set; }

        public KeyTerm ExecuteElementProcessTerm { get; set; }

        public KeyTerm ExecuteEntityProcessTerm { get; set; }

        public KeyTerm ExecuteViewProcessTerm { get; set; }

        public KeyTerm ExecutionPriorityTerm { get; set; }

        public KeyTerm ExecuteExternalProcessTerm { get; set; }

        public KeyTerm FieldContainerTerm { get; set; }

        public KeyTerm FieldMapTerm { get; set; }

        public KeyTerm ForTerm { get; set; }

        public KeyTerm FormatTerm { get; set; }

        public KeyTerm ForwardSlashTerm { get; set; }

        public KeyTerm GenerateUniqueIdentifierTerm { get; set; }

        public KeyTerm GetPropertyChangesTerm { get; set; }

        public KeyTerm HeaderInputsTerm { get; set; }

        public KeyTerm IdTerm { get; set; }

        public KeyTerm IfTerm { get; set; }

        public KeyTerm InputsTerm { get; set; }

        public KeyTerm IntegerTerm { get; set; }

        public KeyTerm IsEqualToTerm { get; set; }

        public KeyTerm IsFalseTerm { get; set; }

        public KeyTerm IsGreaterThanOrEqualToTerm { get; set; }

        public KeyTerm IsGreaterThanTerm { get; set; }

        public KeyTerm IsLessThanOrEqualToTerm { get; set; }

        public KeyTerm IsLessThanTerm { get; set; }

        public KeyTerm IsNotEqualToTerm { get; set; }

        public KeyTerm IsServiceEventTerm { get; set; }

        public KeyTerm IsTrueTerm { get; set; }

        public KeyTerm IterationsTerm { get; set; }

        public KeyTerm JoinQueryTerm { get; set; }

        public KeyTerm JoinTerm { get; set; }

        /// <summary>
        /// The one member that is not a KeyTerm. Instead of a fixed word, it reads a run of free
        /// text that ends at a line break, as set up in Initialize.
        /// </summary>
        public FreeTextLiteral LineComment { get; set; }

        public KeyTerm ListItemTypeTerm { get; set; }

        public KeyTerm ListTerm { get; set; }

        public KeyTerm LoadResultsTerm { get; set; }

        public KeyTerm MakeChoiceBasedOnTerm { get; set; }

        public KeyTerm MaximumNumberOfResultsTerm { get; set; }

        public KeyTerm MergeTerm { get; set; }

        public KeyTerm NameTerm { get; set; }

        public KeyTerm NullSafeContainsTerm { get; set; }

        public KeyTerm NullableCaseInsensitiveContainsTerm { get; set; }

        /// <summary>
        /// Named without the Term ending its neighbours use, as is
        /// NullableCaseInsensitiveStartsWith below; search for these exact names when tracing where
        /// they are used.
        /// </summary>
        public KeyTerm NullableCaseInsensitiveEndsWith { get; set; }

        public KeyTerm NullableCaseInsensitiveEqualsTerm { get; set; }

        public KeyTerm NullableCaseInsensitiveNotEqualsTerm { get; set; }

        public KeyTerm NullableCaseInsensitiveStartsWith { get; set; }

        public KeyTerm NullableEqualsTerm { get; set; }

        public KeyTerm NullableGreaterThanOrEqualToTerm { get; set; }

        public KeyTerm NullableGreaterThanTerm { get; set; }

        public KeyTerm NullableLessThanOrEqualToTerm { get; set; }

        public KeyTerm NullableLessThanTerm { get; set; }

        public KeyTerm NullableNotEqualsTerm { get; set; }

        public KeyTerm OpenAngleTerm { get; set; }

        public KeyTerm OpenBracketTerm { get; set; }

        public KeyTerm OpenParenthesisTerm { get; set; }

        /// <summary>
        /// The three Optional terms carry the question mark inside their text (Date?, Decimal? and
        /// Integer?), so each is a single term of its own, distinct from the plain type keyword and
        /// from QuestionMarkTerm.
        /// </summary>
        public KeyTerm OptionalDateTerm { get; set; }

        public KeyTerm OptionalDecimalTerm { get; set; }

        public KeyTerm OptionalIntegerTerm { get; set; }

        public KeyTerm OutputsTerm { get; set; }

        public KeyTerm OverrideTerm { get; set; }

        public KeyTerm ProcessDescriptionTerm { get; set; }

        public KeyTerm ProcessIdTerm { get; set; }

        public KeyTerm ProcessOnEntityTerm { get; set; }

        public KeyTerm ProcessOnViewTerm { get; set; }

        public KeyTerm PropertiesTerm { get; set; }

        public KeyTerm QueryInputsTerm { get; set; }

        public KeyTerm QuestionMarkTerm { get; set; }

        public KeyTerm QuoteTerm { get; set; }

        public KeyTerm RaiseErrorsTerm { get; set; }

        public KeyTerm RemoveTerm { get; set; }

        public KeyTerm ReplaceTerm { get; set; }

        public KeyTerm RestServiceEndpointTerm { get; set; }

        public KeyTerm RetrieveDateTerm { get; set; }

        public KeyTerm RetrieveDecimalTerm { get; set; }

        public KeyTerm RetrieveHistoryAfterTerm { get; set; }

        public KeyTerm RetrieveHistoryBeforeTerm { get; set; }

        public KeyTerm RetrieveInputParameterTerm { get; set; }

        public KeyTerm RetrieveIntegerTerm { get; set; }

        public KeyTerm RetrievePageVersionTerm { get; set; }

        public KeyTerm RetrieveTextTerm { get; set; }

        public KeyTerm RetrieveYesNoQuestionTerm { get; set; }

        public KeyTerm SaveEntitiesTerm { get; set; }

        public KeyTerm SaveForDisplayTerm { get; set; }

        public KeyTerm ScheduleEventTerm { get; set; }

        public KeyTerm SetVariableValueTerm { get; set; }

        public KeyTerm ShapeCommentTerm { get; set; }

        public KeyTerm GrpcServiceEndpointTerm { get; set; }

        public KeyTerm SourceTerm { get; set; }

        public KeyTerm SplitTerm { get; set; }

        public KeyTerm StartsWithTerm { get; set; }

        public KeyTerm SuppressTerm { get; set; }

        public KeyTerm TestTerm { get; set; }

        public KeyTerm TextTerm { get; set; }

        public KeyTerm ThenTerm { get; set; }

        public KeyTerm TrimTerm { get; set; }

        public KeyTerm ToCurrencyTerm { get; set; }

        public KeyTerm ToTextTerm { get; set; }

        public KeyTerm ToIntegerTerm { get; set; }

        public KeyTerm ToDateTerm { get; set; }

        public KeyTerm ToDecimalTerm { get; set; }

        public KeyTerm TypeOfTerm { get; set; }

        public KeyTerm TypeTerm { get; set; }

        public KeyTerm UIEntityListTerm { get; set; }

        public KeyTerm UIEntityTerm { get; set; }

        public KeyTerm UsesTerm { get; set; }

        public KeyTerm UpdateInputParameterTerm { get; set; }

        public KeyTerm UriTemplateTerm { get; set; }

        public KeyTerm ValidationCheckTerm { get; set; }

        public KeyTerm ValidationResultHandlerTerm { get; set; }

        public KeyTerm ValidationResultTerm { get; set; }

        public KeyTerm ValidationTerm { get; set; }

        public KeyTerm ViewProcessTerm { get; set; }

        public KeyTerm AddYearsTerm { get; set; }

        public KeyTerm SubtractYearsTerm { get; set; }

        public KeyTerm AddMonthsTerm { get; set; }

        public KeyTerm SubtractMonthsTerm { get; set; }

        public KeyTerm AddDaysTerm { get; set; }

        public KeyTerm SubtractDaysTerm { get; set; }

        public KeyTerm AddHoursTerm { get; set; }

        public KeyTerm SubtractHoursTerm { get; set; }

        public KeyTerm AddMinutesTerm { get; set; }

        public KeyTerm SubtractMinutesTerm { get; set; }

        public KeyTerm AddSecondsTerm { get; set; }

        public KeyTerm SubtractSecondsTerm { get; set; }

        public KeyTerm AddMillisecondsTerm { get; set; }

        public KeyTerm SubtractMillisecondsTerm { get; set; }

        public KeyTerm WhenValueIsTerm { get; set; }

        public KeyTerm OpenParenthesesTerm { get; set; }

        public KeyTerm CloseParenthesesTerm { get; set; }

        public KeyTerm TodayTerm { get; set; }

        public KeyTerm NowTerm { get; set; }

        public KeyTerm SystemDateTerm { get; set; }

        public KeyTerm MonthTerm { get; set; }

        public KeyTerm DayTerm { get; set; }

        public KeyTerm YearTerm { get; set; }

        public KeyTerm NumberOfDaysInYearTerm { get; set; }

        public KeyTerm NumberOfDaysInMonthTerm { get; set; }

        public KeyTerm DayOfWeekTerm { get; set; }

        public KeyTerm EncryptionTerm { get; set; }

        public KeyTerm EncodeTerm { get; set; }

        public KeyTerm DecodeTerm { get; set; }

        public KeyTerm EncodeIdentityTerm { get; set; }

        public KeyTerm DecodeIdentityTerm { get; set; }

        public KeyTerm YearsBetweenTerm { get; set; }

        public KeyTerm MonthsBetweenTerm { get; set; }

        public KeyTerm WeeksBetweenTerm { get; set; }

        public KeyTerm DaysBetweenTerm { get; set; }

        public KeyTerm HoursBetweenTerm { get; set; }

        public KeyTerm MinutesBetweenTerm { get; set; }

        public KeyTerm MinimumOfTerm { get; set; }

        public KeyTerm MaximumOfTerm { get; set; }

        public KeyTerm RoundTerm { get; set; }

        public KeyTerm PowerOfTerm { get; set; }

        public KeyTerm ModulusOfTerm { get; set; }

        public KeyTerm AbsoluteValueOfTerm { get; set; }

        public KeyTerm CeilingTerm { get; set; }

        public KeyTerm FloorTerm { get; set; }

        public KeyTerm NaturalLogTerm { get; set; }

        public KeyTerm TruncateTerm { get; set; }

        public KeyTerm LeftTerm { get; set; }

        public KeyTerm RightTerm { get; set; }

        public KeyTerm PassesLuhnCheckTerm { get; set; }

        public KeyTerm IndexOfTerm { get; set; }

        public KeyTerm SubTextTerm { get; set; }

        public KeyTerm ToLowercaseTerm { get; set; }

        public KeyTerm ToUppercaseTerm { get; set; }

        public KeyTerm LengthTerm { get; set; }

        public KeyTerm ToBase64TextTerm { get; set; }

        public KeyTerm RandomTerm { get; set; }

        public KeyTerm AddRangeTerm { get; set; }

        public KeyTerm MergeRangeTerm { get; set; }

        public KeyTerm CastTerm { get; set; }

        public KeyTerm SumTerm { get; set; }

        public KeyTerm ExistsTerm { get; set; }

        public KeyTerm CountTerm { get; set; }

        public KeyTerm DistinctTerm { get; set; }

        /// <summary>
        /// Fills every term property. The order is the inherited setup first, then the assignments,
        /// with one flag change on the inherited Dot among them. Most assignments pass the keyword
        /// or symbol text to ToTerm: for example, BeginProcessTerm gets the text BeginProcess and
        /// EqualTerm gets =. LineComment is the exception and is constructed directly. After this
        /// returns, no property declared here is null, which is what grammar rules built on this
        /// object depend on.
        /// </summary>
        public override void Initialize()
        {
            // Runs the base setup before anything here. Dot, used further down, is declared in the
            // base chain and has to hold an object by then, because calling SetFlag on null would
            // throw a NullReferenceException.
            base.Initialize();
            // Each string passed to ToTerm is the literal text of the term, not a label for it.
            // AmpersandTerm stands for the single character &, while AppSettingTerm stands for the
            // word AppSetting. Editing a string here changes the text that every rule using that
            // property expects.
            AmpersandTerm = ToTerm("&");
            AppSettingTerm = ToTerm("AppSetting");
            BaseTypeTerm = ToTerm("BaseType");
            BeginBlockScopeTerm = ToTerm("BeginBlockScope");
            BeginInstructionTerm = ToTerm("BeginInstruction");
            BeginProcessTerm = ToTerm("BeginProcess");
            BeginScopeTerm = ToTerm("BeginScope");
            CalendarTerm = ToTerm("Calendar");
            // The CaseInsensitive set has five tests: Contains, EndsWith, Equals, NotEquals and
            // StartsWith. The Nullable set assigned later repeats those five with a Nullable
            // prefix and adds six plain comparisons: Equals, NotEquals and the four ordering
            // forms.
            CaseInsensitiveContainsTerm = ToTerm("CaseInsensitiveContains");
            CaseInsensitiveEndsWithTerm = ToTerm("CaseInsensitiveEndsWith");
            CaseInsensitiveEqualsTerm = ToTerm("CaseInsensitiveEquals");
            CaseInsensitiveNotEqualsTerm = ToTerm("CaseInsensitiveNotEquals");
            CaseInsensitiveStartsWithTerm = ToTerm("CaseInsensitiveStartsWith");
            CastToTerm = ToTerm("CastTo");
            // The Angle terms are < and >. The Bracket terms are the curly braces, } here and {
            // further down. The Parenthesis terms are the round ones, so OpenBracketTerm and
            // CloseBracketTerm never stand for square brackets.
            CloseAngleTerm = ToTerm(">");
            CloseBracketTerm = ToTerm("}");
            CloseParenthesisTerm = ToTerm(")");
            ColumnsTerm = ToTerm("Columns");
            ContainsErrorTerm = ToTerm("ContainsError");
            ContainsNoErrorTerm = ToTerm("ContainsNoError");
            ConvertEventRegistrationArrayTerm = ToTerm("ConvertEventRegistrationArray");
            ConvertEventRegistrationTerm = ToTerm("ConvertEventRegistration");
            ConvertToEventRegistrationTerm = ToTerm("ConvertToEventRegistration");
            CreateFromTerm = ToTerm("CreateFrom");
            CreateInstanceTerm = ToTerm("CreateInstance");
            CreateListTerm = ToTerm("CreateList");
            CreateTerm = ToTerm("Create");
            CurrencyTerm = ToTerm("Currency");
            RestDataTransferProcessTerm = ToTerm("RestDataTransferProcess");
            SoapDataTransferProcessTerm = ToTerm("SoapDataTransferProcess");
            GrpcDataTransferProcessTerm = ToTerm("GrpcDataTransferProcess");
            ExternalDataTransferProcessTerm = ToTerm("ExternalDataTransferProcess");
            DateTerm = ToTerm("Date");
            DebugTerm = ToTerm("Debug");
            DeleteEntitiesTerm = ToTerm("DeleteEntities");
            DescriptionTerm = ToTerm("Description");
            DerivedRestDataTransferProcessTerm = ToTerm("DerivedRestDataTransferProcess");
            DerivedSoapDataTransferProcessTerm = ToTerm("DerivedSoapDataTransferProcess");
            DerivedGrpcDataTransferProcessTerm = ToTerm("DerivedGrpcDataTransferProcess");
            DerivedExternalDataTransferProcessTerm = ToTerm("DerivedExternalDataTransferProcess");
            DifferenceInDaysTerm = ToTerm("DifferenceInDays");
            DifferenceInMonthsTerm = ToTerm("DifferenceInMonths");
            DifferenceInYearsTerm = ToTerm("DifferenceInYears");
            // Dot comes from the base chain and is the only inherited term touched here. SetFlag
            // adds IsMemberSelect to the flags Dot already has rather than replacing them, marking
            // it for Irony as a member-selection operator, as in an a.b access.
            Dot.SetFlag(TermFlags.IsMemberSelect);
            DynamicCreateInstanceTerm = ToTerm("DynamicCreateInstance");
            DynamicCreateListTerm = ToTerm("DynamicCreateList");
            DynamicOrderByTerm = ToTerm("DynamicOrderBy");
            ElseIfTerm = ToTerm("ElseIf");
            ElseTerm = ToTerm("Else");
            EndBlockScopeTerm = ToTerm("EndBlockScope");
            EndRestDataTransferProcessTerm = ToTerm("EndRestDataTransferProcess");
            EndDerivedRestDataTransferProcessTerm = ToTerm("EndDerivedRestDataTransferProcess");
            EndSoapDataTransferProcessTerm = ToTerm("EndSoapDataTransferProcess");
            EndGrpcDataTransferProcessTerm = ToTerm("EndGrpcDataTransferProcess");
            EndExternalDataTransferProcessTerm = ToTerm("EndExternalDataTransferProcess");
            EndDerivedSoapDataTransferProcessTerm = ToTerm("EndDerivedSoapDataTransferProcess");
            EndDerivedGrpcDataTransferProcessTerm = ToTerm("EndDerivedGrpcDataTransferProcess");
            EndDerivedExternalDataTransferProcessTerm = ToTerm("EndDerivedExternalDataTransferProcess");
            // HeaderInputs and QueryInputs have closing forms built the same way, EndHeaderInputs
            // and EndQueryInputs. So do RestServiceEndpoint and GrpcServiceEndpoint, with
            // EndRestServiceEndpoint and EndGrpcServiceEndpoint.
            EndHeaderInputsTerm = ToTerm("EndHeaderInputs");
            EndProcessTerm = ToTerm("EndProcess");
            EndQueryInputsTerm = ToTerm("EndQueryInputs");
            EndRestServiceEndpointTerm = ToTerm("EndRestServiceEndpoint");
            EndScopeTerm = ToTerm("EndScope");
            EndGrpcServiceEndpointTerm = ToTerm("EndGrpcServiceEndpoint");
            EndViewProcessTerm = ToTerm("EndViewProcess");
            EntityFactoryTerm = ToTerm("EntityFactory");
            EntityListTerm = ToTerm("EntityList");
            EntityTerm = ToTerm("Entity");
            EnumerationTerm = ToTerm("Enumeration");
            EqualTerm = ToTerm("=");
            EventTerm = ToTerm("Event");
            ExecuteAllScheduledEventsTerm = ToTerm("ExecuteAllScheduledEvents");
            ExecuteAsyncTerm = ToTerm("ExecuteAsync");
            ExecuteDataTransferProcessTerm = ToTerm("ExecuteDataTransferProcess");
            ExecuteDerivedProcessTerm = ToTerm("ExecuteDerivedProcess");
            ExecuteDerivedDataTransferProcessTerm = ToTerm("ExecuteDerivedDataTransferProcess");
            ExecuteElementProcessTerm = ToTerm("ExecuteElementProcess");
            ExecuteEntityProcessTerm = ToTerm("ExecuteEntityProcess");
            ExecuteViewProcessTerm = ToTerm("ExecuteViewProcess");
            ExecutionPriorityTerm = ToTerm("ExecutionPriority");
            ExecuteExternalProcessTerm = ToTerm("ExecuteExternalProcess");
            FieldContainerTerm = ToTerm("FieldContainer");
            FieldMapTerm = ToTerm("FieldMap");
            ForTerm = ToTerm("For");
            ForwardSlashTerm = ToTerm("/");
            GetPropertyChangesTerm = ToTerm("GetPropertyChanges");
            HeaderInputsTerm = ToTerm("HeaderInputs");
            // The text is the all-capitals ID, unlike the mixed-case ProcessId assigned further
            // down.
            IdTerm = ToTerm("ID");
            IfTerm = ToTerm("If");
            InputsTerm = ToTerm("Inputs");
            // Nine Is keywords follow, each a whole word. They are the comparisons IsEqualTo,
            // IsNotEqualTo and the four ordering forms, plus IsTrue, IsFalse and IsServiceEvent.
            IsEqualToTerm = ToTerm("IsEqualTo");
            IsFalseTerm = ToTerm("IsFalse");
            IsGreaterThanOrEqualToTerm = ToTerm("IsGreaterThanOrEqualTo");
            IsGreaterThanTerm = ToTerm("IsGreaterThan");
            IsLessThanOrEqualToTerm = ToTerm("IsLessThanOrEqualTo");
            IsLessThanTerm = ToTerm("IsLessThan");
            IsNotEqualToTerm = ToTerm("IsNotEqualTo");
            IsServiceEventTerm = ToTerm("IsServiceEvent");
            IsTrueTerm = ToTerm("IsTrue");
            IterationsTerm = ToTerm("Iterations");
            JoinQueryTerm = ToTerm("JoinQuery");
            JoinTerm = ToTerm("Join");
            // Reads free text from the current position up to the first line break. Both
            // terminators, \n and \r\n, are listed so that a Windows line ending stops the text
            // before its \r: for input abc followed by \r\n the text is abc, whereas with \n alone
            // it would be abc plus a trailing \r. AllowEof lets a last line with no line break
            // after it still match, running to the end of input. The line_comment string is the
            // term's name, not text it matches.
            LineComment = new FreeTextLiteral("line_comment", FreeTextOptions.AllowEof, "\n", "\r\n");
            // Plain assignment replaces whatever flags the literal had, unlike SetFlag on Dot
            // above, so NoAstNode becomes its only flag. With NoAstNode set, Irony builds no AST
            // node for this term, so the text it reads is not carried into the AST.
            LineComment.Flags = TermFlags.NoAstNode;
            ListItemTypeTerm = ToTerm("ListItemType");
            ListTerm = ToTerm("List");
            LoadResultsTerm = ToTerm("LoadResults");
            MakeChoiceBasedOnTerm = ToTerm("MakeChoiceBasedOn");
            MaximumNumberOfResultsTerm = ToTerm("MaximumNumberOfResults");
            NameTerm = ToTerm("Name");
            NullSafeContainsTerm = ToTerm("NullSafeContains");
            NullableCaseInsensitiveContainsTerm = ToTerm("NullableCaseInsensitiveContains");
            NullableCaseInsensitiveEndsWith = ToTerm("NullableCaseInsensitiveEndsWith");
            NullableCaseInsensitiveEqualsTerm = ToTerm("NullableCaseInsensitiveEquals");
            NullableCaseInsensitiveNotEqualsTerm = ToTerm("NullableCaseInsensitiveNotEquals");
            NullableCaseInsensitiveStartsWith = ToTerm("NullableCaseInsensitiveStartsWith");
            NullableEqualsTerm = ToTerm("NullableEquals");
            NullableGreaterThanOrEqualToTerm = ToTerm("NullableGreaterThanOrEqualTo");
            NullableGreaterThanTerm = ToTerm("NullableGreaterThan");
            NullableLessThanOrEqualToTerm = ToTerm("NullableLessThanOrEqualTo");
            NullableLessThanTerm = ToTerm("NullableLessThan");
            NullableNotEqualsTerm = ToTerm("NullableNotEquals");
            OpenAngleTerm = ToTerm("<");
            OpenBracketTerm = ToTerm("{");
            OpenParenthesisTerm = ToTerm("(");
            OptionalDateTerm = ToTerm("Date?");
            OptionalDecimalTerm = ToTerm("Decimal?");
            OptionalIntegerTerm = ToTerm("Integer?");
            OutputsTerm = ToTerm("Outputs");
            OverrideTerm = ToTerm("Override");
            // The whole string is one keyword: two slashes, a space, the word ProcessDescription
            // and a colon. Source has to contain it in exactly this form for this term to match,
            // unlike LineComment, which accepts any text up to a line break.
            ProcessDescriptionTerm = ToTerm("// ProcessDescription:");
            ProcessIdTerm = ToTerm("ProcessId");
            ProcessOnEntityTerm = ToTerm("ProcessOnEntity");
            ProcessOnViewTerm = ToTerm("ProcessOnView");
            PropertiesTerm = ToTerm("Properties");
            QueryInputsTerm = ToTerm("QueryInputs");
            QuestionMarkTerm = ToTerm("?");
            // Stands for one double-quote character; the backslash is C# escaping and is not part
            // of the text.
            QuoteTerm = ToTerm("\"");
            RaiseErrorsTerm = ToTerm("RaiseErrors");
            RestServiceEndpointTerm = ToTerm("RestServiceEndpoint");
            RetrieveDateTerm = ToTerm("RetrieveDate");
            RetrieveDecimalTerm = ToTerm("RetrieveDecimal");
            RetrieveHistoryAfterTerm = ToTerm("RetrieveHistoryAfter");
            RetrieveHistoryBeforeTerm = ToTerm("RetrieveHistoryBefore");
            RetrieveInputParameterTerm = ToTerm("RetrieveInputParameter");
            RetrieveIntegerTerm = ToTerm("RetrieveInteger");
            RetrievePageVersionTerm = ToTerm("RetrievePageVersion");
            RetrieveTextTerm = ToTerm("RetrieveText");
            RetrieveYesNoQuestionTerm = ToTerm("RetrieveYesNoQuestion");
            SaveEntitiesTerm = ToTerm("SaveEntities");
            SaveForDisplayTerm = ToTerm("SaveForDisplay");
            ScheduleEventTerm = ToTerm("ScheduleEvent");
            SetVariableValueTerm = ToTerm("SetVariableValue");
            // Same form as ProcessDescriptionTerm: the slashes, space, word and colon together
            // make up a single keyword.
            ShapeCommentTerm = ToTerm("// ShapeComment:");
            GrpcServiceEndpointTerm = ToTerm("GrpcServiceEndpoint");
            SourceTerm = ToTerm("Source");
            SuppressTerm = ToTerm("Suppress");
            TestTerm = ToTerm("Test");
            ThenTerm = ToTerm("Then");
            TypeOfTerm = ToTerm("TypeOf");
            TypeTerm = ToTerm("Type");
            // The texts are spelled UiEntityList and UiEntity, with a lowercase i, so the property
            // names UIEntityListTerm and UIEntityTerm do not show the exact spelling the terms
            // expect.
            UIEntityListTerm = ToTerm("UiEntityList");
            UIEntityTerm = ToTerm("UiEntity");
            UsesTerm = ToTerm("Uses");
            UpdateInputParameterTerm = ToTerm("UpdateInputParameter");
            UriTemplateTerm = ToTerm("UriTemplate");
            ValidationCheckTerm = ToTerm("ValidationCheck");
            ValidationResultHandlerTerm = ToTerm("ValidationResultHandler");
            ValidationResultTerm = ToTerm("ValidationResult");
            ValidationTerm = ToTerm("Validation");
            ViewProcessTerm = ToTerm("ViewProcess");
            WhenValueIsTerm = ToTerm("WhenValueIs");
            // Seven Add and Subtract pairs follow, one per unit from years down to milliseconds.
            // Each Subtract keyword matches its Add keyword apart from the verb.
            AddYearsTerm = ToTerm("AddYears");
            SubtractYearsTerm = ToTerm("SubtractYears");
            AddMonthsTerm = ToTerm("AddMonths");
            SubtractMonthsTerm = ToTerm("SubtractMonths");
            AddDaysTerm = ToTerm("AddDays");
            SubtractDaysTerm = ToTerm("SubtractDays");
            AddHoursTerm = ToTerm("AddHours");
            SubtractHoursTerm = ToTerm("SubtractHours");
            AddMinutesTerm = ToTerm("AddMinutes");
            SubtractMinutesTerm = ToTerm("SubtractMinutes");
            AddSecondsTerm = ToTerm("AddSeconds");
            SubtractSecondsTerm = ToTerm("SubtractSeconds");
            AddMillisecondsTerm = ToTerm("AddMilliseconds");
            SubtractMillisecondsTerm = ToTerm("SubtractMilliseconds");
            // Same ( and ) texts as OpenParenthesisTerm and CloseParenthesisTerm, assigned
            // earlier; rules can use either property of each pair to stand for that character.
            OpenParenthesesTerm = ToTerm("(");
            CloseParenthesesTerm = ToTerm(")");
            // Today, SystemDate and Now are three distinct keywords; this class only fixes their
            // text.
            TodayTerm = ToTerm("Today");
            SystemDateTerm = ToTerm("SystemDate");
            NowTerm = ToTerm("Now");
            MonthTerm = ToTerm("Month");
            DayTerm = ToTerm("Day");
            YearTerm = ToTerm("Year");
            NumberOfDaysInYearTerm = ToTerm("NumberOfDaysInYear");
            NumberOfDaysInMonthTerm = ToTerm("NumberOfDaysInMonth");
            DayOfWeekTerm = ToTerm("DayOfWeek");
            CommaTerm = ToTerm(",");
            EncryptionTerm = ToTerm("Encryption");
            EncodeTerm = ToTerm("Encode");
            DecodeTerm = ToTerm("Decode");
            EncodeIdentityTerm = ToTerm("EncodeIdentity");
            DecodeIdentityTerm = ToTerm("DecodeIdentity");
            // Six Between keywords, from years down to minutes. Unlike the Add and Subtract set,
            // there is no seconds or milliseconds form.
            YearsBetweenTerm = ToTerm("YearsBetween");
            MonthsBetweenTerm = ToTerm("MonthsBetween");
            WeeksBetweenTerm = ToTerm("WeeksBetween");
            DaysBetweenTerm = ToTerm("DaysBetween");
            HoursBetweenTerm = ToTerm("HoursBetween");
            MinutesBetweenTerm = ToTerm("MinutesBetween");
            MinimumOfTerm = ToTerm("MinimumOf");
            MaximumOfTerm = ToTerm("MaximumOf");
            // ToCurrency, ToText, ToInteger, ToDate and ToDecimal are separate words from the type
            // keywords Currency, Text, Integer, Date and Decimal, which are assigned elsewhere in
            // this method.
            ConvertTerm = ToTerm("Convert");
            ToCurrencyTerm = ToTerm("ToCurrency");
            ToTextTerm = ToTerm("ToText");
            ToIntegerTerm = ToTerm("ToInteger");
            ToDateTerm = ToTerm("ToDate");
            ToDecimalTerm = ToTerm("ToDecimal");
            DecimalTerm = ToTerm("Decimal");
            RoundTerm = ToTerm("Round");
            PowerOfTerm = ToTerm("PowerOf");
            ModulusOfTerm = ToTerm("ModulusOf");
            AbsoluteValueOfTerm = ToTerm("AbsoluteValueOf");
            CeilingTerm = ToTerm("Ceiling");
            FloorTerm = ToTerm("Floor");
            NaturalLogTerm = ToTerm("NaturalLog");
            TruncateTerm = ToTerm("Truncate");
            FormatTerm = ToTerm("Format");
            ConvertToIdStringTerm = ToTerm("ConvertToIdString");
            ConvertToIdentityTokenTerm = ToTerm("ConvertToIdentityToken");
            ConvertToUiStringTerm = ToTerm("ConvertToUiString");
            ConcatenateTerm = ToTerm("Concatenate");
            ReplaceTerm = ToTerm("Replace");
            ConvertToYesNoQuestionTerm = ToTerm("ConvertToYesNoQuestion");
            SplitTerm = ToTerm("Split");
            TrimTerm = ToTerm("Trim");
            GenerateUniqueIdentifierTerm = ToTerm("GenerateUniqueIdentifier");
            ContainsTerm = ToTerm("Contains");
            StartsWithTerm = ToTerm("StartsWith");
            EndsWithTerm = ToTerm("EndsWith");
            LeftTerm = ToTerm("Left");
            RightTerm = ToTerm("Right");
            PassesLuhnCheckTerm = ToTerm("PassesLuhnCheck");
            IndexOfTerm = ToTerm("IndexOf");
            SubTextTerm = ToTerm("SubText");
            ToLowercaseTerm = ToTerm("ToLowercase");
            ToUppercaseTerm = ToTerm("ToUppercase");
            LengthTerm = ToTerm("Length");
            ToBase64TextTerm = ToTerm("ToBase64Text");
            IntegerTerm = ToTerm("Integer");
            TextTerm = ToTerm("Text");
            RandomTerm = ToTerm("Random");
            // The list keywords Add, Clear, Merge and Remove come first. MergeRange and AddRange
            // are separate whole-word keywords with their own text, not Add or Merge plus a
            // suffix.
            AddTerm = ToTerm("Add");
            ClearTerm = ToTerm("Clear");
            MergeTerm = ToTerm("Merge");
            RemoveTerm = ToTerm("Remove");
            MergeRangeTerm = ToTerm("MergeRange");
            AddRangeTerm = ToTerm("AddRange");
            CastTerm = ToTerm("Cast");
            SumTerm = ToTerm("Sum");
            ExistsTerm = ToTerm("Exists");
            CountTerm = ToTerm("Count");
            DistinctTerm = ToTerm("Distinct");
            CopyTerm = ToTerm("Copy");
            // This is the last assignment. A term property added to this class also needs an
            // assignment in this method, or it stays null and any rule built from it receives
            // null.
            CopyListTerm = ToTerm("CopyList");
        }
    }
}
