// Stand-in for Splat: the files import it but call nothing from it; only its logger marker is here.
namespace Splat
{
	public interface IEnableLogger
	{
	}
}
