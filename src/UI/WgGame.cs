/*
 * Edits map and interface options: a minimap/compass pair kept mutually exclusive, and three
 * independent switches. Pending state for the pair lives in isMinimap. The other switches are read
 * straight from their toggles when Apply writes everything to GameSetting and saves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
	public class WgGame : WgSettingPanel {
		enum UIType { Minimap, Compass }
		#region Serialized Data
		[SerializeField]Text blockTitle;
		[SerializeField]WgToggle toggleMinimap;
		[SerializeField]Text textMinimap;
		[SerializeField]WgToggle toggleCompass;
		[SerializeField]Text textCompass;
		[SerializeField]WgToggle togglePlayerPosition;
		[SerializeField]Text textPlayerPosition;
		[SerializeField]WgToggle toggleQuestIcon;
		[SerializeField]Text textQuestIcon;
		[SerializeField]WgToggle toggleDelayLoading;
		[SerializeField]Text textDelayLoading;
		#endregion

		public StringTableController StringTable { get; set; }
		/// <summary>
		/// True shows the minimap and false the compass. Every write keeps the two toggles at
		/// opposite values.
		/// </summary>
		bool isMinimap;

		protected override void Start () {
			base.Start();

			blockTitle.text = StringTable["UISettingUI"];

			// 小地圖或情報欄開關，初始化設定
			isMinimap = GameSetting.UseMinimap;
			toggleMinimap.IsOn = isMinimap;
			toggleMinimap.onValueChanged += (on) => TurnOnUI(UIType.Minimap, on);

			// Each label joins two localized strings: the enable word followed by the item name.
			textMinimap.text = StringTable["Enable"] + StringTable["UIMinimap"];

			toggleCompass.IsOn = !isMinimap;
			toggleCompass.onValueChanged += (on) => TurnOnUI(UIType.Compass, on);

			textCompass.text = StringTable["Enable"] + StringTable["UICompass"];

			// 地圖顯示目前玩家位置
			togglePlayerPosition.IsOn = GameSetting.MapPlayerPosition;
			// These handlers only echo the value into the toggle. Apply reads IsOn directly, so no
			// pending field is needed.
			togglePlayerPosition.onValueChanged += (on) => {
				togglePlayerPosition.IsOn = on;
			};

			textPlayerPosition.text = StringTable["UISettingMapPlayerPosition"];

			// 地圖顯示任務地點Icon
			toggleQuestIcon.IsOn = GameSetting.MapQuestIcon;
			toggleQuestIcon.onValueChanged += (on) => {
				toggleQuestIcon.IsOn = on;
			};

			textQuestIcon.text = StringTable["UISettingMapQuestIcon"];

			// 延遲加載資料
			toggleDelayLoading.IsOn = GameSetting.UseDelayLoading;
			toggleDelayLoading.onValueChanged += (on) => {
				toggleDelayLoading.IsOn = on;
			};

			textDelayLoading.text = StringTable["UIDelayLoading"];
		}

		/// <summary>
		/// Keeps the pair exclusive. Turning the compass on sets isMinimap false and turns the
		/// minimap toggle off; turning it off does the reverse.
		/// </summary>
		void TurnOnUI (UIType type, bool isOn) {
			switch (type) {
			case UIType.Minimap:
				isMinimap = isOn;
				toggleMinimap.IsOn = isOn;
				toggleCompass.IsOn = !isOn;
				break;
			case UIType.Compass:
				isMinimap = !isOn;
				toggleMinimap.IsOn = !isOn;
				toggleCompass.IsOn = isOn;
				break;
			default:
				break;
			}
		}

		public override void Refresh () {
			isMinimap = GameSetting.UseMinimap;
			toggleMinimap.IsOn = isMinimap;
			toggleCompass.IsOn = !isMinimap;

			togglePlayerPosition.IsOn = GameSetting.MapPlayerPosition;

			toggleQuestIcon.IsOn = GameSetting.MapQuestIcon;

			toggleDelayLoading.IsOn = GameSetting.UseDelayLoading;
		}

		/// <summary>
		/// 玩法設定儲存到setting
		/// </summary>
		public override void Apply () {
			GameSetting.UseMinimap = isMinimap;
			// UseCompass is always stored as the inverse of UseMinimap.
			GameSetting.UseCompass = !isMinimap;

			GameSetting.MapPlayerPosition = togglePlayerPosition.IsOn;
			GameSetting.MapQuestIcon = toggleQuestIcon.IsOn;

			GameSetting.UseDelayLoading = toggleDelayLoading.IsOn;

			GameSetting.SaveToFile();
		}
	}
}
