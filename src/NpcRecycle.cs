/*
 * Button component that releases an avatar through OnDisabled(null), then destroys its own
 * GameObject.
 */
using Fenratro.Features.Wearing;
using UnityEngine;
using Fenratro.Utility;
using Fenratro;


class NpcRecycle : MonoBehaviour
{
    public AvatarComponent avatar;

    [Button]
    public void Delete () {
        avatar.OnDisabled(null);
        gameObject.Destroy();
    }
}
