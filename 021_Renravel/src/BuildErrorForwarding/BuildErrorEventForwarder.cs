/*
 * Forwards MSBuild error events to subscribed handlers as RenravelCompilationErrorEventArgs,
 * adding where in the generated code the error sits. For each error, HandleErrorRaisedEvent gets
 * the library, subcategory and component from the error's file path through
 * CSharpErrorMessageDetail. It then looks up the shape comment for the failing line through the
 * base class, using the pattern and group names this class supplies, and picks the model
 * definition. Handlers are kept in one multicast delegate field, which the add and remove methods
 * update without locks.
 */
using Renravel.Build;
using Renravel.Build.Logging;
using Renravel.Common.Identifiers;
using MiriRa.Process;
using Microsoft.Build.Framework;
using System;
using System.IO;
using System.Threading;

namespace BuildErrorForwarding
{
    internal class BuildErrorEventForwarder : ShapeCommentLoggerBase
    {
        private EventHandler errorRaised;

        /// <summary>
        /// Lock-free add: it combines the handler with a snapshot of the field and publishes the
        /// result only if the field still holds that snapshot. If another thread changed the field
        /// in the meantime, CompareExchange returns the newer value and the loop retries with it,
        /// so a concurrent subscription is not lost.
        /// </summary>
        public void AddErrorRaisedHandler(EventHandler handler)
        {
            EventHandler current = errorRaised;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref errorRaised, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Uses the same retry loop as the add method, with Delegate.Remove; removing a handler
        /// that is not subscribed leaves the delegate as it was.
        /// </summary>
        public void RemoveErrorRaisedHandler(EventHandler handler)
        {
            EventHandler current = errorRaised;
            EventHandler previous;
            do
            {
                previous = current;
                var remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref errorRaised, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Matches a line such as // ShapeComment:[text][id] after optional leading whitespace; the
        /// named groups description and id are the ones the two group-name properties below return.
        /// </summary>
        protected override string ShapeCommentPattern
        {
            get { return @"^\s*//\sShapeComment:\[(?<description>[^\[]*)\]\[(?<id>[^\[]*)\]"; }
        }

        protected override string ShapeCommentMatchGroup
        {
            get { return "description"; }
        }

        protected override string EndShapeCommentLimiterPattern
        {
            get { return null; }
        }

        protected override string IdentifierMatchGroup
        {
            get { return "id"; }
        }

        protected override void HandleErrorRaisedEvent(object sender, BuildErrorEventArgs e)
        {
            var errorMessageDetail = CSharpErrorMessageDetail.BuildErrorMessageDetail(e);

            Identifier methodIdentifier;
            // e.File is resolved against the directory of the project file; Path.Combine returns
            // e.File itself when it is already rooted.
            var methodName = ExtractShapeComment(Path.Combine(Path.GetDirectoryName(e.ProjectFile), e.File), e.LineNumber,
                out methodIdentifier);

            var renravelBuildErrorEventArgs =
                new RenravelCompilationErrorEventArgs(errorMessageDetail.SubCategory, e.ColumnNumber,
                    errorMessageDetail.ComponentDisplay,
                    errorMessageDetail.Library, e.LineNumber, e.Message, methodName);

            // An identifier read from the shape comment takes precedence over the model definition
            // guessed from the file path.
            if (methodIdentifier != null)
            {
                renravelBuildErrorEventArgs.ModelDefinition = ProcessDefinitionService.Current.FindById(methodIdentifier);
            }
            else
            {
                renravelBuildErrorEventArgs.ModelDefinition = errorMessageDetail.AssociatedModelDefinition;
            }

            if (errorRaised != null)
            {
                errorRaised(sender, renravelBuildErrorEventArgs);
            }
        }
    }
}
