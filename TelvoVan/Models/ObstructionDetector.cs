/*
 * Decides whether an element on a phone page is covered by other elements by hit-testing the
 * screen rectangle of each of two marker elements and checking whether the first hit belongs to
 * that marker. IsElementObstructed finds the enclosing page and frame and runs the marker check on
 * both markers. Each check maps the marker's frame-relative bounds into portrait coordinates and
 * asks VisualTreeHelper for the elements in that rectangle. It then drops hits named as warning
 * text, and when a foreign element comes first it climbs to that element's outermost covering
 * ancestor, which gets a translucent red overlay in test mode.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelvoVan.Models
{
    public static class ObstructionDetector
    {
        /// <summary>
        /// Walks up from the target's visual parent, so the target itself is never tested, and
        /// returns the first page ancestor, or null when the tree runs out first.
        /// </summary>
        public static PhoneApplicationPage GetPage(DependencyObject target)
        {
            var currentParent = VisualTreeHelper.GetParent(target);
            while (!(currentParent == null || currentParent is PhoneApplicationPage)) currentParent = VisualTreeHelper.GetParent(currentParent);

            return currentParent as PhoneApplicationPage;
        }

        private static PhoneApplicationFrame GetFrame(DependencyObject target)
        {
            var currentParent = VisualTreeHelper.GetParent(target);
            while (!(currentParent == null || currentParent is PhoneApplicationFrame)) currentParent = VisualTreeHelper.GetParent(currentParent);

            return currentParent as PhoneApplicationFrame;
        }

        /// <summary>
        /// Hit-testing works in portrait coordinates, so landscape bounds are rotated: width and
        /// height swap and the position is remapped per side. For example, under LandscapeLeft with
        /// page.ActualHeight 480 and bounds (10, 20, 100, 50), x becomes 480 - (20 + 50) = 410 and
        /// y becomes 10, giving (410, 10, 50, 100).
        /// </summary>
        private static Rect TransformBoundsToPortrait(Rect bounds, PhoneApplicationPage page)
        {
            // Any orientation value carrying a Portrait flag bit passes through unchanged.
            bool isPortrait = (page.Orientation & PageOrientation.Portrait) > 0;

            if (isPortrait) return bounds;

            bool IsLandscapeLeft = (page.Orientation == PageOrientation.LandscapeLeft);
            Rect transformedRect;
            if (IsLandscapeLeft) {         
                transformedRect = new Rect(page.ActualHeight - (bounds.Y + bounds.Height), bounds.X, bounds.Height, bounds.Width);       
            }
            else {               
                transformedRect = new Rect(bounds.Y, page.ActualWidth - (bounds.X + bounds.Width), bounds.Height, bounds.Width);
            }

            return transformedRect;
        }

        /// <summary>
        /// Returns true only when a marker is not topmost; a missing page or frame, or any
        /// exception, yields false. The &amp;&amp; short-circuits, so the second marker is checked
        /// only if the first passes, and culpritElement comes from whichever check failed.
        /// </summary>
        public static bool IsElementObstructed(FrameworkElement target, FrameworkElement visibilityCheckMarker1, FrameworkElement visibilityCheckMarker2, out FrameworkElement culpritElement, bool isTest)
        {
            culpritElement = null;
            var page = GetPage(target);
            if (page != null)
            {
                var frame = GetFrame(target);

                if (frame != null)
                {
                    try
                    {         
                        if (IsElementOnTop(frame, page, visibilityCheckMarker1, out culpritElement, isTest) && IsElementOnTop(frame, page, visibilityCheckMarker2, out culpritElement, isTest))
                        {
                            return false;
                        }
                        return true;
                    }
                    catch
                    {
                        // An empty hit list makes First throw in the marker check, and that case
                        // lands here, reported as not obstructed.
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Climbs from the first covering element while its parent still sorts ahead of the target
        /// in the hit list, and returns the last element reached.
        /// </summary>
        private static FrameworkElement GetRootCoveringElement(PhoneApplicationFrame frame, PhoneApplicationPage page, FrameworkElement target, DependencyObject culpritElement)
        {

            var currentParent = culpritElement;
            while (IsElementOnTop(frame, page, target, (FrameworkElement)VisualTreeHelper.GetParent(currentParent))) currentParent = VisualTreeHelper.GetParent(currentParent);

            return (FrameworkElement)currentParent;

        }


        /// <summary>
        /// True when firstElement has a higher index in the hit list than secondElement, which the
        /// caller reads as secondElement lying above it. An absent secondElement has index -1, so
        /// it counts as above whenever firstElement is found.
        /// </summary>
        private static bool IsElementOnTop(PhoneApplicationFrame frame, PhoneApplicationPage page, FrameworkElement firstElement, FrameworkElement secondElement)
        {
            //pobere absolutni rect
            var transform1 = firstElement.TransformToVisual(frame);
            var bounds1 = TransformBoundsToPortrait(transform1.TransformBounds(new Rect(0, 0, firstElement.ActualWidth, firstElement.ActualHeight)), page);

            var hostElementsP = VisualTreeHelper.FindElementsInHostCoordinates(bounds1, page).ToList();

            if (hostElementsP.Count > 0)
            {
                int indexP = hostElementsP.IndexOf(firstElement);
                int indexT = hostElementsP.IndexOf(secondElement);

                if (indexP > indexT) return true;
            }

            return false;

        }

        /// <summary>
        /// Collects matches first and removes them in a second loop, so the list is not changed
        /// while it is enumerated; the same list instance is modified and returned.
        /// </summary>
        private static List<UIElement> RemoveLegitCovers(List<UIElement> covers)
        {
            var coversToRemove = new List<UIElement>();
            foreach (var cover in covers)
            {
                if (((FrameworkElement)cover).Name == "VisibilityCheckWarningText")
                {
                    coversToRemove.Add(cover);
                }
            }

            foreach (var legitCover in coversToRemove)
            {
                covers.Remove(legitCover);
            }

            return covers;
        }

        private static bool IsElementOnTop(PhoneApplicationFrame frame, PhoneApplicationPage page, FrameworkElement marker, out FrameworkElement culpritElement, bool isTest)
        {

            culpritElement = null;
            //pobere absolutni rect
            var transform1 = marker.TransformToVisual(frame);
            var bounds1 = TransformBoundsToPortrait(transform1.TransformBounds(new Rect(0, 0, marker.ActualWidth - 1, marker.ActualHeight)), page);

            var hostElementsP = VisualTreeHelper.FindElementsInHostCoordinates(bounds1, page).ToList();
            hostElementsP = RemoveLegitCovers(hostElementsP);

            // The marker counts as on top when the first remaining hit is the marker itself or one
            // of its descendants.
            var isElementOnTop = IsElementChildOf(hostElementsP.First<UIElement>(), marker);

            if (!isElementOnTop)
            {
                culpritElement = (FrameworkElement)hostElementsP.First<UIElement>();
                var root = GetRootCoveringElement(frame, page, marker, (FrameworkElement)hostElementsP.First<UIElement>());
                if (isTest)
                {
                    AddCollisionMarker(root);
                }
            }

            return isElementOnTop;

        }

        /// <summary>
        /// Copies the culprit's margin, size, alignment and grid cell so the red border (alpha 200)
        /// fills the same slot; the cast needs the culprit's parent to be a Panel.
        /// </summary>
        private static void AddCollisionMarker(FrameworkElement culpritFrameworkElement)
        {
            var collisionBorder = new Border();
            collisionBorder.Background = new SolidColorBrush(Color.FromArgb(200, 255, 0, 0));
            collisionBorder.Margin = culpritFrameworkElement.Margin;
            collisionBorder.Width = culpritFrameworkElement.Width;
            collisionBorder.Height = culpritFrameworkElement.Height;
            collisionBorder.VerticalAlignment = culpritFrameworkElement.VerticalAlignment;
            collisionBorder.HorizontalAlignment = culpritFrameworkElement.HorizontalAlignment;
            collisionBorder.SetValue(Grid.RowProperty, (int)culpritFrameworkElement.GetValue(Grid.RowProperty));
            collisionBorder.SetValue(Grid.ColumnProperty, (int)culpritFrameworkElement.GetValue(Grid.ColumnProperty));
            var parent = (Panel)culpritFrameworkElement.Parent;
            parent.Children.Add(collisionBorder);


        }

        /// <summary>
        /// True when parent is the element itself or any of its visual ancestors.
        /// </summary>
        private static bool IsElementChildOf(DependencyObject element, DependencyObject parent)
        {
            var currentParent = element;
            while (currentParent != null)
            {
                if (currentParent == parent) return true;
                currentParent = VisualTreeHelper.GetParent(currentParent);
            }

            return false;

        }
    }
}
