/*
 * Supplies fixed default dimensions for diagram node shapes (diamond, rectangular, oblong, comment
 * and container), both as separate width and height values and as Size values built from them.
 * Each Size property reads its matching width and height properties on every call, so changing one
 * constant changes both forms. Every getter is marked to prevent inlining.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace MiriRa.Process
{
    public static class NodeSizes
    {
        /// <summary>
        /// The diamond is the only shape here whose height exceeds half its rectangular
        /// counterpart's width ratio: 510 by 125, taller than the 55-high rectangle and oblong.
        /// </summary>
        public static double DefaultDiamondShapeHeight {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 125.0;
            }
        }

        public static double DefaultDiamondShapeWidth {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 510.0;
            }
        }

        /// <summary>
        /// Size takes width first, so this yields 510 x 125; all values here are positive, which
        /// Size requires.
        /// </summary>
        public static Size DefaultDiamondShapeSize {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Size(DefaultDiamondShapeWidth, DefaultDiamondShapeHeight);
        }

        /// <summary>
        /// Rectangular and oblong shapes share this 55 height and differ only in width, 550 versus
        /// 170.
        /// </summary>
        public static double DefaultRectangularShapeHeight {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 55.0;
            }
        }

        public static double DefaultRectangularShapeWidth {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 550.0;
            }
        }

        /// <summary>
        /// Comment shapes are 300 wide by 110 high, a narrower and taller box than the rectangular
        /// shape.
        /// </summary>
        public static double CommentShapeHeight {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 110.0;
            }
        }

        public static double CommentShapeWidth {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 300.0;
            }
        }

        /// <summary>
        /// Built from the two rectangular properties above: 550 x 55.
        /// </summary>
        public static Size DefaultRectangularShapeSize {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Size(DefaultRectangularShapeWidth, DefaultRectangularShapeHeight);
        }

        public static double DefaultOblongShapeHeight {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 55.0;
            }
        }

        public static double DefaultOblongShapeWidth {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 170.0;
            }
        }

        /// <summary>
        /// Built from the oblong properties: 170 x 55.
        /// </summary>
        public static Size DefaultOblongShapeSize {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Size(DefaultOblongShapeWidth, DefaultOblongShapeHeight);
        }

        /// <summary>
        /// Built from the comment properties: 300 x 110.
        /// </summary>
        public static Size CommentShapeSize {
            [MethodImpl(MethodImplOptions.NoInlining)] get => new Size(CommentShapeWidth, CommentShapeHeight);
        }

        public static double DefaultContainerHeight {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 250.0;
            }
        }

        public static double DefaultContainerWidth {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return 600.0;
            }
        }

        /// <summary>
        /// Built from the container properties: 600 x 250, the largest default area in this class.
        /// </summary>
        public static Size DefaultContainerSize {
            [MethodImpl(MethodImplOptions.NoInlining)] get =>
                new Size(DefaultContainerWidth, DefaultContainerHeight);
        }
    }
}
