/*
 * Declares a single-method contract for decoding a source string.
 */
namespace ValriNo
{
	public interface IUrlDecoder
	{
		string Decode(string source);
	}
}
