/*
 * Result for a page of several videos. m_videoInfo starts empty, and Visit sends the visitor to
 * its list overload.
 */
using System.Collections.Generic;

namespace AlvaLin
{
    /// <summary>
    /// A page that holds several videos.
    /// </summary>
    public class ListVideoInfo : AbstractInfo
    {
        public List<SingleVideoInfo> m_videoInfo = new List<SingleVideoInfo>();

        public override string GetUrlType()
        {
            return "ListVideo";
        }

        public override void Visit(IInfoVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
