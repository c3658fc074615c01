/*
 * Provides the shared layout of persisted definition records. Each record is a container whose
 * children include a pointer-remap chunk holding one 32-bit value and a persist chunk that wraps
 * the definition data. Every concrete factory derives from PersistedChunkFactoryBase, which adds
 * those two entries to its own table. Each factory names itself as the type argument, so the
 * persist chunk reads its children with that same factory. PersistedDefinitionChunkBase then finds
 * the parent definition inside the persist chunk by type id and draws the id, name and reference
 * lists from it.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    #region Persist Chunk

    /// <summary>
    /// Uses the same factory type as its enclosing record, so its children are resolved against the
    /// concrete factory's full table.
    /// </summary>
    public class PersistChunk<TSubChunkFactory> : ContainerChunk<TSubChunkFactory>
        where TSubChunkFactory : PersistedChunkFactoryBase<TSubChunkFactory>, new()
    {
        #region Chunk Metadata

        public const uint cChunkType = 0x00100101;

        public override uint ChunkType => cChunkType;

        #endregion

        public PersistChunk()
            : base("Persist Chunk")
        {
        }
    }

    #endregion



    #region Persisted Chunk chunks

    public abstract class PersistedChunkBase<TSubChunkFactory> : ContainerChunk<TSubChunkFactory>
        where TSubChunkFactory : PersistedChunkFactoryBase<TSubChunkFactory>, new()
    {
        #region Traversal

        /// <summary>
        /// Both traversal properties return null when the matching child was not read.
        /// </summary>
        internal PointerRemapChunk Pointer => Children.OfType<PointerRemapChunk>().FirstOrDefault();

        public PersistChunk<TSubChunkFactory> PersistedData => Children.OfType<PersistChunk<TSubChunkFactory>>().FirstOrDefault();

        #endregion

        public PersistedChunkBase(string name)
            : base(name)
        {
        }
    }

    #endregion



    #region Persisted Chunk factory base

    /// <summary>
    /// TPersistedChunkFactory is the concrete factory itself; that ties the PersistChunk registered
    /// below to that factory's table.
    /// </summary>
    public class PersistedChunkFactoryBase<TPersistedChunkFactory> : ChunkFactoryBase
        where TPersistedChunkFactory : PersistedChunkFactoryBase<TPersistedChunkFactory>, new()
    {
        protected PersistedChunkFactoryBase(IReadOnlyDictionary<uint, IChunkFactoryRegistrant> derivedRegistrations)
            : base(AppendBaseClassRegistrations(derivedRegistrations))
        {
        }

        /// <summary>
        /// Builds a new dictionary on each call: the two base entries first, then every derived
        /// entry written over them by key. A derived registration under 0x00100100 or 0x00100101
        /// would therefore replace the base one. An empty input, as from the spawner factory,
        /// leaves exactly the two base entries.
        /// </summary>
        private static IReadOnlyDictionary<uint, IChunkFactoryRegistrant> AppendBaseClassRegistrations(IReadOnlyDictionary<uint, IChunkFactoryRegistrant> derivedRegistrations)
        {
            Dictionary<uint, IChunkFactoryRegistrant> registrations = new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {PointerRemapChunk.cChunkType, new ChunkFactoryRegistrant<PointerRemapChunk>()},
                {PersistChunk<TPersistedChunkFactory>.cChunkType, new ChunkFactoryRegistrant<PersistChunk<TPersistedChunkFactory>>()}
            };

            foreach (KeyValuePair<uint, IChunkFactoryRegistrant> keyValuePair in derivedRegistrations)
            {
                registrations[keyValuePair.Key] = keyValuePair.Value;
            }

            return registrations;
        }
    }

    #endregion



    #region Persisted Definition chunk bases

    public abstract class PersistedDefinitionChunkBase<TSubChunkFactory> : PersistedChunkBase<TSubChunkFactory>, IDefinitionChunk
        where TSubChunkFactory : PersistedChunkFactoryBase<TSubChunkFactory>, new()
    {
        #region Traversal

        /// <summary>
        /// Type id of the child inside the persist chunk that carries this record's definition id
        /// and name.
        /// </summary>
        private readonly uint mParentDefinitionContainerChunkType;

        /// <summary>
        /// Throws NullReferenceException when no persist chunk was read, because PersistedData is
        /// then null; returns null when no child matches the type id.
        /// </summary>
        internal IDefinitionChunk ParentDefinitionChunk => PersistedData.Children.OfType<IDefinitionChunk>().FirstOrDefault(c => c.ChunkType == mParentDefinitionContainerChunkType);

        #endregion

        #region IDefinitionChunk Implementation

        /// <summary>
        /// Yields 0 when no parent definition is found; DefinitionName is null in that case.
        /// </summary>
        public uint DefinitionId => ParentDefinitionChunk?.DefinitionId ?? 0;

        public string DefinitionName => ParentDefinitionChunk?.DefinitionName;

        public IEnumerable<DefinitionIdMicroChunk> DefinitionReferences => EnumerateDefinitionReferences();

        public IEnumerable<TranslationIdMicroChunk> TranslationReferences => EnumerateTranslationReferences();
        
        protected PersistedDefinitionChunkBase(string name, uint parentDefinitionContainerChunkType)
            : base(name)
        {
            mParentDefinitionContainerChunkType = parentDefinitionContainerChunkType;
        }

        /// <summary>
        /// This is a lazy iterator: nothing is searched, and no exception surfaces, until the
        /// caller enumerates it. It yields the parent's references first, then the definition-id
        /// fields of each variables block directly under the persist chunk.
        /// </summary>
        protected virtual IEnumerable<DefinitionIdMicroChunk> EnumerateDefinitionReferences()
        {
            IDefinitionChunk parentDefinition = ParentDefinitionChunk;
            if (parentDefinition != null)
            {
                foreach (DefinitionIdMicroChunk r in parentDefinition.DefinitionReferences)
                {
                    yield return r;
                }
            }

            foreach (DefinitionIdMicroChunk r in PersistedData.Children.OfType<MicroDataChunk>().SelectMany(mc => mc.MicroChunks.OfType<DefinitionIdMicroChunk>()))
            {
                yield return r;
            }
        }

        /// <summary>
        /// Uses the same order and laziness as the definition references, for translation ids.
        /// </summary>
        protected virtual IEnumerable<TranslationIdMicroChunk> EnumerateTranslationReferences()
        {
            IDefinitionChunk parentDefinition = ParentDefinitionChunk;
            if (parentDefinition != null)
            {
                foreach (TranslationIdMicroChunk r in parentDefinition.TranslationReferences)
                {
                    yield return r;
                }
            }

            foreach (TranslationIdMicroChunk r in PersistedData.Children.OfType<MicroDataChunk>().SelectMany(mc => mc.MicroChunks.OfType<TranslationIdMicroChunk>()))
            {
                yield return r;
            }
        }

        #endregion
    }



    public abstract class PersistedDefinitionWithVariablesChunkBase<TSubChunkFactory, TVariablesChunk> : PersistedDefinitionChunkBase<TSubChunkFactory>
        where TSubChunkFactory : PersistedChunkFactoryBase<TSubChunkFactory>, new()
        where TVariablesChunk : MicroDataChunk
    {
        #region Traversal

        /// <summary>
        /// Takes the first child of the variables type under the persist chunk; returns null if
        /// none exists, and throws NullReferenceException if there is no persist chunk.
        /// </summary>
        public TVariablesChunk Variables => PersistedData.Children.OfType<TVariablesChunk>().FirstOrDefault();

        #endregion

        public PersistedDefinitionWithVariablesChunkBase(string name, uint idContainerChunkType)
            : base(name, idContainerChunkType)
        {
        }
    }

    #endregion



    #region Pointer codec

    /// <summary>
    /// Fixed-size payload of one unsigned 32-bit value.
    /// </summary>
    internal class PointerRemapChunk : DataChunk
    {
        #region Chunk Metadata

        public const uint cChunkType = 0x00100100;

        public override uint ChunkType => cChunkType;

        #endregion

        public override uint Size => 4U;

        public uint Pointer { get; internal set; }

        public PointerRemapChunk()
            : base("Pointer Remap")
        {
        }
        
        /// <summary>
        /// Reads exactly four bytes, whatever bytes holds.
        /// </summary>
        protected override void ReadData(System.IO.Stream source, uint bytes)
        {
            Pointer = IxriNo.Utilities.StreamIO.ReadUInt32(source);
        }

        protected override void WriteData(System.IO.Stream dest)
        {
            IxriNo.Utilities.StreamIO.WriteUInt32(dest, Pointer);
        }
    }
    
    #endregion
}
