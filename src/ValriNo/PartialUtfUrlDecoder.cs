using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ValriNo
{
	public class PartialUtfUrlDecoder : IUrlDecoder
	{

		/// <summary>
		/// Decoder url from utf-x coded symbols to ansi-symbols.
		/// </summary>
		/// <param name="source">Url with a phrase inside, encoded in utf-x.</param>
		/// <returns>url with decoder symbols.</returns>
		public string Decode(string source)
		{
			// Only backslash, x and exactly two hex digits match; other text passes through
			// unchanged.
			return Regex.Replace(source, @"\\x([0-9A-Fa-f][0-9A-Fa-f])", ConvertSymbol);
		}


		private string ConvertSymbol(Match m)
		{
			var substring = m.Groups[1].Value;

			int number = Int32.Parse(substring, System.Globalization.NumberStyles.HexNumber);

			// Each escape yields one char with code 0 to 255, so "\xC3\xA9" becomes two chars, not
			// one UTF-8 decoded letter.
			return ((char)number).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
