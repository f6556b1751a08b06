/*
 * Declares the contract for pages that expose a page animation, the list of transition kinds, and
 * a NavigationPage subclass that stores the chosen transition in a bindable property. The class
 * itself only stores the value and adds no navigation behaviour.
 */
using Xamarin.Forms;

namespace IXRIREX
{
    public interface IAnimationPage
    {
        IPageAnimation PageAnimation { get; }
    }

    public enum TransitionType
    {
        Fade,
        Flip,
        Scale,
        SlideFromLeft,
        SlideFromRight,
        SlideFromTop,
        SlideFromBottom
    }

    public class TransitionNavigationPage : NavigationPage
    {
        /// <summary>
        /// Registered under the name "TransitionType" with SlideFromLeft as its default and two-way
        /// binding, so a bound source is also updated when the page sets the value.
        /// </summary>
        public static readonly BindableProperty TransitionTypeProperty =
        BindableProperty.Create("TransitionType", typeof(TransitionType), typeof(TransitionNavigationPage), TransitionType.SlideFromLeft, BindingMode.TwoWay);

        public TransitionType TransitionType
        {
            get { return (TransitionType)GetValue(TransitionTypeProperty); }
            set { SetValue(TransitionTypeProperty, value); }
        }

        public TransitionNavigationPage()
            : base()
        {
        }

        public TransitionNavigationPage(Page root)
            : base(root)
        {
        }
    }
}
