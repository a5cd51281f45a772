/*
 * Result for one video. Visit sends the visitor to its single-video overload.
 */
using System;
using System.Collections.Generic;

namespace AlvaLin
{
    /// <summary>
    /// One video and the links to its qualities.
    /// </summary>
    [Serializable]
    public class SingleVideoInfo : AbstractInfo
    {
        /// <summary>
        /// Readonly and created once, so VideoLink always returns this same list and callers fill
        /// it in place.
        /// </summary>
        private readonly List<QualityInfo> m_videoLink = new List<QualityInfo>();
        public List<QualityInfo> VideoLink
        {
            get
            {
                return m_videoLink;
            }
        }

        public override string GetUrlType()
        {
            return "SingleVideo";
        }

        public override void Visit(IInfoVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
