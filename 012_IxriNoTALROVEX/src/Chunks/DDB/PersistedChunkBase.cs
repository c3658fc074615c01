/*
 * Container base for persisted definitions that exposes its pointer remap child and its persist
 * child by type.
 */
using System.Linq;

using IxriNo.TALROVEX.Chunks.DDB;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public abstract class PersistedChunkBase<F, CF> : ContainerChunk<F, CF> where F : ChunkFactoryBase<F>, new() where CF : DefinitionFactoryBase<CF>, new()
    {
        internal PointerRemapChunk<CF> Pointer
        {
            get
            {
                // Rescans the children on each access and takes the first match, giving null when
                // no such child was read.
                return Children.OfType<PointerRemapChunk<CF>>().FirstOrDefault();
            }
        }

        internal PersistChunk<CF> PersistedData
        {
            get
            {
                return Children.OfType<PersistChunk<CF>>().FirstOrDefault();
            }
        }
        
        public PersistedChunkBase(string name) : base(name)
        {
        }
    }
}
