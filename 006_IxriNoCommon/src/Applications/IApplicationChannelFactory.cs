namespace IxriNo.Common.Applications
{
    /// <summary>
    ///     Defines methods for the creation of <see cref="IApplicationChannel" /> objects.
    /// </summary>
    public interface IApplicationChannelFactory
    {
        /// <summary>
        ///     Create an <see cref="IApplicationChannel" /> instance for the provided parameters.
        /// </summary>
        /// <param name="application">The application to associate the channel to.</param>
        /// <param name="id">The ID of the channel.</param>
        /// <param name="name">The name of the channel.</param>
        /// <returns>An <see cref="IApplicationChannel" /> object, or null if the factory does not support the given application type.</returns>
        IApplicationChannel Create(Application application,
                                   string id,
                                   string name);
    }
}
