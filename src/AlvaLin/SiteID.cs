/*
 * Names the site a result or link is tagged with. YouTubeFollower marks a page on an unlisted host
 * that is read for its YouTube links, and CaptureLib marks a result of the capture fallback.
 */
namespace AlvaLin
{
    /// <summary>
    /// The site a result came from. Empty: no site found yet.
    /// </summary>
    public enum SiteID
    {
        /// <summary>
        /// As the first member, Empty is 0, so a fresh AbstractInfo or QualityInfo has m_siteID
        /// Empty until a parse sets it.
        /// </summary>
        Empty,
        MyVideo,
        xVideos,
        Tube8,
        YouJizz,
        JizzHut,
        RedTube,
        XNXX,
        xHamster,
        Photobucket,
        Break,
        Dailymotion,
        LiveLeak,
        Metacafe,
        YouTube,
        Veoh,
        PornoTube,
        Facebook,
        StupidVideos,
        MtvNetworkService,
        NicoVideo,
        YouPorn,
        GoogleVideo,
        Hulu,
        RtlNow,
        Vevo,
        TunePlus,
        VKontakte,
        Rutube,
        VideoMail,
        VideoYandex,
        MovieClips,
        Howcast,
        MySpace,
        Vimeo,
        Ted,
        Saymove,
        VideoFc2,
        HimadoIn,
        Pandora,
        Pideo,
        _56com,
        YoukuNet,
        YouTubeFollower,
        CaptureLib
    }
}
