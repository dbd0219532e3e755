namespace Fenratro.Flow
{
    /// <summary>
    /// A graph of nodes with an output node and named variables.
    /// </summary>
    public interface INodeGraph
    {
        IOutput Output { get; set; }

        object GetVariable(string name);

        T GetVariable<T>();

        T GetVariable<T>(string name);
    }
}
