/*
 * Holds a string id and offers one-shot, repeating and stop playback.
 */
namespace Fenratro.Audio
{
    public interface ISoundEffect
    {
        void SetId(string id);

        string GetId();

        void PlayOnce();

        void PlayRepeat();

        void Stop();
    }
}
