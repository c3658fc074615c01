/*
 * Contract for a model format: load, save, import or append mesh data, and expose its store.
 */
using System.IO;
using IxriNo.Model3D.Types;

namespace IxriNo.Model3D {
	interface I3DModel {

		I3DModelDataStore ModelData { get; }
		string FileExtension { get; }

		void Load(Stream stream);

		void Save(Stream stream);

		void Import(I3DModelDataStore data);

		void Append(I3DModelDataStore data, Vector3 offset = null);
	}
}
