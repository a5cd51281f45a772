/*
 * Command-line example that parses the address given in args[0] and then waits for the result by
 * polling isCompleted every 100 ms. On failure it prints the error code, its HtmlParsingErrorCode
 * name and the message, and exits with 1. On success it prints the site and passes itself as the
 * visitor to print titles and links.
 */
using System;
using System.Threading;

using AlvaLin;
using ValriNo;

namespace Example
{
    /// <summary>
    /// Parses the page address given first; --sniffer turns the capture fallback on.
    /// </summary>
    class Program : IInfoVisitor
    {
        static int Main(string[] args)
        {
            // args[0] must be given; without it the indexer throws IndexOutOfRangeException.
            HtmlParser parser = new HtmlParser(args[0], args.Length > 1 && args[1] == "--sniffer");
            parser.Open();
            while (!parser.isCompleted)
            {
                Thread.Sleep(100);
            }

            if (parser.Error != 0)
            {
                Console.WriteLine("Error {0} ({1}): {2}", parser.Error, (HtmlParsingErrorCode)parser.Error, parser.ErrorMessage);
                return 1;
            }
            Console.WriteLine("Site: {0}", parser.MediaInfo.m_siteID);
            // MediaInfo.Visit calls back the overload for its runtime type. A list calls
            // Visit(SingleVideoInfo) for each of its videos.
            parser.MediaInfo.Visit(new Program());
            return 0;
        }

        public void Visit(SingleVideoInfo info)
        {
            Console.WriteLine("Title: {0}", info.m_title);
            foreach (QualityInfo quality in info.VideoLink)
            {
                Console.WriteLine("  {0}", quality.m_url);
            }
        }

        public void Visit(ListVideoInfo info)
        {
            Console.WriteLine("List: {0}", info.m_title);
            foreach (SingleVideoInfo video in info.m_videoInfo)
            {
                Visit(video);
            }
        }

        public void Visit(YoutubeTrackInfo info)
        {
            Visit((SingleVideoInfo)info);
        }
    }
}
