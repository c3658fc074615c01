namespace IxriNo.ApplicationServicing.Generic
{
    /// <summary>
    /// Static class providing strings for generic package types
    /// </summary>
    public static class GenericPackageTypes
    {
        /// <summary>
        /// The package type defining a loose file package
        /// </summary>
        public static string LooseFile { get; } = "LooseFile";

        /// <summary>
        /// The package type defining a compressed file package
        /// </summary>
        public static string CompressedFile { get; } = "CompressedFile";
    }
}
