namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
    /// <summary>
    /// Chunk type ids of the model format, the keys TALROVEXChunkFactory registers them under.
    /// </summary>
    public static class ChunkTypeId
    {
        public const uint TALROVEX_CHUNK_HIERARCHY = 0x0100;
        public const uint TALROVEX_CHUNK_HIERARCHY_HEADER = 0x0101;
        public const uint TALROVEX_CHUNK_PIVOTS = 0x0102;
        public const uint TALROVEX_CHUNK_EMITTER_HEADER = 0x0501;
        public const uint TALROVEX_CHUNK_EMITTER_USER_DATA = 0x0502;
        public const uint TALROVEX_CHUNK_EMITTER_INFO = 0x0503;
        public const uint TALROVEX_CHUNK_EMITTER_INFOV2 = 0x0504;
    }
}
