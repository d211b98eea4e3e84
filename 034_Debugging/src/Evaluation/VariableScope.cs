/*
 * Holds debug variables in a chain of scopes, each with its own name table and an optional parent.
 * Lookups walk from the current scope outward, and writes update the nearest scope that already
 * has the name. ResolvePath turns dotted text such as items[3].Name into a value by reading the
 * root variable, applying an optional [n] index, then walking the remaining names as a property
 * path. GetMemberVariables reads chosen properties of such a value into new variables named after
 * the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Debugging;
using ObjectPaths;

namespace Evaluation
{
    internal class VariableScope
    {
        /// <summary>
        /// Splits text like items[3] into member "items" and index "3"; only unsigned digit indexes
        /// are recognised, and without brackets the index group is empty.
        /// </summary>
        static readonly Regex IndexerRegex;

        readonly Dictionary<string, Variable> _variables;
        VariableScope _parentStack;

        public VariableScope()
        {
            _variables = new Dictionary<string, Variable>();
        }

        public VariableScope(VariableScope stack)
            : this()
        {
            SetParent(stack);
        }

        public VariableScope GetParent()
        {
            return _parentStack;
        }

        private void SetParent(VariableScope value)
        {
            _parentStack = value;
        }

        /// <summary>
        /// This scope's variables come first, then the parents'; Union drops entries that
        /// Variable's equality treats as the same, so whether a shadowed outer variable also
        /// appears depends on that equality.
        /// </summary>
        public IEnumerable<Variable> GetAllVariables()
        {
            if (GetParent() != null)
            {
                return _variables.Values.Union(GetParent().GetAllVariables());
            }

            return _variables.Values;
        }

        public void SetVariable(string name, object value)
        {
            // The nearest scope that already holds the name is updated; otherwise the variable is
            // created in this scope only.
            for (var stack = this; stack != null; stack = stack.GetParent())
            {
                if (stack._variables.ContainsKey(name))
                {
                    stack._variables[name] = new Variable(name, value);
                    return;
                }
            }

            _variables[name] = new Variable(name, value);
        }

        /// <summary>
        /// Example: name "order" with members ["Id", "Missing"] gives one variable "order.Id" when
        /// the value has an Id property. Names match case-sensitively, unknown names are skipped,
        /// repeated names give one entry, and a null value gives an empty list.
        /// </summary>
        public IEnumerable<Variable> GetMemberVariables(string name, IEnumerable<string> memberNames)
        {
            var variables = new Dictionary<string, object>();

            var self = ResolvePath(name).Value;
            if (self != null)
            {
                var properties = PropertyPathExtensions.GetAllProperties(self).ToList();
                foreach (var memberName in memberNames)
                {
                    var targetMemberName = memberName;
                    var memberProperty = properties.FirstOrDefault(info => info.Name == targetMemberName);
                    if (memberProperty != null)
                    {
                        variables[targetMemberName] = memberProperty.GetValue(self, null);
                    }
                }
            }

            var returnVariables = new List<Variable>();
            foreach (var variable in variables)
            {
                returnVariables.Add(new Variable(name + "." + variable.Key, variable.Value));
            }

            return returnVariables;
        }

        public Variable ResolvePath(string variableName)
        {
            if (String.IsNullOrWhiteSpace(variableName))
            {
                return new Variable(String.Empty, Undefined.Value);
            }

            // Empty segments are dropped, so "a..b" acts like "a.b"; "items[3].Name" gives root
            // "items[3]" and path ["Name"], while a single segment leaves the path null.
            var variableParts = variableName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var actualVariableName = variableParts[0];
            if (variableParts.Length > 1)
            {
                variableParts = variableParts.Skip(1).ToArray();
            }
            else
            {
                variableParts = null;
            }

            object result = this.ResolveVariable(actualVariableName);
            // A null root skips the property walk and the result stays null; the returned variable
            // keeps the full text as its name.
            if (result != null)
            {
                result = PropertyPathExtensions.GetPropertyPathValue(result, variableParts);
            }

            return new Variable(variableName, result);
        }

        /// <summary>
        /// Searched from this scope outward; a name defined nowhere gives an undefined variable
        /// rather than null.
        /// </summary>
        public Variable GetVariable(string variableName)
        {
            Variable value;
            if (_variables.TryGetValue(variableName, out value))
            {
                return value;
            }

            if (GetParent() != null)
            {
                return GetParent().GetVariable(variableName);
            }

            return Variable.CreateUndefined(variableName);
        }

        private object ResolveVariable(string variable)
        {
            // The whole text is looked up first; for text without brackets the index stays -1, and
            // this value is the result.
            var result = GetVariable(variable).Value;
            var parts = IndexerRegex.Matches(variable).Cast<Match>().ToList();
            var propertyName = parts[0].Groups["member"].Value.Trim();
            var indexPart = parts[0].Groups["index"].Value;

            int index = -1;
            // The pattern admits only digits, so TryParse fails only on overflow, as in
            // items[99999999999], which returns an undefined variable.
            if (!String.IsNullOrEmpty(indexPart) &&
                !Int32.TryParse(indexPart, out index))
            {
                return Variable.CreateUndefined(variable);
            }

            // With an index, the value of the bare member name replaces the lookup of the whole
            // "items[3]" text, and the element at that index is returned; a null value stays null.
            if (index >= 0)
            {
                result = GetVariable(propertyName).Value;
                if (index > -1 && result != null)
                {
                    result = PropertyPathExtensions.GetIndexedValue(result, index);
                }
            }

            return result;
        }

        static VariableScope()
        {
            IndexerRegex = new Regex(@"(?<member>[^\[]+)(?:\[(?<index>[0-9]+)\])?");
        }
    }
}
