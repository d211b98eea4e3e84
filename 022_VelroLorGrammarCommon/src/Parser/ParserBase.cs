/*
 * Walks a directory tree and parses every file whose path ends with the configured extension,
 * using the Irony parser that a subclass supplies. Each resulting AST root generates output from a
 * source code context created by the subclass. Parse brackets the walk with build start and finish
 * events, and failures are reported as build errors through an optional MSBuild logger attached
 * with RegisterLogger. A failing file does not stop the walk: the boolean result turns false once
 * any file or subdirectory fails. BuildName and FileExtension should be set before Parse, since
 * every file path is tested against the extension.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;

using Irony;
using Irony.Parsing;

using Microsoft.Build.Framework;

using System;
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.Common.Parser
{
    public abstract class ParserBase<TSourceCodeContext> where TSourceCodeContext : SourceCodeContextBase
    {
        /// <summary>
        /// ParseLogger and EventSource are set and cleared together by RegisterLogger and
        /// UnregisterLogger; while EventSource is null, the event helpers below send nothing.
        /// </summary>
        protected ILogger ParseLogger;
        protected ParserEventSource EventSource;

        protected abstract Irony.Parsing.Parser GetParser();

        protected string BuildName { get; set; }
        protected string FileExtension { get; set; }

        public bool Parse(IParserSettings parserSettings)
        {
            BuildStart(BuildName);
            var result = ProcessDirectory(parserSettings, parserSettings.InputPath);
            BuildFinish(BuildName, result);
            return result;
        }

        public bool ProcessDirectory(IParserSettings parserSettings, string directory)
        {
            // Files in this directory are processed first, then each subdirectory recursively; a
            // failure sets result to false, but the remaining directories are still processed.
            var result = ProcessFiles(parserSettings, directory);

            foreach (var subDirectory in Directory.EnumerateDirectories(directory))
            {
                if (!ProcessDirectory(parserSettings, subDirectory))
                {
                    result = false;
                }
            }

            return result;
        }

        private bool ProcessFiles(IParserSettings parserSettings, string directory)
        {
            var success = true;

            foreach (var file in Directory.EnumerateFiles(directory))
            {
                // A case-sensitive suffix test on the full path, so a file whose extension differs
                // only in letter case is skipped.
                if (file.EndsWith(FileExtension))
                {
                    if (!ProcessFile(parserSettings, file))
                    {
                        success = false;
                    }
                }
            }

            return success;
        }

        protected abstract TSourceCodeContext CreateSourceCodeContext(IParserSettings parserSettings);

        protected virtual bool ProcessFile(IParserSettings parserSettings, string file)
        {
            try
            {
                var source = File.ReadAllText(file);
                source = source.Replace("\r\n", "\n"); //Important because internal positions are computed on the basis of a single line end character.
                // A parser is requested for each file, and its Context holds the tree from the
                // Parse call just made.
                var parser = GetParser();
                parser.Parse(source, "<source>");
                var tree = parser.Context.CurrentParseTree;
                // A null root means parsing failed; only the first parser message is reported,
                // with its line and column.
                if (tree.Root == null)
                {
                    var errorMessage = tree.ParserMessages.First();
                    ErrorRaise(BuildName, file, errorMessage.Location.Line, errorMessage.Location.Column, errorMessage.Message, parserSettings.Project.LibraryName);
                    return false;
                }
                // The cast below assumes the grammar's root AST node derives from AstNodeBase; any
                // other type throws InvalidCastException, which the catch reports as a file error.
                var context = CreateSourceCodeContext(parserSettings);
                ((AstNodeBase<TSourceCodeContext>)tree.Root.AstNode).GenerateSource(context);
                return true;
            }
            catch (Exception exception)
            {
                // An exception carries no source position, so -1 is passed for line and column;
                // the whole exception chain is also appended to the temp log file.
                ErrorRaise(BuildName, file, -1, -1, exception.Message, parserSettings.Project.LibraryName);
                ExceptionLogger.LogException(exception);
                return false;
            }
        }

        public void RegisterLogger(ILogger parseLogger)
        {
            // Only one logger may be attached; a second call throws before anything is replaced.
            if (ParseLogger != null) throw new ApplicationException("A logger is already registered.  Only one logger allowed.");
            ParseLogger = parseLogger;
            EventSource = new ParserEventSource();
            // The logger subscribes to the new event source inside Initialize, so events raised
            // later reach it.
            ParseLogger.Initialize(EventSource);
        }

        public void UnregisterLogger()
        {
            // Does nothing when no logger is registered, so it can be called unconditionally.
            if (ParseLogger == null) return;
            ParseLogger.Shutdown();
            EventSource = null;
            ParseLogger = null;
        }

        public virtual void WriteBaseClasses(IParserSettings parserSettings) { }

        protected void BuildStart(string buildName)
        {
            if (EventSource != null)
            {
                EventSource.BuildStart(buildName);
            }
        }

        protected void BuildFinish(string buildName, bool parseResult)
        {
            if (EventSource != null)
            {
                EventSource.BuildFinish(buildName, parseResult);
            }
        }

        protected void ErrorRaise(string buildName, string fileName, int lineNumber, int columnNumber, string errorMessage, string libraryName)
        {
            if (EventSource != null)
            {
                EventSource.ErrorRaise(buildName, fileName, lineNumber, columnNumber, errorMessage, libraryName);
            }
        }
    }
}
