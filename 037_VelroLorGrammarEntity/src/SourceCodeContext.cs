/*
 * Holds per-parse state for entity grammar on top of SourceCodeContextBase: the current entity
 * name, a string-to-string replacement map, and a variable-assignment context. Copies are made
 * through Clone, which fills a new instance field by field and then passes it to the base class so
 * its own state is copied too. The copy shares the same replacement dictionary with the original,
 * so edits to the map through either are visible in both. The variable-assignment context is
 * cloned, so the copy gets its own.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;
using System;
using System.Collections.Generic;

namespace VelroLor.Grammar.Entity
{
    public class SourceCodeContext : SourceCodeContextBase
    {
        public String CurrentEntityName { get; set; }
        public Dictionary<String, String> ProcessNameReplacementList { get; set; }
        public VariableAssignmentContext VariableAssignment { get; set; }

        public SourceCodeContext() : base()
        {
            ProcessNameReplacementList = new Dictionary<string, string>();
            VariableAssignment = new VariableAssignmentContext();
        }

        public SourceCodeContext(IParserSettings parserSettings) : base(parserSettings)
        {
            ProcessNameReplacementList = new Dictionary<string, string>();
            VariableAssignment = new VariableAssignmentContext();
        }

        /// <summary>
        /// Hides the base CreateCopy so callers get a SourceCodeContext back without casting.
        /// </summary>
        public new SourceCodeContext CreateCopy()
        {
            return (SourceCodeContext)Clone();
        }

        public override object Clone()
        {
            // The empty map and assignment context made by this constructor are overwritten in the
            // copy step below.
            SourceCodeContext s = new SourceCodeContext();
            Clone(ref s, this);
            return s;
        }

        protected void Clone(ref SourceCodeContext newSourceCodeContext, SourceCodeContext originalSourceCodeContext)
        {
            newSourceCodeContext.CurrentEntityName = originalSourceCodeContext.CurrentEntityName;
            newSourceCodeContext.ProcessNameReplacementList = originalSourceCodeContext.ProcessNameReplacementList;
            newSourceCodeContext.VariableAssignment = (VariableAssignmentContext)originalSourceCodeContext.VariableAssignment.Clone();

            // A ref argument must match the parameter type exactly, so the derived instance is
            // passed through a base-typed variable.
            SourceCodeContextBase s = newSourceCodeContext;
            base.Clone(ref s, originalSourceCodeContext);
        }
    }
}
