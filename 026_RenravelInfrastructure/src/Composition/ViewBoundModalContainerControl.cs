/*
 * Shows modal views stacked over one underlying view. Each added view is wrapped in a grid with a
 * translucent backdrop and kept in a dictionary, so it can be found again when it is removed. When
 * the user settings allow animations, AddView also blurs the grid underneath and fades this
 * control in, and RemoveView reverses both before dropping the wrapper. The two methods share
 * _viewUnderneathTheModalContainerControl, which holds the blurred grid from the add until the
 * removal fade finishes. Every transition uses the same 300 ms DoubleAnimation factory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Renravel.Common;
using Renravel.Common.Configuration;
using MiriRa.Configuration;

namespace Renravel.Infrastructure.Composition
{
    public class ViewBoundModalContainerControl : Grid
    {
        private static readonly int TransitionAnimationDurationInMs;
        private static readonly int ModalBackgroundBlurIntensity;
        private static readonly Brush ModalTransparencyColor;

        static ViewBoundModalContainerControl()
        {
            TransitionAnimationDurationInMs = 300;
            ModalBackgroundBlurIntensity = 10;

            var converter = new BrushConverter();

            // Parsed once and shared by every backdrop built on the non-animated path.
            ModalTransparencyColor = (Brush)converter.ConvertFromString("#99000000");
        }

        /// <summary>
        /// Lets a repeated AddView reuse the existing wrapper, and lets RemoveView find which child
        /// to take out of Children.
        /// </summary>
        private readonly Dictionary<IView, Grid> _viewToTransparencyContainer;
        /// <summary>
        /// Set only on the animated path of AddView, and only when a grid underneath is found.
        /// RemoveView picks the animated or immediate path by whether it is null, and clears it
        /// once the blur fade completes.
        /// </summary>
        private Grid _viewUnderneathTheModalContainerControl;

        public ViewBoundModalContainerControl()
        {
            _viewToTransparencyContainer = new  Dictionary<IView, Grid>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveView(IView viewToRemove)
        {
            try
            {
                Grid transparencyContainer;

                // Views never added, or already taken out of the dictionary, return without
                // change.
                if (!_viewToTransparencyContainer.TryGetValue(viewToRemove, out transparencyContainer))
                {
                    return;
                }

                // Animated path: the blur runs from 10 back to 0 while this control fades from 1
                // to 0, both over 300 ms. The wrapper leaves Children and the dictionary only when
                // the fade completes, so until then a second call for the same view starts the
                // animations again.
                if (_viewUnderneathTheModalContainerControl != null)
                {
                    var blurRadiusDecreaseAnimation = GetAnimationStoryboard(ModalBackgroundBlurIntensity, 0);
                    blurRadiusDecreaseAnimation.Completed += (senderUnload, eventArgsUnload) =>
                    {
                        _viewUnderneathTheModalContainerControl.Effect = null;
                        _viewUnderneathTheModalContainerControl = null;
                    };

                    var opacityDecreaseAnimation = GetAnimationStoryboard(1, 0);
                    opacityDecreaseAnimation.Completed += (senderUnload, eventArgsUnload) =>
                    {
                        Children.Remove(transparencyContainer);
                        _viewToTransparencyContainer.Remove(viewToRemove);
                        // Clearing the animation releases its hold on Opacity. Otherwise the
                        // fade's held end value of 0 would keep overriding the local value set
                        // next.
                        BeginAnimation(OpacityProperty, null);
                        Opacity = 1; // to ensure there's no opacity issue
                    };

                    // Effect here is the BlurEffect that AddView attached to this grid.
                    _viewUnderneathTheModalContainerControl.Effect.BeginAnimation(BlurEffect.RadiusProperty, blurRadiusDecreaseAnimation);
                    BeginAnimation(OpacityProperty, opacityDecreaseAnimation);
                }
                else
                {
                    // With no blurred grid underneath, the wrapper is dropped at once.
                    Children.Remove(transparencyContainer);
                    _viewToTransparencyContainer.Remove(viewToRemove);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing [{0}] from modal container", viewToRemove);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddView(IView viewToAdd)
        {
            try
            {
                // Animations stay off when no user settings are loaded; otherwise they are off
                // whenever the performance overlay setting is enabled.
                var disableModalBackgroundAnimations = true;
                var userSettings = UserSettings.Current;

                if (userSettings != null)
                {
                    disableModalBackgroundAnimations = userSettings.GetPerformanceOverlayEnabled();
                }

                Grid transparencyContainer;

                if (_viewToTransparencyContainer.TryGetValue(viewToAdd, out transparencyContainer))
                {
                    // Remove and re-add it to make sure it always shows on top of the stack
                    // in case the modal has not been removed yet
                    Children.Remove(transparencyContainer);
                }
                else
                {
                    // A new wrapper holds the backdrop first and the view after it, so the view
                    // renders above its backdrop.
                    transparencyContainer = new Grid();

                    if (disableModalBackgroundAnimations)
                    {
                        transparencyContainer.Children.Add(new Border
                        {
                            Background = ModalTransparencyColor
                        });
                    }
                    else
                    {
                        // Reset first, so if no grid is found below, the fade-in at the end is
                        // skipped and RemoveView takes the immediate path.
                        _viewUnderneathTheModalContainerControl = null;

                        var converter = new BrushConverter();

                        // The animated path uses a different backdrop colour from the shared
                        // static brush, parsed anew on each call.
                        transparencyContainer.Children.Add(new Border
                        {
                            Background = (Brush)converter.ConvertFromString("#66000000")
                        });

                        // When this control sits in the grid that
                        // ViewUserControlBase.OnViewModelReady builds, its visual parent is the
                        // user control's ContentPresenter. That presenter's Content is the same
                        // grid, and the grid's Children[0] is the view's original content. The
                        // blur applies only if that content is itself a Grid.
                        var contentPresenterWhereViewModalIsDisplayed = VisualTreeHelper.GetParent(Parent) as ContentPresenter;

                        if (contentPresenterWhereViewModalIsDisplayed != null)
                        {
                            var parentGridWhereViewModalIsDisplayed = contentPresenterWhereViewModalIsDisplayed.Content as Grid;

                            if (parentGridWhereViewModalIsDisplayed != null)
                            {
                                var viewUnderneathTheModal = parentGridWhereViewModalIsDisplayed.Children[0] as Grid;

                                if (viewUnderneathTheModal != null)
                                {
                                    _viewUnderneathTheModalContainerControl = viewUnderneathTheModal;
                                    _viewUnderneathTheModalContainerControl.Effect = new BlurEffect { Radius = 0 };

                                    // Starts invisible; the fade to 1 is started after the wrapper
                                    // is added, at the end of AddView.
                                    Opacity = 0;

                                    _viewUnderneathTheModalContainerControl.Effect.BeginAnimation(
                                        BlurEffect.RadiusProperty,
                                        GetAnimationStoryboard(0, ModalBackgroundBlurIntensity));
                                }
                            }
                        }
                    }

                    transparencyContainer.Children.Add(new ContentControl
                    {
                        Content = viewToAdd
                    });

                    _viewToTransparencyContainer[viewToAdd] = transparencyContainer;
                }

                // Appended last, so the newest or re-added modal is on top of the Grid's drawing
                // order.
                Children.Add(transparencyContainer);

                // A re-added view does not reset the field, so a grid left from an earlier
                // animated add also triggers this fade.
                if (!disableModalBackgroundAnimations && _viewUnderneathTheModalContainerControl != null)
                {
                    BeginAnimation(OpacityProperty, GetAnimationStoryboard(0, 1));
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding view [{0}] to modal container", viewToAdd);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DoubleAnimation GetAnimationStoryboard(int from, int to)
        {
            // Each call builds a new animation. With no FillBehavior set, it holds its end value
            // after completing, which is why RemoveView clears the opacity animation explicitly.
            return new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(TransitionAnimationDurationInMs)),
                AutoReverse = false
            };
        }
    }
}
