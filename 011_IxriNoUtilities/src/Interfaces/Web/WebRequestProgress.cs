using System;

namespace IxriNo.Utilities.Interfaces.Web
{
    /// <summary>
    /// Progress of one web request's response download.
    /// </summary>
    public class WebRequestProgress
    {
        public Uri Uri { get; set; }
        /// <summary>
        /// Bytes of the response received so far.
        /// </summary>
        public long BytesRecieved { get; set; }
        /// <summary>
        /// Bytes this request asks for, which is less than the total size for a ranged request.
        /// </summary>
        public long BytesRequested { get; set; }
        public long BytesTotalSize { get; set; }
        public object UserState { get; set; }
    }
}
