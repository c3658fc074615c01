/*
 * Gives each definition its ID, name and outgoing references by delegating to one child: the
 * IDefinitionChunk whose chunk type equals the type passed to the constructor. For an ammo
 * definition, that child is a DefinitionContainerChunk of type 1206091430. Its own DefinitionId
 * comes in turn from its DefinitionIdChunk child of type 256, so the ID is found two lookups down.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public abstract class DefinitionChunkBase : ContainerChunkBase, IDefinitionChunk
    {
        readonly uint mParentDefinitionContainerChunkType;

        /// <summary>
        /// The search runs again on every access. With no matching child the result is null, so
        /// DefinitionId falls back to 0 and DefinitionName to null.
        /// </summary>
        internal IDefinitionChunk ParentDefinitionChunk => Children.OfType<IDefinitionChunk>().FirstOrDefault(c => c.ChunkType == mParentDefinitionContainerChunkType);

        public uint DefinitionId => ParentDefinitionChunk?.DefinitionId ?? 0U;

        public string DefinitionName => ParentDefinitionChunk?.DefinitionName;

        public IEnumerable<DefinitionIdMicroChunk> DefinitionReferences => EnumerateDefinitionReferences();

        public IEnumerable<TranslationIdMicroChunk> TranslationReferences => EnumerateTranslationReferences();

        protected DefinitionChunkBase(string name, uint parentDefinitionContainerChunkType) : base(name)
        {
            mParentDefinitionContainerChunkType = parentDefinitionContainerChunkType;
        }

        /// <summary>
        /// Iterator: nothing is read until enumeration. Each pass yields the ID child's references
        /// first, then those held in every MicroDataChunk child, such as the variables chunk.
        /// </summary>
        protected virtual IEnumerable<DefinitionIdMicroChunk> EnumerateDefinitionReferences()
        {
            IDefinitionChunk idContainer = ParentDefinitionChunk;
            if (idContainer != null)
            {
                foreach (DefinitionIdMicroChunk definitionIdMicroChunk in idContainer.DefinitionReferences)
                {
                    yield return definitionIdMicroChunk;
                }
            }

            foreach (DefinitionIdMicroChunk definitionIdMicroChunk in Children.OfType<MicroDataChunk>().SelectMany(mc => mc.MicroChunks.OfType<DefinitionIdMicroChunk>()))
            {
                yield return definitionIdMicroChunk;
            }
        }

        /// <summary>
        /// Follows the same order as EnumerateDefinitionReferences, but for translation ID micro
        /// chunks.
        /// </summary>
        protected virtual IEnumerable<TranslationIdMicroChunk> EnumerateTranslationReferences()
        {
            IDefinitionChunk idContainer = ParentDefinitionChunk;
            if (idContainer != null)
            {
                foreach (TranslationIdMicroChunk translationIdMicroChunk in idContainer.TranslationReferences)
                {
                    yield return translationIdMicroChunk;
                }
            }

            foreach (TranslationIdMicroChunk translationIdMicroChunk in Children.OfType<MicroDataChunk>().SelectMany(mc => mc.MicroChunks.OfType<TranslationIdMicroChunk>()))
            {
                yield return translationIdMicroChunk;
            }
        }
    }
}
