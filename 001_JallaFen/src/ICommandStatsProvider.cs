/*
 * Exposes registered handlers as pairs keyed by Type, with each handler typed only as object.
 */
using System;
using System.Collections.Generic;

namespace JallaFen
{
    public interface ICommandStatsProvider
    {
        IEnumerable<KeyValuePair<Type, object>> GetRegisteredHandlers();
    }
}
