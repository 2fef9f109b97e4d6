/*
 * Decompresses one archive entry into a buffer of FileSize bytes. GetOutputData reads the section
 * table at the entry's location, then runs DecompressSection on each section in order, and every
 * section writes into the same buffer through m_BytesDecompressed. Each section alternates literal
 * runs with back-reference copies, and GetFirstDNCC and HuntForDNCC decode the literal counts.
 * Failed bounds checks, unknown tokens or reads past the arrays give null.
 */
using System;
using System.IO;


namespace RFA_Extractor
{
	public class CompressedRFAFile : RFAFile
	{
		/// <summary>
		/// A 12-byte table record; StartLocation counts from the end of the table.
		/// </summary>
		protected class CompressedSectionInfo
		{
			public int StartLocation;
			public int CompressedSize;
			public int UncompressedSize;

			public CompressedSectionInfo(BinaryReader reader)
			{
				CompressedSize = reader.ReadInt32();
				UncompressedSize = reader.ReadInt32();
				StartLocation = reader.ReadInt32();
			}
		}

		CompressedSectionInfo[] m_SectionInfo;
		private int m_SectionHeaderSize;
		private int m_BytesDecompressed;

		public override byte[] GetOutputData(Stream inputstream)
		{
			if (m_FileLocation < 0 || m_FileSize < 0 || m_FileLocation > inputstream.Length - 4)
				return null;
			inputstream.Seek(m_FileLocation, SeekOrigin.Begin);
			BinaryReader reader = new BinaryReader(inputstream);

			int sections = reader.ReadInt32();
			if (sections == 0)
				return null;
			// Each record is 12 bytes, which bounds the count by the remaining length.
			if (sections < 0 || sections > (inputstream.Length - inputstream.Position) / 12)
				return null;

			m_SectionInfo = new CompressedSectionInfo[sections];
			for (int i = 0; i < sections; i++)
			{
				m_SectionInfo[i] = new CompressedSectionInfo(reader);
			}

			// This is 4 + 12 * sections, e.g. 40 for 3 sections, and it is added to every
			// StartLocation.
			m_SectionHeaderSize = (int) inputstream.Position - m_FileLocation;

			byte [] data = new byte[m_FileSize];
			m_BytesDecompressed = 0;
			for (int i = 0; i < sections; i++)
			{
				try
				{
					if (! DecompressSection(data, i, inputstream))
						return null;
				}
				catch (IndexOutOfRangeException)
				{
					return null;
				}
			}

			m_SectionInfo = null;
			return data;
		}

		//returns true when successful
		bool DecompressSection(byte [] OutData, int sectionnumber, Stream stream)
		{
			long sectionStart = (long) m_FileLocation + m_SectionInfo[sectionnumber].StartLocation + m_SectionHeaderSize;
			if (m_SectionInfo[sectionnumber].CompressedSize < 0 || sectionStart < 0
				|| sectionStart > stream.Length - m_SectionInfo[sectionnumber].CompressedSize)
				return false;
			stream.Seek(sectionStart, SeekOrigin.Begin);

			byte [] inputdata = new byte[m_SectionInfo[sectionnumber].CompressedSize];
			stream.Read(inputdata, 0, m_SectionInfo[sectionnumber].CompressedSize);



			int position = 0;
			int numbytes = 0;
			int mypos=0;

			int dncc = GetFirstDNCC(inputdata, ref position);

			for (;;)
			{
				for (int i=0; i<dncc; i++)
				{
					OutData[m_BytesDecompressed++] = inputdata[position++];
				}

				// Top two bits set: the length is (byte >> 5) + 1, e.g. 0xE5 gives 8; the distance
				// is the next byte times 8, plus bits 2–4, plus 1, e.g. 18 when the next byte is
				// 2.
				if (inputdata[position] >> 6 > 0)
				{
					numbytes = (inputdata[position] >> 5) + 1;
					mypos = ((inputdata[position + 1] << 3) + ((inputdata[position] & 28) >> 2) + 1);
					dncc = HuntForDNCC(inputdata, ref position);
				}
				else if (inputdata[position] >> 5 == 1)
				{
					numbytes = (inputdata[position] & 31) + 2;
					if (numbytes == 2)
					{
						// A zero length field is extended: each zero byte adds 255, then the first
						// nonzero byte plus 31 is added.
						while (inputdata[++position] == 0)
							numbytes += 255;
						numbytes += inputdata[position] + 31;
					}
					position++;
					mypos = (inputdata[position + 1] << 6) + ((inputdata[position] >> 2) + 1);

					dncc = HuntForDNCC(inputdata, ref position);
				}
				else
				{
					if (inputdata[position] >> 4 == 0)
					{
						// After more than three literals this token copies three bytes at a
						// distance raised by 0x801, otherwise two bytes.
						if (dncc > 3)
						{
							numbytes = 3;
							mypos = (inputdata[position + 1] << 2) + (inputdata[position] >> 2) + 0x801;
							dncc = HuntForDNCC(inputdata, ref position);
						}
						else
						{
							numbytes = 2;
							mypos = (inputdata[position + 1] << 2) + (inputdata[position] >> 2) + 1;
							dncc = HuntForDNCC(inputdata, ref position);
						}
					}
					else
					{
						//Handle EOF.
						if (inputdata[position] == 0x11 && inputdata[position + 1] == 0x00 && inputdata[position + 2] == 0x00) 
						{
							break;
						}
						// Tokens 0x18–0x1F fail the section.
						if (inputdata[position] > 0x17)
							return false;

						numbytes = (inputdata[position] & 7) + 2;
						if (numbytes == 2)
						{
							while (inputdata[++position] == 0)
								numbytes += 255;

							numbytes += inputdata[position] + 0x07;
						}
						position++;
						mypos = (inputdata[position + 1] << 6) + (inputdata[position] >> 2) + 0x4000;
						dncc = HuntForDNCC(inputdata, ref position);
					}
				}
				numbytes = m_BytesDecompressed + numbytes;
				while (m_BytesDecompressed < numbytes)
				{
					// Bytes are copied one at a time so overlapping copies work: distance 1 with
					// length 5 repeats the last byte five times. The distance counts back from the
					// running total, so it can reach bytes from earlier sections.
					OutData[m_BytesDecompressed] = OutData[m_BytesDecompressed - mypos];
					m_BytesDecompressed++;
				}
			}

			return true;
		}

		/// <summary>
		/// Takes the literal count from the token's low two bits, then skips both token bytes; a
		/// zero followed by a byte below 16 extends it, e.g. 5 gives 8, and 0,0,7 gives
		/// 18+255+7=280.
		/// </summary>
		int HuntForDNCC(byte[] indata, ref int inpos)
		{
			int dncc = indata[inpos] & 3;
			inpos += 2;
			if (dncc == 0 && (indata[inpos] >> 4) == 0)
			{
				if (indata[inpos] != 0)
					dncc = indata[inpos++] + 3;
				else
				{
					dncc = 18;
					while (indata[++inpos] == 0)
						dncc += 255;
					dncc += indata[inpos++];
				}
			}

			return dncc;
		}

		/// <summary>
		/// Opening literal count: 1–15 gives value+3, 0 uses the same 255-per-zero extension
		/// starting from 18, and values above 15 subtract 16 and the advanced position.
		/// </summary>
		int GetFirstDNCC(byte[] data, ref int position)
		{
			int result = data[position++];
			if (result > 15)
				return result-position-16;
			if (result > 0)
				return result+3;

			result = 18;
			while (data[position++] == 0)
				result += 255;

			result += data[position-1];
			return result;
		}
	}
}
