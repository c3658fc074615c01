using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Mix
{
	/// <summary>
	/// The CRC-32 of a file name, which a MIX archive's index stores for each entry.
	/// </summary>
	public static class CrcHash
	{
		private static readonly uint[] cTable = CreateTable();

		public static uint Calculate(string data) => Hashing.Crc(data, cTable);

		/// <summary>
		/// The lookup table of the reflected CRC-32 polynomial 0xEDB88320.
		/// </summary>
		private static uint[] CreateTable()
		{
			var table = new uint[256];
			for (uint i = 0; i < table.Length; i++)
			{
				uint c = i;
				for (int bit = 0; bit < 8; bit++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}
	}
}
