using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// The progress in one skill book: the book, the points left, the experience and the nodes
    /// already learned.
    /// </summary>
    public interface IDefaultSkill
    {
        string BookId { get; }

        int Point { get; }

        int CurrentExp { get; }

        List<string> ClickedNodes { get; }
    }
}
