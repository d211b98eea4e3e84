/*
 * Turns each MSBuild error into a RenravelCompilationErrorEventArgs and passes it to handlers
 * registered here. The base class routes the build's ErrorRaised event to HandleErrorRaisedEvent.
 * That method combines the parsed error detail with the shape comment and process identifier found
 * above the error line, picks a model definition, and then invokes the handlers added through
 * AttachErrorHandler.
 */
using System;
using System.Threading;
using Renravel.Build;
using Renravel.Build.Logging;
using Renravel.Common.Identifiers;
using MiriRa.Process;
using Microsoft.Build.Framework;

namespace Renravel.Build.ErrorLogging
{
  internal class CompilationErrorLogger : ShapeCommentLoggerBase
  {
    private EventHandler compilationErrorRaised;

    #region Internal Logger Handler Registration

    /// <summary>
    /// Adds the handler without a lock: the combined delegate is stored only if the field still
    /// holds the value it was built from, otherwise the loop retries with the newer value, so a
    /// concurrent registration is not lost.
    /// </summary>
    public void AttachErrorHandler(EventHandler value)
    {
      EventHandler previousHandler;
      EventHandler currentHandler = compilationErrorRaised;
      do
      {
        previousHandler = currentHandler;
        EventHandler combinedHandler = (EventHandler)Delegate.Combine(previousHandler, value);
        currentHandler = Interlocked.CompareExchange<EventHandler>(ref compilationErrorRaised, combinedHandler, previousHandler);
      }
      while (currentHandler != previousHandler);
    }

    /// <summary>
    /// Same retry loop as AttachErrorHandler but with Delegate.Remove; removing a handler that was
    /// never attached leaves the list unchanged.
    /// </summary>
    public void DetachErrorHandler(EventHandler value)
    {
      EventHandler previousHandler;
      EventHandler currentHandler = compilationErrorRaised;
      do
      {
        previousHandler = currentHandler;
        EventHandler remainingHandler = (EventHandler)Delegate.Remove(previousHandler, value);
        currentHandler = Interlocked.CompareExchange<EventHandler>(ref compilationErrorRaised, remainingHandler, previousHandler);
      }
      while (currentHandler != previousHandler);
    }

    #endregion Internal Logger Handler Registration

    /// <summary>
    /// Matches a line such as // ShapeComment: Description = "Check stock" ProcessId = "x",
    /// capturing the two quoted texts in the description and id groups.
    /// </summary>
    protected override string ShapeCommentPattern => "^\\s*//\\sShapeComment:\\s+Description\\s+=\\s+\"(?<description>[^\\\"]*)\"\\s+ProcessId\\s+=\\s+\"(?<id>[^\\\"]*)\"";

    protected override string EndShapeCommentLimiterPattern => "^End\\w+";

    protected override string ShapeCommentMatchGroup => "description";

    protected override string IdentifierMatchGroup => "id";

    protected override void HandleErrorRaisedEvent(object sender, BuildErrorEventArgs e)
    {
      IlErrorMessageDetail detail = IlErrorMessageDetail.BuildErrorMessageDetail(e);
      Identifier identifier;
      string shapeComment = ExtractShapeComment(e.File, e.LineNumber, out identifier);
      RenravelCompilationErrorEventArgs compilationErrorArgs = new RenravelCompilationErrorEventArgs(detail.SubCategory, e.ColumnNumber, detail.ComponentDisplay, detail.Library, e.LineNumber, e.Message, shapeComment);
      // A process identifier taken from the shape comment wins; otherwise the model definition
      // comes from the parsed error detail.
      if (identifier != null)
      {
        compilationErrorArgs.ModelDefinition = ProcessDefinitionService.Current.FindById(identifier);
      }
      else
      {
        compilationErrorArgs.ModelDefinition = detail.AssociatedModelDefinition;
      }
      if (compilationErrorRaised != null)
      {
        compilationErrorRaised(sender, compilationErrorArgs);
      }
    }
  }
}
