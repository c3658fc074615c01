using System;
using System.IO;
using IxriNo.Utilities.Abstractions;


namespace IxriNo.Utilities.Configuration
{
	/// <summary>
	/// Settings file class that stores and loads settings in a JSON format.
	/// </summary>
	public abstract class JsonSettingsFile : SettingsApiBase
	{
		private readonly IFileIo mFileIo;


		/// <summary>
		/// Initialises an instance of the <see cref="JsonSettingsFile"/> class.
		/// </summary>
		/// <param name="fileIo">
		/// File Input/Output service provider.
		/// </param>
		protected JsonSettingsFile(IFileIo fileIo)
		{
			// A null provider fails here at construction, not later on the first load or save.
			mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
		}



		/// <summary>
		/// Attempts to load settings from a JSON formatted file.
		/// </summary>
		/// <param name="filePath">
		/// Path of the settings file.
		/// </param>
		/// <param name="merge">
		/// Determines whether to merge settings from the file with the current settings or replace the current settings entirely.
		/// </param>
		/// <returns>
		/// Returns a value indicating whether the settings were successfully loaded.
		/// </returns>
		protected bool TryLoadFromFile(string filePath, bool merge = false)
		{
			// A missing file returns false without throwing, so callers can fall back to their
			// defaults.
			if (mFileIo.Exists(filePath))
			{
				try
				{
					using (Stream settingsStream = mFileIo.OpenRead(filePath))
					{
						// With merge false the existing settings are cleared first. If parsing
						// fails partway, the values read so far stay in place even though false is
						// returned.
						DeserialiseFromJson(settingsStream, merge);
					}

					return true;
				}
				catch
				{
					// Failed to read the settings, so will return false to let caller know nothing got loaded.
				}
			}

			return false;
		}

		/// <summary>
		/// Attempts to save the current settings to the specified file.
		/// </summary>
		/// <param name="filePath">
		/// File path to save the current settings to.
		/// </param>
		/// <returns>
		/// Returns a value indicating whether or not the save operation was successful.
		/// </returns>
		protected bool TrySaveToFile(string filePath)
		{
			// Use a temporary file then move it to the final destination once fully written to minimise risk of data loss. This minimises the risk that
			// corrupt settings will be left behind.
			using (TemporaryFile tempFile = new TemporaryFile())
			{
				// FileMode.Create truncates any leftover content, so the temporary file holds only
				// this serialisation.
				using (Stream tempStream = mFileIo.OpenWrite(tempFile.Filename, FileMode.Create))
				{
					SerialiseAsJson(tempStream);
				}

				// Make a final check before overwriting the original. If this check fails, the temporary file is discarded, so the original settings file
				// is completely unaffected by it.
				try
				{
					bool isValid;

					using (Stream tempStream = mFileIo.OpenRead(tempFile.Filename))
					{
						// The temporary file is read back and parsed in a separate step, so a
						// truncated or malformed write never replaces the existing file.
						isValid = ValidateJson(tempStream);
					}

					if (isValid)
					{
						// Ensure settings folder exists, then move the temporary file to it's final destination.
						string? settingsFolder = Path.GetDirectoryName(filePath);

						// A bare file name has no directory part, so such paths are rejected
						// rather than saved to the working directory.
						if (string.IsNullOrWhiteSpace(settingsFolder))
						{
							throw new InvalidOperationException("Could not extract destination directory from file path '" + filePath + "'");
						}

						Directory.CreateDirectory(settingsFolder);
						// The destination is only touched after validation has passed, and the
						// true argument allows an existing settings file to be overwritten.
						tempFile.MakePermanent(filePath, true);

						return true;
					}
				}
				catch
				{
					// Failed to validate or write the settings, so will return false to let caller know operation failed.
				}
			}

			// This is reached when validation fails or when any step after the write throws. The
			// original file is left as it was.
			return false;
		}
	}
}
