using AlvaLin;

namespace Interface
{
    /// <summary>
    /// Tells which audio goes with a video quality.
    /// </summary>
    public interface IBinder
    {
        QualityInfo GetAudioInfoByVideo(QualityInfo info);
    }
}
