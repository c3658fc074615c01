/*
 * Carries a text reason for a failed applications update to event handlers.
 */
using System;

namespace IxriNo.Common.Applications
{
	public class ApplicationsUpdateFailedEventArgs
		: EventArgs
	{
		public string Reason
		{
			get;
			set;
		}
	}
}
