/*
 * Plays a footstep sound for the player's model when footsteps are enabled in settings. Its clip
 * under FootstepAudioPath is picked in order. Water comes first, when the player state machine is
 * in WaterMove or its first hit is on the Water layer. Otherwise a downward raycast runs: a
 * terrain collider maps the texture under the hit to a surface folder, and any other hit uses a
 * generic non-terrain set. Each category picks one clip of a numbered set at random.
 */
using UnityEngine;
using Fenratro.Events;
using Fenratro.Audio;
using CodingJar;
using Fenratro.FSM.Player;

namespace Fenratro.Animation
{
    [EventNode("播放音效 (腳步聲)")]
    public class MoveSoundEventNode : AnimatorEventNode
    {
        /// <summary>
        /// Three gates come first: the settings switch, a live parent, and a parent transform
        /// tagged Player, so only objects directly under a Player-tagged object make sound.
        /// </summary>
        public override void Execute(GameObject parent)
        {
            if (!Game.Setting.IsFootstepOpen) return;
            if (!parent) return;
            // A root object has no parent and is skipped.
            if (!parent.transform.parent || parent.transform.parent.tag != "Player") return;

            string audioName = "";
            // A false result means no sound, which happens when the raycast hits nothing.
            if (!CheckGround(parent, out audioName)) return;

            Debug.Log("Audio Path : " + GameConfig.FootstepAudioPath + audioName);
            var args = new SoundEventArgs
            {
                SoundPath = GameConfig.FootstepAudioPath + audioName,
                Parent = parent,
                Type = GameAudioType.Footstep,
            };
            Game.Event.Send(args);
        }

        private bool CheckGround(GameObject player, out string audioName)
        {
            // Water takes priority over the raycast: either the WaterMove state or a first hit on
            // the Water layer selects a water clip without casting.
            if (Game.PlayerFSM != null && (Game.PlayerFSM.currentState is WaterMove ||
                (Game.PlayerFSM.FirstHit.transform != null &&
                 Game.PlayerFSM.FirstHit.transform.gameObject.layer == LayerMask.NameToLayer("Water"))))
            {
                // Integer Random.Range excludes its maximum, so this yields 0 to 9 formatted as
                // two digits; a roll of 3 gives IsWater/IsWater03.wav.
                audioName = "IsWater/IsWater" + Random.Range(0, 10).ToString("00") + ".wav";
                return true;
            }

            RaycastHit hit;
            // Casts straight down from one unit above the object's position, with no distance
            // limit or layer mask, taking the first collider hit.
            if (!Physics.Raycast(player.transform.position + new Vector3(0, 1, 0), Vector3.down, out hit))
            {
                Debug.LogError("raycast取得物件失敗");
                audioName = null;
                return false;
            }

            var fullPath = hit.collider.gameObject.GetFullName();
            var splitPath = fullPath.Split('/');
            Debug.Log("full path = " + fullPath);
            
            // 觸碰物件為地形
            if (splitPath[1] == "Terrain Collider Root")
            {
                // The terrain mesh name is the last path segment's text before its first
                // underscore plus a fixed suffix; a collider named Area3_Col gives
                // Area3_MeshTerrain00, found as a root object whose first child carries
                // MegaSplatCollisionInfo.
                var targetName = splitPath[splitPath.Length - 1].Split('_')[0] + "_MeshTerrain00";
                var collisionInfo = GameObject.Find("/" + targetName).transform.GetChild(0).gameObject
                    .GetComponent<MegaSplatCollisionInfo>();
                // The texture name returned for the hit point chooses the audio folder below.
                var textureName = collisionInfo.GetTextureName(hit);
                Debug.Log("Texture Name : " + textureName);
                // An unmapped texture returns null, and concatenating null leaves just the
                // Terrain_Audio/ prefix.
                audioName = "Terrain_Audio/" + GetAudioNameByTexture(textureName);
                return true;
            }
            
            // 觸碰物件非地形
            audioName = "NotTerrain_Audio/NTerrain" + Random.Range(0, 10).ToString("00") + ".wav";
            return true;
        }

        /// <summary>
        /// Groups terrain texture names into surface folders, each with its own numbered clip set;
        /// an unknown name is logged and returns null.
        /// </summary>
        private string GetAudioNameByTexture(string textureName)
        {
            switch (textureName)
            {
                case "floor01_diff":
                case "floor02_diff":
                case "floor03_diff":
                case "floor04_diff":
                case "floor05_diff":
                case "floor06_diff":
                case "floor07_diff":
                case "floor08_diff":
                case "floor09_diff":
                case "floor10_diff":
                case "floor11_diff":
                case "floor12_diff":
                case "floor13_diff":
                case "floor14_diff":
                case "Ground05_diff":
                case "Ground06_diff":
                case "Ground20_diff":
                case "Ground22_diff":
                case "Mud05_diff":
                case "Rock01_diff":
                case "Rock02_diff":
                case "Rock03_diff":
                case "Rock04_diff":
                case "Rock05_diff":
                case "Rock06_diff":
                case "Rock07_diff":
                case "Rock08_diff":
                case "Rock09_diff":
                case "Rock10_diff":
                case "Rock11_diff":
                case "Rock12_diff":
                case "Rock13_diff":
                case "Rock14_diff":
                case "Rock15_diff":
                case "Rock16_diff":
                case "Rock17_diff":
                case "Rock18_diff":
                case "Sand03_diff":
                case "Wood03_diff":
                    // Only the hard-object set draws from 20 clips, giving HObject00 to HObject19.
                    return "HardObject/HObject" + Random.Range(0, 20).ToString("00") + ".wav";
                case "Grass01_diff":
                case "Grass02_diff":
                case "Grass03_diff":
                case "Grass04_diff":
                case "Grass05_diff":
                case "Grass06_diff":
                case "GrassDead05_diff":
                case "Moss01_diff":
                case "Moss02_diff":
                case "Moss03_diff":
                case "Mud03_diff":
                    return "Grass/Grass_Audio" + Random.Range(0, 10).ToString("00") + ".wav";
                case "Grass07_diff":
                case "GrassDead01_diff":
                case "GrassDead02_diff":
                case "GrassDead03_diff":
                case "GrassDead04_diff":
                case "GrassDead06_diff":
                case "Ground03_diff":
                case "Ground18_diff":
                case "Mud11_diff":
                    return "Leaves/Leaves" + Random.Range(0, 10).ToString("00") + ".wav";
                case "Ground08_diff":
                case "Ground15_diff":
                case "Mud01_diff":
                case "Mud02_diff":
                case "Mud06_diff":
                case "Mud09_diff":
                case "Mud10_diff":
                    return "Mud/Mud" + Random.Range(0, 10).ToString("00") + ".wav";
                case "Ground01_diff":
                case "Mud08_diff":
                case "floor15_diff":
                case "floor16_diff":
                case "Ground04_diff":
                case "Ground07_diff":
                case "Ground09_diff":
                case "Ground11_diff":
                case "Ground16_diff":
                case "Mud04_diff":
                case "Mud07_diff":
                case "Wood01_diff":
                case "Wood02_diff":
                    return "Road/Road" + Random.Range(0, 10).ToString("00") + ".wav";
                case "Ground13_diff":
                case "Sand01_diff":
                case "Sand02_diff":
                case "Sand04_diff":
                    return "Sand/Sand" + Random.Range(0, 10).ToString("00") + ".wav";
                case "floor17_diff":
                case "Ground02_diff":
                case "Ground10_diff":
                case "Ground12_diff":
                case "Ground14_diff":
                case "Ground17_diff":
                case "Ground19_diff":
                case "Ground21_diff":
                    return "SmallStone/ST" + Random.Range(0, 10).ToString("00") + ".wav";
                case "Snow01_diff":
                case "Snow02_diff":
                case "Snow03_diff":
                case "Snow04_diff":
                case "Snow05_diff":
                case "Snow06_diff":
                case "Snow07_diff":
                case "Snow08_diff":
                    return "Snow/Snow" + Random.Range(0, 10).ToString("00") + ".wav";
                default:
                    // The null returned after this log reaches CheckGround, which still reports
                    // success.
                    Debug.LogError("找不到對應 " + textureName + " 的腳步音效");
                    return null;
            }
        }
    }
}
