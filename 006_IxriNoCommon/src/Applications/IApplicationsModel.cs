using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxriNo.Common.Applications
{
    public interface IApplicationsModel
    {
        /// <summary>
        /// Raised from the timer or background thread that ran the refresh, not from the UI thread.
        /// </summary>
        event EventHandler<ApplicationsUpdatedEventArgs> ApplicationsUpdated;

        /// <summary>
        ///     Get the fully populated list of available <see cref="Application" /> objects.
        /// </summary>
        IReadOnlyList<Application> Applications { get; }

        /// <summary>
        ///     Get the type of applications to request from the backend services.
        /// </summary>
        string TypeFilter { get; }

        /// <summary>
        ///     Initialise the model.  Will attempt to download the applications list and setup the refreshing timer which will
        ///     keep the
        ///     local copy of the <see cref="Applications" /> list updated.
        /// </summary>
        /// <returns>A <see cref="Task" /> object.</returns>
        Task InitialiseAsync();
    }
}
