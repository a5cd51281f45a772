using System.Collections.Generic;

namespace ValriNo.SupportedSite
{
    /// <summary>
    /// A site whose page is not parsed itself: HtmlParser parses each of its links instead.
    /// </summary>
    public interface IFollower
    {
        List<string> Links { get; }
        string Title { get; }
    }
}
