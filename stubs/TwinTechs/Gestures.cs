// Stand-in for TwinTechs: the gesture recognizers (TwinTechs.Gestures); the platform (or a test) fires them with SendAction.
using System;
using Xamarin.Forms;

namespace TwinTechs.Gestures
{
	public enum GestureRecognizerState
	{
		Possible,
		Began,
		Changed,
		Ended,
		Cancelled,
		Failed,
		Recognized
	}

	[Flags]
	public enum SwipeGestureRecognizerDirection
	{
		Right = 1,
		Left = 2,
		Up = 4,
		Down = 8
	}

	/// <summary>Made by the platform; it turns native touches into SendAction calls.</summary>
	public interface INativeGestureRecognizerFactory
	{
	}

	public abstract class BaseGestureRecognizer : BindableObject, IGestureRecognizer
	{
		Point location;

		/// <summary>Raised with the recognizer and its new state.</summary>
		public event Action<BaseGestureRecognizer, GestureRecognizerState> OnAction;

		public View View { get; set; }

		public GestureRecognizerState State { get; private set; }

		public int NumberOfTouches { get; private set; }

		public bool IsConsumingTouchesInParallel { get; set; }

		/// <summary>The touch point in the coordinates of view (an ancestor of View, or View itself).</summary>
		public Point LocationInView(VisualElement view)
		{
			double x = location.X, y = location.Y;
			for (Element element = View; element != null && element != view; element = element.Parent)
			{
				var visual = element as VisualElement;
				if (visual != null)
				{
					x += visual.X + visual.TranslationX;
					y += visual.Y + visual.TranslationY;
				}
			}
			return new Point(x, y);
		}

		/// <summary>The platform's (or a test's) entry point: a touch in View's coordinates reached the given state.</summary>
		public void SendAction(GestureRecognizerState state, Point location = default(Point), int numberOfTouches = 1)
		{
			this.location = location;
			NumberOfTouches = numberOfTouches;
			State = state;
			OnAction?.Invoke(this, state);
		}
	}

	public class TapGestureRecognizer : BaseGestureRecognizer
	{
	}

	public class LongPressGestureRecognizer : BaseGestureRecognizer
	{
	}

	public class PanGestureRecognizer : BaseGestureRecognizer
	{
	}

	public class SwipeGestureRecognizer : BaseGestureRecognizer
	{
		public SwipeGestureRecognizerDirection Direction { get; set; }
	}

	public static class GestureRecognizerExtensions
	{
		public static INativeGestureRecognizerFactory Factory { get; set; }

		public static void AddGestureRecognizer(this View view, BaseGestureRecognizer recognizer)
		{
			view.GestureRecognizers.Add(recognizer);
			recognizer.View = view;
		}

		/// <summary>Attaches the view to the TwinTechs recognizers added straight to its GestureRecognizers.</summary>
		public static void ProcessGestureRecognizers(this View view)
		{
			foreach (var recognizer in view.GestureRecognizers)
			{
				var twinTechs = recognizer as BaseGestureRecognizer;
				if (twinTechs != null)
					twinTechs.View = view;
			}
		}
	}
}
