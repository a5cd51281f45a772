/*
 * Collects audio quality entries for a track and picks the one with the highest bitrate; visitors
 * get the overload for this type.
 */
using System;
using System.Collections.Generic;

namespace AlvaLin
{
    [Serializable]
    public class YoutubeTrackInfo : SingleVideoInfo
    {
        private readonly List<QualityInfo> _audioInfos = new List<QualityInfo>();

        public void AddAudioLinkInfo(QualityInfo info)
        {
            // Each added entry is stamped with this track's page URL and site ID.
            info.m_pageUrl = m_url;
            info.m_siteID = m_siteID;
            _audioInfos.Add(info);
        }

        public QualityInfo GetBestAudioQuality()
        {
            var max = 0;
            QualityInfo best = null;
            foreach (var info in _audioInfos)
            {
                // Strict comparison keeps the first of equal bitrates; with no entry above zero,
                // null is returned.
                if (info.m_audio.Bitrate > max)
                {
                    max = info.m_audio.Bitrate;
                    best = info;
                }
            }

            return best;
        }

        public override string GetUrlType()
        {
            return "YoutubeTrack";
        }

        public override void Visit(IInfoVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
