// Stand-in: the per-site scraping rules are not part of this library's files. Each site only
// names its SiteID and reads its page with AbstractSite.Parse (og:video link and <title>).
using AlvaLin;

namespace ValriNo.SupportedSite
{
    public class MyVideo : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.MyVideo; } }
    }

    public class xVideos : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.xVideos; } }
    }

    public class Tube8 : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Tube8; } }
    }

    public class YouJizz : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.YouJizz; } }
    }

    public class JizzHut : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.JizzHut; } }
    }

    public class RedTube : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.RedTube; } }
    }

    public class XNXX : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.XNXX; } }
    }

    public class xHamster : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.xHamster; } }
    }

    public class Photobucket : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Photobucket; } }
    }

    public class Break : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Break; } }
    }

    public class Dailymotion : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Dailymotion; } }
    }

    public class LiveLeak : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.LiveLeak; } }
    }

    public class Metacafe : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Metacafe; } }
    }

    public class YouTube : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.YouTube; } }
    }

    public class Veoh : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Veoh; } }
    }

    public class PornoTube : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.PornoTube; } }
    }

    public class Facebook : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Facebook; } }
    }

    public class StupidVideos : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.StupidVideos; } }
    }

    public class MtvNetworkService : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.MtvNetworkService; } }
    }

    public class NicoVideo : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.NicoVideo; } }
    }

    public class YouPorn : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.YouPorn; } }
    }

    public class GoogleVideo : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.GoogleVideo; } }
    }

    public class Hulu : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Hulu; } }
    }

    public class RtlNow : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.RtlNow; } }
    }

    public class Vevo : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Vevo; } }
    }

    public class TunePlus : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.TunePlus; } }
    }

    public class VKontakte : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.VKontakte; } }
    }

    public class Rutube : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Rutube; } }
    }

    public class VideoMail : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.VideoMail; } }
    }

    public class VideoYandex : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.VideoYandex; } }
    }

    public class MovieClips : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.MovieClips; } }
    }

    public class Howcast : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Howcast; } }
    }

    public class MySpace : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.MySpace; } }
    }

    public class Vimeo : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Vimeo; } }
    }

    public class Ted : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Ted; } }
    }

    public class Saymove : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Saymove; } }
    }

    public class VideoFc2 : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.VideoFc2; } }
    }

    public class HimadoIn : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.HimadoIn; } }
    }

    public class Pandora : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Pandora; } }
    }

    public class Pideo : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.Pideo; } }
    }

    public class _56com : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID._56com; } }
    }

    public class YoukuNet : AbstractSite
    {
        public override SiteID SiteID { get { return SiteID.YoukuNet; } }
    }
}
