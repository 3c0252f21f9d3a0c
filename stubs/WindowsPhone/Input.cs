// Stand-in of System.Windows.Input: the touch events that the host raises (tap, swipe, key).
namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public Point GetPosition(UIElement relativeTo)
        {
            // Always (0, 0) in this stub, while the phone gives the touch's position relative to
            // the element.
            return new Point();
        }
    }

    public class ManipulationDelta
    {
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public UIElement ManipulationContainer { get; set; }

        /// <summary>
        /// Does nothing here, whereas the phone ends the manipulation.
        /// </summary>
        public void Complete()
        {
        }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public ManipulationDelta DeltaManipulation { get; set; }
        public ManipulationDelta CumulativeManipulation { get; set; }
        public bool IsInertial { get; set; }

        public void Complete()
        {
        }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public ManipulationDelta TotalManipulation { get; set; }
        public ManipulationVelocities FinalVelocities { get; set; }
        public bool IsInertial { get; set; }
    }

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public enum TouchAction { Down, Move, Up }

    public class TouchPoint
    {
        public TouchAction Action { get; internal set; }
    }

    public class TouchFrameEventArgs : EventArgs
    {
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo)
        {
            // A new point whose Action stays Down in this stub, unlike the phone, which reports
            // the actual touch.
            return new TouchPoint();
        }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    /// <summary>The screen's raw touches; the host reports only taps and swipes, so no frame is reported.</summary>
    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;
    }

    public enum Key { None, Enter }

    public class KeyEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Key Key { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
