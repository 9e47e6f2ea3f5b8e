/*
 * A generic repository contract for entities of type T keyed by TKey: filtered, ordered selection,
 * insertion and two kinds of update.
 */
using System.Collections.Generic;

namespace TalreRix.AgentBLL.DAL.Factories
{
    public interface ISdfEntityRepository<T, TKey>
    {
        List<T> Select(int top, string where, string orderby);

        void Insert(T item);

        void Update(T item);

        void Update(TKey item, Dictionary<string, object> properties);
    }
}
