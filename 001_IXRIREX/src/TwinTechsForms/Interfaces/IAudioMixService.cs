/*
 * Contract that combines a list of project parts asynchronously and yields a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
namespace IXRIREX
{
    public interface IAudioMixService
    {
        Task<string> Mix(List<ProjectPart> parts);
    }
}
