namespace AlvaLin
{
    /// <summary>
    /// Implemented by the library's caller to handle each kind of result.
    /// </summary>
    public interface IInfoVisitor
    {
        void Visit(SingleVideoInfo info);
        void Visit(ListVideoInfo info);
        void Visit(YoutubeTrackInfo info);
    }
}
