using System;

namespace IxriNo.Common.Applications
{
    /// <summary>
    ///     Event arguments raised when the applications list has been updated.
    /// </summary>
    public class ApplicationsUpdatedEventArgs : EventArgs
    {
    }
}
