/*
 * Carries the URL, byte counts and caller state for one progress update of a backend web request.
 */
using System;

namespace IxriNo.Backend
{
	public class BackendRequestProgressEventArgs : EventArgs
	{
		public Uri Uri
		{
			get;
			set;
		}

		public long BytesRecieved
		{
			get;
			set;
		}

		public long BytesRequested
		{
			get;
			set;
		}

		public long BytesTotalSize
		{
			get;
			set;
		}

		public object UserState
		{
			get;
			set;
		}
	}
}
