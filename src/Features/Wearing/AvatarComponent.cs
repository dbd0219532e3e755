/*
 * Dresses a rigged character model at runtime. It indexes every transform of the avatar by name,
 * swaps skinned meshes and attached accessories from pooled prefabs, and drives blend-shape
 * morphs, skin and part colours, scar textures, weapons and a quiver. The constructor builds the
 * name tables (transforms, morphControl, extraBone, dynamicBoneColliders) that later methods read
 * and rewrite; skinned parts go through _ChangePart and CopySkinnedMeshRenderer, and attach-point
 * items go through ChangePart. Everything fetched from a pool is recorded in prefabsReferences,
 * objectInstanceReference or textureReferences, and OnDisabled returns all of it before returning
 * the root object. Once SetCharacterData binds a character, equipment events reach
 * ChangeEquipment, which clears attach points with the RemoveAttach coroutine before dressing
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Artemis;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using RealisticEyeMovements;
using RootMotion.FinalIK;
using UnityEngine;
using EnumsNET;
using System.IO;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Collections;

namespace Fenratro.Features.Wearing
{
    /// <summary> Represents a Character body(Type.body) that use FinalIK downloaded from Assets. </summary>
    /// <remarks> 如果是空的，請先創建新的遊戲物件。
    /// <para> 遊戲物件必須掛有骨架(Game_Body) 與 DynamicBone Manager(Game_Dynamic_Bone)。骨架的根(Bip_001_vroot) Scale 必須為 1 </para>
    /// <para> 物件需要掛上具有 DynamicBone 元件的 DynamicBoneManager 符合該物件相關 </para>
    /// <para> 身體必須掛上 FullBodyBipedIK Component </para>
    /// <para> 衣服模型 Component setting 須為 SkinnedMeshRenderer with bones </para>
    /// <para> 頭髮模型 Component setting 須為 SkinnedMeshRenderer with bones </para>
    /// <para> 穿戴模型 (護甲或安束品) Component setting 須為 SkinnedMeshRenderer with bones </para>
    /// <para> 武器模型 Component setting 須為 MeshRenderer </para>
    /// </remarks>
    public partial class AvatarComponent : IGameComponent
    {
        /// <summary>
        /// Lazy cache shared by every avatar; it is filled on the first MorphTable read and is not
        /// reloaded after that.
        /// </summary>
        private static Dictionary<string, string> _morphTable;
        /// <summary>
        /// Maps a blend-shape name to an alias name, read from a tab-separated config asset. Column
        /// 0 is the key and column 2 the alias, so the line "A\tx\tB" maps A to B. Any line with a
        /// non-empty first column needs at least three columns. _ApplyMorph follows these aliases
        /// when a mesh's own blend-shape name has no value in the morph parameters.
        /// </summary>
        private static Dictionary<string, string> MorphTable
        {
            get
            {
                if (_morphTable == null)
                {
                    byte[] asset = Game.Resource.LoadBytes("Config/MorphFormatter.txt");
                    string text = Encoding.UTF8.GetString(asset);

                    _morphTable = new Dictionary<string, string>();
                    using (StringReader reader = new StringReader(text))
                    {
                        string line = string.Empty;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Header lines, recognised by their leading words, are skipped so they
                            // don't become keys.
                            if (line.StartsWith("類型") || line.StartsWith("morpher"))
                            {
                                continue;
                            }
                            string[] values = line.Split('\t');
                            // Lines with an empty first column are ignored. A first-column value
                            // that appears twice makes Dictionary.Add throw, so keys must be
                            // unique in the asset.
                            if (!string.IsNullOrEmpty(values[0]))
                            {
                                _morphTable.Add(values[0], values[2]);
                            }
                        }
                    }
                }

                return _morphTable;
            }
        }

        /// <summary>
        /// Avatar root. Its hierarchy is indexed in the constructor, and OnDisabled returns it to
        /// the object pool and then sets it to null.
        /// </summary>
        private GameObject rootObj;
        /// <summary>
        /// Passed along with the root to ReturnObjectToPool in OnDisabled.
        /// </summary>
        private bool isDeletePool;

        private FullBodyBipedIK fbbik;
        private GrounderFBBIK gfbbik;
        private EyeAndHeadAnimator eyeAndHeadAnimator;
        private Entity entity;

        public bool IKEnabled { get; private set; }
        public bool DynamicBoneEnabled { get; private set; }

        /// <summary>
        /// Pool keys of prefabs fetched by GetPrefabFromPool or GetPrefabFromPoolAsync. OnDisabled
        /// returns each key once per recorded fetch, so repeated keys are returned repeatedly.
        /// </summary>
        private List<string> prefabsReferences = new List<string>();
        /// <summary>
        /// Pooled accessory instances that are currently attached. Entries are removed when a part
        /// is cleared or a weapon is removed, and OnDisabled returns whatever is left.
        /// </summary>
        private List<GameObject> objectInstanceReference = new List<GameObject>();
        /// <summary>
        /// Textures taken from TexturePoolManager by ChangeTextureAsync; OnDisabled returns them.
        /// </summary>
        private List<Texture2D> textureReferences = new List<Texture2D>(16);

        ///<summary> 骨架中所有物件的變換。 </summary>
        private Dictionary<string, Transform> transforms = new Dictionary<string, Transform>();

        /// <summary> Morph 動畫控制。(移除在 CharacterController3 戰技) </summary>
        private Dictionary<string, KeyValuePair<SkinnedMeshRenderer, int>> morphControl = new Dictionary<string, KeyValuePair<SkinnedMeshRenderer, int>>();

        /// <summary>
        /// DynamicBone components that CopySkinnedMeshRenderer copied onto the avatar's renderers.
        /// SetDynaminBone and SetDynamicBoneForce act only on this list, not on bones inside
        /// attached accessories.
        /// </summary>
        private List<DynamicBone> dynamicBones = new List<DynamicBone>();
        /// <summary>
        /// Colliders keyed by GameObject name. ChangePart picks from this table the colliders an
        /// accessory's DynamicBones hit, and CopySkinnedMeshRenderer adds or replaces entries.
        /// </summary>
        private Dictionary<string, DynamicBoneCollider> dynamicBoneColliders = new Dictionary<string, DynamicBoneCollider>();
        /// <summary> 紀錄額外骨骼 </summary>
        private Dictionary<RendererType, List<string>> extraBone = new Dictionary<RendererType, List<string>>();
        /// <summary>
        /// Weapon object per equip slot, created by ChangeWeapon and removed through RemoveWeapon.
        /// </summary>
        private Dictionary<EquipType, GameObject> equipments = new Dictionary<EquipType, GameObject>();
        /// <summary>
        /// Hand pieces split off a weapon object and reparented to another attach point. They are
        /// tracked separately because they are no longer children of the object in equipments.
        /// </summary>
        private Dictionary<EquipType, GameObject> weaponBodies = new Dictionary<EquipType, GameObject>();

        /// <summary>
        /// The single quiver instance, attached at the pelvis back while either hand holds a bow.
        /// </summary>
        private GameObject quiver = null;

        /// <summary>
        /// Layer that SetLayer forces onto the whole hierarchy. int.MinValue, or any negative
        /// value, means no override.
        /// </summary>
        private int layer = int.MinValue;
        /// <summary>
        /// Hash of the bound character. CheckCharacter uses it to tell a new character from the
        /// same one; it is int.MinValue when no character is bound.
        /// </summary>
        private int _lastHash = int.MinValue;

        /// <summary>
        /// Builds the name tables from the given root. The root is expected to carry
        /// FullBodyBipedIK, GrounderFBBIK and EyeAndHeadAnimator; any of these that is missing
        /// stays null, and the methods that use it skip it.
        /// </summary>
        public AvatarComponent(GameObject go, bool isDeletePool = false)
        {
            this.isDeletePool = isDeletePool;

            rootObj = go;

            fbbik = go.GetComponent<FullBodyBipedIK>();
            gfbbik = go.GetComponent<GrounderFBBIK>();
            eyeAndHeadAnimator = go.GetComponent<EyeAndHeadAnimator>();

            dynamicBones.Clear();

            // IK starts disabled; callers turn it on with SetIK.
            SetIK(false);

            // GetComponentsInChildren includes the root and returns each parent before its
            // children. When two transforms share a name, the one found first keeps the slot and
            // later duplicates are skipped below.
            var curTransform = go.transform.GetComponentsInChildren<Transform>();

            transforms.Clear();
            for (int i = 0; i < curTransform.Length; i++)
            {
                if (curTransform[i] == null)
                    continue;

                if (!transforms.ContainsKey(curTransform[i].name))
                {
                    transforms.Add(curTransform[i].name, curTransform[i]);
                }
                else
                {
                    continue;
                }
            }

            // Walks every RendererType member. Each member name is also the name of the transform
            // that holds that part's SkinnedMeshRenderer.
            IReadOnlyList<EnumCacheFor<RendererType>.Member> EnumNames = EnumCacheFor<RendererType>.Members;

            for (int i = 0; i < EnumNames.Count; i++)
            {
                RendererType key = EnumNames[i].value;

                if (key == RendererType.none)
                    continue;

                SkinnedMeshRenderer meshRenderer = this[key];

                if (meshRenderer == null)
                {
                    Logger.LogError($"{"AvatarComponent"} : Can't find {key}", ".ctor", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 226);
                    continue;
                }

                // A renderer with no mesh still gets an empty extra-bone list, so _ChangePart can
                // index extraBone[key] later. A part whose renderer was not found gets no list.
                if (meshRenderer.sharedMesh == null)
                {
                    extraBone.Add(key, new List<string>());
                    continue;
                }

                // Registers every blend shape of the part by name so ApplyMorph can set it
                // directly. Dictionary.Add throws if two parts share a blend-shape name, so names
                // must be unique across all part meshes at construction.
                for (int j = 0; j < meshRenderer.sharedMesh.blendShapeCount; j++)
                {
                    string str = this[key].sharedMesh.GetBlendShapeName(j);

                    KeyValuePair<SkinnedMeshRenderer, int> kv = new KeyValuePair<SkinnedMeshRenderer, int>(this[key], j);
                    morphControl.Add(str, kv);
                }

                extraBone.Add(key, new List<string>());
            }

            // Collider lookup by name, used by ChangePart. Collider names must be unique, or Add
            // throws.
            var dynamicBoneColliders = go.GetComponentsInChildren<DynamicBoneCollider>();
            for (int i = 0; i < dynamicBoneColliders.Length; i++)
            {
                this.dynamicBoneColliders.Add(dynamicBoneColliders[i].name, dynamicBoneColliders[i]);
            }
        }

        /// <summary>
        /// Clears the reference lists at the start of each enable, so only objects fetched during
        /// this enabled period are returned later.
        /// </summary>
        public void OnEnabled(Entity e)
        {
            entity = e;
            prefabsReferences.Clear();
            objectInstanceReference.Clear();
            textureReferences.Clear();
        }

        /// <summary>
        /// Returns every fetched prefab, accessory instance and texture to its pool, then the root
        /// itself. The root goes last, after the objects attached under it. rootObj is null
        /// afterwards.
        /// </summary>
        public void OnDisabled(Entity e)
        {
            for (int i = 0; i < prefabsReferences.Count; i++)
            {
                ObjectPoolManager.Instance.ReturnPrefabToPool(prefabsReferences[i]);
            }
            prefabsReferences.Clear();
            for (int i = 0; i < objectInstanceReference.Count; i++)
            {
                ObjectPoolManager.Instance.ReturnObjectToPool(objectInstanceReference[i]);
            }
            objectInstanceReference.Clear();

            for (int i = 0; i < textureReferences.Count; i++)
            {
                if (textureReferences[i] != null)
                {
                    TexturePoolManager.Instance.Return(textureReferences[i]);
                }
            }
            textureReferences.Clear();

            ObjectPoolManager.Instance.ReturnObjectToPool(rootObj, isDeletePool);
            rootObj = null;
            entity = null;
        }

        /// <summary>
        /// Turns every copied DynamicBone on or off and records the state. Null entries, meaning
        /// components that were destroyed, are skipped.
        /// </summary>
        public void SetDynaminBone(bool enable)
        {
            for (int i = 0; i < dynamicBones.Count; i++)
            {
                if (dynamicBones[i] == null)
                    continue;

                dynamicBones[i].enabled = enable;
            }

            DynamicBoneEnabled = enable;
        }

        /// <summary>
        /// Applies the same external force vector to every copied DynamicBone.
        /// </summary>
        public void SetDynamicBoneForce(Vector3 force)
        {
            for (int i = 0; i < dynamicBones.Count; i++)
            {
                if (dynamicBones[i] == null)
                    continue;

                dynamicBones[i].m_Force = force;
            }
        }

        /// <summary>
        /// Enables or disables the full-body IK and the grounder together, so they are always in
        /// the same state; either one may be absent.
        /// </summary>
        public void SetIK(bool enable)
        {
            if (fbbik != null)
                fbbik.enabled = enable;

            if (gfbbik != null)
                gfbbik.enabled = enable;

            IKEnabled = enable;
        }

        /// <summary>
        /// Acts only while the eye/head animator is switched off: it resets the animator's eyelid
        /// control to zero so its last eyelid state isn't left on the face.
        /// </summary>
        public void ResetEyelids()
        {
            // 重置眼睛狀態
            if (eyeAndHeadAnimator != null && !eyeAndHeadAnimator.enabled)
            {
                eyeAndHeadAnimator.controlData.UpdateEyelids(0, 0, 0, false);
            }
        }
    }

    public partial class AvatarComponent : IGameComponent
    {
        #region Properties

        /// <summary>
        /// Finds a part's SkinnedMeshRenderer through the transform whose name equals the enum
        /// member name. It returns null if that transform is missing or destroyed, and also when
        /// the transform exists but has no renderer.
        /// </summary>
        public SkinnedMeshRenderer this[RendererType index]
        {
            get
            {
                string name = index.GetName();
                if (transforms.ContainsKey(name))
                {
                    if (transforms[name] == null)
                    {
                        return null;
                    }
                    return transforms[name].GetComponent<SkinnedMeshRenderer>();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the attach-point transform whose name equals the enum member name, or null when
        /// the skeleton has no such transform.
        /// </summary>
        public Transform this[AttachPointType index]
        {
            get
            {
                string name = index.ToString();
                if (transforms.ContainsKey(name))
                {
                    return transforms[name];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 更換時裝
        /// </summary>
        /// <param name="appearance">外觀設定</param>
        /// <param name="onCompleted">更換完成後的動作</param>
        public void ChangeFashion(AppearanceItem appearance, Action onCompleted)
        {
            // Works in steps: RemoveAttach drops the weapons and clears every attach point across
            // two frame-ends, then ApplyAsync rebuilds the look. When a character is bound,
            // weapons and the quiver are rebuilt and the layer is reapplied after the new parts
            // load. onCompleted runs in both cases, but only for a non-null appearance, because
            // ApplyAsync skips its callback otherwise.
            Game.Updater.StartCoroutine(RemoveAttach(
            () =>
            {
                ApplyAsync(appearance, () =>
                    {
                        if (characterData != null)
                        {
                            ChangeBothWeapon(false, EquipType.MajorWeapon, null);
                            SetLayer();
                        }
                        onCompleted?.Invoke();
                    });
            }
            ));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Synchronous dressing. It picks one random entry from each list in the appearance, then
        /// swaps head, hair, body, feet and foot, beard and worn items, colours, morphs and
        /// per-part skin settings. A null appearance, or a model name that doesn't start with "ma",
        /// "wa" or "ka", leaves the avatar untouched.
        /// </summary>
        public void Apply(AppearanceItem appearance)
        {
            if (appearance == null)
            {
                return;
            }

            string modelName = appearance.ModelName;
            if (!modelName.StartsWith("ma") && !modelName.StartsWith("wa") && !modelName.StartsWith("ka"))
            {
                return;
            }

            string hair = appearance.Hair.Random();
            string body = appearance.Body.Random();
            string feet = appearance.Feet.Random();
            string foot = appearance.Foot.Random();

            // Each part is swapped only when its name is non-empty, so an empty entry keeps the
            // mesh the part already has.
            if (!string.IsNullOrEmpty(appearance.Head))
            {
                ChangePart(RendererType.head0, "Character/" + appearance.Head + "/Prefab/" + appearance.Head + ".prefab");
            }
            if (!string.IsNullOrEmpty(hair))
            {
                ChangePart(RendererType.hair, "Character/" + hair + "/Prefab/" + hair + ".prefab");
            }
            if (!string.IsNullOrEmpty(body))
            {
                ChangePart(RendererType.body0, "Character/" + body + "/Prefab/" + body + ".prefab");
            }
            if (!string.IsNullOrEmpty(feet))
            {
                ChangePart(RendererType.feet0, "Character/" + feet + "/Prefab/" + feet + ".prefab");
            }
            if (!string.IsNullOrEmpty(foot))
            {
                ChangePart(RendererType.foot0, "Character/" + foot + "/Prefab/" + foot + ".prefab");
            }

            WearItem wear = appearance.Wearing.Random();
            if (wear != null)
            {
                ChangeBeard(wear.Beard);
                ChangeWearing(wear.WearParams);
            }

            // Defaults come from the appearance. When colour presets exist, one random preset
            // overrides all five values together so they match each other.
            Color hairColor = appearance.HairColor;
            PartColor bodyColor = appearance.BodyColor;
            PartColor feetColor = appearance.FeetColor;
            PartColor footColor = appearance.FootColor;
            float skinColor = appearance.SkinColor;
            if (appearance.Colors != null && appearance.Colors.Count > 0)
            {
                PartColorItem randomColor = appearance.Colors.Random();
                hairColor = randomColor.HairColor;
                bodyColor = randomColor.BodyColor;
                feetColor = randomColor.FeetColor;
                footColor = randomColor.FootColor;
                skinColor = randomColor.SkinColor;
            }
            ChangeHairColor(hairColor);
            ChangePartColor(RendererType.body, bodyColor);
            ChangePartColor(RendererType.feet, feetColor);
            ChangePartColor(RendererType.foot, footColor);

            MorphItem morph = appearance.Morph.Random();
            Dictionary<string, float> morphParams = new Dictionary<string, float>();
            if (morph != null)
            {
                // MorphCodeDes holds name,value pairs: "smile,50,blink,20" becomes {smile:50,
                // blink:20}. Values are parsed with the invariant culture, so "0.5" reads the same
                // on every locale. A repeated name makes Add throw.
                string[] values = morph.MorphCodeDes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < values.Length; i += 2)
                {
                    morphParams.Add(values[i], float.Parse(values[i + 1], CultureInfo.InvariantCulture));
                }
                ApplyMorph(morphParams);
            }

            // Only types whose name contains a 0, the base skin parts, take skin colour, scars,
            // wrinkles and obesity; overlay parts such as body are skipped.
            foreach (RendererType type in Enum.GetValues(typeof(RendererType)))
            {
                if (!type.ToString().Contains("0"))
                {
                    continue;
                }
                ChangeSkinColor(type, skinColor);
                ChangeScar(type, appearance.ScaeParams, 0, appearance.Lips, appearance.MakeUp);
                ChangeWrinkle(type, appearance.Wrinkle);
                ChangeObesity(type, appearance.Obesity);
            }

            // Dynamic bones are left disabled after a synchronous apply; callers turn them back on
            // with SetDynaminBone(true).
            SetDynaminBone(false);
        }

        /// <summary>
        /// For each slot with a non-empty value, clears the attach point and then attaches the
        /// named prefab. Hand slots load from the weapon folder; all other slots load from the
        /// accessories folder. Slots absent from the dictionary are left as they are.
        /// </summary>
        public void ChangeWearing(Dictionary<AttachPointType, string> dictionary)
        {
            foreach (KeyValuePair<AttachPointType, string> item in dictionary)
            {
                if (item.Value == string.Empty)
                {
                    continue;
                }

                ChangePart(item.Key, "");
                if (item.Key == AttachPointType.ha_Hand_L || item.Key == AttachPointType.ha_Hand_R)
                {
                    ChangePart(item.Key, "Character/All_Weapon/Prefab/" + item.Value + ".prefab");
                }
                else
                {
                    ChangePart(item.Key, "Character/All_Accessories/Prefab/" + item.Value + ".prefab");
                }
            }
        }

        /// <summary>
        /// Sets morph weights in three passes. The first uses the names the constructor registered
        /// in morphControl. The second is an alias-aware pass over body, feet and every attach
        /// point using MorphTable. The third covers the beard under ha_Head_F. A null dictionary
        /// does nothing, and a name the avatar doesn't know is skipped.
        /// </summary>
        public void ApplyMorph(Dictionary<string, float> morphParams)
        {
            if (morphParams == null)
            {
                return;
            }

            //基本的表情讀取
            foreach (var item in morphParams)
            {
                if (!morphControl.ContainsKey(item.Key))
                {
                    continue;
                }

                try
                {
                    if (morphControl[item.Key].Key == null)
                    {
                        continue;
                    }
                    if (morphControl[item.Key].Key.sharedMesh == null)
                    {
                        continue;
                    }

                    int index = morphControl[item.Key].Value;

                    // Skips a stored index that no longer fits, which happens when the part's mesh
                    // was swapped for one with fewer blend shapes.
                    if (morphControl[item.Key].Key.sharedMesh.blendShapeCount > index)
                    {
                        morphControl[item.Key].Key.SetBlendShapeWeight(index, item.Value);
                    }
                }
                catch(Exception ex)
                {
                    Logger.LogError(ex, "ApplyMorph", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 374);
                }
            }

            ApplyMorph(morphParams, MorphTable);

            if (this[AttachPointType.ha_Head_F] == null)
            {
                return;
            }

            // Looks for the beard object by name directly under the head-front attach point; if it
            // is absent, the beard pass is skipped.
            Transform beard = this[AttachPointType.ha_Head_F].Find("ma00000_beard");
            if (beard != null)
            {
                SkinnedMeshRenderer[] renderers = beard.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (renderers == null)
                {
                    return;
                }
                _ApplyMorph(renderers, morphParams, MorphTable);
            }
        }

        /// <summary>
        /// Alias-aware pass. It covers the body and feet overlay renderers, then every
        /// SkinnedMeshRenderer under each attach point that has children, using data as the alias
        /// table.
        /// </summary>
        public void ApplyMorph(Dictionary<string, float> morphParams, Dictionary<string, string> data)
        {
            _ApplyMorph(new SkinnedMeshRenderer[] { this[RendererType.body] }, morphParams, data);
            _ApplyMorph(new SkinnedMeshRenderer[] { this[RendererType.feet] }, morphParams, data);
            foreach (AttachPointType type in Enum.GetValues(typeof(AttachPointType)))
            {
                if (this[type] == null)
                {
                    continue;
                }
                Transform transform = this[type];
                if (transform.childCount <= 0)
                {
                    continue;
                }
                // On the head front with a beard present, only the second child is searched, so
                // the beard's renderers aren't morphed here; the one-argument ApplyMorph handles
                // the beard. If the beard is the only child, the whole attach point is searched,
                // beard included.
                if (type == AttachPointType.ha_Head_F && transform.Find("ma00000_beard") != null)
                {
                    if (transform.childCount > 1)
                    {
                        transform = transform.GetChild(1);
                    }
                }
                if (transform == null)
                {
                    Logger.Log($"{"AvatarComponent"} : Can't find {type}", Logger.LogLevel.MESSAGE, "white", "ApplyMorph", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 428);
                    continue;
                }
                SkinnedMeshRenderer[] renderers = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
                _ApplyMorph(renderers, morphParams, data);
            }
        }

        /// <summary>
        /// For each blend shape of each renderer, finds a value in morphParams under the shape's
        /// own name or by following aliases in data. Example: shape A, params {C:30}, data {A:B,
        /// B:C}. A misses, B misses and C hits, so the shape gets weight 30. The alias walk stops
        /// at an empty alias or at a name with no entry. A shape with no match keeps its current
        /// weight.
        /// </summary>
        public void _ApplyMorph(SkinnedMeshRenderer[] renderers, Dictionary<string, float> morphParams, Dictionary<string, string> data)
        {
            if (renderers == null || renderers.Length == 0)
            {
                return;
            }
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null)
                {
                    continue;
                }
                if (renderers[i].sharedMesh == null)
                {
                    continue;
                }

                for (int j = 0; j < renderers[i].sharedMesh.blendShapeCount; j++)
                {
                    string blendShape = renderers[i].sharedMesh.GetBlendShapeName(j);

                    if (!morphParams.ContainsKey(blendShape))
                    {
                        while (data.ContainsKey(blendShape))
                        {
                            if (data[blendShape] == string.Empty)
                            {
                                break;
                            }
                            blendShape = data[blendShape];
                            if (morphParams.ContainsKey(blendShape))
                            {
                                break;
                            }
                        }
                    }

                    if (morphParams.ContainsKey(blendShape))
                    {
                        renderers[i].SetBlendShapeWeight(j, morphParams[blendShape]);
                    }
                }
            }
        }

        /// <summary>
        /// With an empty name, clears the attach point and returns null. Each child is returned to
        /// the pool and dropped from objectInstanceReference, except that children of ha_Head_F
        /// whose name contains "beard" are kept. With a name, fetches that pooled object, parents
        /// it to the attach point, copies the attach point's layer and wires body colliders into
        /// its DynamicBones. It returns the object, or null when the pool gives none.
        /// </summary>
        public GameObject ChangePart(AttachPointType part, string accessoryName = "")
        {
            if (string.IsNullOrEmpty(accessoryName))
            {
                if (this[part] != null)
                {
                    int childCount = this[part].childCount;
                    if (childCount > 0)
                    {
                        for (int i = 0; i < childCount; i++)
                        {
                            try
                            {
                                Transform child = this[part].GetChild(i);

                                if (part == AttachPointType.ha_Head_F)
                                {
                                    if (child.name.Contains("beard") == false)
                                    {
                                        ObjectPoolManager.Instance.ReturnObjectToPool(child.gameObject);
                                        objectInstanceReference.Remove(child.gameObject);
                                        Logger.Log($@"<移除> {part.ToString()} , {child.name}", Logger.LogLevel.MESSAGE, "white", "ChangePart", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 488);
                                    }
                                }
                                else
                                {
                                    ObjectPoolManager.Instance.ReturnObjectToPool(child.gameObject);
                                    objectInstanceReference.Remove(child.gameObject);
                                    Logger.Log($@"<移除> {part.ToString()} , {child.name}", Logger.LogLevel.MESSAGE, "white", "ChangePart", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 488);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs the part, the child count at that moment and the failing
                                // index, then continues with the next index.
                                Logger.LogError($@"{part}, {this[part].childCount}, {i}", "ChangePart", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 493);
                                Logger.LogError(ex, "ChangePart", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 494);
                            }
                        }
                    }
                }
                return null;
            }

            var accessory = ObjectPoolManager.Instance.GetObjectFromPool(accessoryName);

            if (accessory == null)
            {
                return null;
            }
            // The object is recorded before it is parented, so OnDisabled returns it even if a
            // later step throws.
            objectInstanceReference.Add(accessory);

            // Assigning transform.parent keeps the world transform and rewrites localScale. The
            // prefab's own local scale is therefore saved and restored, so the object keeps its
            // authored size under the bone.
            Vector3 localScale = accessory.transform.localScale;

            accessory.transform.parent = this[part];
            accessory.transform.localPosition = Vector3.zero;
            accessory.transform.localRotation = Quaternion.identity;
            accessory.transform.localScale = localScale;

            // Every transform under the accessory takes the attach point's layer. If the attach
            // point is missing, the accessory has no parent and only an error is logged.
            if (this[part])
                accessory.transform.Traversal(child => child.gameObject.layer = this[part].gameObject.layer);
            else
                Logger.LogError("Part of " + part + " SkinnedMeshRenderer not found !!", "ChangePart", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs",520);

            List<DynamicBoneCollider> colliders = new List<DynamicBoneCollider>();

            // Chooses which body colliders an accessory's DynamicBones should hit, based on the
            // region the accessory hangs from. addTo skips names that are missing from
            // dynamicBoneColliders.
            switch (part)
            {
                case AttachPointType.ha_Head_F:
                case AttachPointType.ha_Head_L:
                case AttachPointType.ha_Head_R:
                    void addTo(string name)
                    {
                        if (dynamicBoneColliders.ContainsKey(name))
                        {
                            colliders.Add(dynamicBoneColliders[name]);
                        }
                    }
                    addTo("Bip001 Spine");
                    addTo("Bip001 Spine1");
                    addTo("Bip001 Neck");
                    addTo("Bip001 Head");
                    addTo("Bip001 L Clavicle");
                    addTo("Bip001 R Clavicle");
                    addTo("Bip001 L UpperArm");
                    addTo("Bip001 R UpperArm");
                    break;
                case AttachPointType.ha_UpperArm_L:
                case AttachPointType.ha_UpperArm_R:
                    addTo("Bip001 Pelvis");
                    addTo("Bip001 Spine");
                    addTo("Bip001 Spine1");
                    break;
                case AttachPointType.ha_Spine1_F:
                    addTo("Bip001 Spine");
                    addTo("Bip001 Spine1");
                    break;
                case AttachPointType.ha_Spine1_B:
                case AttachPointType.ha_Spine1_BL:
                case AttachPointType.ha_Spine1_BR:
                    addTo("Bip001 Spine");
                    addTo("Bip001 Spine1");
                    addTo("Bip001 Pelvis");
                    break;
                case AttachPointType.ha_Pelvis_F:
                case AttachPointType.ha_Pelvis_L:
                case AttachPointType.ha_Pelvis_R:
                case AttachPointType.ha_Pelvis_B:
                case AttachPointType.ha_Pelvis_BL:
                case AttachPointType.ha_Pelvis_BR:
                    addTo("Bip001 Pelvis");
                    addTo("Bip001 Spine");
                    addTo("Bip001 L Thigh");
                    addTo("Bip001 R Thigh");
                    addTo("Bip001 L Calf");
                    addTo("Bip001 R Calf");
                    break;
                // Clavicle and unlisted slots get no colliders, so their DynamicBones keep the
                // colliders the prefab carries.
                case AttachPointType.ha_Clavicle_L:
                    break;
                case AttachPointType.ha_Clavicle_R:
                    break;
                default:
                    break;
            }

            // Every DynamicBone in the accessory gets the same list instance, which replaces its
            // own collider list.
            if (colliders.Count > 0)
            {
                var dynamicBones = accessory.GetComponentsInChildren<DynamicBone>();
                foreach (var item in dynamicBones)
                {
                    item.m_Colliders = colliders;
                }

            }


            return accessory;
        }

        /// <summary>
        /// Swaps a skinned part from a pooled prefab. body0, feet0 and foot0 also fill their
        /// overlay renderer (body, feet, foot) from the same prefab, so base and overlay come from
        /// one model. A null prefab leaves the part untouched; a loaded prefab is recorded so it is
        /// returned on disable.
        /// </summary>
        public void ChangePart(RendererType part, string modelName)
        {
            var instance = ObjectPoolManager.Instance.GetPrefabFromPool(modelName);

            if (instance == null)
            {
                return;
            }
            prefabsReferences.Add(modelName);
            _ChangePart(part, instance);
            switch (part)
            {
                case RendererType.body0:
                    _ChangePart(RendererType.body, instance);
                    break;
                case RendererType.feet0:
                    _ChangePart(RendererType.feet, instance);
                    break;
                case RendererType.foot0:
                    _ChangePart(RendererType.foot, instance);
                    break;
            }
        }

        /// <summary>
        /// Copies the matching child renderer from the prefab onto the avatar part. The part's mesh
        /// is cleared in three cases: the prefab has no child of that name, the child has no
        /// renderer, or the prefab is a base model (name contains 00000) and the part name has no
        /// 0. The last case means base models dress only the base parts. Extra bones from the
        /// previous mesh that the new mesh doesn't use are destroyed.
        /// </summary>
        [Sample]
        private void _ChangePart(RendererType part, GameObject go)
        {
            if (transforms == null)
            {
                return;
            }
            if (this[part] == null)
            {
                return;
            }

            string partName = part.GetName();
            Transform source = go.transform.Find(partName);
            if (source == null)
            {
                this[part].sharedMesh = null;
                return;
            }

            SkinnedMeshRenderer sourceRenderer = source.GetComponent<SkinnedMeshRenderer>();
            if (sourceRenderer == null)
            {
                this[part].sharedMesh = null;
                return;
            }

            // 素體模型只保留帶 0 的基礎部位
            if (go.name.Contains("00000") && !partName.Contains("0") && part != RendererType.none)
            {
                this[part].sharedMesh = null;
                return;
            }

            try
            {
                // Example: the old extra bones are [Hair_A, Hair_B] and the new mesh needs Hair_B
                // and Hair_C. CopySkinnedMeshRenderer rebuilds Hair_B and Hair_C and returns both
                // names. The loop then destroys only Hair_A, and extraBone[part] becomes [Hair_B,
                // Hair_C].
                List<string> newBones = CopySkinnedMeshRenderer(sourceRenderer, this[part], extraBone[part]);
                foreach (string bone in extraBone[part])
                {
                    bool found = false;
                    foreach (string newBone in newBones)
                    {
                        if (bone == newBone)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        Fenratro.Utility.Extensions.Destroy(transforms[bone].gameObject);
                        transforms.Remove(bone);
                    }
                }
                extraBone[part] = newBones;
            }
            catch (Exception ex)
            {
                Logger.LogError(rootObj.name, "_ChangePart", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 696);
                Logger.LogError(ex, "_ChangePart", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 697);
            }
        }

        /// <summary> 將 src 的網格、材質與動態骨骼套用到 dst，回傳新建立的額外骨骼名稱 </summary>
        [Sample]
        private List<string> CopySkinnedMeshRenderer(SkinnedMeshRenderer src, SkinnedMeshRenderer dst, List<string> extraBone)
        {
            if (src == null)
            {
                throw new ArgumentNullException("src");
            }
            if (dst == null)
            {
                throw new ArgumentNullException("dst");
            }

            // Existing bones are searched under dst's parent, not the whole avatar; when names
            // repeat, the first transform of each name is kept.
            Dictionary<string, Transform> targetBones = new Dictionary<string, Transform>();
            foreach (Transform item in dst.transform.parent.GetComponentsInChildren<Transform>())
            {
                if (!targetBones.ContainsKey(item.name))
                {
                    targetBones.Add(item.name, item.transform);
                }
            }

            // Source bones keyed by name, skipping null slots and repeated names.
            Dictionary<string, Transform> sourceBones = new Dictionary<string, Transform>();
            foreach (Transform bone in src.bones)
            {
                if (bone != null && !sourceBones.ContainsKey(bone.name))
                {
                    sourceBones.Add(bone.name, bone.transform);
                }
            }

            Dictionary<string, Transform> boneMap = new Dictionary<string, Transform>();
            List<Transform> createdBones = new List<Transform>();
            List<string> createdNames = new List<string>();
            foreach (KeyValuePair<string, Transform> item in sourceBones)
            {
                // A bone is reused only if the avatar already has it and this part did not create
                // it as an extra bone last time; the part's earlier extra bones are always
                // rebuilt. Every other bone becomes a new GameObject that replaces any transform
                // of the same name in transforms and destroys it.
                bool reuse = targetBones.ContainsKey(item.Key) && !extraBone.Contains(item.Key);

                if (reuse)
                {
                    boneMap.Add(item.Key, targetBones[item.Key]);
                }
                else
                {
                    GameObject boneObject = new GameObject(item.Key);
                    createdBones.Add(boneObject.transform);
                    boneMap.Add(item.Key, boneObject.transform);
                    createdNames.Add(item.Key);
                    if (transforms.ContainsKey(item.Key))
                    {
                        Fenratro.Utility.Extensions.Destroy(transforms[item.Key].gameObject);
                        transforms.Remove(item.Key);
                    }
                    transforms.Add(item.Key, boneObject.transform);
                }
            }

            // Second pass, run once all bones exist. Each created bone is parented to the mapped
            // bone of its source parent, which may be another created bone or a skeleton bone, and
            // takes the source's local pose. A bone whose source parent is not among the source
            // bones is skipped and stays without a parent.
            foreach (Transform bone in createdBones)
            {
                try
                {
                    Transform source = sourceBones[bone.name];
                    string parentName = source.parent.name;
                    if (!boneMap.ContainsKey(parentName))
                    {
                        continue;
                    }
                    bone.parent = boneMap[parentName];
                    bone.localPosition = source.localPosition;
                    bone.localRotation = source.localRotation;
                    bone.localScale = source.localScale;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "CopySkinnedMeshRenderer", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 798);
                }
            }

            // Keeps the source bone order index for index, because the mesh's bone weights refer
            // to bones by index; null slots stay null.
            Transform[] bones = new Transform[src.bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                if (src.bones[i] != null)
                {
                    bones[i] = boneMap[src.bones[i].name];
                }
            }
            dst.bones = bones;
            dst.sharedMesh = src.sharedMesh;
            dst.materials = src.sharedMaterials;
            dst.material = src.sharedMaterial;

            // Colliders under the source root bone are copied onto avatar transforms with the same
            // names, reusing an existing collider or adding one, and are registered in
            // dynamicBoneColliders. This runs before the DynamicBone copy so the collider
            // remapping below can find them.
            foreach (DynamicBoneCollider collider in src.rootBone.GetComponentsInChildren<DynamicBoneCollider>())
            {
                if (!transforms.ContainsKey(collider.name))
                {
                    continue;
                }
                GameObject owner = transforms[collider.name].gameObject;
                DynamicBoneCollider copy = owner.GetComponent<DynamicBoneCollider>() ?? owner.AddComponent<DynamicBoneCollider>();
                collider.CopyMemberTo(copy);
                if (dynamicBoneColliders.ContainsKey(owner.name))
                {
                    dynamicBoneColliders[owner.name] = copy;
                }
                else
                {
                    dynamicBoneColliders.Add(owner.name, copy);
                }
            }

            // Old DynamicBones on the destination are dropped from the list and destroyed;
            // Object.Destroy takes effect at the end of the frame.
            DynamicBone[] sourceDynamicBones = src.GetComponents<DynamicBone>();
            foreach (DynamicBone old in dst.GetComponents<DynamicBone>())
            {
                dynamicBones.Remove(old);
                UnityEngine.Object.Destroy(old);
            }

            // Each source DynamicBone is cloned onto dst. Its root, colliders, exclusions and
            // reference object are then pointed at the avatar's transforms of the same names. A
            // collider or exclusion with no matching avatar transform is dropped from its list.
            // Root and reference object keep their copied value when there is no match.
            foreach (DynamicBone source in sourceDynamicBones)
            {
                if (!source)
                {
                    continue;
                }

                DynamicBone copy = dst.gameObject.AddComponent<DynamicBone>();
                if (copy)
                {
                    dynamicBones.Add(copy);
                }
                source.CopyMemberTo(copy);

                if (source.m_Root && transforms.ContainsKey(source.m_Root.name))
                {
                    copy.m_Root = transforms[source.m_Root.name];
                }

                if (source.m_Colliders != null)
                {
                    copy.m_Colliders = new List<DynamicBoneCollider>();
                    foreach (DynamicBoneCollider collider in source.m_Colliders)
                    {
                        if (collider != null && transforms.ContainsKey(collider.name))
                        {
                            copy.m_Colliders.Add(transforms[collider.name].GetComponent<DynamicBoneCollider>());
                        }
                    }
                }

                if (source.m_Exclusions != null)
                {
                    copy.m_Exclusions = new List<Transform>();
                    foreach (Transform exclusion in source.m_Exclusions)
                    {
                        if (exclusion != null && transforms.ContainsKey(exclusion.name))
                        {
                            copy.m_Exclusions.Add(transforms[exclusion.name]);
                        }
                    }
                }

                if (source.m_ReferenceObject && transforms.ContainsKey(source.m_ReferenceObject.name))
                {
                    copy.m_ReferenceObject = transforms[source.m_ReferenceObject.name];
                }
            }

            // Names of the bones created for this mesh; _ChangePart stores them as the part's
            // extra bones.
            return createdNames;
        }

        /// <summary>
        /// Skin tint is a linear blend between a dark colour and a light colour, with color clamped
        /// to 0–1. 0 gives the dark end and any value of 1 or more gives the light end. At 0.5 the
        /// red channel is (0x6D+0xFF)/2 = 182 of 255. Any exception, such as one caused by a
        /// missing renderer, is swallowed, which lets callers loop over every RendererType.
        /// </summary>
        public void ChangeSkinColor(RendererType part, float color)
        {
            try
            {
                Color low = new Color(0x6D / 255f, 0x52 / 255f, 0x48 / 255f, 1f);
                Color hight = new Color(0xFF / 255f, 0xE5 / 255f, 0xC8 / 255f, 1f);
                float r = Mathf.Clamp01(color);
                Color skinColor = Color.Lerp(low, hight, r);
                this[part].material.SetColor("_Color", skinColor);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the wrinkle normal strength on the part's material; a missing part is ignored.
        /// </summary>
        public void ChangeWrinkle(RendererType part, float value)
        {
            if (this[part] == null)
            {
                return;
            }

            this[part].material.SetFloat("_wrinkleNormal", value);
        }

        /// <summary>
        /// Scar i goes into texture slot _scar{i} with its offset, rotation and scale. Lips then
        /// fill _scar3 and makeup fills _scar4, so only scars at indices 0 to 2 keep their own
        /// slot. Reading .material gives the renderer its own material instance.
        /// </summary>
        public void ChangeScar(RendererType part, List<Scar> scarParams, float value, string lips, string makeUp)
        {
            if (this[part] == null)
            {
                return;
            }

            Material material = this[part].material;
            for (int i = 0; i < scarParams.Count; i++)
            {
                Scar scar = scarParams[i];
                string name = "_scar" + i;
                ChangeTexture(material, scar.TextureName, name);
                material.SetTextureOffset(name, new Vector4(scar.Offset.x, scar.Offset.y));
                material.SetFloat("_scarRotation" + i, scar.Rotation);
                material.SetTextureScale(name, new Vector4(scar.Scale.x, scar.Scale.y));
            }
            ChangeTexture(material, lips, name: "_scar3");
            ChangeTexture(material, makeUp, name: "_scar4");
        }

        /// <summary>
        /// The texture folder is the name's prefix before the first underscore: "abc_01" loads
        /// Character/ma_Materials/Textures/abc/abc_01.png. An empty name or a failed load sets the
        /// slot to null, which clears any earlier texture.
        /// </summary>
        public void ChangeTexture(Material material, string texName, string name)
        {
            Texture2D tex = null;

            if (!string.IsNullOrEmpty(texName) && material != null)
            {
                string dirName = string.Empty;
                int index = texName.IndexOf("_");
                dirName = texName.Substring(0, index);

                string path = "Character/ma_Materials/Textures/" + dirName + "/" + texName + ".png";
                try
                {
                    tex = Game.Resource.Load<Texture2D>(path);
                    if (tex == null)
                    {
                        Logger.Log("Can't find ScarTexture:" + texName, Logger.LogLevel.MESSAGE, "white", "ChangeTexture", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 956);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, Logger.LogLevel.MESSAGE, "white", "ChangeTexture", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 967);
                }
            }
            material.SetTexture(name, tex);
        }

        /// <summary>
        /// Attaches one pooled beard object to ha_Head_F, hides all its children, then shows only
        /// the named ones. A null or empty list attaches nothing and leaves any existing beard as
        /// it is.
        /// </summary>
        public void ChangeBeard(List<string> beards)
        {
            if (beards != null && beards.Count > 0)
            {
                var accessory = ObjectPoolManager.Instance.GetObjectFromPool("Character/ma00000/Prefab/ma00000_beard.prefab");

                if (accessory == null)
                {
                    return;
                }
                objectInstanceReference.Add(accessory);
                accessory.transform.parent = this[AttachPointType.ha_Head_F];
                accessory.transform.localPosition = Vector3.zero;
                accessory.transform.localRotation = Quaternion.identity;

                for (int i = 0; i < accessory.transform.childCount; i++)
                {
                    accessory.transform.GetChild(i).gameObject.SetActive(false);
                }
                foreach (string name in beards)//物件的鬍子控制
                {
                    _ChangeBeard(accessory, name);
                }
            }
        }
        /// <summary>
        /// The name must match a child of the beard object; otherwise Find returns null and the
        /// call throws.
        /// </summary>
        public void _ChangeBeard(GameObject beard, string beardName)
        {
            beard.transform.Find(beardName).gameObject.SetActive(true);
        }

        /// <summary>
        /// Writes the three part colours to _color1, _color2 and _color3, then sets the opacity; a
        /// missing part is ignored.
        /// </summary>
        public void ChangePartColor(RendererType part, PartColor partColor)
        {
            if (this[part] == null)
            {
                return;
            }

            Color[] colors = new Color[3] { partColor.Color1, partColor.Color2, partColor.Color3 };
            Material material = this[part].material;
            for (int i = 0; i < colors.Length; i++)
            {
                material.SetColor("_color" + (i + 1), colors[i]);
            }
            material.SetFloat("_opacity", partColor.Opacity);
        }

        /// <summary>
        /// Tints the hair, then every renderer under the first child of ha_Head_F. That child is
        /// the beard when ChangeBeard attached it before any other head-front item.
        /// </summary>
        public void ChangeHairColor(Color color)
        {
            if (this[RendererType.hair] == null)
            {
                return;
            }
            this[RendererType.hair].material.SetColor("_HairTint", color);

            if (this[AttachPointType.ha_Head_F].childCount > 0)
            {
                // 鬍子染髮
                var hairBeardchildren = this[AttachPointType.ha_Head_F].GetChild(0).GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int i = 0; i < hairBeardchildren.Length; i++)
                {
                    hairBeardchildren[i].material.SetColor("_HairTint", color);
                }
            }
        }

        public void ChangeObesity(RendererType part, float value)
        {
            if (this[part] == null)
            {
                return;
            }
            this[part].material.SetFloat("_obesityNormal", value);
        }

        /// <summary>
        /// The setter goes through CheckCharacter, which rewires the event handlers; the getter
        /// returns the bound character or null.
        /// </summary>
        private ICharacter characterData
        {
            get
            {
                return _characterData;
            }
            set
            {
                CheckCharacter(value);
            }
        }
        private ICharacter _characterData;

        /// <summary>
        /// A different hash counts as a different character: the old handlers are removed, the new
        /// character is stored and its equipment and property events are hooked. Binding the same
        /// character again does nothing, so handlers are not added twice.
        /// </summary>
        private void CheckCharacter(ICharacter data)
        {
            if (data.GetHashCode() != _lastHash)
            {
                RemoveListener();

                _characterData = data;

                if (data != null)
                {
                    _lastHash = data.GetHashCode();
                    _characterData.Equip.ValueChanged += ChangeEquipment;
                    _characterData.PropertyChanged += _characterData_PropertyChanged;
                }
                else
                {
                    RemoveCharacterData();
                }
            }

        }

        private void RemoveListener()
        {
            if (_characterData != null)
            {
                _characterData.Equip.ValueChanged -= ChangeEquipment;
                _characterData.PropertyChanged -= _characterData_PropertyChanged;
            }
        }

        /// <summary>
        /// A change of weapon-holding mode rebuilds both weapons, because ChangeWeapon places held
        /// weapons at the hand attach points. The layer is then reapplied.
        /// </summary>
        private void _characterData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TakeWeaponMode")
            {
                ChangeBothWeapon(false, EquipType.MajorWeapon, null);
                SetLayer();
            }
        }
        /// <summary>
        /// Binds a character and its layer, then passes every current equipment slot through
        /// ChangeEquipment as if each item had just been equipped, so the model matches the
        /// equipment.
        /// </summary>
        public void SetCharacterData(ICharacter data, int avatarLayer = int.MinValue)
        {
            characterData = data;
            layer = avatarLayer;

            if (characterData.Equip != null)
            {
                // 依據當前裝備初始化模型
                foreach (var item in characterData.Equip)
                {
                    ChangeEquipment(item.Key, null, item.Value);
                }
            }
        }

        /// <summary> 移除角色相關，角色不存在 </summary>
        public void RemoveCharacterData()
        {
            // Unhooks events, returns every weapon object to the pool and resets the hash, so the
            // next SetCharacterData counts as a new character.
            RemoveListener();

            // 刪除已存在武器
            if (equipments.Count > 0)
            {
                // The keys are copied first because RemoveWeapon removes entries from equipments
                // during the loop.
                List<EquipType> list = new List<EquipType>(equipments.Keys);
                foreach (var item in list)
                {
                    RemoveWeapon(item);
                }
                equipments.Clear();
            }

            _lastHash = int.MinValue;
            _characterData = null;
        }

        /// <summary>
        /// Removes both weapons and creates them again. A newly equipped major or minor weapon uses
        /// the passed item and takes the other hand from the character's equipment; otherwise both
        /// come from the equipment, minor first. A quiver is shown while either hand holds a bow
        /// and is removed otherwise.
        /// </summary>
        private void ChangeBothWeapon(bool isNew = false, EquipType type = EquipType.MajorWeapon, InventoryEx equip = null)
        {
            RemoveWeapon(EquipType.MajorWeapon);
            RemoveWeapon(EquipType.MinorWeapon);

            // 主副武器顯示順序

            if (type == EquipType.MajorWeapon && isNew)
            {
                ChangeWeapon(EquipType.MajorWeapon, equip);
                ChangeWeapon(EquipType.MinorWeapon, characterData.Equip[EquipType.MinorWeapon]);
            }
            else if (type == EquipType.MinorWeapon && isNew)
            {
                ChangeWeapon(EquipType.MajorWeapon, characterData.Equip[EquipType.MajorWeapon]);
                ChangeWeapon(EquipType.MinorWeapon, equip);
            }
            else
            {
                // 防繞線，副武器先顯示
                ChangeWeapon(EquipType.MinorWeapon, characterData.Equip[EquipType.MinorWeapon]);
                ChangeWeapon(EquipType.MajorWeapon, characterData.Equip[EquipType.MajorWeapon]);
            }

            if (Weapon.GetEquipItemType(characterData.Equip[EquipType.MajorWeapon]) == InventoryType.Bow_Weapon ||
                Weapon.GetEquipItemType(characterData.Equip[EquipType.MinorWeapon]) == InventoryType.Bow_Weapon)
            {
                EquipQuiver();
            }
            else
            {
                RemoveQuiver();
            }
        }

        private void RemoveQuiver()
        {
            if (quiver != null)
            {
                ObjectPoolManager.Instance.ReturnObjectToPool(quiver);
                objectInstanceReference.Remove(quiver);
                quiver = null;
            }
        }

        /// <summary>
        /// Does nothing if a quiver is already attached. Otherwise it attaches the configured
        /// default quiver at ha_Pelvis_B through ChangePart, so the quiver is pooled and tracked
        /// like any accessory.
        /// </summary>
        private void EquipQuiver()
        {
            if (quiver != null && objectInstanceReference.Contains(quiver))
                return;

            string path = "Character/All_Accessories/Prefab/" + GameConfig.DefaultQuiver + ".prefab";
            try
            {
                GameObject go = ChangePart(AttachPointType.ha_Pelvis_B, path);
                if (go != null)
                {
                    quiver = go;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogError("增加箭袋時發生錯誤" + ex, "EquipQuiver", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1197);
            }

        }

        /// <summary>
        /// Returns the slot's weapon object and any split-off hand piece to the pool with the extra
        /// flag set, and stops tracking both; a slot with neither does nothing.
        /// </summary>
        private void RemoveWeapon(EquipType type)
        {
            if (equipments.Count > 0 && equipments.ContainsKey(type))
            {
                GameObject go = equipments[type];
                equipments.Remove(type);
                ObjectPoolManager.Instance.ReturnObjectToPool(go, true);
                objectInstanceReference.Remove(go);
            }

            if (weaponBodies.Count > 0 && weaponBodies.ContainsKey(type))
            {
                GameObject go = weaponBodies[type];
                weaponBodies.Remove(type);
                ObjectPoolManager.Instance.ReturnObjectToPool(go, true);
                objectInstanceReference.Remove(go);
            }
        }

        /// <summary>
        /// Handles a slot being emptied. Weapon slots are cleared directly; the rest applies only
        /// to the player. Removing clothes while fashion is worn changes nothing; otherwise the
        /// character's own appearance supplies underwear. Removing fashion shows the equipped
        /// clothes' appearance, or underwear when no clothes are equipped. Each re-dress runs after
        /// the RemoveAttach coroutine has cleared the attach points.
        /// </summary>
        private void RemoveEquipment(EquipType type)
        {
            if (type == EquipType.MajorWeapon || type == EquipType.MinorWeapon)
            {
                RemoveWeapon(type);
                return;
            }

            if (characterData.Id == GameConfig.PlayerTag)
            {
                if (type == EquipType.Cloth)
                {
                    if (characterData.Equip[EquipType.Fashion] != null)
                    {
                        // 穿著時裝時不處理
                        return;
                    }
                    string appearanceId = characterData.AppearanceID;

                    if (!string.IsNullOrEmpty(appearanceId))
                    {
                        var unequip = Game.Data.Get<AppearanceItem>(appearanceId);
                        Game.Updater.StartCoroutine(RemoveAttach(() =>
                        {
                            ChangeUnderwear(unequip);
                        }
                        ));
                    }
                }
                else if (type == EquipType.Fashion)
                {
                    InventoryEx armor = characterData.Equip[EquipType.Cloth];
                    if (armor != null && armor.Item != null)
                    {
                        EquipInventoryItem equip = armor.Item as EquipInventoryItem;
                        string modelName = equip.ModelName;
                        if (string.IsNullOrEmpty(modelName))
                        {
                            Logger.LogError("無法取得外觀編號，是空值或錯誤：" + equip.Id, "RemoveEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1266);
                            return;
                        }
                        var onEquip = Game.Data.Get<AppearanceItem>(modelName);
                        if (onEquip == null)
                        {
                            Logger.LogError("無法取得外觀編號" + modelName + "，：" + equip.Id, "RemoveEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1273);
                            return;
                        }
                        Game.Updater.StartCoroutine(RemoveAttach(() =>
                        {
                            ChangeFashion(onEquip);
                        }
                        ));
                        return;
                    }

                    // 皆無護甲則穿著內衣
                    string appearanceId = characterData.AppearanceID;

                    if (!string.IsNullOrEmpty(appearanceId))
                    {
                        var unequip = Game.Data.Get<AppearanceItem>(appearanceId);
                        Game.Updater.StartCoroutine(RemoveAttach(() =>
                        {
                            ChangeUnderwear(unequip);
                        }
                        ));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses an underwear model by the appearance's model prefix (ma, wa, ka), or uses the
        /// appearance's own model path otherwise. If that resource is missing, it falls back to the
        /// human model path for the appearance. Skin colour, weapons and layer are applied only
        /// after all three part loads have finished.
        /// </summary>
        private async void ChangeUnderwear(AppearanceItem appearanceItem)
        {
            var key = GameConfig.DefaultBaseModelPath;
            var fallbackPath = string.Format(GameConfig.HumanModelPathFormat, appearanceItem.ModelName);
            if (appearanceItem != null && !string.IsNullOrEmpty(appearanceItem.ModelName))
            {
                if (appearanceItem.ModelName.StartsWith("ma"))
                {
                    key = GameConfig.ManUnderWear;
                }
                else if (appearanceItem.ModelName.StartsWith("wa"))
                {
                    key = GameConfig.WomanUnderWear;
                }
                else if (appearanceItem.ModelName.StartsWith("ka"))
                {
                    key = GameConfig.KidUnderWear;
                }
                else
                {
                    key = string.Format(GameConfig.HumanModelPathFormat, appearanceItem.ModelName);
                }
            }

            if (!Game.Resource.CheckHasResource(key))
            {
                Logger.LogError("找不到內衣模型 (" + key + ")，先用素體代替", "ChangeUnderwear", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1331);
                key = fallbackPath;
            }

            // All three loads start before any await, so they run at the same time, and each
            // retries with the fallback path if its prefab lacks the part. Awaiting them in order
            // only waits until all three are done.
            var bodyTask = ChangePartAsync(RendererType.body0, key, fallbackPath);
            var feetTask = ChangePartAsync(RendererType.feet0, key, fallbackPath);
            var footTask = ChangePartAsync(RendererType.foot0, key, fallbackPath);

            await bodyTask;
            await feetTask;
            await footTask;

            float skinColor = appearanceItem.SkinColor;
            foreach (RendererType type in Enum.GetValues(typeof(RendererType)))
            {
                ChangeSkinColor(type, skinColor);
            }

            ChangeBothWeapon(false, EquipType.MajorWeapon, null);

            SetLayer();
        }

        /// <summary>
        /// Reacts to a slot change. Weapon slots rebuild both hands. For the player, clothes or
        /// fashion replace the whole outfit once RemoveAttach has cleared the attach points.
        /// Fashion takes precedence, so equipping clothes while fashion is worn changes nothing,
        /// and emptying either slot goes through RemoveEquipment. Items without an equipment entry
        /// or a known appearance are logged and skipped.
        /// </summary>
        private void ChangeEquipment(EquipType type, InventoryEx equip)
        {
            if (type == EquipType.MajorWeapon || type == EquipType.MinorWeapon)
            {
                ChangeBothWeapon(true, type, equip);
            }
            else if (characterData.Id == GameConfig.PlayerTag)
            {
                if (type == EquipType.Cloth)
                {
                    if (equip == null)
                    {
                        // 穿著內衣
                        RemoveEquipment(type);
                        return;
                    }

                    InventoryItem inventoryItem = equip.Item;
                    if (inventoryItem == null)
                    {
                        Logger.LogError("找不到要更換的護甲Item", "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1380);
                        return;
                    }

                    if (!(inventoryItem is EquipInventoryItem))
                    {
                        Logger.LogError("物品" + inventoryItem.Id + "不是裝備", "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1387);
                        return;
                    }

                    if (characterData.Equip[EquipType.Fashion] != null)
                    {
                        return;
                    }

                    EquipInventoryItem equip2 = inventoryItem as EquipInventoryItem;
                    string modelName = equip2.ModelName;
                    if (string.IsNullOrEmpty(modelName))
                    {
                        Logger.LogError("護甲" + equip2.Id + "沒有填外觀編號", "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1400);
                        return;
                    }

                    var appearance = Game.Data.Get<AppearanceItem>(modelName);
                    if (appearance == null)
                    {

                        Logger.LogError("護甲" + equip2.Id + "的外觀編號錯誤：" + modelName, "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1406);
                        return;
                    }
                    Game.Updater.StartCoroutine(RemoveAttach(() =>
                    {
                        ChangeFashion(appearance);
                    }
                    ));
                }
                else if (type == EquipType.Fashion)
                {

                    if (equip == null)
                    {
                        // 穿著內衣
                        RemoveEquipment(type);
                        return;
                    }
                    InventoryItem inventoryItem2 = equip.Item;
                    if (inventoryItem2 == null)
                    {
                        Logger.LogError("更換時裝，該物品沒有Item", "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1427);
                        return;
                    }
                    if (!(inventoryItem2 is EquipInventoryItem))
                    {
                        Logger.LogError("更換時裝，該物品不是裝備", "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1434);
                        return;
                    }

                    string modelName = (inventoryItem2 as EquipInventoryItem).ModelName;

                    if (string.IsNullOrEmpty(modelName))
                    {
                        Logger.LogError("更換時裝，沒有外觀編號", "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1443);
                        return;
                    }

                    var appearance = Game.Data.Get<AppearanceItem>(modelName);
                    if (appearance == null)
                    {
                        Logger.LogError("更換時裝，錯誤的外觀編號: " + modelName, "ChangeEquipment", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1451);
                        return;
                    }
                    Game.Updater.StartCoroutine(RemoveAttach(() =>
                    {
                        ChangeFashion(appearance);
                    }
                    ));
                }
            }
            // Runs before the coroutine-driven re-dress has finished, so the later steps call
            // SetLayer again themselves.
            SetLayer();
        }
        /// <summary>
        /// Three-argument form for callers that pass the previous and the new item; only the new
        /// one is used.
        /// </summary>
        private void ChangeEquipment(EquipType type, InventoryEx lastInvEx, InventoryEx equip)
        {
            ChangeEquipment(type, equip);
        }

        /// <summary>
        /// Forces the configured layer onto every transform under the root, including newly
        /// attached weapons and parts. A negative layer leaves each part with the layer it was
        /// given.
        /// </summary>
        private void SetLayer()
        {//動態Layer的設定
            if (layer >= 0)
            {
                // The avatar root is used as the root whose children all get the layer.
                Transform[] children = rootObj.GetComponentsInChildren<Transform>();
                foreach (var item in children)
                {
                    item.gameObject.layer = layer;
                }
            }
        }


        /// <summary>
        /// Dresses the player from a fashion or armour appearance. Body, feet and foot load at the
        /// same time, and worn items start loading. Colours come from the appearance or a random
        /// preset, and skin colour from the character's own appearance. Weapons are rebuilt, and
        /// the layer is set once every worn item has finished. This method doesn't clear attach
        /// points; callers run it after RemoveAttach.
        /// </summary>
        private async void ChangeFashion(AppearanceItem appearanceItem)
        {
            string path = string.Format(GameConfig.HumanModelPathFormat, appearanceItem.Body.Random());
            string path2 = string.Format(GameConfig.HumanModelPathFormat, appearanceItem.Feet.Random());
            string path3 = string.Format(GameConfig.HumanModelPathFormat, appearanceItem.Foot.Random());

            var bodyPartF = ChangePartAsync(RendererType.body0, path);
            var feetPartF = ChangePartAsync(RendererType.feet0, path2);
            var footPartF = ChangePartAsync(RendererType.foot0, path3);

            await bodyPartF;
            await feetPartF;
            await footPartF;

            // Worn-item loads are collected and awaited only at the end, so colours and weapons
            // are applied while those items may still be loading.
            var weatPartFs = new List<Task>();
            WearItem wear = appearanceItem.Wearing.Random();
            if (wear != null)
            {
                if (wear.WearParams.Count > 0)
                {
                    foreach (KeyValuePair<AttachPointType, string> item in wear.WearParams)
                    {
                        if (item.Value == string.Empty)
                        {
                            continue;
                        }

                        if (item.Key == AttachPointType.ha_Hand_L || item.Key == AttachPointType.ha_Hand_R)
                        {
                            weatPartFs.Add(ChangePartAsync(item.Key, "Character/All_Weapon/Prefab/" + item.Value + ".prefab"));
                        }
                        else
                        {
                            weatPartFs.Add(ChangePartAsync(item.Key, "Character/All_Accessories/Prefab/" + item.Value + ".prefab"));
                        }
                    }
                }
            }

            PartColor bodyColor = appearanceItem.BodyColor;
            PartColor feetColor = appearanceItem.FeetColor;
            PartColor footColor = appearanceItem.FootColor;

            if (appearanceItem.Colors != null && appearanceItem.Colors.Count > 0)
            {
                PartColorItem randomColor = appearanceItem.Colors.Random();
                bodyColor = randomColor.BodyColor;
                feetColor = randomColor.FeetColor;
                footColor = randomColor.FootColor;
            }

            ChangePartColor(RendererType.body, bodyColor);
            ChangePartColor(RendererType.feet, feetColor);
            ChangePartColor(RendererType.foot, footColor);

            //膚色
            string appearanceId = characterData.AppearanceID;
            var ownAppearance = string.IsNullOrEmpty(appearanceId) ? null : Game.Data.Get<AppearanceItem>(appearanceId);
            if (ownAppearance != null)
            {
                float skinColor = ownAppearance.SkinColor;
                foreach (RendererType type in Enum.GetValues(typeof(RendererType)))
                {
                    ChangeSkinColor(type, skinColor);
                }
            }

            ChangeBothWeapon(false, EquipType.MajorWeapon, null);

            foreach (var task in weatPartFs)
            {
                await task;
            }

            SetLayer();
        }

        /// <summary>
        /// Removes the slot's weapon, then attaches the new item's prefab at the attach point
        /// Weapon.GetAttachPoint returns for its model name. Names starting with "ac" load from
        /// accessories, all others from weapons. A null item, a non-equipment item or an empty
        /// model name leaves the slot empty.
        /// </summary>
        private void ChangeWeapon(EquipType type, InventoryEx equip)
        {
            RemoveWeapon(type);

            if (equip == null)
            {
                return;
            }

            InventoryItem inventoryItem = equip.Item;
            if (inventoryItem == null)
            {
                return;
            }

            if (!(inventoryItem is EquipInventoryItem))
            {
                return;
            }

            EquipInventoryItem equip2 = inventoryItem as EquipInventoryItem;
            string modelName = equip2.ModelName;
            if (string.IsNullOrEmpty(modelName))
            {
                return;
            }

            string prefabPath = string.Empty;
            if (modelName.StartsWith("ac"))
            {
                prefabPath = "Character/All_Accessories/Prefab/" + modelName + ".prefab";
            }
            else
            {
                prefabPath = "Character/All_Weapon/Prefab/" + modelName + ".prefab";
            }

            AttachPointType attachPointType = Weapon.GetAttachPoint(type, modelName);
            try
            {
                GameObject go = ChangePart(attachPointType, prefabPath);

                if (go != null)
                {
                    equipments.Add(type, go);
                }

                // While weapons are held (both hands, or one hand for the major slot), the weapon
                // is moved to the attach point for its item type. If the prefab has a "wpu" body
                // and an "ha_Hand" piece, only the hand piece moves and is tracked in
                // weaponBodies; otherwise the whole object moves. Nothing moves when that attach
                // point equals the one the object was first attached to.
                if (characterData.TakeWeaponMode == TakeWeaponMode.BothHands
                    || (characterData.TakeWeaponMode == TakeWeaponMode.OneHand && type == EquipType.MajorWeapon))
                {
                    bool bodyComplete = false;
                    GameObject weapon = null;
                    foreach (Transform item in go.GetComponentsInChildren<Transform>())
                    {
                        if (item.name.StartsWith("wpu"))
                        {
                            bodyComplete = true;
                        }
                        if (item.name.StartsWith("ha_Hand"))
                        {
                            weapon = item.gameObject;
                        }
                    }

                    var weaponType = Weapon.GetAttachPoint(type, equip2.Type);
                    if (weapon != null && bodyComplete)
                    {
                        weaponBodies.Add(type, weapon);
                        if (weaponType != attachPointType)
                        {
                            weapon.transform.SetParent(this[weaponType]);
                            weapon.transform.localPosition = Vector3.zero;
                            weapon.transform.localRotation = Quaternion.identity;
                        }
                    }
                    else
                    {
                        if (weaponType != attachPointType)
                        {
                            //單手或者雙手武器
                            go.transform.SetParent(this[weaponType]);
                            go.transform.localPosition = Vector3.zero;
                            go.transform.localRotation = Quaternion.identity;
                        }

                        if (weapon != null)
                        {
                            weapon.transform.localPosition = Vector3.zero;
                            weapon.transform.localRotation = Quaternion.identity;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error! Load 模型 Prefab : " + ex, "ChangeWeapon", "D:\\JingYong\\Assets\\Script\\Features\\Wearing\\Avatar.cs", 1664);

            }
        }

        /// <summary>
        /// Coroutine that runs before each outfit change. It drops both weapons, waits to the end
        /// of the frame, then clears every attach point except the beard on ha_Head_F. After a
        /// second end-of-frame wait it runs the action, so the action runs two frame-ends after the
        /// coroutine starts.
        /// </summary>
        private IEnumerator RemoveAttach(Action action)
        {
            RemoveWeapon(EquipType.MajorWeapon);
            RemoveWeapon(EquipType.MinorWeapon);
            yield return new WaitForEndOfFrame();
            foreach (AttachPointType type in Enum.GetValues(typeof(AttachPointType)))
            {
                ChangePart(type, "");
            }
            yield return new WaitForEndOfFrame();
            if (action != null)
            {
                action();
            }
        }
        #endregion
    }

    //异步换装
    public partial class AvatarComponent
    {
        /// <summary>
        /// Appearances that ApplyAsync is currently applying on any avatar. The list is static and
        /// shared by all instances; an entry is removed after OnSuccess runs.
        /// </summary>
        public static List<AppearanceItem> asyncList = new List<AppearanceItem>();

        /// <summary>
        /// Async dressing. Head, hair, body, feet and foot load one after another, and decoration
        /// work is queued at the avatar's position. Colours, morphs and per-part skin settings are
        /// then applied, and scar textures are queued. Unlike Apply, part paths are built even from
        /// empty names, and a part whose prefab comes back null is left unchanged. OnSuccess runs
        /// for any non-null appearance, even when the model prefix is not ma, wa or ka; a null
        /// appearance runs nothing.
        /// </summary>
        public async Task ApplyAsync(AppearanceItem appearance, Action OnSuccess)
        {
            if (appearance != null)
            {
                asyncList.Add(appearance);
                string str = appearance.ModelName;
                if (str.StartsWith("ma") || str.StartsWith("wa") || str.StartsWith("ka"))
                {
                    string hair = appearance.Hair.Random();
                    string body = appearance.Body.Random();
                    string feet = appearance.Feet.Random();
                    string foot = appearance.Foot.Random();

                    await ChangePartAsync(RendererType.head0, "Character/" + appearance.Head + "/Prefab/" + appearance.Head + ".prefab");
                    await ChangePartAsync(RendererType.hair, "Character/" + hair + "/Prefab/" + hair + ".prefab");
                    await ChangePartAsync(RendererType.body0, "Character/" + body + "/Prefab/" + body + ".prefab");
                    await ChangePartAsync(RendererType.feet0, "Character/" + feet + "/Prefab/" + feet + ".prefab");
                    await ChangePartAsync(RendererType.foot0, "Character/" + foot + "/Prefab/" + foot + ".prefab");

                    AsyncTaskQueue.Instance.Add(new AvatarDecorationQueueItem
                    {
                        Priority = PreLoaderType.All,
                        Position = rootObj.transform.position,
                        appearance = appearance,
                        avatar = this
                    });

                    Color hairColor = appearance.HairColor;
                    PartColor bodyColor = appearance.BodyColor;
                    PartColor feetColor = appearance.FeetColor;
                    PartColor footColor = appearance.FootColor;
                    float skinColor = appearance.SkinColor;
                    if (appearance.Colors != null && appearance.Colors.Count > 0)
                    {
                        PartColorItem randomColor = appearance.Colors.Random();
                        hairColor = randomColor.HairColor;
                        bodyColor = randomColor.BodyColor;
                        feetColor = randomColor.FeetColor;
                        footColor = randomColor.FootColor;
                        skinColor = randomColor.SkinColor;
                    }
                    ChangeHairColor(hairColor);
                    ChangePartColor(RendererType.body, bodyColor);
                    ChangePartColor(RendererType.feet, feetColor);
                    ChangePartColor(RendererType.foot, footColor);

                    // Uses the morph's already parsed Params, where Apply parses MorphCodeDes
                    // itself.
                    MorphItem random = appearance.Morph.Random();
                    if (random != null)
                    {
                        ApplyMorph(random.Params);
                    }

                    // Same base-part filter as Apply: a type is handled only if its renderer
                    // exists and its name contains a 0. Scar textures are queued per part on the
                    // async task queue rather than set here.
                    foreach (var item in EnumCacheFor<RendererType>.Members)
                    {
                        if (this[item.value] == null || item.name.LastIndexOf('0') == -1) //這行是所有男女娘最基本的換色
                        {
                            continue;
                        }
                        //改變皮膚顏色
                        ChangeSkinColor(item.value, skinColor);

                        AsyncTaskQueue.Instance.Add(new AvatarScarQueueItem
                        {
                            avatar = this,
                            type = item.value,
                            appearance = appearance,
                            Position = rootObj.transform.position,
                            Priority = PreLoaderType.All
                        });
                        ChangeWrinkle(item.value, appearance.Wrinkle);
                        ChangeObesity(item.value, appearance.Obesity);
                    }
                }
                OnSuccess?.Invoke();
                asyncList.Remove(appearance);
            }
        }

        /// <summary>
        /// Adds the beard, then for each non-empty slot removes one existing child and attaches the
        /// new prefab, awaiting each step in turn. A null wear item does nothing.
        /// </summary>
        public async Task ChangeWearingAsync(WearItem wear)
        {
            if (wear == null)
                return;
            await ChangeBeardAsync(wear.Beard);
            foreach (KeyValuePair<AttachPointType, string> item in wear.WearParams)
            {
                if (item.Value == string.Empty)
                {
                    continue;
                }

                await ChangePartAsync(item.Key, "");
                if (item.Key == AttachPointType.ha_Hand_L || item.Key == AttachPointType.ha_Hand_R)
                {
                    await ChangePartAsync(item.Key, "Character/All_Weapon/Prefab/" + item.Value + ".prefab");
                }
                else
                {
                    await ChangePartAsync(item.Key, "Character/All_Accessories/Prefab/" + item.Value + ".prefab");
                }
            }
        }

        /// <summary>
        /// An empty name removes a single child: child 0, or child 1 when child 0 on ha_Head_F is
        /// the beard. That child is destroyed rather than returned to the pool. A non-empty name
        /// works like ChangePart but skips layer copying and collider wiring.
        /// </summary>
        public async Task<GameObject> ChangePartAsync(AttachPointType part, string accessoryName = "")
        {
            if (accessoryName == string.Empty)
            {
                if (this[part] == null)
                {
                    return null;
                }
                if (this[part].childCount <= 0)
                {
                    return null;
                }

                int zeroChildIndex = 0;
                //鬍子 : ma00000_beard , 0 比 1 更早被初始化
                //如果格子中為鬍子， 更換格子時，更換第 1 個物件而非第 0 個
                if (part == AttachPointType.ha_Head_F && this[part].GetChild(0).name.Contains("beard"))
                {
                    zeroChildIndex = 1;
                    if (this[part].childCount <= 1)
                    {
                        return null;
                    }
                }

                Transform go = this[part].GetChild(zeroChildIndex);
                if (go != null)
                {
                    objectInstanceReference.Remove(go.gameObject);
                    GameObject.Destroy(go.gameObject);
                }
                return null;
            }

            var accessory = await ObjectPoolManager.Instance.GetObjectFromPoolAsync(accessoryName);

            if (accessory == null)
            {
                return null;
            }
            objectInstanceReference.Add(accessory);

            // Same scale preservation as in ChangePart, because assigning the parent rewrites
            // localScale.
            Vector3 localScale = accessory.transform.localScale;

            accessory.transform.parent = this[part];
            accessory.transform.localPosition = Vector3.zero;
            accessory.transform.localRotation = Quaternion.identity;
            accessory.transform.localScale = localScale;
            return accessory;
        }

        /// <summary>
        /// Async swap of a skinned part. For body0, feet0 and foot0 with a bodyPath, a prefab that
        /// has neither the overlay child nor the base child is abandoned, and the part is reloaded
        /// from bodyPath with no further fallback. Both the abandoned path and the fallback stay in
        /// prefabsReferences, so both are returned on disable.
        /// </summary>
        public async Task ChangePartAsync(RendererType part, string partPath, string bodyPath = "")
        {
            var instance = await ObjectPoolManager.Instance.GetPrefabFromPoolAsync(partPath);
            if (instance == null)
            {
                return;
            }
            prefabsReferences.Add(partPath);
            switch (part)
            {
                case RendererType.body0:
                    {
                        if (!string.IsNullOrEmpty(bodyPath))
                        {
                            if (instance.transform.Find(RendererType.body.ToString()) == null)
                            {
                                //如果身體沒有就做個檢查
                                if (instance.transform.Find(part.ToString()) == null)
                                {
                                    await ChangePartAsync(part, bodyPath);
                                    return;
                                }
                            }
                        }
                        // The base part is filled first, then the overlay, both from the same
                        // instance.
                        _ChangePart(part, instance);
                        _ChangePart(RendererType.body, instance);
                        break;
                    }
                case RendererType.feet0:
                    {
                        if (!string.IsNullOrEmpty(bodyPath))
                        {
                            if (instance.transform.Find(RendererType.feet.ToString()) == null)
                            {
                                //如果身體沒有就做個檢查
                                if (instance.transform.Find(part.ToString()) == null)
                                {
                                    await ChangePartAsync(part, bodyPath);
                                    return;
                                }
                            }
                        }
                        _ChangePart(part, instance);
                        _ChangePart(RendererType.feet, instance);
                        break;
                    }
                case RendererType.foot0:
                    {
                        if (!string.IsNullOrEmpty(bodyPath))
                        {
                            if (instance.transform.Find(RendererType.foot.ToString()) == null)
                            {
                                //如果身體沒有就做個檢查
                                if (instance.transform.Find(part.ToString()) == null)
                                {
                                    await ChangePartAsync(part, bodyPath);
                                    return;
                                }
                            }
                        }
                        _ChangePart(part, instance);
                        _ChangePart(RendererType.foot, instance);
                        break;
                    }
                default:
                    _ChangePart(part, instance);
                    break;
            }
        }


        /// <summary> 改變Texture，依據名稱，取得前綴為目錄 </summary>
        private async Task ChangeTextureAsync(Material material, string texName, string name)
        {
            // Skips an empty name or a null material without touching the slot; the sync
            // ChangeTexture clears the slot instead. The folder is the name's prefix before the
            // first underscore. A fetched texture is recorded so OnDisabled returns it to the
            // pool.
            if (texName.IsNullOrEmpty() || material == null)
            {
                return;
            }
            int index = texName.IndexOf("_");
            string dirName = texName.Substring(0, index);

            string path = "Character/ma_Materials/Textures/" + dirName + "/" + texName + ".png";
            var tex = await TexturePoolManager.Instance.GetTextureAsync(path);
            if (tex != null)
            {
                textureReferences.Add(tex);
                material.SetTexture(name, tex);
            }

        }

        /// <summary>
        /// Async form of ChangeBeard: fetches the beard object, parents it to ha_Head_F, hides all
        /// its children and shows the named ones.
        /// </summary>
        public async Task ChangeBeardAsync(List<string> beards)
        {
            if (beards == null || beards.Count == 0)
            {
                return;
            }
            var accessory = await ObjectPoolManager.Instance.GetObjectFromPoolAsync("Character/ma00000/Prefab/ma00000_beard.prefab", null, 1, null, true);

            if (accessory == null)
            {
                return;
            }
            objectInstanceReference.Add(accessory);
            accessory.transform.parent = this[AttachPointType.ha_Head_F];
            accessory.transform.localPosition = Vector3.zero;
            accessory.transform.localRotation = Quaternion.identity;


            for (int i = 0; i < accessory.transform.childCount; i++)
            {
                accessory.transform.GetChild(i).gameObject.SetActive(false);
            }
            foreach (string item in beards)
            {
                _ChangeBeard(accessory, item);
            }
        }

        /// <summary>
        /// Async form of ChangeScar, driven by the appearance. Scars load one at a time into _scar0
        /// and upward, then lips go into _scar3 and makeup into _scar4. Each scar's offset,
        /// rotation and scale are set after its texture await.
        /// </summary>
        public async Task ChangeScarAsync(RendererType part, AppearanceItem appearance)
        {
            if (this[part] == null)
            {
                return;
            }
            Material material = this[part].material;

            if (appearance.ScaeParams.HasData())
            {
                for (int i = 0; i < appearance.ScaeParams.Count; i++)
                {
                    Scar scar = appearance.ScaeParams[i];
                    string name = "_scar" + i;
                    await ChangeTextureAsync(material, scar.TextureName, name);
                    material.SetTextureOffset(name, new Vector4(scar.Offset.x, scar.Offset.y));
                    material.SetFloat("_scarRotation" + i, scar.Rotation);
                    material.SetTextureScale(name, new Vector4(scar.Scale.x, scar.Scale.y));
                }
            }

            await ChangeTextureAsync(material, appearance.Lips, "_scar3");
            await ChangeTextureAsync(material, appearance.MakeUp, "_scar4");
        }

        /// <summary>
        /// Tells whether any scar, lip or makeup texture is not yet in the texture pool cache, and
        /// returns true at the first uncached name. Null scars and scars without a texture name are
        /// skipped.
        /// </summary>
        public bool IsNeedLoadingScar(AppearanceItem appearance)
        {

            var manager = TexturePoolManager.Instance;

            //若傷疤列表中有存在資料時
            if (appearance.ScaeParams.HasData())
            {
                for (int i = 0; i < appearance.ScaeParams.Count; i++)
                {
                    if (appearance.ScaeParams[i] == null || appearance.ScaeParams[i].TextureName.IsNullOrEmpty())
                    {
                        continue;
                    }

                    if (!manager.IsCached(appearance.ScaeParams[i].TextureName))
                    {
                        return true;
                    }
                }
            }

            if (!manager.IsCached(appearance.Lips))
            {
                return true;
            }

            if (!manager.IsCached(appearance.MakeUp))
            {
                return true;
            }

            return false;
        }
    }
}
