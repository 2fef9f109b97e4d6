/*
 * Empty marker type that makes ReadDirectory create UncompressedRFAFile entries.
 */
namespace RFA_Extractor
{
	public class UncompressedRFA : RFA
	{
	}
}
