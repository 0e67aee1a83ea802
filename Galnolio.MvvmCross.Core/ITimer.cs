using System;

namespace Galnolio.MvvmCross.Core
{
    /// <summary>
    /// Timer.
    /// </summary>
    public interface ITimer
    {
        /// <summary>
        /// Gets or sets the interval of tick.
        /// </summary>
        /// <value>The interval.</value>
        double Interval { get; set; }

        /// <summary>
        /// Gets or sets the on tick action.
        /// </summary>
        /// <value>The on tick action.</value>
        Action OnTick { get; set; }

        /// <summary>
        /// Start the counting.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop this instance.
        /// </summary>
        void Stop();

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        void Dispose();
    }
}
