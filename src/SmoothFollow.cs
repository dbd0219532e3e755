/*
 * Moves this transform toward a target every LateUpdate, also in edit mode, smoothing height and
 * the horizontal plane separately. The follow rate rises as the target's Rigidbody moves faster,
 * and when the target is farther than maxDistance the object snaps straight onto it.
 */
using Fenratro;
using UnityEngine;

[ExecuteInEditMode]
public class SmoothFollow : MonoBehaviour {

    [SerializeField, DisplayName("追蹤距離")]
    private float maxDistance = 30f;

    [SerializeField, DisplayName("水平 Lerp 距離上限")]
    private float horizontalMaxDistance = 20f;

    [SerializeField, DisplayName("水平 Lerp 距離下限")]
    private float horizontalMinDistance = 10f;

    [SerializeField, DisplayName("水平延遲")]
    private float horizontalDeltaTime = 0.5f;

    [SerializeField, DisplayName("垂直 Lerp 距離上限")]
    private float verticalMaxDistance = 20f;

    [SerializeField, DisplayName("垂直 Lerp 距離下限")]
    private float verticalMinDistance = 20f;

    [SerializeField, DisplayName("垂直延遲")]
    private float verticalDeltaTime = 0.5f;

    [SerializeField]
    private Transform target;

    private float velocityY;

    private Vector2 velocityXZ;

    private Rigidbody rigidbody;

    /// <summary>
    /// Needs target assigned and carrying a Rigidbody, whose velocity LateUpdate reads every frame.
    /// </summary>
    void Awake () {
        rigidbody = target.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Clamps t to 0..1 before interpolating, so t = 1.4 returns b exactly.
    /// </summary>
    private Vector2 NewV2Lerp (Vector2 a, Vector2 b, float t) {
        if (t < 0) t = 0;
        else if (t > 1) t = 1;
        a.x = a.x + (b.x - a.x) * t;
        a.y = a.y + (b.y - a.y) * t;
        return a;
    }

    private Vector3 NewLerp (Vector3 a, Vector3 b, float t) {
        if (t < 0) t = 0;
        else if (t > 1) t = 1;
        a.x = a.x + (b.x - a.x) * t;
        a.y = a.y + (b.y - a.y) * t;
        a.z = a.z + (b.z - a.z) * t;
        return a;
    }

    void LateUpdate () {
        var distance = target.position - transform.position;
        if (distance.magnitude > maxDistance) {
            transform.position = target.position;
            return;
        }

        var horizontal = new Vector2(distance.x, distance.z);
        var vComparer = Mathf.Abs(rigidbody.velocity.y);
        var rigidbodyHorizontal = new Vector2(rigidbody.velocity.x, rigidbody.velocity.z);

        // Speeds map to 0..1 between each min and max limit; with horizontal limits 10 and 20, a
        // speed of 15 gives 0.5, and hDelta becomes 0.5 + (1 - 0.5) × 0.5 = 0.75.
        var verticalFactor = Mathf.InverseLerp(verticalMinDistance, verticalMaxDistance, vComparer);
        var horizontalFactor = Mathf.InverseLerp(horizontalMinDistance, horizontalMaxDistance, rigidbodyHorizontal.magnitude);
        var vDelta = Mathf.Lerp(verticalDeltaTime, 1f, verticalFactor);
        var hDelta = Mathf.Lerp(horizontalDeltaTime, 1f, horizontalFactor);

        // Scaling by Time.deltaTime makes the rate per second; at 0.75 and 60 fps each frame
        // closes about 1.25% of the remaining gap.
        var y = Mathf.Lerp(transform.position.y, target.position.y, vDelta * Time.deltaTime);
        var hV2 = new Vector2(transform.position.x, transform.position.z);
        var tHV2 = new Vector2(target.position.x, target.position.z);
        hV2 = NewV2Lerp(hV2, tHV2, hDelta * Time.deltaTime);
        var next = new Vector3(hV2.x, y, hV2.y);
        // A second pass pulls toward the target by the larger factor, so when either speed reaches
        // its max limit (factor 1) the object lands exactly on the target.
        next = NewLerp(next, target.position, Mathf.Max(verticalFactor, horizontalFactor));
        transform.position = next;
    }


}
