/*
 * Gives a container chunk its child factory by creating a new instance of the factory type
 * argument on each call.
 */
namespace IxriNo.TALROVEX.Chunks
{
    public abstract class ContainerChunk<TChunkFactory> : ContainerChunkBase where TChunkFactory : IChunkFactory, new()
    {
        protected ContainerChunk(string name) : base(name) { }

        protected override IChunkFactory GetChunkFactory() => new TChunkFactory();
    }
}
