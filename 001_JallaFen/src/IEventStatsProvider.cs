/*
 * Reports counts of processed and queued events and enumerates the recent events.
 */
using System.Collections.Generic;

namespace JallaFen
{
    public interface IEventStatsProvider
    {
        int TotalProcessed { get; }
        int TotalInQueue { get; }

        IEnumerable<IEvent> GetRecentEvents();
    }
}
