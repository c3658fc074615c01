using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    /// <summary>
    /// Builds the top-level chunks of a definition database: the definition sub system (257).
    /// </summary>
    public class SubSystemFactory : ChunkFactoryBase
    {
        public SubSystemFactory() : base(cRegistrations)
        {
        }

        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations = new Dictionary<uint, IChunkFactoryRegistrant>()
        {
            { DefinitionSubSystem.cChunkType, new ChunkFactoryRegistrant<DefinitionSubSystem>() },
        };
    }
}
