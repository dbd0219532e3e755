/*
 * Edits sound settings through volume sliders and two on/off toggles, keeping pending values in
 * fields until Apply. Start loads each value from GameSetting into its widget and hooks change
 * events that only update the pending fields, so moving a slider does not change what is heard.
 * Apply writes the fields to GameSetting, pushes the volumes to Game.Audio and saves to file.
 * Refresh does the reverse: it reloads fields and widgets from GameSetting and resets Game.Audio
 * to them.
 */
using Fenratro.Audio;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
	class WgAudio : WgSettingPanel {
		#region Serialized Data
		[SerializeField]Text blockTitle;
		[SerializeField]WgInputSlider Ambient;
		[SerializeField]WgInputSlider BGM;
		[SerializeField]WgInputSlider SoundEffect;
		[SerializeField]WgInputSlider Voice;
		[SerializeField]WgToggle toggleTalk;
		[SerializeField]Text textTalkVoice;
		[SerializeField]Text textTalkVoice2;
		[SerializeField]WgInputSlider wgFootstep;
		[SerializeField]WgToggle wgFootstepToggle;
		[SerializeField]Text footstepText;
		[SerializeField]Text footstepText2;

		#endregion
		public StringTableController StringTable { get; set; }
		/// <summary>
		/// Pending values shown in the widgets. They can differ from GameSetting until Apply or
		/// Refresh runs.
		/// </summary>
		float tempAmbient;
		float tempBGM;
		float tempSoundEffect;
		float tempVoice;
		bool tempTalk;
		float footstepVolumn;

		/// <summary>
		/// Footstep on/off state. It also decides whether the footstep slider can be navigated to
		/// and how it is coloured.
		/// </summary>
		bool isFootstepOn;

		protected override void Start () {
			base.Start();

			blockTitle.text = StringTable["UISettingME"];

			#region Ambient
			// 背景音量
			var title = StringTable["UISettingAmbient"];
			var subTitle = StringTable["UISettingVolume"];
			tempAmbient = GameSetting.AmbientVolume;
			Ambient.SetTitle(title);
			Ambient.SetSubTitle(subTitle);
			Ambient.Value = tempAmbient;
			// SetVolume only records the value, so the new volume is heard after Apply, not while
			// the slider moves.
			Ambient.onValueChanged += (vol) => SetVolume(GameAudioType.Ambient, vol);
			#endregion

			#region BGM
			// 背景音樂（BGM、環境音、以及ME等運行會影響劇本的音樂
			title = StringTable["UISettingBGM"];
			subTitle = StringTable["UISettingVolume"];
			tempBGM = GameSetting.BGMVolume;
			BGM.SetTitle(title);
			BGM.SetSubTitle(subTitle);
			BGM.Value = tempBGM;
			BGM.onValueChanged += (vol) => SetVolume(GameAudioType.Bgm, vol);
			#endregion

			#region ME
			title = StringTable["UISettingME"];
			subTitle = StringTable["UISettingVolume"];
			tempSoundEffect = GameSetting.SoundEffectVolume;
			SoundEffect.SetTitle(title);
			SoundEffect.SetSubTitle(subTitle);
			SoundEffect.Value = tempSoundEffect;
			SoundEffect.onValueChanged += (vol) => SetVolume(GameAudioType.SoundEffect, vol);
			#endregion

			#region 會話音效
			// 會話音效
			tempTalk = GameSetting.TalkVoiceOpen;
			// The talk toggle and its texts may be absent. Without the toggle, tempTalk still
			// carries the stored value through Apply.
			if (toggleTalk != null) {
				textTalkVoice.text = StringTable["UISettingTalk"];
				textTalkVoice2.text = StringTable["UISettingSwitch"];
				toggleTalk.IsOn = GameSetting.TalkVoiceOpen;
				// The handler sets IsOn itself, then records the pending value.
				toggleTalk.onValueChanged += (on) => {
					toggleTalk.IsOn = on;
					tempTalk = on;
				};
			}
			#endregion

			#region 語音
			// 語音
			title = StringTable["UISettingVoice"];
			subTitle = StringTable["UISettingVolume"];
			tempVoice = GameSetting.VoiceVolume;
			Voice.SetTitle(title);
			Voice.SetSubTitle(subTitle);
			Voice.Value = tempVoice;
			Voice.onValueChanged += (vol) => SetVolume(GameAudioType.Voice, vol);
			#endregion

			#region 腳步音
			isFootstepOn = GameSetting.IsFootstepOpen;
			if (wgFootstepToggle != null) {
				footstepText.text = StringTable["UISettingFootStep"];
				footstepText2.text = StringTable["UISettingSwitch"];
				wgFootstepToggle.IsOn = GameSetting.IsFootstepOpen;
				// Turning footsteps off sets the slider's navigation mode to None so focus skips
				// it, greys its texts and buttons, and makes child 4's image a raycast target.
				// Turning them on reverses each step. The indexes assume a fixed hierarchy: texts
				// at 1 and 2, a button group at 3, and an image at 4.
				wgFootstepToggle.onValueChanged += (on) => {
					wgFootstepToggle.IsOn = on;
					isFootstepOn = on;
					InputNavigation.Mode navMode = on ?
						InputNavigation.Mode.Automatic :
						InputNavigation.Mode.None;
					wgFootstep.GetComponent<InputNavigation>().m_Mode = navMode;
					Color color = on ? Color.white : Color.gray;
					wgFootstep.transform.GetChild(1).GetComponent<Text>().color = color;
					wgFootstep.transform.GetChild(2).GetComponent<Text>().color = color;
					Transform tfButtons = wgFootstep.transform.GetChild(3);
					tfButtons.GetChild(0).GetComponent<Image>().color = color;
					tfButtons.GetChild(1).GetChild(0).GetComponent<Image>().color = color;
					tfButtons.GetChild(2).GetChild(0).GetComponent<Image>().color = color;
					wgFootstep.transform.GetChild(4).GetComponent<Image>().raycastTarget = !on;
				};
			}

			title = StringTable["UISettingFootStep"];
			subTitle = StringTable["UISettingVolume"];
			footstepVolumn = GameSetting.FootstepVolume;
			wgFootstep.SetTitle(title);
			wgFootstep.SetSubTitle(subTitle);
			wgFootstep.Value = footstepVolumn;
			wgFootstep.onValueChanged += (vol) => SetVolume(GameAudioType.Footstep, vol);

			// Applies the same styling once for the loaded state, whether or not the toggle
			// exists. A slider that starts switched off is therefore already grey and skipped.
			InputNavigation.Mode navMode2 = isFootstepOn ?
						InputNavigation.Mode.Automatic :
						InputNavigation.Mode.None;
			wgFootstep.GetComponent<InputNavigation>().m_Mode = navMode2;
			Color color2 = isFootstepOn ? Color.white : Color.gray;
			wgFootstep.transform.GetChild(1).GetComponent<Text>().color = color2;
			wgFootstep.transform.GetChild(2).GetComponent<Text>().color = color2;
			Transform tfButtons2 = wgFootstep.transform.GetChild(3);
			tfButtons2.GetChild(0).GetComponent<Image>().color = color2;
			tfButtons2.GetChild(1).GetChild(0).GetComponent<Image>().color = color2;
			tfButtons2.GetChild(2).GetChild(0).GetComponent<Image>().color = color2;
			wgFootstep.transform.GetChild(4).GetComponent<Image>().raycastTarget = !isFootstepOn;
			#endregion
		}

		protected override void OnDestroy () {
			Ambient.onValueChanged -= (vol) => SetVolume(GameAudioType.Ambient, vol);
			BGM.onValueChanged -= (vol) => SetVolume(GameAudioType.Bgm, vol);
			SoundEffect.onValueChanged -= (vol) => SetVolume(GameAudioType.SoundEffect, vol);
			Voice.onValueChanged -= (vol) => SetVolume(GameAudioType.Voice, vol);
			if (toggleTalk != null) toggleTalk.onValueChanged -= (on) => {
				toggleTalk.IsOn = on;
				tempTalk = on;
			};
			wgFootstep.onValueChanged -= (vol) => SetVolume(GameAudioType.Footstep, vol);
			if (wgFootstepToggle != null) wgFootstepToggle.onValueChanged -= (on) => {
				wgFootstepToggle.IsOn = on;
				isFootstepOn = on;
			};
			base.OnDestroy();
		}

		/// <summary>
		/// Stores a slider value into the matching pending field. Any other audio type is ignored.
		/// </summary>
		public void SetVolume (GameAudioType type, float value) {
			switch (type) {
			case GameAudioType.Ambient:
				tempAmbient = value;
				break;
			case GameAudioType.Bgm:
				tempBGM = value;
				break;
			case GameAudioType.SoundEffect:
				tempSoundEffect = value;
				break;
			case GameAudioType.Voice:
				tempVoice = value;
				break;
			case GameAudioType.Footstep:
				footstepVolumn = value;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// UISetting calls this after restoring defaults. It reloads every pending value, updates
		/// the widgets and sets Game.Audio back to the stored volumes.
		/// </summary>
		public override void Refresh () {
			tempAmbient = GameSetting.AmbientVolume;
			tempBGM = GameSetting.BGMVolume;
			tempSoundEffect = GameSetting.SoundEffectVolume;
			tempTalk = GameSetting.TalkVoiceOpen;
			tempVoice = GameSetting.VoiceVolume;
			isFootstepOn = GameSetting.IsFootstepOpen;
			footstepVolumn = GameSetting.FootstepVolume;

			Ambient.Value = tempAmbient;
			BGM.Value = tempBGM;
			SoundEffect.Value = tempSoundEffect;
			if (toggleTalk != null) toggleTalk.IsOn = tempTalk;
			Voice.Value = tempVoice;
			if (wgFootstepToggle != null) wgFootstepToggle.IsOn = isFootstepOn;
			wgFootstep.Value = footstepVolumn;

			Game.Audio.SetVolume(GameAudioType.Ambient, tempAmbient);
			Game.Audio.SetVolume(GameAudioType.Bgm, tempBGM);
			Game.Audio.SetVolume(GameAudioType.SoundEffect, tempSoundEffect);
			Game.Audio.SetVolume(GameAudioType.Voice, tempVoice);
			Game.Audio.SetVolume(GameAudioType.Footstep, footstepVolumn);
		}

		public override void Apply () {
			GameSetting.AmbientVolume = tempAmbient;
			GameSetting.BGMVolume = tempBGM;
			GameSetting.SoundEffectVolume = tempSoundEffect;
			GameSetting.TalkVoiceOpen = tempTalk;
			GameSetting.VoiceVolume = tempVoice;
			GameSetting.IsFootstepOpen = isFootstepOn;
			GameSetting.FootstepVolume = footstepVolumn;

			// Only the five volumes reach Game.Audio here. The talk and footstep switches are only
			// stored in GameSetting.
			Game.Audio.SetVolume(GameAudioType.Ambient, tempAmbient);
			Game.Audio.SetVolume(GameAudioType.Bgm, tempBGM);
			Game.Audio.SetVolume(GameAudioType.SoundEffect, tempSoundEffect);
			Game.Audio.SetVolume(GameAudioType.Voice, tempVoice);
			Game.Audio.SetVolume(GameAudioType.Footstep, footstepVolumn);

			GameSetting.SaveToFile();
		}

		// 撥放BGM
		public void PlayBGM (bool toggleValue, string path) {
			// Starts area music only when toggleValue is true. False leaves playback unchanged.
			if (toggleValue) {
				Game.Audio.PlayAreaBGM(path);
			}
		}

		//撥放音樂
		public void PlayBGM (string areaID) {
			Game.Audio.PlayAreaBGM(areaID);
		}
	}
}
