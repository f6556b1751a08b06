// Stand-in for Message.Plugin.Abstractions: the files import it but call nothing from it; only its message type is here.
namespace Message.Plugin.Abstractions
{
	public interface IMessage
	{
	}
}
