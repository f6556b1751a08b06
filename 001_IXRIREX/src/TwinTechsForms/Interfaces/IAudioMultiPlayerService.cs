/*
 * Contract for playing project parts together. Only Init takes the parts, so PlayAll and StopAll
 * act on whatever set Init received.
 */
using Plugin.MediaManager.Abstractions;
using System.Collections.Generic;

namespace IXRIREX
{
    public interface IAudioMultiPlayerService
    {
		event PlayingChangedEventHandler PlayingChanged;
        bool IsPlaying { get; }

		void Init(List<ProjectPart> parts);
        void PlayAll();
        void StopAll();
    }
}
