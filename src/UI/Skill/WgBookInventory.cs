/*
 * Widget whose Show(CharacterData) only displays it; the data argument does not change its
 * content.
 */
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI.Skill
{
    public class WgBookInventory : UIWidget
    {
        [SerializeField]
        WgInventory inventory;

        public void Show(CharacterData data)
        {
            Show();
        }
    }
}
