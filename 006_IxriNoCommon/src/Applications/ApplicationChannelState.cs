/*
 * Lifecycle states of an application channel, including in-progress install operations.
 */
namespace IxriNo.Common.Applications
{
    public enum ApplicationChannelState
    {
        None,
        NotInstalled,
        Installing,
        Installed,
        Updating,
        Repairing,
        Uninstalling
    }
}
