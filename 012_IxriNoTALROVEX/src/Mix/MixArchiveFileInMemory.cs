/*
 * New entry whose content is written into its own MemoryStream. Its size always follows the stream
 * length. OpenRead hands out an independent copy of the content.
 */
using System;
using System.IO;

namespace IxriNo.TALROVEX.Mix
{
	internal class MixArchiveFileInMemory : MixArchiveFileBase, IDisposable
	{
		private readonly MemoryStream mMemoryStream;
		public override long FileSize
		{
			get => (int)mMemoryStream.Length;
			// The size comes only from the written data, so setting it throws.
			protected set => throw new InvalidOperationException("Cannot set the size of a mix archive file from a stream");
		}
		public MemoryStream Stream => mMemoryStream;

		public MixArchiveFileInMemory(string name)
			: base(name, CrcHash.Calculate(name))
		{
			mMemoryStream = new MemoryStream();
		}

		public void Dispose()
		{
			mMemoryStream.Close();
			GC.SuppressFinalize(this);
		}

		public override Stream OpenRead()
		{
			// The saved position is restored after copying, so reading does not move the writer's
			// place in the stream.
			var previousPosition = mMemoryStream.Position;
			mMemoryStream.Seek(0, SeekOrigin.Begin);
			var result = new MemoryStream((int)mMemoryStream.Length);
			mMemoryStream.CopyTo(result);
			result.Seek(0, SeekOrigin.Begin);
			mMemoryStream.Seek(previousPosition, SeekOrigin.Begin);
			return result;
		}
	}
}
