using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
	/// <summary>
	/// This is intended to be used as a transition if a new one of these files needs to support, say,
	/// a new header structure or other breaking change, but old chunks haven't been updated. eg. if
	/// MeshChunk changed and needed new factories.
	/// You want to create an instance of the 'new' chunks in the constructor, and implement the
	/// virtuals using the internal chunk.
	/// </summary>
	public class FactoryTransitionChunk<C, F, NF> : Chunk<F>
	where C : Chunk<NF>, new()
	where F : IChunkFactory<F>, new()
	where NF : IChunkFactory<NF>, new()
	{
		public readonly C InternalChunk;
		public override uint ChunkType { get { return InternalChunk.ChunkType; } }
		public override bool HasChildren { get { return InternalChunk.HasChildren; } }
		public override uint Size { get { return InternalChunk.Size; } }

		public FactoryTransitionChunk() : base("Factory Transition Chunk") { InternalChunk = new C(); }
		protected FactoryTransitionChunk(C internalChunk) : base("Factory Transition Chunk") { InternalChunk = internalChunk; }

		public override void Read(Stream source, uint bytes)
		{ InternalChunk.Read(source, bytes); }
		public override void Write(Stream dest)
		{ InternalChunk.Write(dest); }
	}
}
