/*
 * Gives Xamarin.Forms layouts, frames and labels button behaviour by attaching a
 * TapGestureRecognizer in each constructor. ButtonTap holds the shared steps: it creates the
 * ClickedCommand bindable property for each owner type, attaches the recognizer, and runs a
 * command only when it can execute. Each view's tap handler raises Clicked first and then runs
 * ClickedCommand, so event handlers see the tap before the bound command does. CustomFrame adds no
 * tap logic and inherits FrameButton's.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// What the "...Button" views share: a tap on the view raises Clicked and runs ClickedCommand.
    /// The tap gesture is public (tap), so pages can also bind its own Command.
    /// </summary>
    public static class ButtonTap
    {
        /// <summary>
        /// This is called once per owner type, from a static field initialiser. The name
        /// "ClickedCommand" must match each class's ClickedCommand property for XAML bindings to
        /// find it. No default value is given, so an unbound command is null.
        /// </summary>
        public static BindableProperty CreateClickedCommandProperty(Type owner)
        {
            return BindableProperty.Create("ClickedCommand", typeof(ICommand), owner);
        }

        /// <summary>
        /// The new recognizer is added to the view's list rather than replacing the list, so
        /// gestures added later by pages sit alongside it. The Tapped sender and args are dropped,
        /// so clicked only learns that a tap happened.
        /// </summary>
        public static TapGestureRecognizer Attach(View view, Action clicked)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => clicked();
            view.GestureRecognizers.Add(tap);
            return tap;
        }

        /// <summary>
        /// A null command, or one whose CanExecute(null) returns false, is skipped silently. No
        /// parameter is ever passed: the command always receives null.
        /// </summary>
        public static void Run(ICommand command)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }

    public class ContentViewButton : ContentView
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(ContentViewButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        /// <summary>
        /// The recognizer is exposed so callers can change its settings. Removing it from
        /// GestureRecognizers stops both Clicked and ClickedCommand.
        /// </summary>
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public ContentViewButton()
        {
            // Clicked?.Invoke does nothing when no handlers are subscribed. Because the lambda
            // reads ClickedCommand at tap time, a binding set after construction is still picked
            // up.
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    public class StackLayoutButton : StackLayout
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(StackLayoutButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public StackLayoutButton()
        {
            // This uses the same order as ContentViewButton: Clicked, then the command if it can
            // execute.
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    public class FrameButton : Frame
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(FrameButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public FrameButton()
        {
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    /// <summary>A tappable frame with a border of a given width (in BorderColor) and rounded corners.</summary>
    public class CustomFrame : FrameButton
    {
        /// <summary>
        /// These are plain properties, not bindable ones, so setting them raises no
        /// property-changed notification.
        /// </summary>
        public bool HasBorder { get; set; }
        public double BorderWidth { get; set; }
        /// <summary>
        /// Radius wraps Frame.CornerRadius, which is a float, so values are narrowed on set. For
        /// example, 0.1 reads back as 0.100000001490116.
        /// </summary>
        public double Radius { get { return CornerRadius; } set { CornerRadius = (float)value; } }
    }

    public class LabelButton : Label
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(LabelButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public LabelButton()
        {
            // This uses the same wiring as the other ButtonTap views; the label's text layout is
            // unaffected.
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    public class GridButton : Grid
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(GridButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public GridButton()
        {
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    public class AbsoluteLayoutButton : AbsoluteLayout
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(AbsoluteLayoutButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public AbsoluteLayoutButton()
        {
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    public class RelativeLayoutButton : RelativeLayout
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(RelativeLayoutButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public RelativeLayoutButton()
        {
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }
}
