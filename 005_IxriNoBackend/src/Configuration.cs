/*
 * Holds two fixed service base addresses, a primary and a backup, as shared static URIs.
 */
using System;

namespace IxriNo.Backend {
	public class Configuration {
		public static readonly Uri PrimaryBackend = new Uri( "https://secure.service.example/" );
		public static readonly Uri BackupBackend = new Uri( "https://backup.service.example/" );
	}
}
