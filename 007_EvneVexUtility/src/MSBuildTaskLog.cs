/*
 * Collects build log entries in memory and later writes them out as one XML document. Each Log
 * overload wraps its arguments in a MessageEntry tagged with the Messages, Warnings or Errors
 * collection and appends it to a shared list. FlushTo walks that list in insertion order, writes
 * one entry element per item under a single output element, and then empties the list. Entries
 * that carry an exception take a separate path through the recursive OutputException writer.
 * Message text is formatted when it is logged, so FlushTo only writes strings that are already
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EvneVex.Utility
{
    public class MSBuildTaskLog
    {
        /// <summary>
        /// Every caller that uses this property shares one list, so entries logged anywhere stay
        /// pending until some caller flushes this instance.
        /// </summary>
        public static MSBuildTaskLog Default
        {
            get
            {
                return MSBuildTaskLog._defaultSingleton;
            }
        }

        /// <summary>
        /// Pending entries in the order they were logged; FlushTo empties it after each write.
        /// </summary>
        private List<MessageEntry> Messages { get; set; }

        /// <summary>
        /// Indented unless changed; FlushTo applies it to the writer only for the duration of one
        /// flush.
        /// </summary>
        private Formatting _outputFormatting = Formatting.Indented;

        public MSBuildTaskLog()
        {
            this.Messages = new List<MessageEntry>();
        }

        public Formatting OutputFormatting
        {
            get
            {
                return this._outputFormatting;
            }
            set
            {
                this._outputFormatting = value;
            }
        }

        /// <summary>
        /// The message is formatted with the current culture right away, so a format string with
        /// placeholders but too few arguments throws here rather than at flush time.
        /// </summary>
        public void LogMessage(string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Messages, message, messageArgs));
        }

        /// <summary>
        /// Passes a null exception so the entry is written as a plain element, with its source
        /// location if one is given.
        /// </summary>
        public void LogMessage(string subcategory, string errorCode, string helpKeyword, SourceLocation sourceLocation, string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Messages, null, subcategory, errorCode, helpKeyword, sourceLocation, message, messageArgs));
        }

        public void LogWarning(string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Warnings, message, messageArgs));
        }

        public void LogWarning(string subcategory, string errorCode, string helpKeyword, SourceLocation sourceLocation, string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Warnings, null, subcategory, errorCode, helpKeyword, sourceLocation, message, messageArgs));
        }

        /// <summary>
        /// Stores the exception with an empty message; at flush time it is written as an exception
        /// element marked Exceptions rather than Warnings.
        /// </summary>
        public void LogWarningFromException(Exception exception)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Warnings, exception));
        }

        /// <summary>
        /// The message, codes and source location given here are kept on the entry, while FlushTo
        /// writes only the exception details for any entry that has an exception.
        /// </summary>
        public void LogWarningFromException(Exception exception, string subcategory, string errorCode, string helpKeyword, SourceLocation sourceLocation, string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Warnings, exception, subcategory, errorCode, helpKeyword, sourceLocation, message, messageArgs));
        }

        public void LogError(string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Errors, message, messageArgs));
        }

        public void LogError(string subcategory, string errorCode, string helpKeyword, SourceLocation sourceLocation, string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Errors, null, subcategory, errorCode, helpKeyword, sourceLocation, message, messageArgs));
        }

        public void LogErrorFromException(Exception exception)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Errors, exception));
        }

        public void LogErrorFromException(Exception exception, string subcategory, string errorCode, string helpKeyword, SourceLocation sourceLocation, string message, params object[] messageArgs)
        {
            this.Messages.Add(new MessageEntry(OutputCollection.Errors, exception, subcategory, errorCode, helpKeyword, sourceLocation, message, messageArgs));
        }

        /// <summary>
        /// Writes the type, message and stack trace of an exception and then recurses into its
        /// inner exception. A non-empty enclosingElementName wraps the output in that element,
        /// marked outputCollection="Exceptions". The recursive call passes String.Empty, so inner
        /// exceptions go straight into the innerException element the caller opened. For a chain A
        /// -&gt; B the result is entry{type A, ..., innerException{type B, ...,
        /// innerException(empty)}}.
        /// </summary>
        private void OutputException(XmlTextWriter xmlWriter, string enclosingElementName, Exception ex)
        {
            if (!String.IsNullOrEmpty(enclosingElementName))
            {
                xmlWriter.WriteStartElement(enclosingElementName);   // begin exception element
                xmlWriter.WriteAttributeString("outputCollection", "Exceptions");
            }

            // The finally blocks here and below close each element opened in this call even when a
            // write throws, so the element nesting stays balanced.
            try
            {
                xmlWriter.WriteElementString("type", ex.GetType().FullName);
                xmlWriter.WriteElementString("message", ex.Message);
                xmlWriter.WriteElementString("stackTrace", ex.StackTrace);

                if (ex.InnerException != null)
                {
                    xmlWriter.WriteStartElement("innerException");   // begin nested innerException element
                    try
                    {
                        this.OutputException(xmlWriter, String.Empty, ex.InnerException);
                    }
                    finally
                    {
                        xmlWriter.WriteEndElement();   // end innerException element
                    }
                }
                else
                {
                    // The end of the chain is marked by an empty innerException element, so every
                    // level has the same child elements.
                    xmlWriter.WriteElementString("innerException", String.Empty);
                }
            }
            finally
            {
                if (!String.IsNullOrEmpty(enclosingElementName))
                {
                    xmlWriter.WriteEndElement();   // end exception element
                }
            }
        }

        /// <summary>
        /// Wraps standard output in a new XmlTextWriter and delegates to FlushTo, which also clears
        /// the pending entries.
        /// </summary>
        public void FlushToConsole()
        {
            this.FlushTo(new XmlTextWriter(Console.Out));
        }

        /// <summary>
        /// Writes every pending entry under one output element and then clears the list; the
        /// writer's Formatting is changed only for this call.
        /// </summary>
        public void FlushTo(XmlTextWriter xmlWriter)
        {
            if (xmlWriter == null)
            {
                throw new ArgumentNullException("xmlWriter");
            }

            // Saved so the caller's writer settings come back once this method returns, even on
            // failure.
            Formatting originalFormatting = xmlWriter.Formatting;
            xmlWriter.Formatting = this.OutputFormatting;
            xmlWriter.WriteStartElement("output");   // begin output element

            try
            {
                foreach (MessageEntry entry in this.Messages)
                {
                    // Exception entries are written in full by OutputException, so the plain-entry
                    // path below is skipped for them.
                    if (entry.Exception != null)
                    {
                        this.OutputException(xmlWriter, "entry", entry.Exception);
                        continue;
                    }

                    xmlWriter.WriteStartElement("entry");   // begin entry element
                    try
                    {
                        // The enum name becomes the attribute value; for example, an entry added
                        // through LogWarning gets Warnings.
                        xmlWriter.WriteAttributeString("outputCollection", entry.Collection.ToString());
                        xmlWriter.WriteElementString("message", entry.Message);

                        // Location elements are written only when a SourceLocation was supplied;
                        // the short Log overloads always store null.
                        if (entry.SourceLocation != null)
                        {
                            xmlWriter.WriteElementString("sourceFilePath", entry.SourceLocation.SourceFile);
                            xmlWriter.WriteElementString("startLine", entry.SourceLocation.StartLine.ToString(System.Globalization.CultureInfo.CurrentCulture));
                            xmlWriter.WriteElementString("endLine", entry.SourceLocation.EndLine.ToString(System.Globalization.CultureInfo.CurrentCulture));
                            xmlWriter.WriteElementString("startColumn", entry.SourceLocation.StartColumn.ToString(System.Globalization.CultureInfo.CurrentCulture));
                            xmlWriter.WriteElementString("endColumn", entry.SourceLocation.EndColumn.ToString(System.Globalization.CultureInfo.CurrentCulture));
                        }
                    }
                    finally
                    {
                        xmlWriter.WriteEndElement();   // end entry element
                    }

                }
            }
            finally
            {
                // Runs even if writing an entry throws, so the output element is closed, the
                // original Formatting is restored and every entry is dropped, including any not
                // yet written.
                xmlWriter.WriteEndElement();   // end output element
                xmlWriter.Formatting = originalFormatting;

                this.Messages.Clear();
            }
        }

        /// <summary>
        /// No entry is given Exceptions; it matches the literal attribute value that
        /// OutputException writes.
        /// </summary>
        private enum OutputCollection
        {
            Messages,
            Warnings,
            Errors,
            Exceptions
        }

        /// <summary>
        /// Fixed record of one log call, holding the already formatted message.
        /// </summary>
        private class MessageEntry
        {
            /// <summary>
            /// Short form: empty subcategory, error code and help keyword, and no exception or
            /// source location.
            /// </summary>
            internal MessageEntry(OutputCollection outputCollection, string message, params object[] messageArgs)
                : this(outputCollection, null, String.Empty, String.Empty, String.Empty, null, message, messageArgs)
            {
            }

            /// <summary>
            /// The message ends up as String.Empty, because the params array is empty and
            /// formatting an empty string returns it unchanged.
            /// </summary>
            internal MessageEntry(OutputCollection outputCollection, Exception ex)
                : this(outputCollection, ex, String.Empty, String.Empty, String.Empty, null, String.Empty)
            {
            }

            internal MessageEntry(OutputCollection outputCollection, Exception ex, string subcategory, string errorCode, string helpKeyword, SourceLocation sourceLocation, string message, params object[] messageArgs)
            {
                // Local time of the log call, not of the flush.
                this.TimeStamp = DateTime.Now;
                this.Collection = outputCollection;
                this.Exception = ex;
                // A null message makes String.Format throw ArgumentNullException, and literal
                // braces must be doubled even when no arguments are given.
                this.Message = String.Format(System.Globalization.CultureInfo.CurrentCulture, message, messageArgs);
                this.Subcategory = subcategory;
                this.ErrorCode = errorCode;
                this.HelpKeyword = helpKeyword;
                this.SourceLocation = sourceLocation;
            }

            internal DateTime TimeStamp { get; private set; }
            internal OutputCollection Collection { get; private set; }
            internal string Message { get; private set; }
            internal string Subcategory { get; private set; }
            internal string ErrorCode { get; private set; }
            internal string HelpKeyword { get; private set; }
            internal Exception Exception { get; private set; }
            internal SourceLocation SourceLocation { get; private set; }
        }

        /// <summary>
        /// Created when the class is first used; backs the Default property.
        /// </summary>
        private static MSBuildTaskLog _defaultSingleton = new MSBuildTaskLog();
    }
}
