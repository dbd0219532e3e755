/*
 * Holds static rules for where weapons and accessories attach on a character model and how weapons
 * are held. A table of model-name prefixes gives the stowed position of a model. The
 * GetAttachPoint overloads choose between that stowed position and a hand based on the take-weapon
 * mode, the slot and the weapon types; the InventoryEx overload extracts those inputs and
 * delegates. The two CheckWeapon methods derive a TakeWeaponMode from the equipped weapons and a
 * TakeWeaponPose from a character's mode and weapons.
 */
using System;
using System.Collections.Generic;
using Fenratro.Features.Wearing;

namespace Fenratro.Data
{
    public static class Weapon
    {
        /// <summary>
        /// Maps model-name prefixes to attach points. The static constructor fills it once, and
        /// afterwards it is only read.
        /// </summary>
        private static Dictionary<string, AttachPointType> attach;


        static Weapon()
        {
            // No key is a prefix of another, so a model name matches at most one entry and the
            // dictionary's enumeration order does not affect GetAttachPoint.
            var dic = new Dictionary<string, AttachPointType>();
            dic.Add("acm1", AttachPointType.ha_Head_F);//前額髮飾
            dic.Add("ac1r", AttachPointType.ha_Head_R);//耳飾右
            dic.Add("ac1l", AttachPointType.ha_Head_L);//耳飾左
            dic.Add("acm2", AttachPointType.ha_Spine1_F);//領帶、領巾
            dic.Add("ac3a", AttachPointType.ha_Spine1_BR);//背後、右表演戰鬥武器
            dic.Add("ac3b", AttachPointType.ha_Spine1_B);//後背表演戰鬥武器
            dic.Add("ac3c", AttachPointType.ha_Spine1_BL);//背後、左表演戰鬥武器
            dic.Add("acm4r", AttachPointType.ha_UpperArm_R);//上臂右
            dic.Add("acm4l", AttachPointType.ha_UpperArm_L);//上臂左
            dic.Add("acm5r", AttachPointType.ha_Forearm_R);//下臂右
            dic.Add("acm5l", AttachPointType.ha_Forearm_L);//下臂左
            dic.Add("ac6a", AttachPointType.ha_Pelvis_R);//右後、右表演戰鬥武器
            dic.Add("ac6b", AttachPointType.ha_Pelvis_F);//臀部
            dic.Add("ac6c", AttachPointType.ha_Pelvis_L);//左後、左表演戰鬥武器
            dic.Add("ac6d", AttachPointType.ha_Pelvis_BR);//右後表演戰鬥武器
            dic.Add("ac6e", AttachPointType.ha_Pelvis_B);//尾巴
            dic.Add("ac6f", AttachPointType.ha_Pelvis_BL);//左後表演戰鬥武器
            dic.Add("acm7r", AttachPointType.ha_Clavicle_R);//肩腰帶右
            dic.Add("acm7l", AttachPointType.ha_Clavicle_L);//肩腰帶左
            dic.Add("wp", AttachPointType.ha_Hand_R);//武器
            attach = dic;
        }

        /// <summary>
        /// 槍、棍、弓 雙手
        /// 其他武器 單手
        /// </summary>
        /// <param name="inventoryType"></param>
        public static bool IsTwoHanded(InventoryType inventoryType)
        {
            //槍 雙手
            if (inventoryType == InventoryType.Spear_Weapon)
                return true;
            //棍 雙手
            if (inventoryType == InventoryType.Stick_Weapon)
                return true;
            //弓
            if (inventoryType == InventoryType.Bow_Weapon)
                return true;
            return false;
        }
        /// <summary>
        /// 槍、棍、弓 雙手
        /// 其他武器 單手
        /// </summary>
        /// <param name="weaponItem"></param>
        public static bool IsTwoHanded(InventoryEx weaponItem)
        {
            // Empty slots, missing items and non-equipment items all count as one-handed.
            var item = weaponItem?.Item as EquipInventoryItem;
            if (item == null) return false;
            return IsTwoHanded(item.Type);
        }

        public static InventoryType GetEquipItemType(InventoryEx equipItem)
        {
            var item = equipItem?.Item as EquipInventoryItem;
            // Returns InventoryType.None when the slot is empty or holds no equipment item.
            if (item == null) return InventoryType.None;
            return item.Type;
        }

        /// <summary>
        /// Gives the hand position for a held main weapon: bows go in the left hand, and every
        /// other type, including None, goes in the right.
        /// </summary>
        public static AttachPointType GetAttachPoint(InventoryType inventoryType)
        {
            //槍 雙手 右
            if (inventoryType == InventoryType.Spear_Weapon)
                return AttachPointType.ha_Hand_R;
            //棍 雙手 右
            if (inventoryType == InventoryType.Stick_Weapon)
                return AttachPointType.ha_Hand_R;
            //弓 左
            if (inventoryType == InventoryType.Bow_Weapon)
                return AttachPointType.ha_Hand_L;
            return AttachPointType.ha_Hand_R;
        }

        /// <summary>
        /// Works like the single-type overload, but a non-bow weapon in the minor slot goes to the
        /// left hand. Spears and sticks stay in the right hand even in the minor slot.
        /// </summary>
        public static AttachPointType GetAttachPoint(EquipType type, InventoryType inventoryType)
        {
            //槍 雙手 右
            if (inventoryType == InventoryType.Spear_Weapon)
                return AttachPointType.ha_Hand_R;
            //棍 雙手 右
            if (inventoryType == InventoryType.Stick_Weapon)
                return AttachPointType.ha_Hand_R;
            //弓 左
            if (inventoryType == InventoryType.Bow_Weapon)
                return AttachPointType.ha_Hand_L;

            //副武器一定綁在這個點 單手
            if (type == EquipType.MinorWeapon)
                return AttachPointType.ha_Hand_L;
            return AttachPointType.ha_Hand_R;
        }


        /// <summary>
        /// 最近版
        /// </summary>
        /// <param name="type"></param>
        /// <param name="modelID"></param>
        /// <returns></returns>
        public static AttachPointType GetAttachPoint(EquipType type, string modelID)
        {
            //Wearing/weapon/wp_h8_wp.prefab

            var result = AttachPointType.ha_Hand_R;
            // Looks up the stowed position by prefix, and a name that matches no key falls back to
            // the right hand. For example, "wp_h8_wp" starts with "wp" and gives ha_Hand_R, while
            // a name starting with "ac3a" gives ha_Spine1_BR.
            foreach (var item in attach)
            {
                if (modelID.StartsWith(item.Key))
                {
                    result = item.Value;
                }
            }
            // A minor weapon whose model name points at the back-right slot moves to the centre
            // back, so an ac3a model in the minor slot ends at ha_Spine1_B.
            if (type == EquipType.MinorWeapon && result == AttachPointType.ha_Spine1_BR)
                result = AttachPointType.ha_Spine1_B;

            return result;
        }

        /// <summary>
        /// Chooses between the stowed position from the model name and a hand position.
        /// Combinations not handled below, such as a non-weapon slot while a weapon is drawn,
        /// return the right hand.
        /// </summary>
        public static AttachPointType GetAttachPoint(TakeWeaponMode takeWeaponMode, EquipType type, string modelID, InventoryType majorWeaponType, InventoryType minorWeaponType)
        {
            //沒有手持武器的狀態
            if (takeWeaponMode == TakeWeaponMode.None)
            {
                return GetAttachPoint(type, modelID);
            }


            //一手武器
            if (takeWeaponMode == TakeWeaponMode.OneHand)
            {
                //右手，武器的種類就是肩膀位置
                if (type == EquipType.MajorWeapon)
                {
                    // With one hand drawn, the main weapon goes to its hand position and the minor
                    // weapon stays stowed by its model name.
                    return GetAttachPoint(majorWeaponType);
                }
                //左手，除了格鬥武器其他都是副手
                if (type == EquipType.MinorWeapon)
                {
                    return GetAttachPoint(type, modelID);
                }
            }

            //有手持武器的狀態
            //一使用武器表演模式只會擺出一隻手的狀態
            if (takeWeaponMode == TakeWeaponMode.BothHands)
            {
                //右手，武器的種類就是肩膀位置
                if (type == EquipType.MajorWeapon)
                {
                    return GetAttachPoint(majorWeaponType);
                }

                //左手，除了格鬥武器其他都是副手
                if (type == EquipType.MinorWeapon)
                {
                    //兩種都是雙手武器 或雙刀也往肩膀擺
                    if ((IsTwoHanded(majorWeaponType) || IsTwoHanded(minorWeaponType)))
                    {
                        // If either weapon is two-handed (spear, stick or bow), the minor weapon
                        // stays stowed. For example, with a spear and a sword, the sword is stowed
                        // by its model name.
                        return GetAttachPoint(type, modelID);
                    }
                    // Two one-handed weapons reach here, and the minor one goes to a hand through
                    // the EquipType overload. Two-handed types were handled above, so this
                    // resolves to the left hand in every case.
                    return GetAttachPoint(type, minorWeaponType);
                }
            }

            return AttachPointType.ha_Hand_R;
        }

        /// <summary>
        /// 有物品的版本
        /// </summary>
        public static AttachPointType GetAttachPoint(TakeWeaponMode takeWeaponMode, EquipType type, InventoryEx majorItem, InventoryEx minorItem)
        {
            // A missing or non-equipment item leaves its type as None. Only the slot named by type
            // must hold equipment, and its ModelName becomes the prefix lookup key.
            var modelID = string.Empty;

            EquipInventoryItem majorInventoryItem = null;
            EquipInventoryItem minorInventoryItem = null;
            InventoryType majorInventoryType = InventoryType.None;
            InventoryType minorInventoryType = InventoryType.None;

            if (majorItem != null)
            {
                var item = majorItem.Item;
                if (item != null && item is EquipInventoryItem)
                {
                    majorInventoryItem = item as EquipInventoryItem;
                    majorInventoryType = majorInventoryItem.Type;
                }
            }
            if (minorItem != null)
            {
                var item = minorItem.Item;
                if (item != null && item is EquipInventoryItem)
                {
                    minorInventoryItem = item as EquipInventoryItem;
                    minorInventoryType = minorInventoryItem.Type;
                }
            }

            // Throws NullReferenceException when the requested weapon slot is empty, and also for
            // any EquipType other than the two weapon slots.
            if (type == EquipType.MajorWeapon)
            {
                if (majorInventoryItem == null)
                    throw new NullReferenceException("沒有主武器啊~~~不知道要黏在哪個點~~~");

                modelID = majorInventoryItem.ModelName;
            }
            else if (type == EquipType.MinorWeapon)
            {
                if (minorInventoryItem == null)
                    throw new NullReferenceException("沒有副武器啊~~~不知道要黏在哪個點~~~");

                modelID = minorInventoryItem.ModelName;
            }
            else
            {
                throw new NullReferenceException(type + " 不是武器，不要來鬧啦~~~");
            }


            return GetAttachPoint(takeWeaponMode, type, modelID, majorInventoryType,minorInventoryType);
        }

        /// <summary>
        /// V0.8 開始不會直接拿出武器，而是要用武器展示姿勢拿出武器
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public static TakeWeaponPose CheckWeapon(Character character)
        {
            // A character with no weapon drawn needs no pose, whatever is equipped.
            if (character.TakeWeaponMode == TakeWeaponMode.None)
                return TakeWeaponPose.None;

            EquipInventoryItem majorItem = null;
            EquipInventoryItem minorItem = null;
            if (character.Equip[EquipType.MajorWeapon] != null)
            {
                var item = character.Equip[EquipType.MajorWeapon].Item;
                if (item != null && item is EquipInventoryItem)
                {
                    majorItem = item as EquipInventoryItem;
                }
            }
            // The minor weapon is read only in BothHands mode and is ignored in OneHand.
            if (character.Equip[EquipType.MinorWeapon] != null && character.TakeWeaponMode == TakeWeaponMode.BothHands)
            {
                var item = character.Equip[EquipType.MinorWeapon].Item;
                if (item != null && item is EquipInventoryItem)
                {
                    minorItem = item as EquipInventoryItem;
                }
            }

            //沒有武器
            if (majorItem == null)
            {
                // No main weapon means no pose, even when a minor weapon is equipped.
                return TakeWeaponPose.None;
            }

            //個別武器判斷
            if (majorItem != null)
            {
                //雙持武器
                if (minorItem != null && character.TakeWeaponMode == TakeWeaponMode.BothHands)
                {
                    // BothHands mode with only a main weapon skips this and the OneHand branch and
                    // ends as None.
                    return TakeWeaponPose.BothHands;
                }
                //單手
                if (character.TakeWeaponMode == TakeWeaponMode.OneHand)
                {
                    // In OneHand mode, fists give None, spear and stick give TwoHanded, bows give
                    // Bow, and any other type, such as a sword, gives OneHand.
                    switch (majorItem.Type)
                    {
                        case InventoryType.Fist_Weapon://拳
                            return TakeWeaponPose.None;
                        default:
                            switch (majorItem.Type)
                            {
                                case InventoryType.Spear_Weapon://雙手槍
                                case InventoryType.Stick_Weapon://雙手棍
                                    return TakeWeaponPose.TwoHanded;
                            }

                            switch (majorItem.Type)
                            {
                                case InventoryType.Bow_Weapon://弓
                                    return TakeWeaponPose.Bow;
                            }
                            break;
                    }
                    return TakeWeaponPose.OneHand;
                }

                return TakeWeaponPose.None;
            }

            return TakeWeaponPose.None;
        }

        /// <summary>
        /// 確認武器和裝備狀態
        /// 是單手還是雙手
        /// V0.7 開始會使用 主武器+副武器，兩者並行，副武器沒有效果
        /// </summary>
        public static TakeWeaponMode CheckWeapon(CharacterEquipArray equip, bool both = false)
        {

            // Any item other than fists, weapon or not, gives OneHand, while an empty slot, a
            // missing item or fists give None.
            TakeWeaponMode WeaponMode(InventoryEx weapon)
            {
                TakeWeaponMode result = TakeWeaponMode.None;
                if (weapon == null) return TakeWeaponMode.None;
                if (weapon.Item == null) return TakeWeaponMode.None;
                if (weapon != null && weapon.Item.Type != InventoryType.Fist_Weapon)
                {
                    return TakeWeaponMode.OneHand;
                }
                return result;
            }
            // Sword, blade, dagger and leg weapons are the types that can pair for a dual-wield
            // stance.
            bool IsSwordOrBlade(InventoryItem weapon)
            {
                if (weapon == null) return false;
                return weapon.Type == InventoryType.Sword_Weapon ||
                        weapon.Type == InventoryType.Blade_Weapon ||
                        weapon.Type == InventoryType.Dagger_Weapon ||
                        weapon.Type == InventoryType.Leg_Weapon;
            }

            var mainWeapon = equip[EquipType.MajorWeapon];
            var minorWeapon = equip[EquipType.MinorWeapon];

            // Computed before the branch because both paths may return it: it is the whole result
            // when both is false, and the result when only a main weapon is equipped.
            var mainWeaponResult = WeaponMode(mainWeapon);

            //主副武器一起判斷姿勢
            if (both)
            {
                //沒主武器當然啥也不用坲
                if (mainWeapon == null)
                    return TakeWeaponMode.None;

                //有主沒副就在背後粘武器拿一手武器
                if (minorWeapon == null)
                    return mainWeaponResult;

                //用刀劍武器雙持才顯示雙手拿武器
                if (IsSwordOrBlade(mainWeapon.Item) && IsSwordOrBlade(minorWeapon.Item))
                {
                    // Two weapons of those types give BothHands, so a sword with a dagger is
                    // BothHands.
                    return TakeWeaponMode.BothHands;
                }

                // Any other pair gives OneHand, even when the main weapon is fists, which alone
                // would give None. For example, a spear with a sword is OneHand.
                return TakeWeaponMode.OneHand;
            }
            //V0.8 暫時不使用副武器
            else
            {
                // With both false, the minor slot is ignored entirely.
                return mainWeaponResult;
            }
        }

    }
}
