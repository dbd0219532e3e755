using System.Collections.Generic;
using System.Threading.Tasks;
using Fenratro.Resource;

namespace Fenratro.Data
{
    /// <summary>
    /// The data tables, one for each Item type, keyed by row Id.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// The row of that Id in T's table or in the table of a type derived from T; null when
        /// there is none.
        /// </summary>
        T Get<T>(string id) where T : Item;

        Dictionary<string, T> Get<T>() where T : Item;

        /// <summary>
        /// The string table's text for the key, or the key itself when the table lacks it.
        /// </summary>
        string GetString(string key);

        Task RestAsync(IResourceProvider resource, string path = "Config/TextFiles/");

        /// <summary>
        /// Puts every row that can (IResettable) back to the state it was read with.
        /// </summary>
        void Reset();
    }
}
