/*
 * Wraps an ObjModelDataStore as an OBJ-format model; data starts unset, so Load or Import must run
 * before Save or Append. Append copies the input into a new store, then appends that copy with the
 * offset.
 */
using System.IO;
using IxriNo.Model3D.Types;

namespace IxriNo.Model3D.ObjModel {
	internal class ObjModel : I3DModel {
		ObjModelDataStore data;

		public string FileExtension => "obj";

		public I3DModelDataStore ModelData => data;

		public void Load(Stream source) {
			data = ObjFile.Load( source );
		}

		public void Save(Stream destination) {
			ObjFile.Save( destination, data );
		}

		public void Import(I3DModelDataStore data) {
			this.data = new ObjModelDataStore( data );
		}

		public void Append(I3DModelDataStore data, Vector3 offset = null) {
			var objData = new ObjModelDataStore( data );
			this.data.AppendModel( objData, offset );
		}
	}
}
