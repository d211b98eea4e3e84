/*
 * Registers attached properties that mark an element as a drag source and tune how drops onto it
 * behave, each with static Get and Set accessors, and converts WPF key states into the library's
 * enum by a plain cast.
 */
using System.Windows;
using EvneVex.UI.Controls;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Attached drag-and-drop settings read by DragInfo and DropInfo.
    /// </summary>
    public static class DragDropManager
    {
        /// <summary>
        /// Registered without Inherits, so only the element it is set on counts as a drag source;
        /// its children stay false unless they set it themselves.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDropManager), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Inherits down the element tree, so one setting on a container covers every descendant
        /// that sets none; defaults to Both.
        /// </summary>
        public static readonly DependencyProperty DropScrollingModeProperty = DependencyProperty.RegisterAttached(
            "DropScrollingMode", typeof(DragDropScrollingMode), typeof(DragDropManager), new FrameworkPropertyMetadata(DragDropScrollingMode.Both, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Inherited like the scrolling mode; direct drops stay allowed unless an ancestor or the
        /// element itself sets false.
        /// </summary>
        public static readonly DependencyProperty AllowDirectDropProperty = DependencyProperty.RegisterAttached(
            "AllowDirectDrop", typeof(bool), typeof(DragDropManager), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Same inherited true default, applied to positional drops.
        /// </summary>
        public static readonly DependencyProperty AllowPositionalDropProperty = DependencyProperty.RegisterAttached(
            "AllowPositionalDrop", typeof(bool), typeof(DragDropManager), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Inherited string with a null default, so elements under a container share its context
        /// unless they set their own.
        /// </summary>
        public static readonly DependencyProperty DragDropContextProperty = DependencyProperty.RegisterAttached(
            "DragDropContext", typeof(string), typeof(DragDropManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// The static GetX and SetX pairs are the accessor pattern XAML uses for attached
        /// properties; the casts match the registered types.
        /// </summary>
        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);
        /// <summary>
        /// Extension form of GetIsDragSource for calls made on an element.
        /// </summary>
        public static bool IsDragSource(this UIElement element) => GetIsDragSource(element);

        public static DragDropScrollingMode GetDropScrollingMode(UIElement element) => (DragDropScrollingMode)element.GetValue(DropScrollingModeProperty);
        public static void SetDropScrollingMode(UIElement element, DragDropScrollingMode value) => element.SetValue(DropScrollingModeProperty, value);

        public static bool GetAllowDirectDrop(UIElement element) => (bool)element.GetValue(AllowDirectDropProperty);
        public static void SetAllowDirectDrop(UIElement element, bool value) => element.SetValue(AllowDirectDropProperty, value);

        public static bool GetAllowPositionalDrop(UIElement element) => (bool)element.GetValue(AllowPositionalDropProperty);
        public static void SetAllowPositionalDrop(UIElement element, bool value) => element.SetValue(AllowPositionalDropProperty, value);

        public static string GetDragDropContext(UIElement element) => (string)element.GetValue(DragDropContextProperty);
        public static void SetDragDropContext(UIElement element, string value) => element.SetValue(DragDropContextProperty, value);

        /// <summary>
        /// The two enums share their values.
        /// </summary>
        public static EvneVexDragDropKeyStates FromWindowsKeyStates(DragDropKeyStates keyStates) => (EvneVexDragDropKeyStates)keyStates;
    }
}
