namespace Fenratro.Data
{
    public enum QuestState
    {
        // QuestController indexes its lists by these values: InProgress, Completed, Failed.
        InProgress = 0,
        Completed = 1,
        Failed = 2,

        // Past the last list, so QuestController returns no list for it.
        None = 3,
    }

    public enum QuestType
    {
        Main,
        Side,
        Major,
    }

    public enum QuestEventType
    {
        Accept,
        GiveUp,
        Finish,
        Failed,
    }
}
