/*
 * Node that switches a list of GameObjects on or off. When a target whose name contains "room_in"
 * is switched on, it re-places NPCs on the terrain after the next physics step. With
 * GameConfig.AutoCloseRoomInObject off, Awake forces every target active. With it on, SetActive
 * applies isActive to each target.
 */
using System.Collections;
using Fenratro.Features;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  開關物件
    [Node("開關物件")]
    public class GameObjectActive : MonoBehaviour
    {
        ///  目標物件
        [Argument("目標物件")] public GameObject[] targets;
        /// 開關
        [Argument("開關")] public bool isActive;


        /// <summary>
        /// Set by SetActive when a room_in target is activated and cleared at the end of the
        /// coroutine. Calls made before then each start another coroutine.
        /// </summary>
        private bool isRoomIn; // 解決開門後 NPC 沒被顯示 BUG

        void Awake()
        {
            // When automatic closing is off, every target starts active, and SetActive changes
            // nothing while the setting stays off, since isRoomIn is only set inside its config
            // branch.
            if(!GameConfig.AutoCloseRoomInObject)
            {
                for (var i = 0; i < targets.Length; i++)
                {
                    targets[i]?.SetActive(true);
                }
            }
        }
        ///  開關物件
        [Input("開關物件")]
        public void SetActive()
        {
            if (GameConfig.AutoCloseRoomInObject)
            {
                if (targets == null)
                    return;

                for (int i = 0; i < targets.Length; i++)
                {
                    targets[i]?.SetActive(isActive);
                    // The name is trimmed and lower-cased before the test, so " ROOM_IN" and
                    // "Room_In_01" both match.
                    if (isActive && targets[i] != null && targets[i].name.Trim().ToLower().Contains("room_in"))
                    {
                        isRoomIn = true;
                    }
                }
            }

            if (isRoomIn)
            {
                StartCoroutine(NpcRepositioning());
            }
        }

        IEnumerator NpcRepositioning()
        {
            // Waiting for the fixed update gives the newly activated objects a physics step before
            // NPCs are placed.
            yield return new WaitForFixedUpdate();
            // With no culler the query falls back to an empty array, so the loop is skipped and
            // only the flag is reset.
            var objs = Game.Culler?.Query(CullingLevel.NpcVisible) ?? new CullingComponent[0];
            foreach (var o in objs)
            {
                var owner = o.Owner;
                if (owner != null)
                {
                    var npc = owner.GetComponent<NpcObjectComponent>();
                    if (npc != null)
                    {
                        var pos = owner.GetComponent<PositionComponent>();
                        if (pos != null)
                        {
                            // Each NPC in the NpcVisible culling set is snapped onto the terrain
                            // at its stored position. Entities lacking either component are passed
                            // over.
                            if(npc.Object != null)
                            npc.Object.SetOnTerrain(pos.Position);
                        }
                    }
                }
            }

            isRoomIn = false;
        }
    }
}
