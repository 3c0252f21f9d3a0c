/*
 * Drives horizontal swipe gestures that slide two pairs of grids sideways and fade them: a "More"
 * tap strip with its page, and a "Save" tap strip with its page. While a finger moves, the
 * ManipulationDelta handlers add each movement step to both grids of a pair and apply it at once
 * through zero-duration storyboards, clamping translation and opacity as they go. When the finger
 * lifts, the ManipulationCompleted handlers snap both grids of the pair to one fixed stop (-480,
 * 0, 480 or 960) with a one-second quartic ease-out. For the Save page, ManipulationStarted
 * records the start position in FirstTapxPagePoint, and the completed handler reads it to choose a
 * stop and then resets it to 0, so Started must run before Completed. MoveToMore plays the same
 * open animation as a successful left swipe on the More strip, without any gesture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Snaps the More pair open or closed when the finger lifts off Grid_TapArea_More. Only the
        /// strip's own current TranslateX decides the outcome, and Grid_Page_More's position is not
        /// read. For example, a release at -60 opens both grids to -480 at full opacity, while a
        /// release at -30 returns both to 0 at opacity 0.8.
        /// </summary>
        private void Grid_TapArea_More_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            bool isLighten = true;


            //调整滑动距离和透明度
            double aX = (double)Grid_TapArea_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
            double aPageX = 0;
            double aOpacity = 0;
            double aPageOpacity = 0;

            // A 45-pixel leftward pull is enough to commit. Anything short of that, including any
            // position right of 0, falls back to the closed state.
            if (aX <= -45)
            {
                aX = -480;
                aPageX = -480;
                aOpacity = 1;
                aPageOpacity = 1;
            }
            else
            {
                aX = 0;
                aPageX = 0;
                aOpacity = 0.8;
                aPageOpacity = 0.8;
            }

            if (isLighten)
            {
                //缓冲动画
                QuarticEase aQuarticEase = new QuarticEase();
                // EaseOut makes the motion start fast and slow down as it nears the target, so the
                // snap settles gently.
                aQuarticEase.EasingMode = EasingMode.EaseOut;
                //X移动动画
                DoubleAnimation aDoubleAnimation = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aX };
                // No From value is set, so each animation starts from the property's current
                // value, which is wherever the drag left it.
                DoubleAnimation aDoubleAnimation2 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageX };
                //透明度动画
                DoubleAnimation DoubleAnimation3 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aOpacity };
                DoubleAnimation DoubleAnimation4 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageOpacity };

                // Only the two translation animations get the quartic easing, so the opacity
                // animations change linearly over the same second.
                aDoubleAnimation.EasingFunction = aQuarticEase;
                aDoubleAnimation2.EasingFunction = aQuarticEase;
                //Story部分
                Storyboard aStoryboard = new Storyboard();
                // All four animations go in one storyboard so that the strip and page move and
                // fade together from a single Begin call.
                aStoryboard.Children.Add(aDoubleAnimation);
                aStoryboard.Children.Add(aDoubleAnimation2);
                aStoryboard.Children.Add(DoubleAnimation3);
                aStoryboard.Children.Add(DoubleAnimation4);
                Storyboard.SetTarget(aDoubleAnimation, Grid_TapArea_More);
                Storyboard.SetTarget(aDoubleAnimation2, Grid_Page_More);
                Storyboard.SetTarget(DoubleAnimation3, Grid_TapArea_More);
                Storyboard.SetTarget(DoubleAnimation4, Grid_Page_More);

                // This path, like the GetValue read of TranslateXProperty, works only if each
                // grid's RenderTransform is a CompositeTransform.
                Storyboard.SetTargetProperty(aDoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                Storyboard.SetTargetProperty(aDoubleAnimation2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                Storyboard.SetTargetProperty(DoubleAnimation3, new PropertyPath("(UIElement.Opacity)"));
                Storyboard.SetTargetProperty(DoubleAnimation4, new PropertyPath("(UIElement.Opacity)"));

                // The storyboard is not kept in a variable. After it finishes it keeps holding its
                // To values, and later reads of TranslateX and Opacity return those held values.
                aStoryboard.Begin();
            }
        }

        /// <summary>
        /// Moves both Save grids by each horizontal drag step on Grid_TapArea_Save. Translation and
        /// opacity are both built on the current values, so the steps add up over the gesture.
        /// Opacity rises by 1/2040 per pixel, so from rest at X 0 and opacity 0.8, a drag of +102
        /// gives X 102 and opacity 0.85.
        /// </summary>
        private void Grid_TapArea_Save_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // The value read here is the one left by the previous storyboard, whether a drag step
            // or a snap, because that storyboard still holds its end value.
            double aX = (double)Grid_TapArea_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;
            double aPageX = (double)Grid_Page_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;

            double aOpacity = Grid_TapArea_Save.Opacity + e.DeltaManipulation.Translation.X / 2040;
            double aPageOpacity = Grid_Page_Save.Opacity + e.DeltaManipulation.Translation.X / 2040;

            // Only lower bounds are applied here: translation cannot go below 0 and opacity cannot
            // go below 0.8, so from rest the strip can only be pulled to the right.
            if (aX < 0)
            {
                aX = 0;
            }
            if (aPageX < 0)
            {
                aPageX = 0;
            }
            if (aOpacity < 0.8)
            {
                aOpacity = 0.8;
            }
            if (aPageOpacity < 0.8)
            {
                aPageOpacity = 0.8;
            }

            // A storyboard is used instead of setting the properties directly because a held
            // animation value outranks a locally set value. A zero duration makes each drag step
            // take effect immediately.
            DoubleAnimation aDoubleAnimation = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aX };
            DoubleAnimation aDoubleAnimation2 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aPageX };
            DoubleAnimation DoubleAnimation3 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aOpacity };
            DoubleAnimation DoubleAnimation4 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aPageOpacity };

            Storyboard aStoryboard = new Storyboard();
            aStoryboard.Children.Add(aDoubleAnimation);
            aStoryboard.Children.Add(aDoubleAnimation2);
            aStoryboard.Children.Add(DoubleAnimation3);
            aStoryboard.Children.Add(DoubleAnimation4);
            Storyboard.SetTarget(aDoubleAnimation, Grid_TapArea_Save);
            Storyboard.SetTarget(aDoubleAnimation2, Grid_Page_Save);
            Storyboard.SetTarget(DoubleAnimation3, Grid_TapArea_Save);
            Storyboard.SetTarget(DoubleAnimation4, Grid_Page_Save);

            Storyboard.SetTargetProperty(aDoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(aDoubleAnimation2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(DoubleAnimation3, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(DoubleAnimation4, new PropertyPath("(UIElement.Opacity)"));

            aStoryboard.Begin();

        }

        /// <summary>
        /// Snaps the Save pair when the finger lifts off Grid_TapArea_Save, mirroring the More
        /// handler in the opposite direction. A release at 50 or beyond 45 moves both grids to 480
        /// at full opacity. A release at 30 returns them to 0 at opacity 0.8.
        /// </summary>
        private void Grid_TapArea_Save_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            bool isLighten = true;


            //调整滑动距离和透明度
            double aX = (double)Grid_TapArea_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
            double aPageX = 0;
            double aOpacity = 0;
            double aPageOpacity = 0;

            // The threshold is positive because the Save strip opens by dragging right, the
            // opposite of the More strip's -45.
            if (aX >= 45)
            {
                aX = 480;
                aPageX = 480;
                aOpacity = 1;
                aPageOpacity = 1;
            }
            else
            {
                aX = 0;
                aPageX = 0;
                aOpacity = 0.8;
                aPageOpacity = 0.8;
            }

            if (isLighten)
            {
                //缓冲动画
                QuarticEase aQuarticEase = new QuarticEase();
                aQuarticEase.EasingMode = EasingMode.EaseOut;
                //X移动动画
                DoubleAnimation aDoubleAnimation = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aX };
                DoubleAnimation aDoubleAnimation2 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageX };
                //透明度动画
                DoubleAnimation DoubleAnimation3 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aOpacity };
                DoubleAnimation DoubleAnimation4 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageOpacity };

                aDoubleAnimation.EasingFunction = aQuarticEase;
                aDoubleAnimation2.EasingFunction = aQuarticEase;
                //Story部分
                Storyboard aStoryboard = new Storyboard();
                aStoryboard.Children.Add(aDoubleAnimation);
                aStoryboard.Children.Add(aDoubleAnimation2);
                aStoryboard.Children.Add(DoubleAnimation3);
                aStoryboard.Children.Add(DoubleAnimation4);
                Storyboard.SetTarget(aDoubleAnimation, Grid_TapArea_Save);
                Storyboard.SetTarget(aDoubleAnimation2, Grid_Page_Save);
                Storyboard.SetTarget(DoubleAnimation3, Grid_TapArea_Save);
                Storyboard.SetTarget(DoubleAnimation4, Grid_Page_Save);

                Storyboard.SetTargetProperty(aDoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                Storyboard.SetTargetProperty(aDoubleAnimation2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                Storyboard.SetTargetProperty(DoubleAnimation3, new PropertyPath("(UIElement.Opacity)"));
                Storyboard.SetTargetProperty(DoubleAnimation4, new PropertyPath("(UIElement.Opacity)"));

                aStoryboard.Begin();
            }
        }

        /// <summary>
        /// Drags both Save grids while the finger moves on Grid_Page_Save itself. It adds the same
        /// step to translation and opacity as the strip handler does, but here it clamps from
        /// above, at 960 and opacity 1. This handler applies no lower bound.
        /// </summary>
        private void Grid_Page_Save_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            double aX = (double)Grid_TapArea_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;
            double aPageX = (double)Grid_Page_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;

            double aOpacity = Grid_TapArea_Save.Opacity + e.DeltaManipulation.Translation.X / 2040;
            double aPageOpacity = Grid_Page_Save.Opacity + e.DeltaManipulation.Translation.X / 2040;

            // 960 is the furthest stop, two 480-pixel steps from the closed position.
            if (aX > 960)
            {
                aX = 960;
            }
            if (aPageX > 960)
            {
                aPageX = 960;
            }
            if (aOpacity > 1)
            {
                aOpacity = 1;
            }
            if (aPageOpacity > 1)
            {
                aPageOpacity = 1;
            }

            // Once the page is at or past the 480 stop, the step-scaled fade is overridden and
            // both grids stay fully opaque. For example, with the page at 500 and a step of -30,
            // the page moves to 470 and opacity becomes 1 - 30/2040, about 0.985. A step of +30
            // instead keeps opacity at 1.
            if (aPageX >= 480)
            {
                aOpacity = 1;
                aPageOpacity = 1;
            }

            DoubleAnimation aDoubleAnimation = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aX };
            DoubleAnimation aDoubleAnimation2 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aPageX };
            DoubleAnimation DoubleAnimation3 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aOpacity };
            DoubleAnimation DoubleAnimation4 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(0), To = aPageOpacity };

            Storyboard aStoryboard = new Storyboard();
            aStoryboard.Children.Add(aDoubleAnimation);
            aStoryboard.Children.Add(aDoubleAnimation2);
            aStoryboard.Children.Add(DoubleAnimation3);
            aStoryboard.Children.Add(DoubleAnimation4);
            Storyboard.SetTarget(aDoubleAnimation, Grid_TapArea_Save);
            Storyboard.SetTarget(aDoubleAnimation2, Grid_Page_Save);
            Storyboard.SetTarget(DoubleAnimation3, Grid_TapArea_Save);
            Storyboard.SetTarget(DoubleAnimation4, Grid_Page_Save);

            Storyboard.SetTargetProperty(aDoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(aDoubleAnimation2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(DoubleAnimation3, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(DoubleAnimation4, new PropertyPath("(UIElement.Opacity)"));

            aStoryboard.Begin();
        }

        /// <summary>
        /// Decides the Save page's final stop from where the gesture began (FirstTapxPagePoint) and
        /// the gesture's total horizontal travel, not from the current position. The stops are 0
        /// (closed, opacity 0.8), 480 and 960 (both fully opaque).
        /// </summary>
        private void Grid_Page_Save_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            double aTotalX = e.TotalManipulation.Translation.X;
            double aX = 0;
            // aPageX starts at the page's current position. Each branch below overwrites it, so it
            // only survives when neither start range matches.
            double aPageX = (double)Grid_Page_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
            double aOpacity = 0;
            double aPageOpacity = 0;

            // From a start at or below 480, a pull of 45 or more left closes the page to 0, a push
            // of 45 or more right advances it to 960, and a smaller move returns it to 480. For
            // example, starting at 480, a total of +100 ends at 960 and a total of +20 springs
            // back to 480. A start of exactly 480 takes this branch, not the next one.
            if (FirstTapxPagePoint <= 480)
            {
                // The comparison uses the whole gesture's translation, so a drag that goes out and
                // comes back counts only its net distance.
                if (aTotalX <= -45)
                {
                    aX = 0;
                    aPageX = 0;
                    aOpacity = 0.8;
                    aPageOpacity = 0.8;
                }
                else if (aTotalX >= 45)
                {
                    aX = 960;
                    aPageX = 960;
                    aOpacity = 1;
                    aPageOpacity = 1;

                }
                else
                {

                    //距离太小回弹 - 触发条件 FirstTapxPagePoint <= 480 && - 45 < aTotalX < 45 
                    aX = 480;
                    aPageX = 480;
                    aOpacity = 1;
                    aPageOpacity = 1;
                }
            }
            else if (FirstTapxPagePoint <= 960 && FirstTapxPagePoint >= 480)
            {
                // From a start between 480 and 960, only a leftward pull of 45 or more steps back
                // to 480. Any other movement, including a small leftward one, lands on 960.
                if (aTotalX <= -45)
                {
                    aX = 480;
                    aPageX = 480;
                    aOpacity = 1;
                    aPageOpacity = 1;
                }
                else
                {
                    aX = 960;
                    aPageX = 960;
                    aOpacity = 1;
                    aPageOpacity = 1;
                }
            }

            // The start point is cleared after use so that the next gesture depends on
            // ManipulationStarted to record a fresh value.
            FirstTapxPagePoint = 0;

            //缓冲动画
            QuarticEase aQuarticEase = new QuarticEase();
            aQuarticEase.EasingMode = EasingMode.EaseOut;
            //X移动动画
            DoubleAnimation aDoubleAnimation = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aX };
            DoubleAnimation aDoubleAnimation2 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageX };
            //透明度动画
            DoubleAnimation DoubleAnimation3 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aOpacity };
            DoubleAnimation DoubleAnimation4 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageOpacity };

            // As in the other snap handlers, only the translations are eased and the fades run
            // linearly.
            aDoubleAnimation.EasingFunction = aQuarticEase;
            aDoubleAnimation2.EasingFunction = aQuarticEase;
            //Story部分
            Storyboard aStoryboard = new Storyboard();
            aStoryboard.Children.Add(aDoubleAnimation);
            aStoryboard.Children.Add(aDoubleAnimation2);
            aStoryboard.Children.Add(DoubleAnimation3);
            aStoryboard.Children.Add(DoubleAnimation4);
            // The tap strip and the page receive the same X target, which keeps them aligned after
            // the snap even if a drag on one of them left the two apart.
            Storyboard.SetTarget(aDoubleAnimation, Grid_TapArea_Save);
            Storyboard.SetTarget(aDoubleAnimation2, Grid_Page_Save);
            Storyboard.SetTarget(DoubleAnimation3, Grid_TapArea_Save);
            Storyboard.SetTarget(DoubleAnimation4, Grid_Page_Save);

            Storyboard.SetTargetProperty(aDoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(aDoubleAnimation2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(DoubleAnimation3, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(DoubleAnimation4, new PropertyPath("(UIElement.Opacity)"));

            aStoryboard.Begin();
        }

        private void Grid_Page_Save_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Stores the page's TranslateX at the moment the gesture begins, including any value
            // still held by an earlier snap animation. The completed handler needs this to choose
            // between the start-range branches.
            FirstTapxPagePoint = (double)Grid_Page_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
        }

        #region MoveToMore方法
        /// <summary>
        /// 侧滑的方法
        /// </summary>
        private void MoveToMore()
        {
            // Plays the same end state as a committed left swipe on Grid_TapArea_More. Both More
            // grids move to -480 at full opacity over one second with the quartic ease-out,
            // starting from their current values. The values are fixed, so the call works no
            // matter where the grids are when it is made.
            bool isLighten = true;

            double aX = 0;
            double aPageX = 0;
            double aOpacity = 0;
            double aPageOpacity = 0;
            aX = -480;
            aPageX = -480;
            aOpacity = 1;
            aPageOpacity = 1;

            if (isLighten)
            {
                //缓冲动画
                QuarticEase aQuarticEase = new QuarticEase();
                aQuarticEase.EasingMode = EasingMode.EaseOut;
                //X移动动画
                DoubleAnimation aDoubleAnimation = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aX };
                DoubleAnimation aDoubleAnimation2 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageX };
                //透明度动画
                DoubleAnimation DoubleAnimation3 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aOpacity };
                DoubleAnimation DoubleAnimation4 = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = aPageOpacity };

                // The easing is shared between the two translation animations, exactly as in the
                // swipe handler, so a programmatic open looks the same as a swiped one.
                aDoubleAnimation.EasingFunction = aQuarticEase;
                aDoubleAnimation2.EasingFunction = aQuarticEase;
                //Story部分
                Storyboard aStoryboard = new Storyboard();
                aStoryboard.Children.Add(aDoubleAnimation);
                aStoryboard.Children.Add(aDoubleAnimation2);
                aStoryboard.Children.Add(DoubleAnimation3);
                aStoryboard.Children.Add(DoubleAnimation4);
                // It targets the same More grids as Grid_TapArea_More_ManipulationCompleted, so a
                // later drag or release on the strip starts from the -480 position this leaves
                // behind.
                Storyboard.SetTarget(aDoubleAnimation, Grid_TapArea_More);
                Storyboard.SetTarget(aDoubleAnimation2, Grid_Page_More);
                Storyboard.SetTarget(DoubleAnimation3, Grid_TapArea_More);
                Storyboard.SetTarget(DoubleAnimation4, Grid_Page_More);

                Storyboard.SetTargetProperty(aDoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                Storyboard.SetTargetProperty(aDoubleAnimation2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                Storyboard.SetTargetProperty(DoubleAnimation3, new PropertyPath("(UIElement.Opacity)"));
                Storyboard.SetTargetProperty(DoubleAnimation4, new PropertyPath("(UIElement.Opacity)"));

                aStoryboard.Begin();
            }
        }
        #endregion
    }
}
