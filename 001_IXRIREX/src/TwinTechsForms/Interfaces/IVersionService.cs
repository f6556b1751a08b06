/*
 * Contract that returns the current version as a string.
 */
namespace IXRIREX
{
    public interface IVersionService
    {
        string GetCurrentVersion();
    }
}
