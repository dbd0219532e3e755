namespace Fenratro.Data
{
    /// <summary>
    /// A martial art, a book or one of its nodes: a name and a yin-yang value from -1 (yin) to 1
    /// (yang), which Item.YinYangColor and Item.YinYangText show.
    /// </summary>
    public interface IBaseData
    {
        string Id { get; }

        string Name { get; }

        float YinAndYang { get; }
    }
}
