/*
 * Describes one file by name and checksum; its entry Name is the filename.
 */
namespace IxriNo.Common.Applications
{
	public class ManifestFile
		: IManifestEntry
	{
		public string Name => Filename;

		public string Filename
		{
			get;
			protected set;
		}

		public string Checksum
		{
			get;
			protected set;
		}

		/// <summary>
		/// Neither value is checked, so a null filename gives a null Name.
		/// </summary>
		public ManifestFile(string filename, string checksum)
		{
			this.Filename = filename;
			this.Checksum = checksum;
		}
	}
}
