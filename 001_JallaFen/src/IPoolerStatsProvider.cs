/*
 * Lists the object pools a pooler holds, each one seen through IObjectPool.
 */
using System.Collections.Generic;

namespace JallaFen
{
    public interface IPoolerStatsProvider
    {
        IEnumerable<IObjectPool> GetPoolerContent();
    }
}
