/*
 * Opens an archive file, detects its kind from a 28-byte header, and loads its directory into a
 * table of entries keyed by name. Open builds the UncompressedRFA or CompressedRFA subclass, then
 * Load hands the reader to ReadDirectory, which seeks to the directory and creates one entry
 * object of the matching kind per record. Open closes the reader afterwards, so entry data has to
 * be read through a stream passed to GetOutputData.
 */
using System;
using System.IO;
using System.Collections;

namespace RFA_Extractor
{
	public abstract class RFA
	{
		protected Stream m_Stream;
		protected BinaryReader m_Reader;
		protected int m_NumberOfFiles;
		/// <summary>
		/// Keys are entry names; values are RFAFile subclasses.
		/// </summary>
		protected Hashtable m_RFAFiles;
		protected string m_FileName;

		public Hashtable RFAFiles
		{
			get { return m_RFAFiles; }
		}
		public string FileName
		{
			get { return m_FileName; }
			set { m_FileName = value; }
		}


		protected bool Load(BinaryReader reader)
		{
			m_Stream = reader.BaseStream;
			m_Reader = reader;

			if (!this.ReadDirectory())
			{
				m_Reader.Close();
				return false;
			}

			return true;
		}

		protected bool ReadDirectory()
		{
			try
			{
				// The directory offset is the first int after the header, or the int at offset 0
				// for compressed archives, because Open rewinds.
				int DirectoryOffset = m_Reader.ReadInt32();
				if (DirectoryOffset > m_Stream.Length - 32 && DirectoryOffset < m_Stream.Position)
					return false;

				m_Stream.Seek(DirectoryOffset, SeekOrigin.Begin);
				m_NumberOfFiles = m_Reader.ReadInt32();
				if (m_NumberOfFiles < 0 || m_NumberOfFiles > m_Stream.Length - m_Stream.Position)
					return false;
				// The capacity comes from the count, which is checked above against the remaining
				// stream length.
				m_RFAFiles = new Hashtable(m_NumberOfFiles);

				if (this is UncompressedRFA)
				{
					for (int i = 0; i < m_NumberOfFiles; i++)
					{
						UncompressedRFAFile newFile = new UncompressedRFAFile();
						if (!newFile.ReadDirectoryEntry(m_Reader))
							return false;
						// Hashtable.Add throws on a duplicate name, and the catch turns that into
						// false.
						m_RFAFiles.Add(newFile.FileName, newFile);
					}
				}
				else
				{
					for (int i = 0; i < m_NumberOfFiles; i++)
					{
						CompressedRFAFile newFile = new CompressedRFAFile();
						if (!newFile.ReadDirectoryEntry(m_Reader))
							return false;
						m_RFAFiles.Add(newFile.FileName, newFile);
					}
				}
			}
			catch
			{
				return false;
			}

			return true;
		}



		public static RFA Open(string filepath)
		{
			System.IO.FileStream RFAStream;
			try
			{
				RFAStream = new System.IO.FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			}
			catch (Exception e)
			{
				throw new Exception("Error while opening " + filepath, e);
			}

			RFA rfa;
			System.IO.BinaryReader RFAReader = new System.IO.BinaryReader(RFAStream);

			try
			{
				System.String File_ID = System.Text.Encoding.ASCII.GetString(RFAReader.ReadBytes(28));
				if (File_ID == "Refractor2 FlatArchive 1.1  ")
				{
					rfa = new UncompressedRFA();
				}
				else
				{
					// Without the 28-byte identifier, the directory offset is read from the very
					// start of the file.
					RFAStream.Seek(0, System.IO.SeekOrigin.Begin);
					rfa = new CompressedRFA();
				}
			}
			catch (Exception e)
			{
				RFAReader.Close();
				throw new Exception("Error while reading RFA", e);
			}

			if (!rfa.Load(RFAReader))
			{
				RFAReader.Close();
				throw new Exception("Error while loading RFA");
			}

			rfa.FileName = filepath;
			RFAReader.Close();
			return rfa;
		}
	}
}
