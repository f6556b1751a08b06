/*
 * Contract that trims a feed item between a start time and an end time and yields a string
 * asynchronously.
 */
using System.Threading.Tasks;
namespace IXRIREX
{
    public interface IAudioTrimService
    {
        Task<string> Trim(FeedItem item, float startTime, float endTime);
    }
}
