using System;
using System.Text.RegularExpressions;

namespace ValriNo
{
    /// <summary>
    /// Decodes percent-escaped text. Both methods assume the input came from a URL or page script.
    /// </summary>
    public static class HexOperations
    {
        static public bool fromUTF8toString(string hexCode, ref string str)
        {
            if (hexCode == null)
                return false;
            try
            {
                // '+' becomes a space before unescaping, so an escaped "%2B" stays '+'.
                str = hexCode.Replace('+', ' ');
                str = Uri.UnescapeDataString(str);
            }
            catch
            {
                // On failure str keeps whatever the caller passed in, and the caller sees false.
                return false;
            }
            return true;
        }

        public static string FromFacebookString(string str)
        {
            // Escapes of 0x80-0xFF are characters, not UTF-8 bytes, so they are turned into the
            // character itself; the others become percent escapes.
            var tmp = Regex.Replace(str, @"\\u00([89a-fA-F][0-9a-fA-F])", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            tmp = tmp.Replace("\\u00", "%");
            // Decoded twice because the text may be escaped two levels deep. A literal "%25" in
            // the result would be decoded a second time.
            tmp = Uri.UnescapeDataString(tmp);
            tmp = Uri.UnescapeDataString(tmp);
            return tmp;
        }
    }
}
