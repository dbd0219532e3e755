using System.Threading.Tasks;

namespace Fenratro.Battle
{
    /// <summary>
    /// Resolves one queued battle action; the controller awaits each one before the next.
    /// </summary>
    public interface IBattleProcessStrategy
    {
        Task Process(AttackEventArgs args);
    }
}
