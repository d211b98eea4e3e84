/*
 * Carries per-parse state for process code generation, chiefly a table of process name
 * replacements. AddNameReplacement counts repeat registrations of the same old name in a private
 * dictionary, then rebuilds the public old-to-new list and suffixes repeats with _CallN. Clone
 * copies fields by reference except VariableAssignment, so copies share the replacement tables.
 * CreateCopy then gives each side its own fresh list and its own loop-variable set.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;
using System.Collections.Generic;

namespace VelroLor.Grammar.Process
{
    public class SourceCodeContext : SourceCodeContextBase
    {
        public string ProcessName { get; set; }
        public Dictionary<string, string> ProcessNameReplacementList { get; set; }
        public bool IsDataLookup { get; set; }
        public string NameOfVariableBeingAssignedValue { get; set; }
        public HashSet<string> LoopVariableNameSet { get; set; }
        public VariableAssignmentContext VariableAssignment { get; set; }
        public bool IsExternalProcess { get; set; }
        #region Private Properties

        private Dictionary<string, ProcessNameReplacement> ProcessNameReplacements { get; set; }

        #endregion Private Properties

        /// <summary>
        /// Both constructors set up the same four collections. Clone uses the parameterless one
        /// before copying fields across.
        /// </summary>
        public SourceCodeContext()
        {
            ProcessNameReplacementList = new Dictionary<string, string>();
            ProcessNameReplacements = new Dictionary<string, ProcessNameReplacement>();
            LoopVariableNameSet = new HashSet<string>();
            VariableAssignment = new VariableAssignmentContext();
        }

        public SourceCodeContext(IParserSettings parserSettings) : base(parserSettings)
        {
            ProcessNameReplacementList = new Dictionary<string, string>();
            ProcessNameReplacements = new Dictionary<string, ProcessNameReplacement>();
            LoopVariableNameSet = new HashSet<string>();
            VariableAssignment = new VariableAssignmentContext();
        }

        public struct ProcessNameReplacement
        {
            public string OldName { get; set; }
            public string NewName { get; set; }
            public int OccurrenceCount { get; set; }
        }

        /// <summary>
        /// This removes the entry only from the public list. The counted entry remains, so the next
        /// refresh, run by any AddNameReplacement or CreateCopy, brings it back.
        /// </summary>
        public void ExcludeProcessNameReplacement(string oldName)
        {
            ProcessNameReplacementList.Remove(oldName);
        }

        public string AddNameReplacement(string oldName, string newName)
        {
            // The first registration stores the new name with a count of 1, and later ones only
            // raise the count and ignore the newName argument. For example, adding ("Calc",
            // "CalcA") returns "CalcA", and adding ("Calc", "X") afterwards returns "CalcA_Call2".
            if (!ProcessNameReplacements.ContainsKey(oldName))
            {
                ProcessNameReplacements.Add(oldName, new ProcessNameReplacement() { OldName = oldName, NewName = newName, OccurrenceCount = 1 });
            }
            else
            {
                // ProcessNameReplacement is a struct, so the indexer returns a copy. Without
                // writing the copy back, the increment would be lost.
                var replacement = ProcessNameReplacements[oldName];
                replacement.OccurrenceCount++;
                ProcessNameReplacements[oldName] = replacement;
            }

            RefreshProcessNameReplacementList();
            // This lookup cannot miss, because the refresh has just rebuilt the list from a
            // dictionary that now holds oldName.
            return ProcessNameReplacementList[oldName];
        }

        public SourceCodeContext CreateCopy()
        {
            var result = (SourceCodeContext)Clone();
            // Each refresh swaps in a new dictionary, so this instance and the copy both get an
            // up-to-date list of their own, and an exclusion made on the copy stays on the copy.
            RefreshProcessNameReplacementList();
            result.RefreshProcessNameReplacementList();

            // The loop context is unique to each instance
            result.LoopVariableNameSet = new HashSet<string>();

            return result;
        }

        public void RefreshProcessNameReplacementList()
        {
            // Building a new dictionary instead of clearing the old one leaves untouched any
            // instance still holding the old reference. It also discards earlier exclusions.
            ProcessNameReplacementList = new Dictionary<string, string>();
            foreach (var replacement in ProcessNameReplacements.Values)
            {
                if (replacement.OccurrenceCount == 1)
                {
                    ProcessNameReplacementList.Add(replacement.OldName, replacement.NewName);
                }
                else
                {
                    // A repeated name gets its count appended; for example, "CalcA" with a count
                    // of 3 becomes "CalcA_Call3".
                    ProcessNameReplacementList.Add(replacement.OldName, $"{replacement.NewName}_Call{replacement.OccurrenceCount}");
                }
            }
        }

        public override object Clone()
        {
            var result = new SourceCodeContext();
            Clone(ref result, this);
            return result;
        }

        protected void Clone(ref SourceCodeContext newSourceCodeContext, SourceCodeContext originalSourceCodeContext)
        {
            newSourceCodeContext.ProcessName = originalSourceCodeContext.ProcessName;
            // The replacement list, the counted replacements and the loop-variable set are copied
            // as references and shared with the original, while VariableAssignment gets its own
            // clone.
            newSourceCodeContext.ProcessNameReplacementList = originalSourceCodeContext.ProcessNameReplacementList;
            newSourceCodeContext.IsDataLookup = originalSourceCodeContext.IsDataLookup;
            newSourceCodeContext.NameOfVariableBeingAssignedValue = originalSourceCodeContext.NameOfVariableBeingAssignedValue;
            newSourceCodeContext.ProcessNameReplacements = originalSourceCodeContext.ProcessNameReplacements;
            newSourceCodeContext.LoopVariableNameSet = originalSourceCodeContext.LoopVariableNameSet;
            newSourceCodeContext.VariableAssignment = (VariableAssignmentContext)originalSourceCodeContext.VariableAssignment.Clone();
            newSourceCodeContext.IsExternalProcess = originalSourceCodeContext.IsExternalProcess;

            // The base method takes its ref parameter as SourceCodeContextBase, and a ref argument
            // must match that type exactly, hence the temporary.
            SourceCodeContextBase sourceCodeContextBaseTemp = newSourceCodeContext;

            base.Clone(ref sourceCodeContextBaseTemp, originalSourceCodeContext); 
        }
    }
}
