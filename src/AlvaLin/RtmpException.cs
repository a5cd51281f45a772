/*
 * An IOException that can also carry the RtmpDumpOutput text next to its message.
 */
namespace AlvaLin
{
    public class RtmpException : System.IO.IOException
    {
        /// <summary>
        /// The first two constructors store an empty string here; the third stores whatever it is
        /// given, null included.
        /// </summary>
        private string _rtmpDumpOutput;

        public RtmpException()
        {
            _rtmpDumpOutput = "";
        }

        public RtmpException(string message)
            : base(message)
        {
            _rtmpDumpOutput = "";
        }

        public RtmpException(string message, string rtmpDumpOutput)
            : base(message)
        {
            _rtmpDumpOutput = rtmpDumpOutput;
        }
        public string RtmpDumpOutput
        {
            get { return _rtmpDumpOutput; }
        }
    }
}
