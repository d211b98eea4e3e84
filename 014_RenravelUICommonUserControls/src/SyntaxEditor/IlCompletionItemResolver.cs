/*
 * Supplies completion items and statement-completion checks for the IL expression editor by
 * combining the inherited variable collection with a temporary collection that most calls rebuild.
 * The temporary collection holds two local variables, Inputs and Outputs, whose types group the
 * process input and output variables. It also holds one global variable for each referenced model
 * that has processes, nested as model, then process, then Outputs, then output variable.
 * Referenced models without a process instead decide which enum-typed variables stay visible,
 * through EnumVariableSearchPredicate. The public members rebuild the temporary collection before
 * searching it, except the enum-flag overload, which reuses an existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.UI.Common.UserControls.ExpressionEditor;

namespace Renravel.UI.Common.UserControls.SyntaxEditor
{
     /// <summary>
     ///     Implements a <see cref="VariableCompletionItemResolver" /> for the IL expression language.
     /// </summary>
     public class IlCompletionItemResolver : VariableCompletionItemResolver
     {
          /// <summary>
          /// Temporary collection holding Inputs, Outputs and the referenced-model variables. It is
          /// null until the first rebuild, and each CreateTemporaryVariableDefinitionCollection
          /// call replaces it with a new instance.
          /// </summary>
          private IVariableDefinitionCollection _inputOutputVariableDefinitions;
          /// <summary>
          /// Entries with a process feed the temporary collection, while entries without one widen
          /// which enum variables EnumVariableSearchPredicate keeps.
          /// </summary>
          private IEnumerable<ReferencedModelDefinition> _referencedModelDefinitions;

          /// <summary>
          /// When set, a member of the inherited collection that appears in this sequence yields no
          /// member completions from that collection in the private RetrieveCompletionItems. Null
          /// turns that exclusion off.
          /// </summary>
          private IEnumerable<IVariableDefinition> _inputOutputVariables;
          public IEnumerable<IVariableDefinition> InputOutputVariables
          {
               get { return _inputOutputVariables; }
               set { _inputOutputVariables = value; }
          }

          /// <summary>
          /// A new value reaches the enum filter at once, but reaches the temporary collection only
          /// at its next rebuild.
          /// </summary>
          public IEnumerable<ReferencedModelDefinition> ReferencedModelDefinitions
          {
               get { return _referencedModelDefinitions; }
               set { _referencedModelDefinitions = value; }
          }

          /// <summary>
          /// Used by CanCompleteStatement, by the member lookup and by the full completion list.
          /// Entries of ReferencedModelDefinitions that have a process play no part in this filter.
          /// </summary>
          protected Predicate<IVariableDefinition> EnumVariableSearchPredicate
          {
               get
               {
                    // Filters enum-typed variables. A variable is kept when it is not an enum,
                    // when its enum lives in "VelroLor.Core" or the global namespace, or when the
                    // enum's compound id contains the id of a referenced model referenced without
                    // a process. When ReferencedModelDefinitions is null, only the first three
                    // tests can keep a variable.
                    return variable => !( variable.DataType is EnumTypeDefinition ) ||
                                       variable.DataType.Namespace.Name == "VelroLor.Core" ||
                                       variable.DataType.Namespace == NamespaceInfo.Global ||
                                       ReferencedModelDefinitions != null &&
                                       ReferencedModelDefinitions.Any( definition =>
                                            definition.ProcessDefinition == null &&
                                            variable.DataType.Id is CompoundIdentifier &&
                                            ( variable.DataType.Id as CompoundIdentifier ).Identifiers.Contains(
                                                 definition.ModelDefinition.Id ) );
               }
          }

          /// <summary>
          /// The keyword array is passed to the base constructor, and the full completion list
          /// later adds entries from the inherited Keywords.
          /// </summary>
          public IlCompletionItemResolver( string[] keywords ) : base( keywords )
          { }

          /// <summary>
          /// The enum flag and operating context are ignored here. Unlike the other overloads, this
          /// one does not rebuild the temporary collection first, so it uses whatever collection
          /// the last rebuild left, building it only when none exists yet.
          /// </summary>
          public override IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems( string tokenText,
                                                                                                  bool isEnum,
                                                                                                  IOperatingContext operatingContext )
          {
               // Only the first call builds the collection here. Later calls keep the Inputs,
               // Outputs and model types, including their Guid ids, until another overload
               // rebuilds them.
               if ( _inputOutputVariableDefinitions == null )
               {
                    CreateTemporaryVariableDefinitionCollection();
               }
               // Returns member completions for tokenText only, never the full variable and
               // keyword list that the two-argument overload falls back to.
               return RetrieveCompletionItems( tokenText );
          }

          public override bool CanCompleteStatement( string tokenText, IOperatingContext operatingContext )
          {
               // Rebuilt first so that the fallback lookup below sees the current input and output
               // variables and referenced models.
               CreateTemporaryVariableDefinitionCollection();
               var canComplete = false;
               if ( VariableDefinitionCollection != null && VariableDefinitionCollection.Searcher != null )
               {
                    var member = VariableDefinitionCollection.Searcher.FindMember( tokenText );
                    // A member of the inherited collection counts only if it passes the enum
                    // filter and is a variable with at least one member. For example, a variable
                    // of a complex type with fields gives true, while a variable without members
                    // gives false.
                    if ( member != null && EnumVariableSearchPredicate( member as IVariableDefinition ) )
                    {
                         canComplete = member.MemberType == MemberType.Variable && member.Members.Any();
                    }

                    // Falls back to the temporary collection, where any found member counts, even
                    // one with no members. So Inputs, Outputs or a referenced model name complete
                    // even when the inherited collection lacks them. This runs only when the
                    // inherited collection and its searcher exist; otherwise the result stays
                    // false.
                    if ( canComplete == false )
                    {
                         canComplete = _inputOutputVariableDefinitions.Searcher.FindMember( tokenText ) != null;
                    }
               }

               return canComplete;
          }

          public override IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems( string tokenText,
                                                                                                  IOperatingContext operatingContext )
          {
               // Rebuilt on every call, so each request sees the current variables and referenced
               // models.
               CreateTemporaryVariableDefinitionCollection();
               // The private overload uses the inherited searcher without a check, so it is called
               // only past this guard.
               if ( VariableDefinitionCollection == null )
               {
                    return Enumerable.Empty<IRenravelExpressionCompletionItem>();
               }
               // Member completions for tokenText take priority. The full list below is built only
               // when the token names nothing with members in either collection.
               var completionItems = RetrieveCompletionItems( tokenText );

               if ( completionItems.Any() )
               {
                    return completionItems;
               }

               // Input, Output and InputOutput variables are left out because they are reached
               // through Inputs and Outputs. A variable that fails the enum filter is still listed
               // when its name equals a referenced model's name. Names are de-duplicated before
               // they become property items.
               completionItems =
                    ( from variable in
                           ( from variable in (IEnumerable<IVariableDefinition>)VariableDefinitionCollection
                             where ( variable.VariableType != VariableType.Input ) &&
                                   ( variable.VariableType != VariableType.Output ) &&
                                   ( variable.VariableType != VariableType.InputOutput ) &&
                                   ( EnumVariableSearchPredicate( variable ) ||
                                     _referencedModelDefinitions != null &&
                                     _referencedModelDefinitions.Any( modelDefinition =>
                                          modelDefinition.ModelDefinition.Name == variable.MemberName ) )
                             select variable.MemberName ).Distinct()
                       select
                           CompletionItems.Property( variable ) ).ToList();

               // Adds Inputs, Outputs and each referenced-model variable unless an item with the
               // same text is already present, so a same-named inherited variable keeps the single
               // entry.
               foreach ( var variable in _inputOutputVariableDefinitions.Where( definition =>
                                                                                     completionItems.All(
                                                                                          completionItem =>
                                                                                          completionItem.Text !=
                                                                                          definition.MemberName )
                    ) )
               {
                    completionItems.Add( CompletionItems.Property( variable.MemberName ) );
               }

               // Keywords come last and are skipped when a variable already uses the same text.
               // For example, with locals x and y, an input a and no referenced models, the list
               // is x, y, Inputs, Outputs, then the keywords.
               foreach ( var keyword in from keyword in Keywords
                                        where
                                             completionItems.All( completionItem => completionItem.Text != keyword )
                                        select keyword )
               {
                    completionItems.Add( CompletionItems.Keyword( keyword ) );
               }

               return completionItems;
          }

          /// <summary>
          /// Expects both the inherited collection and the temporary one to exist, because each
          /// searcher is used without a null check. Items from the two collections are
          /// concatenated, inherited first. For tokenText Inputs, the temporary collection adds one
          /// item for each input and input-output variable.
          /// </summary>
          private List<IRenravelExpressionCompletionItem> RetrieveCompletionItems( string tokenText )
          {
               var completionItems = new List<IRenravelExpressionCompletionItem>();

               var member = VariableDefinitionCollection.Searcher.FindMember( tokenText );
               // A member listed in InputOutputVariables yields nothing from this branch. If the
               // token also matches in the temporary collection, its members can still come from
               // there.
               if ( member != null &&
                    ( InputOutputVariables == null || InputOutputVariables.Contains( member ) == false ) )
               {
                    if ( EnumVariableSearchPredicate( member as IVariableDefinition ) )
                    {
                         var members = member.Members;
                         if ( members != null && members.Any() )
                         {
                              // Assigning replaces the list while it is still empty, so no items
                              // are lost.
                              completionItems =
                                   members.Select( CreateCompletionItem ).ToList();
                         }
                    }
               }

               // When the token resolves to a referenced-model variable, its members are the
               // process types, so the items added are the process names.
               var localMember = _inputOutputVariableDefinitions.Searcher.FindMember( tokenText );

               if ( localMember != null )
               {
                    var localMembers = localMember.Members;
                    // A null member list adds nothing, and so does an empty one.
                    if ( localMembers != null )
                    {
                         foreach ( var entityMember in localMembers )
                         {
                              completionItems.Add( CreateCompletionItem( entityMember ) );
                         }
                    }
               }

               return completionItems;
          }

          /// <summary>
          /// Input-output variables are added to both types, so they complete under Inputs and
          /// under Outputs.
          /// </summary>
          private void CreateInputOutputVariables()
          {
               // ProcessInputs and ProcessOutputs use fixed string ids, so unlike the Guid-based
               // model types, these ids are the same on every rebuild.
               var inputsTypeDefinition = new ComplexTypeDefinition( "ProcessInputs",
                                                                     NamespaceInfo.Global,
                                                                     new StringIdentifier( "ProcessInputs" ) );

               // When the inherited collection is empty, Inputs and Outputs are still defined
               // below, just with no members.
               if ( VariableDefinitionCollection.IsNotEmpty() )
               {
                    foreach ( var variableDefinition in VariableDefinitionCollection.Where( definition => definition.VariableType == VariableType.Input || definition.VariableType == VariableType.InputOutput ) )
                    {
                         inputsTypeDefinition.AddMember( variableDefinition );
                    }
               }

               var outputsTypeDefinition = new ComplexTypeDefinition( "ProcessOutputs",
                                                                      NamespaceInfo.Global,
                                                                      new StringIdentifier( "ProcessOutputs" ) );
               if ( VariableDefinitionCollection.IsNotEmpty() )
               {
                    foreach ( var variableDefinition in VariableDefinitionCollection.Where( definition => definition.VariableType == VariableType.Output || definition.VariableType == VariableType.InputOutput ) )
                    {
                         outputsTypeDefinition.AddMember( variableDefinition );
                    }
               }

               // Both are defined on every rebuild, before the referenced-model variables are
               // added to the same collection.
               _inputOutputVariableDefinitions.DefineVariable( "Inputs",
                                                               inputsTypeDefinition,
                                                               VariableType.Local );
               _inputOutputVariableDefinitions.DefineVariable( "Outputs",
                                                               outputsTypeDefinition,
                                                               VariableType.Local );
          }

          private void CreateTemporaryVariableDefinitionCollection()
          {
               // A new instance replaces the previous one and discards its variables rather than
               // updating them.
               _inputOutputVariableDefinitions = new VariableDefinitionCollection();
               CreateInputOutputVariables();
               // Without referenced models, the collection holds only Inputs and Outputs.
               if ( _referencedModelDefinitions != null )
               {
                    // Yields one model definition for each distinct model that appears in at least
                    // one entry with a process. Distinct relies on the model definitions' own
                    // equality.
                    using (
                         var modelDefinitions =
                              _referencedModelDefinitions.Where( modelDefinition =>
                                                                      modelDefinition.ProcessDefinition != null ).
                                                           Select(
                                                                modelDefinition => modelDefinition.ModelDefinition ).
                                                           Distinct().GetEnumerator() )
                    {
                         while ( modelDefinitions.MoveNext() )
                         {
                              // Gets a fresh Guid id on each rebuild, so this type's id differs
                              // between calls.
                              var entityType = new ComplexTypeDefinition( modelDefinitions.Current.Name,
                                                                          modelDefinitions.Current.Namespace,
                                                                          new GuidIdentifier( Guid.NewGuid() ) );
                              // Takes entries that name this model's id as their entity and carry
                              // a process. The name check against entityType.Variables is
                              // evaluated as each entry is reached, so it reflects members that
                              // earlier passes of the loop body have added.
                              foreach ( var processDefinition in
                                   _referencedModelDefinitions.Where(
                                        entityMatch =>
                                        ( entityMatch.EntityDefinition != null ) &&
                                        ( entityMatch.EntityDefinition.Id == modelDefinitions.Current.Id ) &&
                                        ( entityMatch.ProcessDefinition != null ) &&
                                        entityType.Variables.All(
                                             variable =>
                                             variable.MemberName != entityMatch.ProcessDefinition.Name ) ).Select(
                                                                                                                   processMatch
                                                                                                                        =>
                                                                                                                   processMatch
                                                                                                                        .ProcessDefinition
                    ) )
                              {
                                   // create temp type holding the process output variables
                                   var bindableType = new ComplexTypeDefinition( "Outputs",
                                                                                 processDefinition.Namespace,
                                                                                 CompoundIdentifier.CreateKeyed
                                                                                                  (
                                                                                                       "Outputs",
                                                                                                       processDefinition
                                                                                                            .Id ) );
                                   // Only the process outputs are copied, so process inputs are
                                   // not reachable through this type.
                                   foreach ( var output in processDefinition.RetrieveOutputVariables() )
                                   {
                                        bindableType.AddMember( output );
                                   }

                                   // create a type per process to wrap its outputs
                                   var processBindableType = new ComplexTypeDefinition( processDefinition.Name,
                                                                                        processDefinition.Namespace,
                                                                                        new GuidIdentifier(
                                                                                             Guid.NewGuid() ) );
                                   // The member is named after bindableType.Name, which is
                                   // Outputs, giving the path ProcessName.Outputs.outputName.
                                   processBindableType.AddMember( bindableType.Name, bindableType );

                                   // Add definition to wrap all ComplexTypeDefinitions for the process
                                   // e.g. Process1, with a ComplexType Output (which contains all Process1's outputs)
                                   entityType.AddMember( processDefinition.Name, processBindableType );
                              }
                              
                              // The global variable is named after the model. For example, a model
                              // M with a process P that has an output r yields M, whose member P
                              // holds Outputs, which holds r.
                              var variableDefinition = new VariableDefinition(entityType.Name, entityType, VariableType.Global);
                              _inputOutputVariableDefinitions.AddVariableDefinition( variableDefinition );
                         }
                    }
               }
          }
     }
}
