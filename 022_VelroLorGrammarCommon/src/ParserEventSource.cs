/*
 * A minimal MSBuild IEventSource through which the parser reports build start, build finish and
 * errors to a logger that subscribes in Initialize. Only ErrorRaised, BuildStarted and
 * BuildFinished are raised by this class; the other events are declared only to satisfy the
 * interface. Each raise method does nothing when no handler is attached, and it passes null as the
 * sender.
 */
using Microsoft.Build.Framework;

using System;

namespace VelroLor.Grammar.Common
{
    public class ParserEventSource : IEventSource
    {
        public event BuildMessageEventHandler MessageRaised;
        public event BuildErrorEventHandler ErrorRaised;
        public event BuildWarningEventHandler WarningRaised;
        public event BuildStartedEventHandler BuildStarted;
        public event BuildFinishedEventHandler BuildFinished;
        public event ProjectStartedEventHandler ProjectStarted;
        public event ProjectFinishedEventHandler ProjectFinished;
        public event TargetStartedEventHandler TargetStarted;
        public event TargetFinishedEventHandler TargetFinished;
        public event TaskStartedEventHandler TaskStarted;
        public event TaskFinishedEventHandler TaskFinished;
        public event CustomBuildEventHandler CustomEventRaised;
        public event BuildStatusEventHandler StatusEventRaised;
        public event AnyEventHandler AnyEventRaised;
        public void ErrorRaise(string buildName, string fileName, int lineNumber, int columnNumber, string errorMessage, string libraryName)
        {
            if (ErrorRaised != null)
            {
                var message = string.Empty;
                var file = fileName;
                var endLineNumber = 0;
                var endColumnNumber = 0;
                var text = errorMessage;
                var helpKeyword = string.Empty;
                var senderName = libraryName;
                // The error marks a single point: end line and end column are 0, the message and
                // help keyword are empty, the error text carries the message, and libraryName
                // becomes the sender name.
                var args = new BuildErrorEventArgs(buildName, message, file, lineNumber, columnNumber, endLineNumber, endColumnNumber, text, helpKeyword, senderName);
                ErrorRaised(null, args);
            }
        }
        public void BuildStart(string buildName)
        {
            if (BuildStarted != null)
            {
                // Passes default(DateTime) as the event time instead of the current time.
                var args = new BuildStartedEventArgs(buildName + " build started", string.Empty, default(DateTime));
                BuildStarted(null, args);
            }
        }
        public void BuildFinish(string buildName, bool buildResult)
        {
            if (BuildFinished != null)
            {
                // buildResult becomes the success flag the logger receives.
                var args = new BuildFinishedEventArgs(buildName + " build completed", string.Empty, buildResult);
                BuildFinished(null, args);
            }
        }
    }
}
