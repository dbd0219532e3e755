// Stand-in for Dynamic Bone (not the product): the bone-chain settings the game copies between skeletons are kept as set; no bone swings.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A collider that a dynamic bone chain cannot pass through.</summary>
public class DynamicBoneCollider : MonoBehaviour
{
}

/// <summary>
/// A chain of bones, from m_Root down, that swings with motion and force. The transform references are
/// properties, so no placeholder children are made for them.
/// </summary>
public class DynamicBone : MonoBehaviour
{
    /// <summary>The first bone of the chain.</summary>
    public Transform m_Root { get; set; }

    /// <summary>The transform whose motion the chain follows.</summary>
    public Transform m_ReferenceObject { get; set; }

    /// <summary>A constant force on the chain.</summary>
    public Vector3 m_Force = Vector3.zero;

    /// <summary>The colliders the chain cannot pass through.</summary>
    public List<DynamicBoneCollider> m_Colliders = new List<DynamicBoneCollider>();

    /// <summary>Bones under m_Root left out of the chain.</summary>
    public List<Transform> m_Exclusions = new List<Transform>();
}
