/*
 * Routes each child instruction appended to a conditional-if node to one of three places: an
 * else-if node picked by a path predicate, a lazily created else node, or this node's own
 * children. Else-if nodes are kept one per expression. Each is inserted after this node the first
 * time its expression is seen and is reused after that. The else-if dispatch is checked before the
 * else predicate, so a path that satisfies both goes to the else-if. Failures are logged with both
 * nodes and rethrown.
 */
using Renravel.Common.Utility;
using MiriRa.Expression;
using System;
using System.Collections.Generic;

namespace MiriRa.Process
{
    public class ConditionalIfInstructionNode : InstructionNodeBase, IConditionalIfInstructionNode
	{
		#region IConditionalIfInstructionNode implementation

		public Func<ProcessNodePath, bool> IsElseChildPredicate { get; set; }
		public IExpression Expression { get; set; }
		public Dictionary<Func<ProcessNodePath, bool>, IConditionalElseIfInstructionNode> ElseIfPathDispatch { get; set; }


		#endregion


		#region InstructionNode overrides

		public override void AppendChildInstruction(IInstructionNode instructionNode, ProcessNodePath processNodePath)
		{
			try
			{
				Guard.State(instructionNode == this, "A node cannot be a child of itself.");

				if (ElseIfPathDispatch != null)
				{
					foreach (var kvp in ElseIfPathDispatch)
					{
						// Entries with a null key or a null value are skipped, and the first
						// matching entry in the dictionary's enumeration order wins.
						if (kvp.Key != null && kvp.Key(processNodePath))
						{
	                        var elseIf = kvp.Value;
	                        if (elseIf != null)
	                        {
	                            dictElseIfExpressions = dictElseIfExpressions ?? new Dictionary<IExpression, IConditionalElseIfInstructionNode>();

	                            // add a single elseif node for the given expression (ignore duplicates)
	                            if (!dictElseIfExpressions.ContainsKey(elseIf.Expression))
	                            {
	                                dictElseIfExpressions.Add(elseIf.Expression, elseIf);
	                                InsertAfter(elseIf, this);
	                            }

	                            // The lookup goes by expression rather than by kvp.Value, so two
	                            // entries whose else-if nodes share an expression both feed the
	                            // first one registered. The return keeps the child out of the else
	                            // branch and out of this node.
	                            dictElseIfExpressions[elseIf.Expression].AppendChildInstruction(instructionNode, processNodePath);
	                            return;
	                        }
						}
					}
				}

				if (IsElseChildPredicate != null && IsElseChildPredicate(processNodePath))
				{
					if (elseInstructionNode == null)
					{
						elseInstructionNode = new ConditionalElseInstructionNode();
						this.AppendImmediateNextInstruction(elseInstructionNode);
					}

					elseInstructionNode.AppendChildInstruction(instructionNode, processNodePath);
				}
				else
				{
					base.AppendChildInstruction(instructionNode, processNodePath);
				}
			}
			catch (Exception ex)
			{
				Renravel.Common.ExceptionLogger.LogException(ex, "appending child instruction node [{0}] to instruction node [{1}]", instructionNode, this);
				throw;
			}
		}

		public override void Accept(IInstructionNodeVisitor visitor)
		{
			try
			{
				visitor.Visit(this);
			}
			catch (Exception ex)
			{
				Renravel.Common.ExceptionLogger.LogException(ex, "processing instruction node [{0}]", this);
				throw;
			}
		}
		#endregion

        #region Private fields
        Dictionary<IExpression, IConditionalElseIfInstructionNode> dictElseIfExpressions;
        ConditionalElseInstructionNode elseInstructionNode;
        #endregion
    }
}
