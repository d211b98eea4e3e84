using System.Windows;
using System.Windows.Media;

namespace VelroLor
{
    /// <summary>
    /// Images of the installer pages. Success and Fail are drawn here; the artwork of the
    /// progress page panels is not part of the source, so those stay empty.
    /// </summary>
    internal static class BundleUIImages
    {
        public static ImageSource Success { get; } = CreateGlyph(Colors.ForestGreen, "M 14,25 L 21,32 L 34,17");
        public static ImageSource Fail { get; } = CreateGlyph(Colors.Firebrick, "M 17,17 L 31,31 M 31,17 L 17,31");

        public static ImageSource ProgressPageKnowledgeCenterLogo { get; }
        public static ImageSource ProgressPageKnowledgeCenterScreenprint { get; }
        public static ImageSource ProgressPageSampleProjectsLogo { get; }
        public static ImageSource ProgressPageSampleProjectsScreenprint { get; }
        public static ImageSource ProgressPageGoatSodaLogo { get; }
        public static ImageSource ProgressPageGoatSodaScreenprint { get; }
        public static ImageSource ProgressPageTrainingVideosLogo { get; }
        public static ImageSource ProgressPageTrainingVideosScreenprint { get; }

        /// <summary>
        /// A filled circle with a white mark drawn over it.
        /// </summary>
        private static ImageSource CreateGlyph(Color color, string mark)
        {
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(color), null, new EllipseGeometry(new Point(24, 24), 24, 24)));
            drawing.Children.Add(new GeometryDrawing(null, new Pen(Brushes.White, 4), Geometry.Parse(mark)));
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
