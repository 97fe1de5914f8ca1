// A small replacement for the CRC class and CoderPropID enum of the outside 7-Zip LZMA SDK
// (namespace SevenZip), written from this project's callers in src/. CRC.CalculateDigest is the
// standard CRC-32 (reflected polynomial 0xEDB88320, start 0xFFFFFFFF, final XOR), the same value
// as PHP's crc32; CoderPropID is only named, by src/SevenZip/LzmaDecoder.cs.
namespace SevenZip
{
	public enum CoderPropID
	{
	}

	public static class CRC
	{
		static readonly uint[] Table = MakeTable();

		static uint[] MakeTable()
		{
			var table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint r = i;
				for (int j = 0; j < 8; j++)
					r = (r & 1) != 0 ? (r >> 1) ^ 0xEDB88320 : r >> 1;
				table[i] = r;
			}
			return table;
		}

		public static uint CalculateDigest(byte[] data, uint offset, uint size)
		{
			uint crc = 0xFFFFFFFF;
			for (uint i = 0; i < size; i++)
				crc = Table[(byte)crc ^ data[offset + i]] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFF;
		}
	}
}
