/*
 * Copies an entry's ArchiveSize bytes from its location unchanged, returning null when that range
 * falls outside the stream or reading throws.
 */
using System.IO;

namespace RFA_Extractor
{
	public class UncompressedRFAFile : RFAFile
	{
		public override byte[] GetOutputData(Stream inputstream)
		{
			byte[] output;
			try
			{
				if (m_FileLocation < 0 || m_ArchiveSize < 0 || m_ArchiveSize > inputstream.Length - m_FileLocation)
					return null;
				inputstream.Seek(m_FileLocation, SeekOrigin.Begin);
				output = new byte[m_ArchiveSize];
				inputstream.Read(output, 0, m_ArchiveSize);
			}
			catch
			{
				return null;
			}
			return output;
		}
	}
}
