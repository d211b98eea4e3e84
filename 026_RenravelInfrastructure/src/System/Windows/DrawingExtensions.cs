/*
 * Extension methods that return a copy of a Rect moved along one axis by an integer offset,
 * keeping its size; Rect is a struct, so the source is unchanged.
 */
using System.Runtime.CompilerServices;

namespace System.Windows {
    public static class DrawingExtensions {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rect MoveDown(this Rect source, int offset) {
            var point = new Point(source.X, source.Y + offset);
            return new Rect(point, source.Size);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rect MoveUp(this Rect source, int offset) {
            var point = new Point(source.X, source.Y - offset);
            return new Rect(point, source.Size);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rect MoveLeft(this Rect source, int offset) {
            var point = new Point(source.X - offset, source.Y);
            return new Rect(point, source.Size);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rect MoveRight(this Rect source, int offset) {
            var point = new Point(source.X + offset, source.Y);
            return new Rect(point, source.Size);
        }
    }
}
