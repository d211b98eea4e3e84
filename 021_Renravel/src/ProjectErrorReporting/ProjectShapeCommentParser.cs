/*
 * Converts C# build errors into diagram-linked compilation-error events. It supplies a bracketed
 * shape-comment pattern to the base class and asks FindErrorDiagram for the diagram path and
 * identifier. The identifier, when present, selects the model definition before ErrorRaised is
 * raised.
 */
using System;
using Renravel.Build;

namespace ProjectErrorReporting
{
	/// <summary>
	/// 	C#
	/// </summary>
	internal class ProjectShapeCommentParser : ShapeCommentParserBase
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
			// For example, // ShapeComment:[Start][p1] captures description "Start" and id "p1",
			// and neither part may contain an opening bracket.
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

        protected override void HandleErrorRaisedEvent(object sender, Microsoft.Build.Framework.BuildErrorEventArgs e)
        {
            var errorMessageDetail = CSharpErrorMessageDetail.BuildErrorMessageDetail(e);
			// e.File is taken relative to the project file's folder, so project src/app.csproj and
			// file Gen/x.cs give src/Gen/x.cs.
			var diagramPath = FindErrorDiagram(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(e.ProjectFile), e.File), e.LineNumber, out var identifier);
			var newArgs = new RenravelCompilationErrorEventArgs(errorMessageDetail.SubCategory, e.ColumnNumber,
                errorMessageDetail.ComponentDisplay, errorMessageDetail.Library, e.LineNumber, e.Message, diagramPath);

			if (identifier != null)
			{
				newArgs.ModelDefinition = MiriRa.Process.ProcessDefinitionService.Current.FindById(identifier);
			}
			else
			{
				newArgs.ModelDefinition = errorMessageDetail.AssociatedModelDefinition;
			}

			var errorRaised = ErrorRaised;
			if (errorRaised != null)
			{
				errorRaised(sender, newArgs);
			}
        }
	}
}
