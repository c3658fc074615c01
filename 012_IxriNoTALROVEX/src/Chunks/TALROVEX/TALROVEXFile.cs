using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
    /// <summary>
    /// A model file whose top-level chunks are built by the model chunk factory.
    /// </summary>
    public class TALROVEXFile : ChunkedFile<TALROVEXChunkFactory>
    {
        public IEnumerable<MeshChunk> Meshes => Children.OfType<MeshChunk>();

        /// <summary>
        /// Trims the name and keeps at most 15 characters before adding the extension, e.g. "
        /// VeryLongModelName  " becomes "VeryLongModelNa.talrovex".
        /// </summary>
        public static TALROVEXFile Create(string name = "unnamed")
        {
            return new TALROVEXFile(name.Trim().Substring(0, System.Math.Min(15, name.Trim().Length)) + ".talrovex");
        }

        protected TALROVEXFile(string name) : base(name)
        {
        }

        /// <summary>
        /// The mesh is created with this file as its owner and then added as a child, so it appears
        /// in Meshes right away.
        /// </summary>
        public MeshChunk AddMesh(string name)
        {
            MeshChunk mesh = new MeshChunk(name, this);
            AddChild(mesh);
            return mesh;
        }
    }
}
