/*
 * Edits camera settings: a speed slider and three toggles write into pending fields, which Apply
 * copies to GameSetting and saves. Awake caches the camera controller's input source so the
 * follow-cursor choice can be applied to it at once on both Apply and Refresh.
 */
using com.ootii.Input;
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
	public class WgCameraController : WgSettingPanel {
		const string StringTablePrefix = "UICameraSetting";

		#region SerializedFields
		[SerializeField]Text title;
		[SerializeField]WgInputSlider slider_CameraSpeed;
		[SerializeField]Text txt_HorizontalReaction;
		[SerializeField]Text txt_VerticalReaction;
		[SerializeField]WgToggle tHorizontalReaction;
		[SerializeField]WgToggle tVerticalReaction;
		[SerializeField]Text txtFollowCursor;
		[SerializeField]WgToggle tFollowCursor;
		#endregion
		public StringTableController StringTable { get; set; }
		/// <summary>
		/// Null when the camera's input source is not a UnityInputSource. SetCameraFollow then logs
		/// an error.
		/// </summary>
		UnityInputSource inputSource;

		float tempSpeed;
		bool tempHorizontal;
		bool tempVertical;
		bool tempFollowCursor;

		protected override void Awake () {
			base.Awake();

			inputSource = Game.CameraController.InputSource as UnityInputSource;
		}

		protected override void Start () {
			base.Start();

			Initial();
		}

		

		void Initial () {
			tempSpeed = GameSetting.CameraSpeed;
			tempHorizontal = GameSetting.HorizontalReaction;
			tempVertical = GameSetting.VerticalReaction;
			tempFollowCursor = GameSetting.CameraFollowCursor;

			title.text = StringTable[StringTablePrefix];

			slider_CameraSpeed.SetTitle(StringTable["UICameraSettingSpeed"]);
			// The slider works in percent while the setting stores a fraction. For example, 0.75
			// shows as 75, and moving the slider to 40 stores 0.4.
			slider_CameraSpeed.Value = tempSpeed * 100;
			slider_CameraSpeed.onValueChanged += (v) => tempSpeed = v * 0.01f;

			txt_HorizontalReaction.text = StringTable["UICameraSettingHorizontal"];
			tHorizontalReaction.IsOn = tempHorizontal;
			tHorizontalReaction.onValueChanged += (v) => tempHorizontal = v;

			txt_VerticalReaction.text = StringTable["UICameraSettingVertical"];
			tVerticalReaction.IsOn = tempVertical;
			tVerticalReaction.onValueChanged += (v) => tempVertical = v;

			txtFollowCursor.text = StringTable["UICameraSettingFollowCursor"];
			tFollowCursor.IsOn = tempFollowCursor;
			tFollowCursor.onValueChanged += (v) => tempFollowCursor = v;
		}

		protected override void OnDestroy () {
			slider_CameraSpeed.onValueChanged -= (v) => tempSpeed = v * 0.01f;
			tHorizontalReaction.onValueChanged -= (v) => tempHorizontal = v;
			tVerticalReaction.onValueChanged -= (v) => tempVertical = v;
			tFollowCursor.onValueChanged -= (v) => tempFollowCursor = v;
			base.OnDestroy();
		}

		public override void Apply () {
			GameSetting.CameraSpeed = tempSpeed;
			GameSetting.HorizontalReaction = tempHorizontal;
			GameSetting.VerticalReaction = tempVertical;
			GameSetting.CameraFollowCursor = tempFollowCursor;
			SetCameraFollow();

			GameSetting.SaveToFile();
		}

		/// <summary>
		/// Reloads the pending values and widgets from GameSetting and reapplies the stored
		/// follow-cursor choice to the input source.
		/// </summary>
		public override void Refresh () {
			tempSpeed = GameSetting.CameraSpeed;
			tempHorizontal = GameSetting.HorizontalReaction;
			tempVertical = GameSetting.VerticalReaction;
			tempFollowCursor = GameSetting.CameraFollowCursor;

			slider_CameraSpeed.Value = tempSpeed * 100;

			tHorizontalReaction.IsOn = tempHorizontal;

			tVerticalReaction.IsOn = tempVertical;

			tFollowCursor.IsOn = tempFollowCursor;
			SetCameraFollow();
		}

		/// <summary>
		/// Sets ViewActivator to 0 when following the cursor and 2 otherwise. The cursor is made
		/// visible in every case, even when the input source is missing.
		/// </summary>
		void SetCameraFollow () {
			if (inputSource) {
				inputSource.ViewActivator = tempFollowCursor ? 0 : 2;
			} else {
				Logger.LogError("找不到Camera的InputSource");
			}
			Cursor.visible = true;
		}
	}
}
