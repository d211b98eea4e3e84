/*
 * Base for MSBuild loggers that react to build errors by reading a marker comment from the failing
 * source file. Initialize subscribes the subclass's HandleErrorRaisedEvent to the event source's
 * ErrorRaised, and Shutdown removes it. Subclasses supply the marker pattern, an optional end
 * pattern and the group names that ExtractShapeComment reads.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Renravel.Common.Identifiers;
using MiriRa.Configuration;
using Microsoft.Build.Framework;

namespace Renravel.Build.Logging
{
  internal abstract class ShapeCommentLoggerBase : ILogger
  {
    private IEventSource eventSource;
    private LoggerVerbosity verbosity;
    private string parameters;

    protected abstract string ShapeCommentPattern { get; }

    protected abstract string EndShapeCommentLimiterPattern { get; }

    protected abstract string ShapeCommentMatchGroup { get; }

    protected abstract string IdentifierMatchGroup { get; }

    public LoggerVerbosity Verbosity
    {
      get
      {
        return verbosity;
      }
      set
      {
        verbosity = value;
      }
    }

    public string Parameters
    {
      get
      {
        return parameters;
      }
      set
      {
        parameters = value;
      }
    }

    public void Initialize(IEventSource eventSource)
    {
      this.eventSource = eventSource;
      this.eventSource.ErrorRaised += new BuildErrorEventHandler(HandleErrorRaisedEvent);
    }

    public void Shutdown()
    {
      if (eventSource != null)
      {
        // A fresh delegate still unsubscribes because delegates compare equal by target and
        // method; clearing the field makes a second Shutdown do nothing.
        eventSource.ErrorRaised -= new BuildErrorEventHandler(HandleErrorRaisedEvent);
        eventSource = null;
      }
    }

    protected abstract void HandleErrorRaisedEvent(object sender, BuildErrorEventArgs e);

    protected string ExtractShapeComment(string filePath, int lineNumber, out Identifier identifier)
    {
      string shapeComment = string.Empty;
      identifier = null;
      // Outside Debug build mode the file is not read, and the result is an empty description with
      // a null identifier.
      if (UserSettings.Current.BuildMode == Renravel.Common.Configuration.ProjectBuildMode.Debug)
      {
        // Only the marker pattern ignores case; the end pattern is matched case-sensitively.
        Regex shapeCommentRegex = new Regex(ShapeCommentPattern, RegexOptions.IgnoreCase);
        Regex endShapeCommentRegex = null;
        if (EndShapeCommentLimiterPattern.IsNotEmpty())
        {
          endShapeCommentRegex = new Regex(EndShapeCommentLimiterPattern);
        }
        if (File.Exists(filePath))
        {
          using (StreamReader reader = new StreamReader(filePath))
          {
            for (int i = 0; i < lineNumber; i++)
            {
              string line = reader.ReadLine();
              Match match = shapeCommentRegex.Match(line);
              if (match.Value.IsNotEmpty())
              {
                shapeComment = match.Groups[ShapeCommentMatchGroup].Value;
                identifier = Identifier.Parse(match.Groups[IdentifierMatchGroup].Value);
              }
              if ((endShapeCommentRegex != null) && (line.IsNotEmpty() && endShapeCommentRegex.IsMatch(line)))
              {
                shapeComment = string.Empty;
              }
            }
          }
        }
      }
      return shapeComment;
    }
  }
}
