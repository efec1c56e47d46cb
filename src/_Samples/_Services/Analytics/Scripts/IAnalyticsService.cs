/*
 * Analytics backends report their availability and record events with a start, complete or fail
 * status.
 */
namespace HyperionApi.Analytics.Implementations
{
    public enum EventStatus
    {
        Start,
        Complete,
        Fail
    }

    interface IAnalyticsService
    {
        bool IsAvailable { get; }
        void Event(string id, EventStatus status);
    }
}
