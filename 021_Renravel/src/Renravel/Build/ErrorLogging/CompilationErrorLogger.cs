using System;
using System.Threading;
using Renravel.Build;
using Renravel.Build.Logging;
using Renravel.Common.Identifiers;
using MiriRa.Process;
using Microsoft.Build.Framework;

namespace Renravel.Build.ErrorLogging
{
  /// <summary>
  /// Raises listeners with the compilation error traced back to its shape comment and process
  /// definition, falling back to the definition from the error detail.
  /// </summary>
  internal class CompilationErrorLogger : ShapeCommentLoggerBase
  {
    private EventHandler compilationErrorRaised;

    #region Internal Logger Handler Registration

    public void AttachErrorHandler(EventHandler value)
    {
      EventHandler handler2;
      EventHandler renravelCompilationErrorRaised = compilationErrorRaised;
      do
      {
        handler2 = renravelCompilationErrorRaised;
        EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
        // Retries until no other thread swapped the delegate between the read and the exchange, so
        // concurrent attach and detach calls never lose a handler.
        renravelCompilationErrorRaised = Interlocked.CompareExchange<EventHandler>(ref compilationErrorRaised, handler3, handler2);
      }
      while (renravelCompilationErrorRaised != handler2);
    }

    public void DetachErrorHandler(EventHandler value)
    {
      EventHandler handler2;
      EventHandler renravelCompilationErrorRaised = compilationErrorRaised;
      do
      {
        handler2 = renravelCompilationErrorRaised;
        EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
        // Same lock-free retry as attaching; removing a handler that was never attached leaves the
        // list unchanged.
        renravelCompilationErrorRaised = Interlocked.CompareExchange<EventHandler>(ref compilationErrorRaised, handler3, handler2);
      }
      while (renravelCompilationErrorRaised != handler2);
    }

    #endregion Internal Logger Handler Registration

    /// <summary>
    /// Matches a line such as: // ShapeComment: Description = "..." ProcessId = "..."; both quoted
    /// values may be empty but cannot contain quotes.
    /// </summary>
    protected override string ShapeCommentPattern => "^\\s*//\\sShapeComment:\\s+Description\\s+=\\s+\"(?<description>[^\\\"]*)\"\\s+ProcessId\\s+=\\s+\"(?<id>[^\\\"]*)\"";

    /// <summary>
    /// A line starting with End followed by word characters closes the current shape, so later
    /// errors are not blamed on it.
    /// </summary>
    protected override string EndShapeCommentLimiterPattern => "^End\\w+";

    protected override string ShapeCommentMatchGroup => "description";

    protected override string IdentifierMatchGroup => "id";

    protected override void HandleErrorRaisedEvent(object sender, BuildErrorEventArgs e)
    {
      IlErrorMessageDetail detail = IlErrorMessageDetail.BuildErrorMessageDetail(e);
      Identifier identifier;
      string str = ExtractShapeComment(e.File, e.LineNumber, out identifier);
      RenravelCompilationErrorEventArgs e2 = new RenravelCompilationErrorEventArgs(detail.SubCategory, e.ColumnNumber, detail.ComponentDisplay, detail.Library, e.LineNumber, e.Message, str);
      if (identifier != null)
      {
        // A process id found in the source wins over the definition guessed from the error detail.
        e2.ModelDefinition = ProcessDefinitionService.Current.FindById(identifier);
      }
      else
      {
        e2.ModelDefinition = detail.AssociatedModelDefinition;
      }
      // Copy to a local first if handlers may detach on another thread; this check and the call
      // read the field twice.
      if (compilationErrorRaised != null)
      {
        compilationErrorRaised(sender, e2);
      }
    }
  }
}
