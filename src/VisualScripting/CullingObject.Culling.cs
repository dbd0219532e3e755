using Fenratro.Features;

namespace Fenratro.VisualScripting
{
    /// <summary>
    /// The culling half: crossing into the distance of the chosen level arms onEnter (which fires
    /// once the player is within 3 units of the bounds); crossing out again disarms it and fires
    /// onExit, once per entry.
    /// </summary>
    public partial class CullingObject
    {
        private void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            var distance = CullingManager.GetValueByLevel(level);
            if (prevDistance > distance && distance >= currDistance)
            {
                enter = true;
                exit = false;
            }
        }

        private void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            var distance = CullingManager.GetValueByLevel(level);
            if (prevDistance <= distance && distance < currDistance)
            {
                enter = false;
                if (!exit)
                {
                    exit = true;
                    onExit?.Invoke();
                }
            }
        }
    }
}
