/*
 * Base for archive entries: ReadDirectoryEntry parses one directory record, and subclasses use the
 * stored location and sizes to extract data.
 */
using System.IO;

namespace RFA_Extractor
{
	public abstract class RFAFile
	{
		protected int m_FileNameLength;
		protected string m_FileName;
		protected int m_ArchiveSize;
		protected int m_FileSize;
		protected int m_FileLocation;

		public string FileName
		{
			get { return m_FileName; }
		}
		public int ArchiveSize
		{
			get { return m_ArchiveSize; }
		}
		public int FileSize
		{
			get { return m_FileSize; }
		}

		//returns true when successful
		public bool ReadDirectoryEntry(BinaryReader reader)
		{
			try
			{
				// Record layout: name length, name characters, archive size, file size, location,
				// then 12 skipped bytes.
				m_FileNameLength = reader.ReadInt32();
				if (m_FileNameLength < 0 || m_FileNameLength > reader.BaseStream.Length - reader.BaseStream.Position)
					return false;
				m_FileName = new string(reader.ReadChars(m_FileNameLength));
				m_ArchiveSize = reader.ReadInt32();
				m_FileSize = reader.ReadInt32();
				m_FileLocation = reader.ReadInt32();
				reader.ReadBytes(12);
			}
			catch
			{
				// Reading past the stream end throws, and that ends up here as false.
				return false;
			}
			return true;
		}

		public abstract byte[] GetOutputData(Stream inputstream);
	}
}
