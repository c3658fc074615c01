/*
 * Passes an empty table, so the merged registrations hold just the base pointer-remap and
 * persist-chunk entries.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class SpawnerDefinitionFactory : PersistedChunkFactoryBase<SpawnerDefinitionFactory>
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        public SpawnerDefinitionFactory()
            : base(new Dictionary<uint, IChunkFactoryRegistrant> ())
        {
        }

        #endregion
    }
}
