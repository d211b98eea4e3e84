/*
 * Draws a ring of fading circles when the template is applied and spins it with a dispatcher timer
 * to show ongoing activity. The constructor creates the timer and ties it to visibility, so it
 * runs while the control is visible and stops when the control is hidden or unloaded. Each tick
 * adds AnimationTickStep degrees to the rotation that OnApplyTemplate attached to the VisualHost
 * template part. Changes to AnimationTickInterval go straight to the running timer, while the
 * other properties are read only when the ring is drawn.
 */
namespace Renravel.UI.Common.UserControls;

#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

#endregion

public class RenravelActivityIndicator : Control
{
    /// <summary>
    /// Runs on this control's dispatcher at ContextIdle priority, so ticks wait behind input and
    /// rendering work.
    /// </summary>
    private readonly DispatcherTimer animationTimer;
    private RotateTransform rotate;

    public static readonly DependencyProperty AnimationTickIntervalProperty;
    public static readonly DependencyProperty AnimationTickStepProperty;
    public static readonly DependencyProperty CircleSizeProperty;
    public static readonly DependencyProperty NumberOfCirclesProperty;
    public static readonly DependencyProperty SizeProperty;

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    static RenravelActivityIndicator()
    {
        // The default is 75 ms per tick. With the default 36-degree step, a full turn takes 10
        // ticks, or 750 ms.
        AnimationTickIntervalProperty = DependencyProperty.Register("AnimationTickInterval", typeof(TimeSpan), typeof(RenravelActivityIndicator), new PropertyMetadata(TimeSpan.FromMilliseconds(75), AnimationTickIntervalChanged));
        AnimationTickStepProperty = DependencyProperty.Register("AnimationTickStep", typeof(double), typeof(RenravelActivityIndicator), new PropertyMetadata((double)36));
        CircleSizeProperty = DependencyProperty.Register("CircleSize", typeof(double), typeof(RenravelActivityIndicator), new PropertyMetadata((double)20));
        NumberOfCirclesProperty = DependencyProperty.Register("NumberOfCircles", typeof(int), typeof(RenravelActivityIndicator), new PropertyMetadata(10));
        SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(RenravelActivityIndicator), new PropertyMetadata((double)100));

        DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelActivityIndicator), new FrameworkPropertyMetadata(typeof(RenravelActivityIndicator)));
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    public RenravelActivityIndicator()
    {
        this.animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher)
        {
            Interval = this.AnimationTickInterval,
        };
        this.animationTimer.Tick += this.AnimationTimerTick;

        // The timer starts here only if the control is already visible; otherwise the
        // IsVisibleChanged handler below starts it.
        if (this.IsVisible)
        {
            this.animationTimer.Start();
        }

        this.Unloaded += this.OnUnloaded;

        // Hiding the control stops the timer, so no ticks run while nothing is shown.
        this.IsVisibleChanged += (_, args) =>
        {
            if ((bool)args.NewValue)
            {
                this.StartAnimationTimer();
            }
            else
            {
                this.StopAnimationTimer();
            }
        };
    }

    public int NumberOfCircles
    {
        get => (int)this.GetValue(NumberOfCirclesProperty);
        set => this.SetValue(NumberOfCirclesProperty, value);
    }

    public double CircleSize
    {
        get => (double)this.GetValue(CircleSizeProperty);
        set => this.SetValue(CircleSizeProperty, value);
    }

    public double Size
    {
        get => (double)this.GetValue(SizeProperty);
        set => this.SetValue(SizeProperty, value);
    }

    public TimeSpan AnimationTickInterval
    {
        get => (TimeSpan)this.GetValue(AnimationTickIntervalProperty);
        set => this.SetValue(AnimationTickIntervalProperty, value);
    }

    public double AnimationTickStep
    {
        get => (double)this.GetValue(AnimationTickStepProperty);
        set => this.SetValue(AnimationTickStepProperty, value);
    }

    public override void OnApplyTemplate()
    {
        this.rotate = new RotateTransform(0);

        if (this.GetTemplateChild("VisualHost") is VisualHost host)
        {
            host.RenderTransform = this.rotate;
            // Rotates about the host's centre rather than its top-left corner.
            host.RenderTransformOrigin = new Point(.5, .5);

            var drawingVisual = new DrawingVisual();

            // This is the angle between neighbouring circles in radians. With 10 circles it is 36
            // degrees, the same as the default tick step, so each tick moves the ring by exactly
            // one circle spacing.
            var step = 2 * Math.PI / this.NumberOfCircles;
            var middle = this.Size / 2;

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                for (var i = 0; i < this.NumberOfCircles; i++)
                {
                    // Opacity falls linearly from 1 for the first circle; with 10 circles, i = 9
                    // gives 0.1, so no circle is fully transparent.
                    var opacity = 1.0 - (double)i / this.NumberOfCircles;

                    // Circle centres lie on a circle of radius Size / 2 around (Size / 2, Size /
                    // 2). The PI offset puts i = 0 at the top: sin = 0 and cos = -1 give (50, 0)
                    // at the default size, and larger i moves left. Each circle is centred on that
                    // radius, so half of it extends past the Size box.
                    var position = new Point(middle + (Math.Sin(Math.PI + i * step) * middle), middle + (Math.Cos(Math.PI + i * step) * middle));

                    // The opacity push is popped after each ellipse, so opacities do not multiply
                    // from one circle to the next.
                    drawingContext.PushOpacity(opacity);
                    drawingContext.DrawEllipse(this.Foreground, null, position, this.CircleSize / 2, this.CircleSize / 2);
                    drawingContext.Pop();
                }
            }

            // The ring is drawn only here, so later changes to NumberOfCircles, Size, CircleSize
            // or Foreground do not redraw it.
            host.Children.Add(drawingVisual);
        }
    }

    private static void AnimationTickIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((RenravelActivityIndicator)d).animationTimer.Interval = (TimeSpan)e.NewValue;

    private void StartAnimationTimer() => this.animationTimer.Start();

    private void StopAnimationTimer() => this.animationTimer.Stop();

    /// <summary>
    /// The modulo keeps the angle below 360; for example, 324 + 36 wraps to 0.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    private void AnimationTimerTick(object? sender, EventArgs e) => this.rotate.Angle = (this.rotate.Angle + this.AnimationTickStep) % 360;

    /// <summary>
    /// After unloading, only a later change of visibility to true starts the timer again.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    private void OnUnloaded(object sender, RoutedEventArgs e) => this.StopAnimationTimer();
}
