/*
 * Contract with a single parameterless Init method.
 */
namespace IXRIREX
{
    public interface ISocketIOService
    {
        void Init();
    }
}
