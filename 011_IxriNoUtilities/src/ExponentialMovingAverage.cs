using System;

namespace IxriNo.Utilities
{
    /// <summary> Reperesents an exponential moving average that smooths a stream of values. </summary>
    public class ExponentialMovingAverage
    {
        /// <summary> Creates a new exponential moving average. </summary>
        /// <param name="smoothingFactor"> The smoothing factor. </param>
        public ExponentialMovingAverage(float smoothingFactor = 0.1f)
        {
            // The bounds are exclusive: a factor of 0 would never move from the first value, and 1
            // would just echo the latest value.
            if (smoothingFactor <= 0 || smoothingFactor >= 1)
            {
                throw new ArgumentOutOfRangeException(nameof(smoothingFactor),
                    $"Smoothing factor '{smoothingFactor}' is invalid - must be between 0 and 1.0.");
            }

            mSmoothingFactor = smoothingFactor;
        }

        /// <summary> Gets the current value of this moving average. </summary>
        public double Value => mAverage ?? 0;

        /// <summary> Updates the average with a new value. </summary>
        /// <param name="value"> The value to add to the average. </param>
        /// <returns> The new moving average. </returns>
        public double Update(double value)
        {
            // The first sample seeds the average directly, so it does not start biased toward
            // zero.
            if (mAverage == null)
            {
                mAverage = value;
            }
            else
            {
                mAverage = Step(value, mAverage.Value, mSmoothingFactor);
            }

            return Value;
        }

        /// <summary> Resets the average. </summary>
        public void Reset()
        {
            mAverage = null;
        }

        /// <summary> Performs a calculation step for an exponential moving average. </summary>
        /// <param name="newValue"> THe new value to step by. </param>
        /// <param name="lastValue"> The last value. </param>
        /// <param name="smoothingFactor"> The smoothing factor. </param>
        /// <returns> The next iteration of the exponential moving average </returns>
        public static double Step(double newValue, double lastValue, float smoothingFactor = 0.1f)
        {
            // Example with factor 0.1: last 10, new 20 gives 0.1*20 + 0.9*10 = 11.
            return smoothingFactor * newValue + (1 - smoothingFactor) * lastValue;
        }

        /// <summary>
        /// Null means no sample yet; Value reports 0 in that state.
        /// </summary>
        private double? mAverage;
        private readonly float mSmoothingFactor;
    }
}
