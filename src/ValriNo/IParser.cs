using AlvaLin;

namespace ValriNo
{
    /// <summary>
    /// A parse of one page address. Open starts it; isCompleted turns true when it ends, and then
    /// Error (0: no error) and ErrorMessage, or MediaInfo and CurrentSite, tell the result.
    /// </summary>
    public interface IParser
    {
        uint Error { get; }
        string ErrorMessage { get; }
        bool isCompleted { get; }
        AbstractInfo MediaInfo { get; }
        SiteID CurrentSite { get; }

        void Open();
        void Close();
        void Cancel();
    }
}
