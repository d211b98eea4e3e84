using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ActiproSoftware.Text.Lexing.Implementation;

namespace MiriRa.Expression
{
    /// <summary>
    /// Represents lexical state IDs for the language.
    /// </summary>
    public class LexicalStateId : LexicalStateIdProviderBase
    {
        /// <summary>
        /// Represents the ID for the default lexical state.
        /// </summary>
        public const int DEFAULT = 1;

        /// <summary>
        /// Represents the ID for the multi-line comment lexical state.
        /// </summary>
        [Description("Multi-line comment")]
        public const int MULTI_LINE_COMMENT = 3;

        /// <summary>
        /// Represents the ID for the single-line comment lexical state.
        /// </summary>
        [Description("Single-line comment")]
        public const int SINGLE_LINE_COMMENT = 2;

        /// <summary>
        /// Determines whether a specified lexical state ID is allowed by the provider.
        /// </summary>
        /// <param name="id">An ID that identifies a lexical state.</param>
        /// <returns>
        /// <c>true</c> if the ID is valid in the scope of the provider; otherwise, <c>false</c>.
        /// </returns>
        [DebuggerNonUserCode, DebuggerStepThrough]
        public override bool ContainsId(int id)
        {
            try
            {
                // Any id from 1 to 3 counts as valid, including the comment states that this lexer
                // never enters.
                return (id >= this.MinId) && (id <= this.MaxId);
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "determining whether ID [{0}] is valid", id);
                throw;
            }
        }

        /// <summary>
        /// Gets the description for the specified lexical state ID.
        /// </summary>
        /// <param name="id">An ID that identifies a lexical state.</param>
        /// <returns>The description of the ID.</returns>
        [DebuggerNonUserCode, DebuggerStepThrough]
        public override string GetDescription(int id)
        {
            try
            {
                // Matches the id against the value of each public static field; the first match
                // returns its Description attribute, or the field name when it has none.
                FieldInfo[] fields = typeof(LexicalStateId).GetFields(BindingFlags.Static | BindingFlags.Public);

                foreach (FieldInfo field in fields)
                {
                    if (id.Equals(field.GetValue(null)))
                    {
                        var attrs = field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if (attrs.Length > 0)
                            return ((DescriptionAttribute)(attrs[0])).Description;
                        return field.Name;
                    }
                }

                // An unknown id returns null.
                return default;
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "getting description for ID [{0}] is valid", id);
                throw;
            }
        }

        /// <summary>
        /// Gets a unique key that identifies the ID.
        /// </summary>
        /// <param name="id">An ID that identifies a lexical state.</param>
        /// <returns>A unique key, or <c>null</c> if the ID does not exist in the scope of the provider.</returns>
        [DebuggerNonUserCode, DebuggerStepThrough]
        public override string GetKey(int id)
        {
            try
            {
                // Double-checked initialisation: the lock object is the empty dictionary, which
                // the assignment then replaces, so later calls never need the lock.
                if (LexicalStateId.keyDictionary.Count == 0)
                {
                    lock (LexicalStateId.keyDictionary)
                    {
                        if (LexicalStateId.keyDictionary.Count == 0)
                        {
                            // ToDictionary throws if two public static fields share a value, so
                            // each state constant must be distinct.
                            LexicalStateId.keyDictionary = typeof(LexicalStateId).GetFields(
                                BindingFlags.Static |
                                BindingFlags.Public |
                                BindingFlags.GetField).ToDictionary(f => (int)f.GetValue(null), f => f.Name);
                        }
                    }
                }

                string value;
                LexicalStateId.keyDictionary.TryGetValue(id, out value);
                return value;
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "getting key for ID [{0}] is valid", id);
                throw;
            }
        }

        /// <summary>
        /// Gets the maximum lexical state ID allowed by the provider.
        /// </summary>
        /// <value>The maximum lexical state ID.</value>
        public override int MaxId
        {
            [DebuggerNonUserCode, DebuggerStepThrough]
            get => 3;
        }

        /// <summary>
        /// Gets the minimum lexical state ID allowed by the provider.
        /// </summary>
        /// <value>The minimum lexical state ID.</value>
        public override int MinId
        {
            [DebuggerNonUserCode, DebuggerStepThrough]
            get => 1;
        }

        /// <summary>
        /// Starts empty so the first GetKey call fills it from the fields.
        /// </summary>
        static LexicalStateId()
        {
            keyDictionary = new Dictionary<int, string>();
        }

        [DebuggerNonUserCode, DebuggerStepThrough]
        public LexicalStateId()
        {
        }

        private static Dictionary<int, string> keyDictionary;
    }
}
