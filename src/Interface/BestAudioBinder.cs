/*
 * Pairs every video link of a track with that track's single best audio entry, computed once at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaLin;

namespace Interface
{
    public class BestAudioBinder : IBinder
    {
        private readonly Dictionary<QualityInfo, QualityInfo> _audioVideoPairs;

        public BestAudioBinder(YoutubeTrackInfo youtubeTrackInfo)
        {
            var bestAudio = youtubeTrackInfo.GetBestAudioQuality();
            _audioVideoPairs = youtubeTrackInfo.VideoLink.ToDictionary(info => info, info => bestAudio);
        }

        public QualityInfo GetAudioInfoByVideo(QualityInfo info)
        {
            // Throws KeyNotFoundException for a video not among the track's links at construction.
            return _audioVideoPairs[info];
        }
    }
}
