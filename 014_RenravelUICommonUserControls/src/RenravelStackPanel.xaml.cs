/*
 * Collapses and expands a stack panel by animating its Height or Width instead of letting WPF hide
 * it. Visibility is coerced so it stays Visible, and the requested value is kept in
 * _panelVisibility. A change to Collapsed or Hidden shrinks the panel to zero, and a change to
 * Visible grows it back to its measured size. Before the panel has loaded, the change is queued in
 * actionQueue and replayed by OnLoaded, while ArrangeOverride sets the starting size from
 * _panelVisibility. MeasureOverride records the desired size that GetExpandedSize reads as the
 * expand target, and IsCollapsed follows the final state and switches Tab navigation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Renravel.UI.Common.UserControls
{
	public class RenravelStackPanel : StackPanel
	{
		public TimeSpan AnimationBeginTime
		{
			get => (TimeSpan) GetValue(AnimationBeginTimeProperty);
			set => SetValue(AnimationBeginTimeProperty, value);
		}

		public bool IsAnimationEnabled
		{
			get => (bool) GetValue(IsAnimationEnabledProperty);
			set => SetValue(IsAnimationEnabledProperty, value);
		}

		public bool IsCollapsed
		{
			get => (bool) GetValue(IsCollapsedProperty);
			set => SetValue(IsCollapsedProperty, value);
		}

		public Duration AnimationDuration
		{
			get => (Duration) GetValue(AnimationDurationProperty);
			set => SetValue(AnimationDurationProperty, value);
		}

		public AnimationOrientation AnimationOrientation
		{
			get => (AnimationOrientation) GetValue(AnimationOrientationProperty);
			set => SetValue(AnimationOrientationProperty, value);
		}
		
		/// <summary>
		/// Collapse or expand steps requested before Loaded, held so they run after the panel is
		/// laid out, because Animate reads ActualHeight or ActualWidth.
		/// </summary>
		private readonly Queue<Action> actionQueue = new Queue<Action>();

		static RenravelStackPanel()
		{
			AnimationBeginTimeProperty = DependencyProperty.Register(
				nameof(AnimationBeginTime),
				typeof(TimeSpan),
				typeof(RenravelStackPanel),
				new PropertyMetadata(default(TimeSpan)));

			// Default animation length is 250 ms. AnimationBeginTime defaults to zero, so
			// animations start at once.
			AnimationDurationProperty = DependencyProperty.Register(
				nameof(AnimationDuration),
				typeof(Duration),
				typeof(RenravelStackPanel),
				new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(250))));

			AnimationOrientationProperty = DependencyProperty.Register(
				nameof(AnimationOrientation),
				typeof(AnimationOrientation),
				typeof(RenravelStackPanel),
				new PropertyMetadata(AnimationOrientation.Vertical));

			IsAnimationEnabledProperty = DependencyProperty.Register(
				nameof(IsAnimationEnabled),
				typeof(bool),
				typeof(RenravelStackPanel),
				new PropertyMetadata(true));

			IsCollapsedProperty = DependencyProperty.Register(
				nameof(IsCollapsed),
				typeof(bool),
				typeof(RenravelStackPanel),
				new UIPropertyMetadata(false, OnIsCollapsedChanged));

			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RenravelStackPanel),
				new FrameworkPropertyMetadata(typeof(RenravelStackPanel)));

			// Visibility keeps its Visible default, but each assigned value passes through
			// CoerceVisibility. It records the value and returns Visible, so WPF never hides the
			// panel; only its size changes.
			VisibilityProperty.OverrideMetadata(
				typeof(RenravelStackPanel),
				new FrameworkPropertyMetadata(
					Visibility.Visible,
					null,
					CoerceVisibility));

			// Clipping by default keeps children from drawing outside the panel while its size
			// animates below their desired size.
			ClipToBoundsProperty.OverrideMetadata(
				typeof(RenravelStackPanel),
				new PropertyMetadata(true));
		}

		public RenravelStackPanel()
		{
			// OnLoaded replays the visibility changes queued before load.
			Loaded += OnLoaded;
		}

		/// <summary>
		/// Stores each measured desired size. After ResetSizeAndMeasure clears the explicit size
		/// and measures with infinite space, the stored value is the full content size used as the
		/// expand target.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			var size = base.MeasureOverride(constraint);

			// If it has Width/Height i.e. it is collapsed the 
			// size returned by this call is Zero.
			_panelDesiredSize = size;
			return size;
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			// Before load, the initial size comes from the last requested visibility. Collapsed or
			// Hidden sets Height (Width when horizontal) to 0 and reports zero in that dimension
			// without arranging the children. Visible restores auto size with NaN.
			if (!IsLoaded)
			{
				IsCollapsed = _panelVisibility == Visibility.Collapsed || _panelVisibility == Visibility.Hidden;
				var animationProperty = AnimationOrientation == AnimationOrientation.Vertical
					? HeightProperty
					: WidthProperty;

				if (IsCollapsed)
				{
					SetValue(animationProperty, 0.0);
					if (AnimationOrientation != AnimationOrientation.Vertical)
					{
						return new Size(0, arrangeSize.Height);
					}

					return new Size(arrangeSize.Width, 0);
				}

				SetValue(animationProperty, double.NaN);
			}

			return base.ArrangeOverride(arrangeSize);
		}
		private static object CoerceVisibility(DependencyObject o, object value)
		{
			var visibility = (Visibility) value;
			var parentControl = (RenravelStackPanel) o;
			// A value equal to the last recorded one does nothing. Since _panelVisibility starts
			// as Visible, assigning Visible to a fresh panel has no effect.
			if (visibility == parentControl._panelVisibility)
			{
				return Visibility.Visible;
			}

			parentControl._panelVisibility = visibility;
			// Hidden is treated the same as Collapsed: both shrink the panel to zero.
			var shouldCollapse = parentControl._panelVisibility == Visibility.Collapsed ||
			                     parentControl._panelVisibility == Visibility.Hidden;

			if (parentControl.IsLoaded)
			{
				if (!parentControl.IsAnimationEnabled)
				{
					ApplyCollapsedState(parentControl, shouldCollapse);
				}
				else
				{
					Animate(parentControl, shouldCollapse);
				}
			}
			else
			{
				// The choice between an instant and an animated change is deferred too, so
				// IsAnimationEnabled is read when the action runs on Loaded, not now.
				parentControl.actionQueue.Enqueue(() =>
				{
					if (!parentControl.IsAnimationEnabled)
					{
						ApplyCollapsedState(parentControl, shouldCollapse);
					}
					else
					{
						Animate(parentControl, shouldCollapse);
					}
				});

				// Clears any explicit Height or Width and re-measures at once, so
				// _panelDesiredSize is current.
				ResetSizeAndMeasure(parentControl);
			}

			// Whatever was requested, the real Visibility stays Visible.
			return Visibility.Visible;
		}
		private static void OnIsCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Collapsed panels use KeyboardNavigationMode.None so Tab does not move focus into
			// their hidden children; expanded panels use Continue.
			var tabSetting = Convert.ToBoolean(e.NewValue) ? KeyboardNavigationMode.None : KeyboardNavigationMode.Continue;
			d.SetValue(KeyboardNavigation.TabNavigationProperty, tabSetting);
		}

		/// <summary>
		/// Builds a two-keyframe animation with cubic ease-out on Height (vertical) or Width
		/// (horizontal). Collapsing runs from the current actual size to 0; for example, with
		/// ActualHeight 120 and the default duration, the height eases from 120 to 0 over 250 ms.
		/// </summary>
		private static void Animate(RenravelStackPanel renravelStackPanel, bool shouldCollapse)
		{
			var animation = new DoubleAnimationUsingKeyFrames
			{
				Duration = renravelStackPanel.AnimationDuration,
				BeginTime = renravelStackPanel.AnimationBeginTime
			};

			var easing = new CubicEase
			{
				EasingMode = EasingMode.EaseOut
			};

			var animationProperty = (DependencyProperty) null;
			double animationTargetValue;

			if (renravelStackPanel.AnimationOrientation == AnimationOrientation.Vertical)
			{
				animationProperty = HeightProperty;
				animationTargetValue = renravelStackPanel.ActualHeight;
			}
			else
			{
				animationProperty = WidthProperty;
				animationTargetValue = renravelStackPanel.ActualWidth;
			}

			if (shouldCollapse)
			{
				animation.KeyFrames.Add(new EasingDoubleKeyFrame(animationTargetValue, KeyTime.FromPercent(0.0)));
				animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromPercent(1.0), easing));
				// On completion, IsCollapsed is set, so Tab navigation changes only after the
				// animation ends. The clock is then removed so its held final value no longer
				// overrides the property, and the local value 0 keeps the panel collapsed.
				animation.Completed += (sender, eventArgs) =>
				{
					renravelStackPanel.IsCollapsed = true;
					renravelStackPanel.ApplyAnimationClock(animationProperty, null);
					renravelStackPanel.SetValue(animationProperty, 0.0);
				};
			}
			else
			{
				// Expanding clears the explicit size and re-measures to find the target, then
				// animates from 0 up to it.
				var fromValue = GetExpandedSize(renravelStackPanel);

				animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromPercent(0.0)));
				animation.KeyFrames.Add(new EasingDoubleKeyFrame(fromValue, KeyTime.FromPercent(1.0), easing));
				animation.Completed += (sender, eventArgs) =>
				{
					renravelStackPanel.IsCollapsed = false;
					renravelStackPanel.ApplyAnimationClock(animationProperty, null);
					// NaN restores automatic sizing, so the panel follows later content changes
					// instead of keeping the animated size.
					renravelStackPanel.SetValue(animationProperty, double.NaN);
				};
			}

			renravelStackPanel.BeginAnimation(animationProperty, animation);
		}
		/// <summary>
		/// Jumps straight to the end state that Animate reaches, used when IsAnimationEnabled is
		/// false.
		/// </summary>
		private static void ApplyCollapsedState(RenravelStackPanel renravelStackPanel, bool shouldCollapse)
		{
			var animationProperty = renravelStackPanel.AnimationOrientation == AnimationOrientation.Vertical
				? HeightProperty
				: WidthProperty;
			if (shouldCollapse)
			{
				renravelStackPanel.IsCollapsed = true;
				renravelStackPanel.SetValue(animationProperty, 0.0);
			}
			else
			{
				renravelStackPanel.IsCollapsed = false;
				renravelStackPanel.SetValue(animationProperty, double.NaN);
			}
		}

		private static void ResetSizeAndMeasure(RenravelStackPanel renravelStackPanel)
		{
			if (renravelStackPanel.AnimationOrientation == AnimationOrientation.Vertical)
			{
				renravelStackPanel.Height = double.NaN;
			}
			else
			{
				renravelStackPanel.Width = double.NaN;
			}

			// Infinite space lets the measure report the full content size, which MeasureOverride
			// stores in _panelDesiredSize.
			renravelStackPanel.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
		}

		private static double GetExpandedSize(RenravelStackPanel renravelStackPanel)
		{
			// The measure override for databound panel interferes with the expand animation so
			// to avoid that this measure is done manually.
			ResetSizeAndMeasure(renravelStackPanel);

			// The size returned by this call is the actual size of the stack panel.
			var desiredSize = renravelStackPanel._panelDesiredSize;

			// Only the dimension being animated is returned.
			if (renravelStackPanel.AnimationOrientation == AnimationOrientation.Vertical)
			{
				return desiredSize.Height;
			}

			return desiredSize.Width;
		}

		private void OnLoaded(object o, RoutedEventArgs e)
		{
			// Runs every queued action in the order the visibility changes were made, leaving the
			// queue empty.
			while (actionQueue.Count > 0)
			{
				actionQueue.Dequeue()();
			}
		}

		/// <summary>
		/// Last visibility requested through the Visibility property; the real Visibility is
		/// coerced to Visible.
		/// </summary>
		private System.Windows.Visibility _panelVisibility = System.Windows.Visibility.Visible;

		/// <summary>
		/// Desired size from the latest MeasureOverride call.
		/// </summary>
		private Size _panelDesiredSize;

		public static readonly System.Windows.DependencyProperty AnimationBeginTimeProperty;
		public static readonly System.Windows.DependencyProperty AnimationDurationProperty;
		public static readonly System.Windows.DependencyProperty AnimationOrientationProperty;
		public static readonly System.Windows.DependencyProperty IsAnimationEnabledProperty;
		public static readonly System.Windows.DependencyProperty IsCollapsedProperty;
	}
}
