namespace Fenratro.Resource
{
    /// <summary>
    /// A provider in ResourceManager's chain; a request it cannot answer goes on to its Successor.
    /// </summary>
    public interface IChainedResourceProvider : IResourceProvider
    {
        IChainedResourceProvider Successor { get; set; }
    }
}
