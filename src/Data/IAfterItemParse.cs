using Fenratro.Resource;

namespace Fenratro.Data
{
    /// <summary>
    /// A row that completes itself once every table is read and linked.
    /// </summary>
    public interface IAfterItemParse
    {
        void OnAfterItemParse(IResourceProvider res, IDataProvider data);
    }
}
