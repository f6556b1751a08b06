/*
 * Contract with a single Get method that returns the base URL as a string.
 */
namespace IXRIREX
{
    public interface IBaseUrl
    {
        string Get();
    }
}
