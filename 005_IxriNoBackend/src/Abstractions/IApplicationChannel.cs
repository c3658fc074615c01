namespace IxriNo.Backend.Abstractions
{
    /// <summary>
    /// Contains the information about a channel for a particular application, including metadata from the application.
    /// </summary>
    public interface IApplicationChannel : IApplication, IChannel
    {
        /// <summary>
        /// Redeclared to settle the ambiguity between IApplication.Metadata and IChannel.Metadata;
        /// it holds the merged result.
        /// </summary>
        new System.Collections.Generic.IReadOnlyDictionary<string, string> Metadata { get; }
    }
}
