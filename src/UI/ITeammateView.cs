using System;

namespace Fenratro.UI
{
    /// <summary>
    /// A form that shows one teammate at a time (team, skills): the tab shown is kept when the
    /// main menu switches forms, and the unspent skill and talent points are reported.
    /// </summary>
    public interface ITeammateView
    {
        void SetTeammateIndex(int idx);

        int GetTeammateIndex();

        void OnSkillPointChanged(Action<int> action);

        void OnTalentPointChanged(Action<int> action);

        void ShowHintOnCharacter();
    }
}
