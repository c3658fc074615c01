/*
 * Turns a stream of cumulative byte counts into a smoothed download speed in bytes per second.
 * Progress arrives through Report or UpdateProgress, and each call stores the latest total and
 * then tries UpdateAverage. A sample that comes less than 100 ms after the last accepted one is
 * dropped. Each accepted sample after the first feeds an exponential moving average and raises
 * AverageUpdated.
 */
using System;
using System.Diagnostics;
using IxriNo.Utilities;
using IxriNo.Utilities.Interfaces.Web;

namespace IxriNo.Common
{
    public class DownloadSpeedTracker : IProgress<WebRequestProgress>
    {
        /// <summary>
        /// Last smoothed speed in bytes per second; stays 0 until a sample after the first has been
        /// accepted.
        /// </summary>
        public double AverageSpeed { get; private set; }

        public event EventHandler AverageUpdated;

        public DownloadSpeedTracker()
        {
            mStopwatch = Stopwatch.StartNew();
            mAverage = new ExponentialMovingAverage(cFilterFactor);
        }

        public void Report(WebRequestProgress value)
        {
            if (value == null)
            {
                return;
            }

            UpdateProgress((ulong)value.BytesRecieved);
        }

        /// <summary>
        /// Expects a running total, not a delta; the delta is taken in UpdateAverage against the
        /// last accepted total.
        /// </summary>
        public void UpdateProgress(ulong bytesDownloaded)
        {
            mBytesDownloaded = bytesDownloaded;
            UpdateAverage();
        }

        private void UpdateAverage()
        {
            if (mStopwatch.ElapsedMilliseconds < cUpdateIntervalMilliseconds)
            {
                // too little time between updates : too little data to calculate an accurate average
                return;
            }

            // The stopwatch runs from construction or from the last accepted sample, so this span
            // covers exactly the bytes in the delta below.
            var milliSecondsElapsed = (double)mStopwatch.ElapsedMilliseconds;
            mStopwatch.Restart();

            // Stays true while every accepted total has been zero, so averaging only begins once
            // some bytes have been seen.
            bool firstUpdate = mLastBytesDownloaded == 0;
            var bytesDownloaded = mBytesDownloaded - mLastBytesDownloaded;
            mLastBytesDownloaded = mBytesDownloaded;

            if (!firstUpdate)  // ignore the first update because we don't know when the download actually started so don't know exactly how many bytes downloaded per second are represented by the first update
            {
                // Converts milliseconds to seconds: 50,000 bytes over 200 ms gives 50,000 / 0.2 =
                // 250,000 bytes per second.
                var downloadSpeed = bytesDownloaded / (cSecondsPerMillisecond * milliSecondsElapsed);

                mAverage.Update(downloadSpeed);
                AverageSpeed = mAverage.Value;
                NotifyAverageUpdated();
            }
        }

        private void NotifyAverageUpdated()
        {
            // Raised on whichever thread called Report or UpdateProgress.
            AverageUpdated?.Invoke(this, new EventArgs());
        }

        private ulong mLastBytesDownloaded;
        private ulong mBytesDownloaded;
        private readonly Stopwatch mStopwatch;
        private readonly ExponentialMovingAverage mAverage;

        private const float cFilterFactor = 0.1f;
        private const double cUpdateIntervalMilliseconds = 100.0;
        private const double cSecondsPerMillisecond = 0.001;
    }
}
