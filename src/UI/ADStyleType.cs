namespace Fenratro.UI
{
    public enum ADStyleType
    {
        // Input states of UIQuestMap; a quest tab i enters state i + 1 (OnTabClick), after state 0.
        InProgressMain = 1,
        InProgressSide = 2,
        Completed = 3,
        Failed = 4,
        MapBrowser = 5,
    }
}
