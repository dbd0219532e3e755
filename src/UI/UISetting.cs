/*
 * Runs the settings screen: it owns one tab bar, four setting panels and a button row, and routes
 * controller input between them. Awake hands the panels one shared string table and maps each
 * setting group to its panel. Start links each widget's block-entry event to a state and hides
 * every panel except the screen one. Tab clicks swap the visible panel and record its group. The
 * default and save buttons then act on that group through the panel's Refresh or Apply.
 */
using Fenratro.Controller;
using Fenratro.Utility;
using Ninject;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
	/// <summary>
	/// 設定UI
	/// </summary>
	class UISetting : UIForm {
		/// <summary>
		/// States used by input handling. Screen through Camera must stay consecutive, because
		/// IsPanelState tests that range.
		/// </summary>
		enum State { None, Tab, Screen, Audio, Game, Camera, Buttons }
		#region Serialized Data
		[SerializeField]Text title;
		[SerializeField]WgSettingTab wgTab;
		[SerializeField]WgScreen wgScreen;
		[SerializeField]WgAudio wgAudio;
		[SerializeField]WgGame wgGame;
		[SerializeField]WgCameraController wgCamera;
		[SerializeField]WgHotkeyButtons wgButtons;
		#endregion
		#region Dependency Injection
		[Inject]
		public InputManager InputManager { private get; set; }
		[Inject]
		public UIManager UIManager { private get; set; }
		[Inject]
		public SystemSetting GameSetting { private get; set; }
		#endregion
		/// <summary>
		/// Maps each setting group to its panel. Vision3D maps to null, so each lookup result here
		/// is null-checked before use.
		/// </summary>
		Dictionary<SettingGroup, WgSettingPanel> panels;
		StringTableController StringTable;

		protected override void Awake () {
			base.Awake();

			// The panels read StringTable in their own Start, so it is created and assigned here
			// in Awake, which Unity runs before any Start.
			StringTable = new StringTableController();
			title.text = StringTable["UISettingTitle"];
			wgScreen.StringTable = StringTable;
			wgAudio.StringTable = StringTable;
			wgGame.StringTable = StringTable;
			wgCamera.StringTable = StringTable;

			panels = new Dictionary<SettingGroup, WgSettingPanel>() {
				{ SettingGroup.Screen, wgScreen },
				{ SettingGroup.Audio, wgAudio },
				{ SettingGroup.Operation, wgCamera },
				{ SettingGroup.Game, wgGame },
				{ SettingGroup.Vision3D, null }
			};
		}

		protected override void Start () {
			base.Start();

			#region SetState
			// Entering a widget's block switches NowState, which decides in OnKeyDown whether Left
			// and Right drive a slider.
			wgTab.EnterBlock += () => EnterState(State.Tab);
			wgScreen.EnterBlock += () => EnterState(State.Screen);
			wgAudio.EnterBlock += () => EnterState(State.Audio);
			wgGame.EnterBlock += () => EnterState(State.Game);
			wgCamera.EnterBlock += () => EnterState(State.Camera);
			wgButtons.EnterBlock += () => EnterState(State.Buttons);
			#endregion
			#region SetInput
			SetInput(State.Tab, wgTab.InputSelectable);
			SetInput(State.Screen, wgScreen.InputSelectable);
			SetInput(State.Audio, wgAudio.InputSelectable);
			SetInput(State.Game, wgGame.InputSelectable);
			SetInput(State.Camera, wgCamera.InputSelectable);
			SetInput(State.Buttons, wgButtons.InputSelectable);
			#endregion

			wgTab.StringTable += StringTable.GetValue;
			wgTab.ConfrimDownEvent += OnTabClick;
			wgButtons.StringTable += StringTable.GetValue;
			wgButtons.onDefaultClick += OnDefaultClick;
			wgButtons.onSaveClick += OnSaveClick;
			wgButtons.onCancelClick += Close;

			// The screen panel is not hidden here, so it is the one visible when the form first
			// opens.
			wgAudio.Hide();
			wgGame.Hide();
			wgCamera.Hide();
			EnterState(State.Tab);
		}

		protected override void OnDestroy () {
			wgTab.StringTable -= StringTable.GetValue;
			wgTab.ConfrimDownEvent -= OnTabClick;
			wgButtons.StringTable -= StringTable.GetValue;
			wgButtons.onDefaultClick -= OnDefaultClick;
			wgButtons.onSaveClick -= OnSaveClick;
			wgButtons.onCancelClick -= Close;

			base.OnDestroy();
		}

		public override void Show () {
			// Push here and Pop in Close are paired, so each Show should be matched by a Close.
			InputManager.Push(this);
			base.Show();
		}

		public override void Close () {
			InputManager.Pop(this);
			base.Close();
		}

		#region Input Functions
		/// <summary>
		/// Returns the first panel in the dictionary whose GameObject is active, or null when the
		/// dictionary has no data or no panel is active.
		/// </summary>
		WgSettingPanel CurrentPanel {
			get {
				if (!panels.HasData()) {
					return null;
				}
				foreach (var item in panels) {
					if (item.Value.gameObject.activeSelf) {
						return item.Value;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// True for Screen, Audio, Game and Camera by their enum order. Tab and Buttons fall
		/// outside the range.
		/// </summary>
		bool IsPanelState () {
			return NowState >= State.Screen && NowState <= State.Camera;
		}

		public override void OnKeyDown (InputEventArgs e) {
			if (e.Key == Key.Cancel) {
				Close();
				return;
			} else if (e.Key == Key.LB) {
				// LB at tab 0 and RB at tab 4 do nothing. Otherwise the tab widget is asked to
				// confirm the neighbouring index, e.g. tabIndex 2 with RB confirms 3.
				if (tabIndex == 0)
					return;
				wgTab.ConfrimDown(tabIndex - 1);
				return;
			} else if (e.Key == Key.RB) {
				if (tabIndex == 4)
					return;
				wgTab.ConfrimDown(tabIndex + 1);
				return;
			}

			if (IsPanelState()) {
				if (e.Key == Key.Left || e.Key == Key.Right) {
					// 扣數值
					var slider = CurrentPanel.CurrentSlider;
					if (slider != null) {
						sliderKey = e.Key;
						currentSlider = slider;
						StartCoroutine(Slidering());
					} else {
						base.OnKeyDown(e);
					}
				} else {
					base.OnKeyDown(e);
				}
			} else {
				base.OnKeyDown(e);
			}
		}

		public override void OnKeyUp (InputEventArgs e) {
			if (IsPanelState() && (e.Key == Key.Left || e.Key == Key.Right)) {
				// Releasing Left or Right clears currentSlider, which ends the Slidering loop at
				// its next check.
				currentSlider = null;
			}
			base.OnKeyUp(e);
		}

		public override void OnMove (Vector2 diretion) {
			// A stick pushed less than 0.3 horizontally counts as released and stops the slider
			// repeat. For example, x = 0.2 clears it and x = 0.5 keeps it.
			if (IsPanelState() && currentSlider != null && Mathf.Abs(diretion.x) < 0.3f) {
				currentSlider = null;
			}
			base.OnMove(diretion);
		}

		WgInputSlider currentSlider;
		Key sliderKey;
		/// <summary>
		/// Steps the slider once, waits 0.1 seconds, then restarts itself while currentSlider is
		/// still set. Holding a key therefore changes the value about ten times a second.
		/// </summary>
		IEnumerator Slidering () {
			currentSlider.ChangeValue(sliderKey);
			yield return new WaitForSeconds(0.1f);
			if (currentSlider != null) {
				StartCoroutine(Slidering());
			}
		}
		#endregion

		SettingGroup currentGroup;
		// 記錄TAB index
		int tabIndex = 0;

		#region Events

		/// <summary>
		/// Hides the panel of the last group, then casts the clicked index to a SettingGroup, so
		/// tab order must match the enum values. tabIndex is only updated when that group has a
		/// panel.
		/// </summary>
		void OnTabClick (int idx) {
			var prevPanel = panels[currentGroup];
			if (prevPanel != null) {
				prevPanel.Hide();
			}
			currentGroup = (SettingGroup)idx;
			var currentPanel = panels[currentGroup];
			if (currentPanel != null) {
				currentPanel.Show();
				currentPanel.InputSelectable.ResetInputNavations();
				tabIndex = idx;
			}
		}
		#region Buttons

		async void OnDefaultClick () {
			// 全部回復為預設設定
			string group = StringTable[$"SettingGroup{(int)currentGroup}"];
			string msg = StringTable["UISettingMsg2"];
			msg = string.Format(msg, group);
			bool isUse = await UIManager.ShowDialogAsync(string.Empty, msg, false);
			if (isUse) {
				// On confirmation the group's defaults are restored and saved, then the panel's
				// Refresh reloads its widgets from them.
				GameSetting.Default(currentGroup);
				GameSetting.SaveToFile();
				var panel = panels[currentGroup];
				if (panel != null) {
					panel.Refresh();
				}
			}
		}

		async void OnSaveClick () {
			// 儲存設定並且套用
			string group = StringTable[$"SettingGroup{(int)currentGroup}"];
			string msg = StringTable["UISettingMsg1"];
			msg = string.Format(msg, group);
			bool isUse = await UIManager.ShowDialogAsync(string.Empty, msg, false);
			if (isUse) {
				var panel = panels[currentGroup];
				if (panel != null) {
					// Apply copies the panel's pending edits into the settings. Nothing is written
					// until the user confirms the dialog.
					panel.Apply();
				}
			}
		}

		#endregion

		#endregion
	}
}
