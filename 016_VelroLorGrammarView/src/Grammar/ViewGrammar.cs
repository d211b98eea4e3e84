/*
 * Defines the Irony grammar for view definition files. A file's root is either a view declaration
 * or an element declaration. The constructor assigns a production to each nonterminal supplied by
 * the generic grammar base, then picks the root. A view body has a fixed order: uses statements,
 * process maps, variable assignments, then header, region, content and footer blocks. Block bodies
 * are lists of lines that can contain nested blocks, so views nest to any depth. The two private
 * helpers flag keyword texts as reserved and mark single-child nonterminals as transient before
 * the rules are built.
 */
namespace VelroLor.Grammar.View.Grammar
{
    using VelroLor.Grammar.Common.Grammar;
    using Irony.Parsing;

    /// <summary>
    /// The grammar for the view definition file
    /// </summary>
    [Language("VelroLor.Grammar.View", "1.0", "VelroLor View Grammar")]
    public class ViewGrammar<TNonTerminal, TTerminal> : GrammarBase<TNonTerminal, TTerminal> where TNonTerminal : ViewNonTerminal, new()
                                                                                        where TTerminal : ViewTerminal, new()
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ViewGrammar{TNonTerminal, TTerminal}"/> class.
        /// </summary>
        public ViewGrammar()
        {
            // The keyword texts flagged here are reserved, so Irony will not accept them where the
            // grammar expects an Identifier terminal; ProcessMap, Container, Group, List, OrderBy
            // and both sort directions are covered.
            this.MarkReservedWords();
            // These nonterminals only choose between alternatives or wrap one token, so Irony
            // replaces each transient node with its single child in the parse tree and walkers
            // never see the wrapper.
            this.MarkTransient();

            // A file holds exactly one top-level declaration, either a full view or a reusable
            // element, because the root has no list rule around these two choices.
            this.NonTerminal.ViewDefinition.Rule = this.NonTerminal.ViewDeclaration |
                                                   this.NonTerminal.ViewElementDeclaration;

            // A view needs its View and EndView keywords, a qualified name and one ViewIdentifier,
            // in that order; annotations between the identifier and the body may be absent because
            // their list rule allows zero items.
            this.NonTerminal.ViewDeclaration.Rule = this.Terminal.View +
                                                    this.NonTerminal.QualifiedName +
                                                    this.NonTerminal.ViewIdentifier +
                                                    this.NonTerminal.ViewAnnotations +
                                                    this.NonTerminal.ViewBody +
                                                    this.Terminal.EndView;
            // The first three parts are star lists and may be empty, but each of the four blocks
            // names its keyword and brackets directly, so header, region, content and footer must
            // all appear, in exactly this order, even when their insides are empty.
            this.NonTerminal.ViewBody.Rule = this.NonTerminal.UsesStatements +
                                             this.NonTerminal.ProcessMaps +
                                             this.NonTerminal.VariableAssignments +
                                             this.NonTerminal.HeaderBlock +
                                             this.NonTerminal.RegionBlock +
                                             this.NonTerminal.ContentBlock + 
                                             this.NonTerminal.FooterBlock;

            // MakeStarRule with a null delimiter builds a list of zero or more annotations written
            // one after another with no separator between them.
            this.NonTerminal.ViewAnnotations.Rule = this.MakeStarRule(this.NonTerminal.ViewAnnotations, null, this.NonTerminal.ViewAnnotation);

            this.NonTerminal.ViewAnnotation.Rule = this.Terminal.OpenParenthese +
                                                   this.Terminal.NoSecurity +
                                                   this.Terminal.CloseParenthese;

            // The three alternatives share the Element QualifiedName prefix; the first has no
            // base, the second adds Colon and a second QualifiedName as the base, and the third
            // also adds a ViewIdentifier after the base, which only the view form otherwise
            // requires.
            this.NonTerminal.ViewElementDeclaration.Rule = this.Terminal.Element +
                                                           this.NonTerminal.QualifiedName +
                                                           this.NonTerminal.ViewAnnotations +
                                                           this.NonTerminal.ViewElementBody +
                                                           this.Terminal.EndElement 
                                                           |
                                                           this.Terminal.Element +
                                                           this.NonTerminal.QualifiedName +
                                                           this.Terminal.Colon +
                                                           this.NonTerminal.QualifiedName +
                                                           this.NonTerminal.ViewAnnotations +
                                                           this.NonTerminal.ViewElementBody +
                                                           this.Terminal.EndElement
                                                           |
                                                           this.Terminal.Element +
                                                           this.NonTerminal.QualifiedName +
                                                           this.Terminal.Colon +
                                                           this.NonTerminal.QualifiedName +
                                                           this.NonTerminal.ViewIdentifier +
                                                           this.NonTerminal.ViewAnnotations +
                                                           this.NonTerminal.ViewElementBody +
                                                           this.Terminal.EndElement;

            // Unlike a view body, an element body has no variable assignments and no header,
            // region, content or footer keywords; its lines follow the process maps directly and
            // may be empty.
            this.NonTerminal.ViewElementBody.Rule = this.NonTerminal.UsesStatements + 
                                                    this.NonTerminal.ProcessMaps + 
                                                    this.NonTerminal.ViewBlockBody;

            // The identifier is always the full parenthesised form, for example ( Id = "abc" ) as
            // the tokens OpenParenthese Id Equal StringLiteral CloseParenthese; there is no short
            // form.
            this.NonTerminal.ViewIdentifier.Rule = this.Terminal.OpenParenthese +
                                                   this.Terminal.Id +
                                                   this.Terminal.Equal +
                                                   this.Terminal.StringLiteral +
                                                   this.Terminal.CloseParenthese;
            // Uses statements are optional and unseparated, so zero or more may precede the
            // process maps.
            this.NonTerminal.UsesStatements.Rule = this.MakeStarRule(this.NonTerminal.UsesStatements, null, this.NonTerminal.UsesStatement);

            // Each uses statement reads the Uses keyword, one Identifier and then a QualifiedName,
            // with nothing separating the identifier from the name.
            this.NonTerminal.UsesStatement.Rule = this.Terminal.Uses +
                                                  this.Terminal.Identifier +
                                                  this.NonTerminal.QualifiedName;

            // Process maps form a star list, so a body may have none at all, and no delimiter
            // separates one map from the next.
            this.NonTerminal.ProcessMaps.Rule = this.MakeStarRule(this.NonTerminal.ProcessMaps, null, this.NonTerminal.ProcessMap);

            // Four alternatives share the prefix ProcessMapType Identifier To QualifiedName; they
            // differ only in an optional trailing ViewIdentifier and an optional bracketed list of
            // variable assignments, which may appear together only with the identifier first.
            this.NonTerminal.ProcessMap.Rule = this.NonTerminal.ProcessMapType +
                                               this.Terminal.Identifier +
                                               this.Terminal.To +
                                               this.NonTerminal.QualifiedName
                                               |
                                               this.NonTerminal.ProcessMapType +
                                               this.Terminal.Identifier +
                                               this.Terminal.To +
                                               this.NonTerminal.QualifiedName +
                                               this.NonTerminal.ViewIdentifier
                                               |
                                               this.NonTerminal.ProcessMapType +
                                               this.Terminal.Identifier +
                                               this.Terminal.To +
                                               this.NonTerminal.QualifiedName +
                                               this.Terminal.OpenBracket +
                                               this.NonTerminal.ProcessMapVariableAssignments +
                                               this.Terminal.CloseBracket
                                               |
                                               this.NonTerminal.ProcessMapType +
                                               this.Terminal.Identifier +
                                               this.Terminal.To +
                                               this.NonTerminal.QualifiedName +
                                               this.NonTerminal.ViewIdentifier +
                                               this.Terminal.OpenBracket +
                                               this.NonTerminal.ProcessMapVariableAssignments +
                                               this.Terminal.CloseBracket;

            // Five map keywords are accepted here; since the nonterminal is transient, the parse
            // tree keeps only the matched keyword token in its place.
            this.NonTerminal.ProcessMapType.Rule = this.Terminal.ProcessMap |
                                                   this.Terminal.BaseProcessMap |
                                                   this.Terminal.DerivedProcessMap |
                                                   this.Terminal.UploadMap |
                                                   this.Terminal.DownloadMap;

            // Assignments inside a process map's brackets form a star list, so an empty pair of
            // brackets is valid.
            this.NonTerminal.ProcessMapVariableAssignments.Rule = this.MakeStarRule(this.NonTerminal.ProcessMapVariableAssignments, null, this.NonTerminal.ProcessMapVariableAssignment);
            // A process map assignment takes only a QualifiedName on the right, not the wider
            // InitializerValue that ordinary variable assignments allow.
            this.NonTerminal.ProcessMapVariableAssignment.Rule = this.Terminal.Identifier +
                                                                 this.Terminal.Equal +
                                                                 this.NonTerminal.QualifiedName;

            // This list of general variable assignments appears in view bodies, element packs, new
            // instances, and option or choice details.
            this.NonTerminal.VariableAssignments.Rule = this.MakeStarRule(this.NonTerminal.VariableAssignments, null, this.NonTerminal.VariableAssignment);
            this.NonTerminal.VariableAssignment.Rule = this.Terminal.Identifier +
                                                       this.Terminal.Equal +
                                                       this.NonTerminal.InitializerValue;

            // Header, region, content and footer blocks all share the same shape, a keyword
            // followed by a bracketed ViewBlockBody; only the leading keyword tells them apart.
            this.NonTerminal.HeaderBlock.Rule = this.Terminal.Header +
                                                this.Terminal.OpenBracket +
                                                this.NonTerminal.ViewBlockBody +
                                                this.Terminal.CloseBracket;

            this.NonTerminal.RegionBlock.Rule = this.Terminal.Region +
                                                this.Terminal.OpenBracket +
                                                this.NonTerminal.ViewBlockBody +
                                                this.Terminal.CloseBracket;

            this.NonTerminal.ContentBlock.Rule = this.Terminal.Content +
                                                this.Terminal.OpenBracket +
                                                this.NonTerminal.ViewBlockBody +
                                                this.Terminal.CloseBracket;

            this.NonTerminal.FooterBlock.Rule = this.Terminal.Footer +
                                                this.Terminal.OpenBracket +
                                                this.NonTerminal.ViewBlockBody +
                                                this.Terminal.CloseBracket;

            // A block body is zero or more lines with no separator, and because several line kinds
            // contain another ViewBlockBody, blocks nest recursively.
            this.NonTerminal.ViewBlockBody.Rule = this.MakeStarRule(this.NonTerminal.ViewBlockBody, null, this.NonTerminal.ViewBodyLine);

            // Nine kinds of line may appear in a block; this node is transient, so each line in
            // the tree is the chosen segment or declaration itself.
            this.NonTerminal.ViewBodyLine.Rule = this.NonTerminal.ViewContainerSegment |
                                                 this.NonTerminal.ViewGroupSegment |
                                                 this.NonTerminal.ViewSingleSegment |
                                                 this.NonTerminal.ViewSingleContainerSegment |
                                                 this.NonTerminal.ViewElementListSegment |
                                                 this.NonTerminal.ViewElementPackDeclaration |
                                                 this.NonTerminal.ViewVariableDeclaration |
                                                 this.NonTerminal.VariableAssignment |
                                                 this.NonTerminal.ChangeTypeVariableDeclaration;
            // A container reads Container < Identifier > Identifier, then a required
            // ViewIdentifier and a bracketed nested body; it has one name after the angle
            // brackets, where group, single and similar segments have two.
            this.NonTerminal.ViewContainerSegment.Rule = this.Terminal.Container +
                                                         this.Terminal.OpenAngleBracket +
                                                         this.Terminal.Identifier +
                                                         this.Terminal.CloseAngleBracket +
                                                         this.Terminal.Identifier +
                                                         this.NonTerminal.ViewIdentifier +
                                                         this.Terminal.OpenBracket +
                                                         this.NonTerminal.ViewBlockBody +
                                                         this.Terminal.CloseBracket;
            // A group has two identifiers after the angle-bracketed type and no ViewIdentifier
            // before its nested body.
            this.NonTerminal.ViewGroupSegment.Rule = this.Terminal.Group +
                                                     this.Terminal.OpenAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.CloseAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.OpenBracket +
                                                     this.NonTerminal.ViewBlockBody +
                                                     this.Terminal.CloseBracket;
            // Single and SingleContainer segments share one shape: a type in angle brackets, two
            // identifiers, a required ViewIdentifier and a nested body.
            this.NonTerminal.ViewSingleSegment.Rule = this.Terminal.Single +
                                                     this.Terminal.OpenAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.CloseAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.Identifier +
                                                     this.NonTerminal.ViewIdentifier +
                                                     this.Terminal.OpenBracket +
                                                     this.NonTerminal.ViewBlockBody +
                                                     this.Terminal.CloseBracket;
            // Only the leading keyword separates this rule from ViewSingleSegment, so the keyword
            // token is what decides which of the two a line is.
            this.NonTerminal.ViewSingleContainerSegment.Rule = this.Terminal.SingleContainer +
                                                     this.Terminal.OpenAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.CloseAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.Identifier +
                                                     this.NonTerminal.ViewIdentifier +
                                                     this.Terminal.OpenBracket +
                                                     this.NonTerminal.ViewBlockBody +
                                                     this.Terminal.CloseBracket;
            // An element list has the same shape as a group, with two identifiers and no
            // ViewIdentifier before its nested body.
            this.NonTerminal.ViewElementListSegment.Rule = this.Terminal.ElementList +
                                                     this.Terminal.OpenAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.CloseAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.OpenBracket +
                                                     this.NonTerminal.ViewBlockBody +
                                                     this.Terminal.CloseBracket;
            // An element pack encloses variable assignments rather than a nested block body, so it
            // cannot contain segments or further lines.
            this.NonTerminal.ViewElementPackDeclaration.Rule = this.Terminal.ElementPack +
                                                     this.Terminal.OpenAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.CloseAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.NonTerminal.ViewIdentifier +
                                                     this.Terminal.OpenBracket +
                                                     this.NonTerminal.VariableAssignments +
                                                     this.Terminal.CloseBracket;
            // The first alternative declares a typed List with one name, for example List < T >
            // items; the second is a bare Identifier Identifier pair; the third adds a
            // ViewIdentifier and bracketed assignments to that pair, and the parser tells it apart
            // by the OpenParenthese that follows.
            this.NonTerminal.ViewVariableDeclaration.Rule = this.Terminal.List +
                                                     this.Terminal.OpenAngleBracket +
                                                     this.Terminal.Identifier +
                                                     this.Terminal.CloseAngleBracket +
                                                     this.Terminal.Identifier
                                                     |
                                                     this.Terminal.Identifier +
                                                     this.Terminal.Identifier
                                                     |
                                                     this.Terminal.Identifier +
                                                     this.Terminal.Identifier +
                                                     this.NonTerminal.ViewIdentifier +
                                                     this.Terminal.OpenBracket +
                                                     this.NonTerminal.VariableAssignments +
                                                     this.Terminal.CloseBracket;
            // ChangeType takes three identifiers and ChangeListItemType takes four; the keyword
            // decides how many the parser expects.
            this.NonTerminal.ChangeTypeVariableDeclaration.Rule = this.Terminal.ChangeType +
                                                                 this.Terminal.Identifier +
                                                                 this.Terminal.Identifier +
                                                                 this.Terminal.Identifier
                                                                 |
                                                                 this.Terminal.ChangeListItemType +
                                                                 this.Terminal.Identifier +
                                                                 this.Terminal.Identifier +
                                                                 this.Terminal.Identifier +
                                                                 this.Terminal.Identifier;
            // VariableAssignments and VariableAssignment are given the same rules here as after
            // the process map rules; Rule holds whichever assignment ran last, so both copies must
            // be kept identical if either is changed.
            this.NonTerminal.VariableAssignments.Rule = this.MakeStarRule(this.NonTerminal.VariableAssignments, null, this.NonTerminal.VariableAssignment);
            this.NonTerminal.VariableAssignment.Rule = this.Terminal.Identifier +
                                                       this.Terminal.Equal +
                                                       this.NonTerminal.InitializerValue;
            // An initializer can be a literal, a new object, a new list, an option or choice
            // detail, or an app setting lookup; new objects and lists contain further
            // initializers, so values nest recursively.
            this.NonTerminal.InitializerValue.Rule = this.NonTerminal.Literal |
                                                     this.NonTerminal.NewInstance |
                                                     this.NonTerminal.NewListInstance |
                                                     this.NonTerminal.OptionDetail |
                                                     this.NonTerminal.ChoiceDetail |
                                                     this.NonTerminal.RetrieveAppSettingMethodCall;
            // An option detail reads the OptionDetail keyword, then bracketed assignments followed
            // by an optional OrderBy clause; the OrderBy must come after all the assignments.
            this.NonTerminal.OptionDetail.Rule = this.Terminal.OptionDetail +
                                                 this.Terminal.OpenBracket +
                                                 this.NonTerminal.VariableAssignments +
                                                 this.NonTerminal.OrderBy +
                                                 this.Terminal.CloseBracket;
            // A choice detail has the same shape as an option detail and differs only in its
            // leading keyword.
            this.NonTerminal.ChoiceDetail.Rule = this.Terminal.ChoiceDetail +
                                                 this.Terminal.OpenBracket +
                                                 this.NonTerminal.VariableAssignments +
                                                 this.NonTerminal.OrderBy +
                                                 this.Terminal.CloseBracket;
            // The Empty alternative makes the whole clause optional, so a detail with no sort
            // needs no OrderBy keyword; when the clause is present, its brackets may still hold no
            // sort assignments.
            this.NonTerminal.OrderBy.Rule = this.Terminal.OrderBy +
                                           this.Terminal.OpenBracket +
                                           this.NonTerminal.SortAssignments +
                                           this.Terminal.CloseBracket
                                           | this.Empty;
            // Sort assignments follow one another with no separator, even though each one contains
            // its own Comma.
            this.NonTerminal.SortAssignments.Rule = this.MakeStarRule(this.NonTerminal.SortAssignments, null, this.NonTerminal.SortAssignment);
            // The comma sits inside each sort entry, between the field and its direction, for
            // example name , ascending given as Identifier Comma DirectionAscending.
            this.NonTerminal.SortAssignment.Rule = this.Terminal.Identifier +
                                                   this.Terminal.Comma +
                                                   this.NonTerminal.OrderByDirection;
            this.NonTerminal.OrderByDirection.Rule = this.Terminal.DirectionAscending |
                                                     this.Terminal.DirectionDescending;
            // A new instance reads a type Identifier followed by bracketed property assignments,
            // which may be empty.
            this.NonTerminal.NewInstance.Rule = this.Terminal.Identifier +
                                               this.Terminal.OpenBracket +
                                               this.NonTerminal.VariableAssignments +
                                               this.Terminal.CloseBracket;
            // The list items are bare InitializerValue entries rather than assignments, so a list
            // can hold literals, objects or nested lists.
            this.NonTerminal.NewListInstance.Rule = this.NonTerminal.GenericList +
                                                    this.Terminal.OpenBracket +
                                                    this.NonTerminal.NewListInstances +
                                                    this.Terminal.CloseBracket;
            // This generic type uses the OpenAngle and CloseAngle terminals, while the segment
            // rules above use OpenAngleBracket and CloseAngleBracket.
            this.NonTerminal.GenericList.Rule = this.Terminal.List+ 
                                                this.Terminal.OpenAngle + 
                                                this.Terminal.Identifier +
                                                this.Terminal.CloseAngle;
            // List items are written one after another with no separator; an empty bracket pair
            // gives an empty list.
            this.NonTerminal.NewListInstances.Rule = this.MakeStarRule(this.NonTerminal.NewListInstances, null, this.NonTerminal.InitializerValue);
            // An app setting call reads AppSetting Dot Method ( argument ), takes exactly one
            // argument, and accepts one of the five typed retrieval methods listed below.
            this.NonTerminal.RetrieveAppSettingMethodCall.Rule = this.Terminal.AppSetting +
                                                                 this.Terminal.Dot +
                                                                 this.NonTerminal.RetrieveAppSettingMethods +
                                                                 this.Terminal.OpenParenthese +
                                                                 this.NonTerminal.RetrieveAppSettingParameters +
                                                                 this.Terminal.CloseParenthese;
            // The single argument is either a literal or a qualified name; this node is transient,
            // so the call node holds the chosen child directly.
            this.NonTerminal.RetrieveAppSettingParameters.Rule = this.NonTerminal.Literal |
                                                                 this.NonTerminal.QualifiedName;
            // Each retrieval method is a separate keyword terminal, so supporting a new setting
            // type means adding both a terminal and an alternative here.
            this.NonTerminal.RetrieveAppSettingMethods.Rule = this.Terminal.RetrieveInteger |
                                                              this.Terminal.RetrieveDecimal |
                                                              this.Terminal.RetrieveDate |
                                                              this.Terminal.RetrieveText |
                                                              this.Terminal.RetrieveYesNoQuestion;

            // Set the root
            this.Root = this.NonTerminal.ViewDefinition;
        }

        /// <summary>
        /// Marks the productions to be transient.
        /// </summary>
        private void MarkTransient()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // Irony expects a transient node to reduce to one child; a nonterminal added to this
            // list should therefore be a choice or a single-token wrapper, as most of these are.
            this.MarkTransient(this.NonTerminal.ViewAnnotation,
                               this.NonTerminal.ViewBodyLine,
                               this.NonTerminal.OrderByDirection,
                               this.NonTerminal.Literal,
                               this.NonTerminal.ProcessMapType,
                               this.NonTerminal.RetrieveAppSettingParameters,
                               this.NonTerminal.RetrieveAppSettingMethods);
#pragma warning restore CS0618 // Type or member is obsolete
        }

        /// <summary>
        /// Marks the reserved words.
        /// </summary>
        private void MarkReservedWords()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // Each entry passes the terminal's Text, so the reserved word is whatever keyword
            // string the terminal carries; keywords not listed here, such as Single or Header, are
            // not reserved by this call.
            this.MarkReservedWords(this.Terminal.ProcessMap.Text,
                                   this.Terminal.Container.Text,
                                   this.Terminal.Group.Text,
                                   this.Terminal.List.Text,
                                   this.Terminal.OrderBy.Text,
                                   this.Terminal.DirectionAscending.Text,
                                   this.Terminal.DirectionDescending.Text);
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }
}
