using System.Windows;
using System.Windows.Media;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.Common.Utility
{
	/// <summary>An <see cref="ISnapLineDrawing" /> implementation that draws no snap lines.</summary>
	public class NullSnapLineDrawing : ISnapLineDrawing
	{
		/// <summary>This <see cref="DrawingGroup" /> is empty and never changes, so the same instance is reused.</summary>
		private readonly DrawingGroup _drawing;


		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="NullSnapLineDrawing" /> class.</summary>
		public NullSnapLineDrawing() { _drawing = new DrawingGroup(); }
		#endregion


		#region Methods

		/// <summary>Returns an empty drawing instead of snap lines.</summary>
		/// <param name="horizontalSnap">The horizontal <see cref="ISnapSpecifier" /> position.</param>
		/// <param name="verticalSnap">The vertical <see cref="ISnapSpecifier" /> position.</param>
		/// <param name="bounds">The snap rectangle bounds.</param>
		/// <param name="zoom">The zoom factor.</param>
		/// <returns>An empty <see cref="Drawing" /> instance.</returns>
		public Drawing Draw(ISnapSpecifier horizontalSnap, ISnapSpecifier verticalSnap, Rect bounds, double zoom)
		{
			// Every call returns the same empty drawing, whatever the snap positions, bounds or
			// zoom.
			return _drawing;
		}
		#endregion
	}
}
