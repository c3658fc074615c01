/*
 * Describes a soldier definition record: its persist chunk holds a smart game-object definition
 * under 0x363D5EE8 and a soldier variables block under 0x363D5EE9. The factory registers both. The
 * record passes the smart-object key to its base, so the definition id and name are read from that
 * child. The traversal properties descend the innate chain down to the base object.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class SoldierDefinitionChunk : PersistedDefinitionWithVariablesChunkBase<SoldierDefinitionFactory, SoldierVariablesChunk>
    {
        #region Chunk Metadata

        public const uint cChunkType = 0x0004010F;
        /// <summary>
        /// Works out as 0x363D5EE9 - 1 = 0x363D5EE8, so moving the variables type moves this key
        /// with it.
        /// </summary>
        public const uint cSmartGameObjectChunkType = SoldierVariablesChunk.cChunkType - 1;
        public override uint ChunkType => cChunkType;

        #endregion

        #region Traversal

        /// <summary>
        /// Returns null when absent, and each chained property below then throws
        /// NullReferenceException.
        /// </summary>
        public SmartGameObjectDefinitionChunk SmartGameObjectDefinition => PersistedData.Children.OfType<SmartGameObjectDefinitionChunk>().FirstOrDefault();

        public ArmedGameObjectDefinitionChunk ArmedGameObjectDefinition => SmartGameObjectDefinition.ArmedGameObjectDefinition;

        public PhysicalGameObjectDefinitionChunk PhysicalGameObjectDefinition => ArmedGameObjectDefinition.PhysicalGameObjectDefinition;

        public DamagableGameObjectDefinitionChunk DamagableGameObjectDefinition => PhysicalGameObjectDefinition.DamagableGameObjectDefinition;

        public ScriptableGameObjectDefinitionChunk ScriptableGameObjectDefinition => DamagableGameObjectDefinition.ScriptableGameObjectDefinition;

        public BaseGameObjectDefinitionChunk BaseGameObjectDefinition => ScriptableGameObjectDefinition.BaseGameObjectDefinition;

        #endregion
        
        public SoldierDefinitionChunk()
            : base("Soldier Definition", cSmartGameObjectChunkType)
        {
        }
    }



    public class SoldierDefinitionFactory : PersistedChunkFactoryBase<SoldierDefinitionFactory>
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        public SoldierDefinitionFactory()
            : base(cRegistrations)
        {
        }

        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    SoldierDefinitionChunk.cSmartGameObjectChunkType,
                    new DelegateChunkFactoryRegistrant(() => new SmartGameObjectDefinitionChunk(SoldierDefinitionChunk.cSmartGameObjectChunkType))
                },
                {
                    SoldierVariablesChunk.cChunkType,
                    new ChunkFactoryRegistrant<SoldierVariablesChunk>()
                }
            };

        #endregion
    }
}
