/*
 * Defines an abstract page animation that carries a Duration and a Subtype, plus four concrete
 * kinds that add no members. Callers can tell the kinds apart only by runtime type. Each
 * constructor sets Duration to Short and leaves Subtype at Default, the enum's zero value.
 */
namespace IXRIREX
{
    public abstract class IPageAnimation
    {
        public AnimationDuration Duration { get; set; }

        public AnimationSubtype Subtype { get; set; }
    }

    public class SlidePageAnimation : IPageAnimation
    {
        public SlidePageAnimation()
        {
            Duration = AnimationDuration.Short;
        }
    }

    public class FadePageAnimation : IPageAnimation
    {
        public FadePageAnimation()
        {
            Duration = AnimationDuration.Short;
        }
    }

    public class FlipPageAnimation : IPageAnimation
    {
        public FlipPageAnimation()
        {
            Duration = AnimationDuration.Short;
        }
    }

    public class ScalePageAnimation : IPageAnimation
    {
        public ScalePageAnimation()
        {
            Duration = AnimationDuration.Short;
        }
    }
}
