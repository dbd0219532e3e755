/*
 * Runs each frame, so the copy follows CopyFrom continuously; CopyFrom must be set.
 */
using UnityEngine;

//Copies another transform's rotation
public class TESTSCENE_CopyRotation : MonoBehaviour
{
    public Transform CopyFrom;

    void Update()
    {
        transform.rotation = CopyFrom.rotation;
    }
}
