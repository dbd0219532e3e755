// Stand-in for MegaSplat (not the product): the texture list of a splat-mapped terrain and the collision info that names the texture at a hit; no splat map is read.
using UnityEngine;

/// <summary>The textures of a splat-mapped terrain, by name.</summary>
public class MegaSplatTextureList : Object
{
    public string[] textureNames = new string[0];
}

/// <summary>Tells which terrain texture lies under a raycast hit on its mesh.</summary>
public class MegaSplatCollisionInfo : MonoBehaviour
{
    public MegaSplatTextureList textureList;

    /// <summary>
    /// The texture under the hit. No splat weights are kept here, so it is the list's first texture;
    /// null when there is no list or it is empty.
    /// </summary>
    public string GetTextureName(RaycastHit hit)
    {
        if (textureList == null || textureList.textureNames == null || textureList.textureNames.Length == 0) return null;
        return textureList.textureNames[0];
    }
}
