// Stand-in for Badge.Plugin: there is no launcher icon; the badge number is kept for the host or a test to read.
namespace Badge.Plugin
{
	public class BadgeImplementation
	{
		public int Count { get; private set; }

		public void SetBadge(int badgeNumber, string title = null) => Count = badgeNumber;

		public void ClearBadge() => Count = 0;
	}

	public static class CrossBadge
	{
		public static BadgeImplementation Current { get; } = new BadgeImplementation();
	}
}
