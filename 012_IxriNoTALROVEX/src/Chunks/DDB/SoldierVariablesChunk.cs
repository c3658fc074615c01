/*
 * Defines the twenty typed fields of a soldier's variables block, each with a numeric id, a name
 * and a starting value, registered once per instance in the constructor.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class SoldierVariablesChunk : MicroDataChunk
    {
        #region Chunk Metadata

        /// <summary>
        /// Same value as PhysicalGameObjectVariablesChunk.cChunkType; no clash arises because this
        /// one is registered only in the soldier factory and that one only in the physical level's
        /// factory. SoldierDefinitionChunk derives its smart-object key by subtracting one from it.
        /// </summary>
        public const uint cChunkType = 0x363D5EE9;
        
        public override uint ChunkType => cChunkType;

        #endregion

        public SoldierVariablesChunk()
            : base("Soldier Variables")
        {
            RegisterMicroChunk(new FloatMicroChunk(1, "Turn Rate", 6.28319f));
            RegisterMicroChunk(new FloatMicroChunk(2, "Jump Velocity", 2.0f));
            RegisterMicroChunk(new FloatMicroChunk(3, "Skeleton Height", 0.0f));
            RegisterMicroChunk(new FloatMicroChunk(4, "Skeleton Width", 0.0f));
            RegisterMicroChunk(new BoolMicroChunk(5, "Use Innate Behavior", true));
            RegisterMicroChunk(new FloatMicroChunk(6, "Innate Aggressiveness", 0.5f));
            RegisterMicroChunk(new FloatMicroChunk(7, "Innate Take Cover Probability", 0.5f));
            // Registered before id 10, and 17 comes before 16 further down, so registration order
            // does not follow id order.
            RegisterMicroChunk(new BoolMicroChunk(13, "Innate Is Stationary", false));
            RegisterMicroChunk(new StringMicroChunk(10, "First Person Hands", ""));
            RegisterMicroChunk(new DefinitionIdMicroChunk(15, "Human Animation Override", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(17, "Human Loiter Collection", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(16, "Death Sound", 0));
            RegisterMicroChunk(new BoolMicroChunk(18, "Can Steal Vehicles", false));
            RegisterMicroChunk(new BoolMicroChunk(19, "Can Drive Vehicles", true));
            RegisterMicroChunk(new BoolMicroChunk(20, "Is Spy", false));
            RegisterMicroChunk(new BoolMicroChunk(21, "Is Unsquishable", false));
            RegisterMicroChunk(new BoolMicroChunk(22, "Can Refill", true));
            RegisterMicroChunk(new StringMicroChunk(23, "Profile", ""));
            RegisterMicroChunk(new TranslationIdMicroChunk(24, "Hint", 0));
            RegisterMicroChunk(new TranslationIdMicroChunk(25, "Hint Title", 0));
        }
    }
}
