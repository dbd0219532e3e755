/*
 * Provides the shared base for the save and load menus. Subclasses create the file cells and
 * register OnSeletedFileCell as each cell's selection handler. That handler moves the highlight
 * and delete button to the chosen cell and fills the side panel from the save's summary through
 * ShowInfo. While the menu is shown, the form sits on the input stack and game time is off. Each
 * new screenshot preview is revealed by tweening a shader threshold.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.GameInput;
using Fenratro.Mod;
using Fenratro.Platform;
using Fenratro.Utility;
using Ninject;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	[RequireComponent(typeof(UIInputSelectable))]
	public abstract class UISaveLoad : UIForm
	{
		[SerializeField]
		protected Text titleText;

		[SerializeField]
		protected Text modText;

		[SerializeField]
		protected Text saveFileMod;

		[SerializeField]
		protected WgSaveLoadFile filePrefab;

		[SerializeField]
		protected UIScrollRect filesScrollRect;

		protected Transform filesParent;

		[SerializeField]
		protected WgQuestSimple questSimple;

		[SerializeField]
		protected Image screenshot;

		[SerializeField]
		protected Text PlayerNameLevel;

		[SerializeField]
		private float maskFadeTime = 1f;

		[SerializeField]
		private Text DeleteText;

		[SerializeField]
		private RectTransform ChoseDeleteObject;

		private RectTransform LastDeleteObject;

		[SerializeField]
		public Transform DeleteButton;

		private int threshold;

		private Tweener tweener;

		[Inject]
		public IDataProvider Data { protected get; set; }

		[Inject]
		public IModManager Mod { protected get; set; }

		[Inject]
		public Features.ITimeSystem Time { protected get; set; }

		[Inject]
		public InputManager Input { protected get; set; }

		protected UIInputSelectable inputSelectable;

		protected WgSaveLoadFile first;

		protected override void Awake()
		{
			inputSelectable = GetComponent<UIInputSelectable>();
			// filesParent is the scroll view's content, and subclasses instantiate cells under it
			// in their Start, so it must be set here in Awake.
			filesParent = filesScrollRect.GetComponent<ScrollRect>().content;
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
			ShowMod();
			// The property id is cached once and reused by every later SetFloat and tween on the
			// screenshot material.
			threshold = Shader.PropertyToID("_Threshold");
			screenshot.material.SetFloat(threshold, 0f);
			SetInput(UIState.Normal, inputSelectable);
			EnterState(UIState.Normal);
			DeleteText.text = Game.Data.GetString("Delete");
		}

		public override void Show()
		{
			// Game time is switched off while the menu is open; Close switches it back on.
			Time.Enabled = false;
			Input.Push(this);
			base.Show();
		}

		public override void Close()
		{
			// Pops in reverse order of Show's push, then restores game time.
			Input.Pop((IControllable)this);
			Time.Enabled = true;
			base.Close();
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			if (e.Key == Fenratro.Controller.Key.Cancel)
			{
				// Cancel closes the form, but the key is still passed on to the base handler.
				Close();
			}
			base.OnKeyDown(e);
		}

		protected void OnSeletedFileCell(ISimpleSaveData gameData, RectTransform rectTransform)
		{
			// Turns off the previously chosen cell's delete button and highlight before switching
			// to the new cell.
			if (!(ChoseDeleteObject == null))
			{
				LastDeleteObject = ChoseDeleteObject;
				((Component)((Component)LastDeleteObject).GetComponent<WgSaveLoadFile>().DestoryButtom).gameObject.SetActive(value: false);
				((Component)((Component)LastDeleteObject).GetComponent<WgSaveLoadFile>().hightlight).gameObject.SetActive(value: false);
			}
			ChoseDeleteObject = rectTransform;
			WgSaveLoadFile component = ((Component)ChoseDeleteObject).GetComponent<WgSaveLoadFile>();
			((Component)component.hightlight).gameObject.SetActive(value: true);
			// Delete is offered only for a manual slot with save data and a nonzero teamTotal, so
			// auto and fast saves never show it.
			if (component.type == SaveType.Manual && gameData != null && component.teamTotal != 0)
			{
				((Component)component.DestoryButtom).gameObject.SetActive(value: true);
				((Graphic)((Component)component.DestoryButtom.GetChild(0)).GetComponent<Image>()).color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
				((Graphic)((Component)component.DestoryButtom).GetComponent<Image>()).color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			}
			// The list scrolls to the chosen cell except under mouse control.
			if (!(Game.Input.CurrentInput is MouseControl))
			{
				filesScrollRect.SlideToViewport(rectTransform);
			}
			// A slot with zero teamTotal counts as empty: the screenshot and name text are made
			// fully transparent instead of being filled.
			if (component.teamTotal != 0)
			{
				ShowInfo(gameData);
				return;
			}
			((Graphic)screenshot).color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);
			((Graphic)PlayerNameLevel).color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);
		}

		public void OnClickDelete()
		{
			((Component)ChoseDeleteObject).GetComponent<WgSaveLoadFile>().OnClickDelete();
		}

		protected void ShowInfo(ISimpleSaveData gameData)
		{
			ShowPlayerStatus(gameData as TitleSave);
			((Graphic)screenshot).color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			// The old preview texture is destroyed before a new one is made, because
			// runtime-created textures are not freed along with their sprite.
			if (screenshot.sprite != null && screenshot.sprite.texture != null)
			{
				Object.Destroy(screenshot.sprite.texture);
			}
			((Component)screenshot).gameObject.SetActive(false);
			questSimple.SetData(null);
			if (gameData == null)
			{
				return;
			}
			if (!string.IsNullOrEmpty(gameData.ScreenShot))
			{
				((Component)screenshot).gameObject.SetActive(true);
				// The texture and the sprite rect both take their size from the save's
				// ScreenShotSize; LoadImage decodes the base64 image bytes into the texture.
				Texture2D texture2D = new Texture2D((int)gameData.ScreenShotSize.x, (int)gameData.ScreenShotSize.y, TextureFormat.RGB24, mipChain: false);
				byte[] data = System.Convert.FromBase64String(gameData.ScreenShot);
				texture2D.LoadImage(data);
				Vector2 pivot = ((Component)screenshot).GetComponent<RectTransform>().pivot;
				Rect rect = new Rect(0f, 0f, gameData.ScreenShotSize.x, gameData.ScreenShotSize.y);
				screenshot.sprite = Sprite.Create(texture2D, rect, pivot);
				// Each new preview restarts the reveal from threshold 0.
				StartMaskAnimation();
			}
			if ((bool)saveFileMod)
			{
				saveFileMod.text = gameData.ModName;
			}
		}

		public void ShowPlayerStatus(TitleSave title = null)
		{
			if (title != null && title.PlayerName != null)
			{
				((Graphic)PlayerNameLevel).color = new Color32(232, 191, 13, byte.MaxValue);
				// The level is shown with two digits, so level 7 appears as "07", followed by the
				// level label.
				PlayerNameLevel.text = title.PlayerName.ToString() + " " + title.PlayerLevel.ToString("00") + Game.Data.GetString("LevelLabel");
			}
			else
			{
				PlayerNameLevel.text = null;
			}
		}

		private void StartMaskAnimation()
		{
			screenshot.material.SetFloat(threshold, 0f);
			if (tweener != null)
			{
				// A running tween is killed so that two tweens never write the threshold at the
				// same time.
				TweenExtensions.Kill(tweener);
			}
			// Tweens the threshold from its current value to 0.8 over maskFadeTime seconds, which
			// defaults to 1.
			tweener = DOTween.To(() => screenshot.material.GetFloat(threshold), delegate(float n)
			{
				screenshot.material.SetFloat(threshold, n);
			}, 0.8f, maskFadeTime);
		}

		public void ShowMod()
		{
			if (!(modText != null))
			{
				return;
			}
			string text = "目前模組";
			text = Data.Get<StringTableItem>("CurrentMod")?.StringValue;
			// Displays the label, then " : ", then the running mod's name.
			modText.text = text + " : " + Mod.GetCurrentModInfo().Name;
		}
	}
}
