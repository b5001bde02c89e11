/*
 * Inch is 0 and Metric is 1; hole cut-data updates map Metric to unit ID 0.
 */
namespace WT2EC
{
    enum UnitMeasurement
    {
        Inch,
        Metric
    }
}
