using System;
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    // Unlike all othe other chunks in the hierarchy this is not public as this  is only a wrapper within the
    // DefinitionContainerChunk and is permitted by the factory but none of the other chunk classes.
    internal class DefinitionIdChunk : MicroDataChunk, IDefinitionChunk
    {
        /// <summary>
        /// Shares the value 256 with the sound variables chunk; only a definition container creates
        /// this type.
        /// </summary>
        public const uint cChunkType = 256U;

        public override uint ChunkType => cChunkType;

        /// <summary>
        /// The casts throw if 0x01 or 0x03 has been registered with another micro chunk type.
        /// </summary>
        public uint DefinitionId => (FindMicroChunk(0x01) as UIntMicroChunk).Value;

        public string DefinitionName => (FindMicroChunk(0x03) as StringMicroChunk).Value;

        /// <summary>
        /// The ID chunk holds no references of its own, so both lists are empty.
        /// </summary>
        public IEnumerable<DefinitionIdMicroChunk> DefinitionReferences => Array.Empty<DefinitionIdMicroChunk>();

        public IEnumerable<TranslationIdMicroChunk> TranslationReferences => Array.Empty<TranslationIdMicroChunk>();

        public DefinitionIdChunk() : base("Definition ID")
        {
            RegisterMicroChunk(new UIntMicroChunk(0x01, "ID", 0));
            RegisterMicroChunk(new StringMicroChunk(0x03, "Name", ""));
        }
    }
}
