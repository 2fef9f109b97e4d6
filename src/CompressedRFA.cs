/*
 * Empty marker type that makes ReadDirectory create CompressedRFAFile entries.
 */
namespace RFA_Extractor
{
	public class CompressedRFA : RFA 
	{
	}
}
