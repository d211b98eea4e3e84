/*
 * Converts a build error into a diagram-linked compilation-error event. It supplies shape-comment
 * patterns and group names to the base class, and on each error asks FindErrorDiagram for a
 * diagram path and identifier. It then attaches a model definition and raises ErrorRaised.
 */
using System;
using Renravel.Build;

namespace FileErrorReporting
{
	/// <summary>
	/// 	IL
	/// </summary>
	internal class FileShapeCommentParser : ShapeCommentParserBase
	{
		private event EventHandler ErrorRaised;

		public void AddErrorRaisedHandler(EventHandler handler)
		{
			ErrorRaised += handler;
		}

		public void RemoveErrorRaisedHandler(EventHandler handler)
		{
			ErrorRaised -= handler;
		}

		protected override string ShapeCommentPattern
		{
			// For example, // ShapeComment: Description = "Start" ProcessId = "p1" captures
			// description "Start" and id "p1".
			get { return @"^\s*//\sShapeComment:\s+Description\s+=\s+""(?<description>[^\""]*)""\s+ProcessId\s+=\s+""(?<id>[^\""]*)"""; }
		}

		protected override string EndShapeCommentLimiterPattern
		{
			get { return @"^End\w+"; }
		}

		protected override string ShapeCommentMatchGroup
		{
			get { return "description"; }
		}

		protected override string IdentifierMatchGroup
		{
			get { return "id"; }
		}


		protected override void HandleErrorRaisedEvent(object sender, Microsoft.Build.Framework.BuildErrorEventArgs e)
        {
            var errorMessageDetail = IlErrorMessageDetail.BuildErrorMessageDetail(e);
			var diagramPath = FindErrorDiagram(e.File, e.LineNumber, out var identifier);
            var newArgs = new RenravelCompilationErrorEventArgs(errorMessageDetail.SubCategory, e.ColumnNumber,
                errorMessageDetail.ComponentDisplay, errorMessageDetail.Library, e.LineNumber, e.Message, diagramPath);

			// Without an identifier, the error detail's own model is used.
			if (identifier != null)
			{
				newArgs.ModelDefinition = MiriRa.Process.ProcessDefinitionService.Current.FindById(identifier);
			}
			else
			{
				newArgs.ModelDefinition = errorMessageDetail.AssociatedModelDefinition;
			}

			// Copying the delegate first stops a handler removed after the null check from causing
			// a null call.
			var errorRaised = ErrorRaised;
			if (errorRaised != null)
			{
				errorRaised(sender, newArgs);
			}
        }
	}
}
