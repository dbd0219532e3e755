/*
 * Shows a character's 3D model in a UI view that renders only one layer. On Start it turns off an
 * enabled NGSS_ContactShadows found in the scene and limits the child camera and light to LayerId;
 * OnDestroy turns those shadows back on. SetAvatar replaces any current avatar: it picks a model
 * path from the appearance row, takes the model from the object pool under AvatarTarget, applies
 * appearance, character data and animator, adjusts some hair materials, and moves the model onto
 * LayerId. RemoveAvatar releases the avatar and runs both before each new one and on destroy.
 */
using System;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Utility.Pool;
using Logger = Fenratro.Logger;
using Fenratro.Features;
using Fenratro.Features.Wearing;

namespace Fenratro.UI
{
    public class Show3DModel : MonoBehaviour
    {
        [SerializeField]
        public Transform AvatarTarget;
        /// <summary>
        /// Layer for the model, camera and light; Start turns it into the mask 1 &lt;&lt; LayerId,
        /// so it must lie in 0 to 31 (for example 8 gives mask 256).
        /// </summary>
        [SerializeField]
        private int LayerId;

        public GameObject avatarObject;
        private AvatarComponent avatar;
        private NpcAnimationComponent animationComp;
        /// <summary>
        /// Set by Start only when an enabled instance was found, so OnDestroy re-enables only
        /// shadows this view turned off.
        /// </summary>
        private NGSS_ContactShadows ngss;

        private void Start()
        {
            NGSS_ContactShadows findNgss = FindObjectOfType<NGSS_ContactShadows>();
            if (findNgss != null && findNgss.enabled)
            {
                ngss = findNgss;
                ngss.enabled = false;
            }

            Camera cam = GetComponentInChildren<Camera>();
            if (cam != null)
                cam.cullingMask = 1 << LayerId;
            Light light = GetComponentInChildren<Light>();
            if (light != null)
                light.cullingMask = 1 << LayerId;
        }

        public void SetAvatar(ICharacter data)
        {
            // Clears the previous avatar first so repeated calls do not leave an older model bound
            // to this view.
            RemoveAvatar();
            IDataProvider Database = Game.Data;
            IResourceProvider Resource = Game.Resource;
            try
            {
                var appearance = data.AppearanceID;
                // Without an appearance id nothing is loaded: a message with the character name is
                // logged and the view stays empty.
                if (string.IsNullOrEmpty(appearance))
                {
                    Logger.Log(data.Name + " 沒有外觀編號");
                    return;
                }
                var appearanceItem = Database.Get<AppearanceItem>(appearance);
                string path = string.Empty;
                // With no appearance row the default base model is used and the appearance is not
                // applied.
                if (appearanceItem == null || appearanceItem.ModelName == string.Empty)
                {
                    path = GameConfig.DefaultBaseModelPath;
                }
                else
                {
                    // The config gives a format string for this model name, which is then filled
                    // with the same name.
                    path = string.Format(GameConfig.GetModelPathFormat(appearanceItem.ModelName), appearanceItem.ModelName);
                }

                avatarObject = ObjectPoolManager.Instance.GetObjectFromPool(path, 5, AvatarTarget);
                avatar = new AvatarComponent(avatarObject,true);
                avatar.Apply(appearanceItem);
                avatar.SetCharacterData(data,LayerId);
                avatar.SetDynaminBone(true);
                // Empty when there is no appearance row, so the prefix check below fails and the
                // hair step is skipped.
                string modelName = appearanceItem?.ModelName ?? string.Empty;
                var animator = avatarObject.GetComponent<Animator>();
                if (animator)
                {
                    // Female and Child get their own override controllers; every other gender gets
                    // the male one.
                    var controller = Resource.Load<AnimatorOverrideController>(AnimatorControllerPath(data.Gender));
                    animator.runtimeAnimatorController = controller;
                    animationComp = new NpcAnimationComponent(animator,Array.Empty<(string,AnimationClip)>())
                    {
                        UITeam = true
                    };
                }
                
                if (modelName.StartsWith("ma") || modelName.StartsWith("wa") || modelName.StartsWith("ka"))
                {
                    if (avatar[RendererType.hair] != null)
                    {
                        var dynamicMat = Array.Find(avatar[RendererType.hair].materials,
                             m => m.name.StartsWith("ma99998_H") || m.name.IndexOf(nameof(RendererType.hair)) != -1);
                        if (dynamicMat)
                        {
                            // 2450 is above Unity's Geometry queue of 2000, so this material draws
                            // after opaque geometry.
                            dynamicMat.renderQueue = 2450;
                        }
                        else
                        {
                            Logger.Log("hairMaterialIndex == -1 !!");
                        }
                    }
                    else
                    {
                        Logger.LogError($"ID : {appearance}Model :  {appearanceItem.ModelName}  找不到頭髮 {nameof(RendererType.hair)}");
                    }
                }

                // Runs last so the model's objects end up on LayerId, where the camera and light
                // masks set in Start can see them.
                SetLayer();
            }
            catch (Exception e)
            {
                // Any failure while loading is logged and swallowed; fields assigned before the
                // failure, such as avatarObject, keep their values.
                Logger.LogError("讀取外觀模型時出了問題 : " + e);
            }
        }
        
        private string AnimatorControllerPath(Gender gender)
        {
            switch (gender)
            {
                case Gender.Female:
                    return GameConfig.NpcFemaleAnimatorPath;
                case Gender.Child:
                    return GameConfig.NpcChildAnimatorPath;
                case Gender.Male:
                default:
                    return GameConfig.NpcMaleAnimatorPath;
            }
        }

        /// <summary>
        /// Removes the avatar's character data and calls OnDisabled before dropping it;
        /// avatarObject is cleared even when no avatar was set.
        /// </summary>
        public void RemoveAvatar()
        {
            if (avatar != null)
            {
                avatar.RemoveCharacterData();
                avatar.OnDisabled(null);
                avatar = null;
            }
            avatarObject = null;
        }

        void SetWeapon(ICharacter data)
        {
            // Needs a prior successful SetAvatar, since avatar is null otherwise.
            avatar.SetCharacterData(data, LayerId);
        }

        void SetLayer()
        {
            // GetComponentsInChildren skips inactive objects by default, so inactive children keep
            // their old layer.
            Transform[] transforms = avatarObject.GetComponentsInChildren<Transform>();
            foreach (var t in transforms)
            {
                t.gameObject.layer = LayerId;
            }
        }

        private void OnDestroy()
        {
            if (ngss != null)
            {
                ngss.enabled = true;
            }
            RemoveAvatar();
        }

    }
}
