/*
 * Builds the nested chain of innate game-object definition chunks, from smart to armed, physical,
 * damagable, scriptable and base, ending in a definition container. Each definition class stores
 * the type id it was created under and hands its base the one type id its child level uses. Its
 * singleton factory maps that id to a constructor for the next class down and passes the same id
 * in. The physical and damagable levels also register a variables block of typed fields. Traversal
 * properties walk the chain by taking the first child of the expected class at each step.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    /// <summary>
    /// Sits below the smart level and holds one physical definition child; the type id it writes
    /// back is whatever its creator passes in.
    /// </summary>
    public sealed class ArmedGameObjectDefinitionChunk : DefinitionChunkBase
    {
        #region Child Types

        /// <summary>
        /// Shared by the base constructor call and this class's factory registration, so changing
        /// it moves both together.
        /// </summary>
        public const uint cPhysicalGameObjectChunkType = 0x18EA33A5;
        public const uint cVariablesChunkType = 0x18EA33A6;

        #endregion

        #region Traversal

        /// <summary>
        /// Set from the constructor rather than fixed, so the same class can sit under whatever
        /// type id its parent's factory registered.
        /// </summary>
        public override uint ChunkType { get; }

        /// <summary>
        /// FirstOrDefault yields null when no physical child has been read.
        /// </summary>
        public PhysicalGameObjectDefinitionChunk PhysicalGameObjectDefinition => Children.OfType<PhysicalGameObjectDefinitionChunk>().FirstOrDefault();

        /// <summary>
        /// Each chained property dereferences the previous link, so a missing link anywhere below
        /// throws NullReferenceException instead of returning null.
        /// </summary>
        public DamagableGameObjectDefinitionChunk DamagableGameObjectDefinition => PhysicalGameObjectDefinition.DamagableGameObjectDefinition;

        public ScriptableGameObjectDefinitionChunk ScriptableGameObjectDefinition => DamagableGameObjectDefinition.ScriptableGameObjectDefinition;

        public BaseGameObjectDefinitionChunk BaseGameObjectDefinition => ScriptableGameObjectDefinition.BaseGameObjectDefinition;

        #endregion
        
        #region Construction

        public ArmedGameObjectDefinitionChunk(uint chunkType)
            : base("Armed Game Object", cPhysicalGameObjectChunkType)
        {
            ChunkType = chunkType;
        }

        #endregion

        #region IDefinitionChunk Implementation

        /// <summary>
        /// Returns the shared singleton, so every armed chunk resolves its children through one
        /// registration table.
        /// </summary>
        protected override IChunkFactory GetChunkFactory() => ArmedGameObjectDefinitionChunkFactory.Instance;

        #endregion
    }



    /// <summary>
    /// The private constructor and static Instance make this the only instance; chunks reach it
    /// through GetChunkFactory.
    /// </summary>
    public sealed class ArmedGameObjectDefinitionChunkFactory : ChunkFactoryBase
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        private ArmedGameObjectDefinitionChunkFactory()
            : base(cRegistrations) { }

        /// <summary>
        /// Static initialisers run in textual order, so this table must stay above Instance;
        /// otherwise the Instance constructor would receive null.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    ArmedGameObjectDefinitionChunk.cPhysicalGameObjectChunkType,
                    new DelegateChunkFactoryRegistrant(() => new PhysicalGameObjectDefinitionChunk(ArmedGameObjectDefinitionChunk.cPhysicalGameObjectChunkType))
                }
            };

        #endregion

        #region Singleton

        public static ArmedGameObjectDefinitionChunkFactory Instance { get; } = new ArmedGameObjectDefinitionChunkFactory();

        #endregion
    }



    /// <summary>
    /// Bottom of the chain; its factory recognises a definition container under 0x4247A353 and a
    /// definition id chunk.
    /// </summary>
    public sealed class BaseGameObjectDefinitionChunk : DefinitionChunkBase
    {
        #region Child Types

        public const uint cDefinitionContainerChunkType = 0x4247A353;

        #endregion

        #region Traversal

        public override uint ChunkType { get; }

        #endregion
        
        #region Construction

        public BaseGameObjectDefinitionChunk(uint chunkType)
            : base("Base Game Object", cDefinitionContainerChunkType)
        {
            ChunkType = chunkType;
        }

        #endregion

        #region IDefinitionChunk Implementation

        protected override IChunkFactory GetChunkFactory() => BaseGameObjectDefinitionChunkFactory.Instance;

        #endregion
    }



    public sealed class BaseGameObjectDefinitionChunkFactory : ChunkFactoryBase
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        private BaseGameObjectDefinitionChunkFactory()
            : base(cRegistrations) { }

        /// <summary>
        /// Like the other singleton factories, this table must stay above Instance for
        /// static-initialisation order.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    BaseGameObjectDefinitionChunk.cDefinitionContainerChunkType,
                    new DelegateChunkFactoryRegistrant(() => new DefinitionContainerChunk(BaseGameObjectDefinitionChunk.cDefinitionContainerChunkType))
                },
                {
                    DefinitionIdChunk.cChunkType,
                    new ChunkFactoryRegistrant<DefinitionIdChunk>()
                }
            };

        #endregion

        #region Singleton

        public static BaseGameObjectDefinitionChunkFactory Instance { get; } = new BaseGameObjectDefinitionChunkFactory();

        #endregion
    }



    /// <summary>
    /// Holds a scriptable definition child and a variables block whose type id equals
    /// cDefenceObjectChunkType.
    /// </summary>
    public sealed class DamagableGameObjectDefinitionChunk : DefinitionChunkBase
    {
        #region Child Types

        public const uint cScriptableGameObjectChunkType = 0x0C56BD85;
        /// <summary>
        /// Also serves as the variables chunk's own cChunkType, so the factory key and the type
        /// that chunk reports are the same value.
        /// </summary>
        public const uint cDefenceObjectChunkType = 0x0C56BD86;

        #endregion

        #region Traversal

        public override uint ChunkType { get; }

        /// <summary>
        /// Returns null when no variables block was read; unlike the chained property below, it
        /// does not throw.
        /// </summary>
        public DamagableGameObjectVariablesChunk Variables => Children.OfType<DamagableGameObjectVariablesChunk>().FirstOrDefault();

        public ScriptableGameObjectDefinitionChunk ScriptableGameObjectDefinition => Children.OfType<ScriptableGameObjectDefinitionChunk>().FirstOrDefault();

        /// <summary>
        /// Throws NullReferenceException when no scriptable child exists.
        /// </summary>
        public BaseGameObjectDefinitionChunk BaseGameObjectDefinition => ScriptableGameObjectDefinition.BaseGameObjectDefinition;
        
        #endregion
        
        #region Construction

        public DamagableGameObjectDefinitionChunk(uint chunkType)
            : base("Damagable Game Object", cScriptableGameObjectChunkType)
        {
            ChunkType = chunkType;
        }

        #endregion

        #region IDefinitionChunk Implementation

        protected override IChunkFactory GetChunkFactory() => DamagableGameObjectDefinitionChunkFactory.Instance;

        #endregion
    }



    public sealed class DamagableGameObjectDefinitionChunkFactory : ChunkFactoryBase
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        private DamagableGameObjectDefinitionChunkFactory()
            : base(cRegistrations) { }

        /// <summary>
        /// Has two entries: the scriptable level, built with its id, and the variables block, built
        /// through its parameterless constructor.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    DamagableGameObjectDefinitionChunk.cScriptableGameObjectChunkType,
                    new DelegateChunkFactoryRegistrant(() => new ScriptableGameObjectDefinitionChunk(DamagableGameObjectDefinitionChunk.cScriptableGameObjectChunkType))
                },
                {
                    DamagableGameObjectDefinitionChunk.cDefenceObjectChunkType,
                    new ChunkFactoryRegistrant<DamagableGameObjectVariablesChunk>()
                }
            };

        #endregion

        #region Singleton

        public static DamagableGameObjectDefinitionChunkFactory Instance { get; } = new DamagableGameObjectDefinitionChunkFactory();

        #endregion
    }



    /// <summary>
    /// Holds the typed fields of the damagable level; two of them are TranslationIdMicroChunk, so
    /// they are typed as translation references rather than plain ints.
    /// </summary>
    public class DamagableGameObjectVariablesChunk : MicroDataChunk
    {
        #region Chunk Metadata

        public const uint cChunkType = DamagableGameObjectDefinitionChunk.cDefenceObjectChunkType;
        
        public override uint ChunkType => cChunkType;

        #endregion

        public DamagableGameObjectVariablesChunk()
            : base("Damagable Game Object Variables")
        {
            RegisterMicroChunk(new TranslationIdMicroChunk(1, "Translated Name", 0));
            RegisterMicroChunk(new StringMicroChunk(2, "Info Icon Texture", ""));
            RegisterMicroChunk(new IntMicroChunk(3, "Encyclopedia Type", 0));
            RegisterMicroChunk(new TranslationIdMicroChunk(4, "Encyclopedia Entry", 0));
            RegisterMicroChunk(new BoolMicroChunk(5, "Not Targetable", false));
            // Starts at -2, unlike the zero starting values of the other int fields in this block.
            RegisterMicroChunk(new IntMicroChunk(6, "Default Player Type", -2));
            RegisterMicroChunk(new BoolMicroChunk(7, "Not Enemy Targetable", false));
        }
    }
    

    
    /// <summary>
    /// Holds a damagable definition child and a variables block registered under 0x363D5EE9.
    /// </summary>
    public sealed class PhysicalGameObjectDefinitionChunk : DefinitionChunkBase
    {
        #region Child Types

        /// <summary>
        /// Key the physical factory uses to build the damagable level, and the constant this class
        /// hands to its base.
        /// </summary>
        public const uint cDamageableGameObjectChunkType = 0x363D5EED;

        #endregion

        #region Traversal

        public override uint ChunkType { get; }

        /// <summary>
        /// Returns null when absent, whereas the chained properties below throw when their first
        /// link is missing.
        /// </summary>
        public PhysicalGameObjectVariablesChunk Variables => Children.OfType<PhysicalGameObjectVariablesChunk>().FirstOrDefault();

        public DamagableGameObjectDefinitionChunk DamagableGameObjectDefinition => Children.OfType<DamagableGameObjectDefinitionChunk>().FirstOrDefault();

        public ScriptableGameObjectDefinitionChunk ScriptableGameObjectDefinition => DamagableGameObjectDefinition.ScriptableGameObjectDefinition;

        public BaseGameObjectDefinitionChunk BaseGameObjectDefinition => ScriptableGameObjectDefinition.BaseGameObjectDefinition;
        
        #endregion
        
        #region Construction

        public PhysicalGameObjectDefinitionChunk(uint chunkType)
            : base("Physical Game Object", cDamageableGameObjectChunkType)
        {
            ChunkType = chunkType;
        }

        #endregion

        #region IDefinitionChunk Implementation

        protected override IChunkFactory GetChunkFactory() => PhysicalGameObjectDefinitionChunkFactory.Instance;

        #endregion
    }



    public sealed class PhysicalGameObjectDefinitionChunkFactory : ChunkFactoryBase
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        private PhysicalGameObjectDefinitionChunkFactory()
            : base(cRegistrations) { }

        /// <summary>
        /// Registers the damagable level through a delegate, because it needs its id, and the
        /// variables block through the generic registrant.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    PhysicalGameObjectDefinitionChunk.cDamageableGameObjectChunkType,
                    new DelegateChunkFactoryRegistrant(() => new DamagableGameObjectDefinitionChunk(PhysicalGameObjectDefinitionChunk.cDamageableGameObjectChunkType))
                },
                {
                    PhysicalGameObjectVariablesChunk.cChunkType,
                    new ChunkFactoryRegistrant<PhysicalGameObjectVariablesChunk>()
                }
            };

        #endregion

        #region Singleton

        public static PhysicalGameObjectDefinitionChunkFactory Instance { get; } = new PhysicalGameObjectDefinitionChunkFactory();

        #endregion
    }



    /// <summary>
    /// Uses the same cChunkType value, 0x363D5EE9, as SoldierVariablesChunk; the two never collide
    /// because each is registered in a different factory table.
    /// </summary>
    public class PhysicalGameObjectVariablesChunk : MicroDataChunk
    {
        #region Chunk Metadata

        public const uint cChunkType = 0x363D5EE9;
        
        public override uint ChunkType => cChunkType;

        #endregion

        public PhysicalGameObjectVariablesChunk()
            : base("Physical Game Object Variables")
        {
            // Field ids are sparse: 1, 2, 4, 17, 18, 20, then 22 to 29. PhysDefID and Killed
            // Explosion are typed as definition ids rather than ints.
            RegisterMicroChunk(new IntMicroChunk(1, "Type", 0));
            RegisterMicroChunk(new FloatMicroChunk(2, "BullseyeOffsetZ", 0.0f));
            RegisterMicroChunk(new IntMicroChunk(4, "Radar Blip Type", 0));
            RegisterMicroChunk(new StringMicroChunk(17, "Animation", ""));
            RegisterMicroChunk(new DefinitionIdMicroChunk(18, "PhysDefID", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(20, "Killed Explosion", 0));
            RegisterMicroChunk(new BoolMicroChunk(22, "Default Hibernation Enable", true));
            RegisterMicroChunk(new BoolMicroChunk(23, "Allow Innate Conversations", false));
            RegisterMicroChunk(new IntMicroChunk(24, "Orator Type", 999));
            RegisterMicroChunk(new BoolMicroChunk(25, "Use Creation Effect", false));
            // The only byte-sized field in this block.
            RegisterMicroChunk(new ByteMicroChunk(26, "Team Visibility", 0));
            RegisterMicroChunk(new BoolMicroChunk(27, "Ignore For Tracking", false));
            RegisterMicroChunk(new BoolMicroChunk(28, "Default Player Visible", true));
            RegisterMicroChunk(new BoolMicroChunk(29, "Ignore Collision Multiplier", false));
        }
    }
    


    /// <summary>
    /// Holds the base definition child; its factory has a single entry.
    /// </summary>
    public sealed class ScriptableGameObjectDefinitionChunk : DefinitionChunkBase
    {
        #region Child Types

        public const uint cBaseGameObjectChunkType = 0x255F46E0;
        public const uint cVariablesChunkType = cBaseGameObjectChunkType + 0x1;

        #endregion

        #region Traversal

        public override uint ChunkType { get; }

        /// <summary>
        /// Returns null when no base definition child has been read.
        /// </summary>
        public BaseGameObjectDefinitionChunk BaseGameObjectDefinition => Children.OfType<BaseGameObjectDefinitionChunk>().FirstOrDefault();
        
        #endregion
        
        #region Construction

        public ScriptableGameObjectDefinitionChunk(uint chunkType)
            : base("Scriptable Game Object", cBaseGameObjectChunkType)
        {
            ChunkType = chunkType;
        }

        #endregion
        
        #region IDefinitionChunk Implementation

        protected override IChunkFactory GetChunkFactory() => ScriptableGameObjectDefinitionChunkFactory.Instance;

        #endregion
    }



    public sealed class ScriptableGameObjectDefinitionChunkFactory : ChunkFactoryBase
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        private ScriptableGameObjectDefinitionChunkFactory()
            : base(cRegistrations) { }

        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    ScriptableGameObjectDefinitionChunk.cBaseGameObjectChunkType,
                    new DelegateChunkFactoryRegistrant(() => new BaseGameObjectDefinitionChunk(ScriptableGameObjectDefinitionChunk.cBaseGameObjectChunkType))
                }
            };

        #endregion

        #region Singleton

        public static ScriptableGameObjectDefinitionChunkFactory Instance { get; } = new ScriptableGameObjectDefinitionChunkFactory();

        #endregion
    }



    /// <summary>
    /// Top of the innate chain; a soldier definition's persisted data holds one of these under
    /// 0x363D5EE8.
    /// </summary>
    public sealed class SmartGameObjectDefinitionChunk : DefinitionChunkBase
    {
        #region Child Types

        /// <summary>
        /// Key its factory maps to the armed level, and the constant passed to the base
        /// constructor.
        /// </summary>
        public const uint cArmedGameObjectChunkType = 0x363D5EEA;
        public const uint cVariablesChunkType = PhysicalGameObjectVariablesChunk.cChunkType;

        #endregion

        #region Traversal

        public override uint ChunkType { get; }

        public ArmedGameObjectDefinitionChunk ArmedGameObjectDefinition => Children.OfType<ArmedGameObjectDefinitionChunk>().FirstOrDefault();

        /// <summary>
        /// Each property from here down to BaseGameObjectDefinition throws NullReferenceException
        /// when any intermediate level is absent.
        /// </summary>
        public PhysicalGameObjectDefinitionChunk PhysicalGameObjectDefinition => ArmedGameObjectDefinition.PhysicalGameObjectDefinition;

        public DamagableGameObjectDefinitionChunk DamagableGameObjectDefinition => PhysicalGameObjectDefinition.DamagableGameObjectDefinition;

        public ScriptableGameObjectDefinitionChunk ScriptableGameObjectDefinition => DamagableGameObjectDefinition.ScriptableGameObjectDefinition;

        public BaseGameObjectDefinitionChunk BaseGameObjectDefinition => ScriptableGameObjectDefinition.BaseGameObjectDefinition;

        #endregion
        
        #region Construction

        public SmartGameObjectDefinitionChunk(uint chunkType)
            : base("Smart Game Object", cArmedGameObjectChunkType)
        {
            ChunkType = chunkType;
        }

        #endregion

        #region IDefinitionChunk Implementation

        protected override IChunkFactory GetChunkFactory() => SmartGameObjectDefinitionChunkFactory.Instance;

        #endregion
    }



    public sealed class SmartGameObjectDefinitionChunkFactory : ChunkFactoryBase
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        private SmartGameObjectDefinitionChunkFactory()
            : base(cRegistrations) { }

        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    SmartGameObjectDefinitionChunk.cArmedGameObjectChunkType,
                    new DelegateChunkFactoryRegistrant(() => new ArmedGameObjectDefinitionChunk(SmartGameObjectDefinitionChunk.cArmedGameObjectChunkType))
                }
            };

        #endregion

        #region Singleton

        public static SmartGameObjectDefinitionChunkFactory Instance { get; } = new SmartGameObjectDefinitionChunkFactory();

        #endregion
    }
}
