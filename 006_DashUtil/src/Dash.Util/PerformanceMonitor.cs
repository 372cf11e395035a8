using System;
using Dash.Util.Interfaces;

namespace Dash.Util
{
    /// <summary>
    /// Performance monitor Singleton class.
    /// </summary>
    public sealed class PerformanceMonitor
    {
        /// <summary>
        /// Instance.
        /// </summary>
        /// <value>The instance.</value>
        public static PerformanceMonitor Instance { get; private set; }

        /// <summary>
        /// Firebase performance monitor.
        /// </summary>
        private readonly IFirebasePerformanceMonitor _firebasePerformanceMonitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceMonitor"/> class.
        /// </summary>
        /// <param name="firebasePerformanceMonitor">Firebase performance monitor.</param>
        public PerformanceMonitor(IFirebasePerformanceMonitor firebasePerformanceMonitor)
        {
            // May be null. Every method then does nothing and StartPerformanceTrace returns
            // Guid.Empty.
            _firebasePerformanceMonitor = firebasePerformanceMonitor;
        }

        /// <summary>
        /// Starts the performance trace.
        /// </summary>
        /// <returns>The performance trace.</returns>
        /// <param name="name">Name.</param>
        public Guid StartPerformanceTrace(string name)
        {
            // Guid.Empty means no trace was started.
            return _firebasePerformanceMonitor?.StartPerformanceTrace(name) ?? Guid.Empty;
        }

        /// <summary>
        /// Increments a performance trace metric.
        /// </summary>
        /// <param name="id">Performance trace identifier.</param>
        /// <param name="named">Metric name.</param>
        /// <param name="by">By.</param>
        public void IncrementPerformanceMetric(Guid id, string named, int by)
        {
            // The id is expected to come from StartPerformanceTrace.
            _firebasePerformanceMonitor?.IncrementPerformanceTraceMetric(id, named, by);
        }

        /// <summary>
        /// Stops the performance trace.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public void StopPerformanceTrace(Guid id)
        {
            _firebasePerformanceMonitor?.StopPerformanceTrace(id);
        }

        public static void CreateInstance(IFirebasePerformanceMonitor firebasePerformanceMonitor)
        {
            // Replaces the shared instance. The public constructor also allows separate instances.
            Instance = new PerformanceMonitor(firebasePerformanceMonitor);
        }
    }
}
