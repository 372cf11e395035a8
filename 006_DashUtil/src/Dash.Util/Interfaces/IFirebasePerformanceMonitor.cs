/*
 * Wraps Firebase performance traces: StartPerformanceTrace returns a Guid handle, and the stop and
 * metric-increment calls take that handle.
 */
using System;

namespace Dash.Util.Interfaces
{
    public interface IFirebasePerformanceMonitor
    {
        Guid StartPerformanceTrace(string name);
        void StopPerformanceTrace(Guid id);
        void IncrementPerformanceTraceMetric(Guid id, string metricName, int by);
    }
}
