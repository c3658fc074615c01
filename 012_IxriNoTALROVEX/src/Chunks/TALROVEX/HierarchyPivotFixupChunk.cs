/*
 * Reads and writes a list of 4×3 float matrices, one per hierarchy pivot. The expected count comes
 * from the HierarchyHeaderChunk that must be the first child of this chunk's parent, so that
 * header has to be read first. For older header versions, a zero-filled matrix is inserted in
 * front before the stored records are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
	class HierarchyPivotFixupChunk : DataChunk
	{
		public const uint ChunkTypeID = 259;

		public override uint ChunkType { get => ChunkTypeID; }
		/// <summary>
		/// 48 bytes per fixup: 4 rows × 3 floats × 4 bytes.
		/// </summary>
		public override uint Size => (uint)(mFixups.Count * 48);
		public List<float[,]> Fixups => mFixups;

		readonly List<float[,]> mFixups = new List<float[,]>();

		public HierarchyPivotFixupChunk()
			: base("Pivot Fixup")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			// Looks up the sibling header by position, not by type, so the header must be the
			// parent's first child and must already be parsed.
			var hierarchyHeader = this.Parent.Children.FirstOrDefault() as HierarchyHeaderChunk;
			if (hierarchyHeader == null)
			{
				throw new InvalidDataException("Hierarchy header missing");
			}

			uint num = hierarchyHeader.NumPivots;
			// The inserted matrix is all zeros because a new float array is zero-filled. It stays
			// in mFixups, so Size and WriteData count it: with NumPivots 10, nine records are read
			// but ten are written.
			if (hierarchyHeader.Version < (2 << 16) + 0xFFFF /* 2.65535 */)
			{
				// Earlier versions did not include root pivot fixup
				mFixups.Add(new float[4, 3]);
				num--;
			}

			// For example, nine records need at least 432 bytes.
			if (bytes < num * 48)
			{
				throw new InvalidDataException("Number of pivots exceeds the amount of data in this chunk");
			}

			for (uint i = 0; i < num; ++i)
			{
				var data = new float[,]
				{
					{ source.ReadFloat(), source.ReadFloat(), source.ReadFloat() },
					{ source.ReadFloat(), source.ReadFloat(), source.ReadFloat() },
					{ source.ReadFloat(), source.ReadFloat(), source.ReadFloat() },
					{ source.ReadFloat(), source.ReadFloat(), source.ReadFloat() }
				};

				mFixups.Add(data);
			}
		}

		protected override void WriteData(Stream dest)
		{
			foreach (float[,] fixup in mFixups)
			{
				// Row by row, three columns each, matching the order used when reading.
				dest.WriteFloat(fixup[0, 0]);
				dest.WriteFloat(fixup[0, 1]);
				dest.WriteFloat(fixup[0, 2]);

				dest.WriteFloat(fixup[1, 0]);
				dest.WriteFloat(fixup[1, 1]);
				dest.WriteFloat(fixup[1, 2]);

				dest.WriteFloat(fixup[2, 0]);
				dest.WriteFloat(fixup[2, 1]);
				dest.WriteFloat(fixup[2, 2]);

				dest.WriteFloat(fixup[3, 0]);
				dest.WriteFloat(fixup[3, 1]);
				dest.WriteFloat(fixup[3, 2]);
			}
		}
	}
}
