// Stand-in of System.Windows.Media.Animation: Begin sets each animation's final value on its target at
// once (nothing is drawn) and raises Completed on the UI thread when the storyboard's time has passed;
// a storyboard that repeats forever never completes. Stop puts the values back.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows
{
    public struct Duration
    {
        public TimeSpan TimeSpan { get; private set; }
        public bool HasTimeSpan { get; private set; }

        public Duration(TimeSpan timeSpan) : this()
        {
            TimeSpan = timeSpan;
            HasTimeSpan = true;
        }

        public static Duration Automatic
        {
            get { return new Duration(); }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public double Count { get; private set; }
        public bool IsForever { get; private set; }

        /// <summary>
        /// No range check here: a negative or NaN count is kept as given, while Silverlight rejects
        /// such a count with an ArgumentOutOfRangeException.
        /// </summary>
        public RepeatBehavior(double count) : this()
        {
            Count = count;
        }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior { IsForever = true }; }
        }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime { TimeSpan = timeSpan };
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return FromTimeSpan(timeSpan);
        }
    }

    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public double SpeedRatio { get; set; }

        public event EventHandler Completed;

        public Timeline()
        {
            BeginTime = TimeSpan.Zero;
            RepeatBehavior = new RepeatBehavior(1);
            SpeedRatio = 1;
        }

        /// <summary>How long one run lasts (its own Duration, else what its content needs).</summary>
        internal virtual TimeSpan NaturalLength()
        {
            return Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1);
        }

        internal TimeSpan TotalLength()
        {
            TimeSpan one = Duration.HasTimeSpan ? Duration.TimeSpan : NaturalLength();
            if (AutoReverse) one += one;
            // SpeedRatio plays no part in the length here, unlike Silverlight, where a ratio of 2
            // halves the time. For example, a 1 s animation with AutoReverse, repeated 3 times
            // after a 0.5 s BeginTime, totals 0.5 + 2 × 3 = 6.5 s whatever its ratio.
            return (BeginTime ?? TimeSpan.Zero) + TimeSpan.FromTicks((long)(one.Ticks * RepeatBehavior.Count));
        }

        /// <summary>The value the animation leaves on its target (null: none).</summary>
        internal virtual object FinalValue(object current)
        {
            return null;
        }

        internal void RaiseCompleted()
        {
            if (Completed != null) Completed(this, EventArgs.Empty);
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        internal override object FinalValue(object current)
        {
            if (To.HasValue) return To.Value;
            if (By.HasValue) return (From ?? Convert.ToDouble(current)) + By.Value;
            // When only From is set, the value stays at From here, whereas Silverlight animates
            // from From back to the property's base value and ends there.
            return From;
        }
    }

    public interface IEasingFunction
    {
    }

    public class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }

    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public class QuarticEase : EasingFunctionBase
    {
    }

    public class KeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
    }

    public class ObjectKeyFrame : KeyFrame
    {
        public object Value { get; set; }
    }

    public class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public List<ObjectKeyFrame> KeyFrames { get; private set; }

        public ObjectAnimationUsingKeyFrames()
        {
            KeyFrames = new List<ObjectKeyFrame>();
        }

        internal override TimeSpan NaturalLength()
        {
            return KeyFrames.Count == 0 ? TimeSpan.Zero : KeyFrames.Max(k => k.KeyTime.TimeSpan);
        }

        internal override object FinalValue(object current)
        {
            return KeyFrames.Count == 0 ? null : KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value;
        }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), new PropertyMetadata(null));
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), new PropertyMetadata(null));
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), new PropertyMetadata(null));

        private readonly List<KeyValuePair<Action<object>, object>> originals = new List<KeyValuePair<Action<object>, object>>();
        private int run;

        public List<Timeline> Children { get; private set; }

        /// <summary>The element whose resources hold the storyboard: target names are looked up from it.</summary>
        internal FrameworkElement Owner { get; set; }

        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }
        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        internal override TimeSpan NaturalLength()
        {
            return Children.Count == 0 ? TimeSpan.Zero : Children.Max(c => c.TotalLength());
        }

        public void Begin()
        {
            int thisRun = ++run;
            foreach (Timeline child in Children) Apply(child);
            if (RepeatBehavior.IsForever || Children.Any(c => c.RepeatBehavior.IsForever)) return;
            Dispatcher.Post(() =>
            {
                if (run != thisRun) return;
                foreach (Timeline child in Children) child.RaiseCompleted();
                RaiseCompleted();
            }, TotalLength());
        }

        public void Stop()
        {
            run++;
            for (int i = originals.Count - 1; i >= 0; i--) originals[i].Key(originals[i].Value);
            originals.Clear();
        }

        private void Apply(Timeline animation)
        {
            var target = (DependencyObject)animation.GetValue(TargetProperty);
            string name = GetTargetName(animation) ?? GetTargetName(this);
            if (target == null && name != null)
            {
                target = (Owner == null ? null : Owner.FindName(name)) as DependencyObject;
                if (target == null) throw new InvalidOperationException("Cannot resolve TargetName " + name);
            }
            PropertyPath path = GetTargetProperty(animation) ?? GetTargetProperty(this);
            if (target == null || path == null) return;

            // "(UIElement.RenderTransform).(CompositeTransform.TranslateX)": walk each step but the last.
            string[] steps = path.Path.Split(new[] { ")." }, StringSplitOptions.None)
                .Select(s => s.Trim('(', ')')).Select(s => s.Substring(s.LastIndexOf('.') + 1)).ToArray();
            object owner = target;
            for (int i = 0; i < steps.Length - 1; i++)
            {
                PropertyInfo step = owner.GetType().GetProperty(steps[i]);
                object next = step.GetValue(owner);
                if (next == null && step.PropertyType == typeof(Transform))
                {
                    next = new CompositeTransform();
                    step.SetValue(owner, next);
                }
                owner = next;
            }
            PropertyInfo property = owner.GetType().GetProperty(steps[steps.Length - 1]);
            object current = property.GetValue(owner);
            // An auto-reversing animation leaves the current value in place here, whereas in
            // Silverlight it ends at its starting value, which is From when From is set.
            object final = animation.AutoReverse ? current : animation.FinalValue(current);
            if (final == null) return;
            object holder = owner;
            originals.Add(new KeyValuePair<Action<object>, object>(v => property.SetValue(holder, v), current));
            property.SetValue(owner, XamlLoader.ConvertValue(final, property.PropertyType, null));
        }
    }
}
