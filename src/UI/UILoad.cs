/*
 * Lists the existing saves for loading and loads the one the player picks. Start launches a chain
 * of coroutines that scans auto, then fast, then manual slots for the current mod. Each pass adds
 * a cell for every file it finds to one shared list. Only after the manual pass are the cells
 * displayed and made clickable, or the empty-list text shown. A click checks that the save's mod
 * matches the running mod, asks for confirmation, then closes the menus and passes the slot number
 * and type to Game.Load.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.FSM.Battle;
using Fenratro.Mod;
using Fenratro.Platform;
using Fenratro.Utility;
using Ninject;
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	internal class UILoad : UISaveLoad
	{
		[SerializeField]
		protected Text NoFile;

		/// <summary>
		/// Holds the cells from all three save types in scan order, for example Auto1, Auto3,
		/// Manual2; DisplayCells walks this list to wire up clicks.
		/// </summary>
		private List<WgSaveLoadFile> fileObjects = new List<WgSaveLoadFile>();

		/// <summary>
		/// The saves this menu lists; with none, it shows the empty-list text.
		/// </summary>
		private int count;

		private string modPath;

		[Inject]
		public UIManager UI { protected get; set; }

		[Inject]
		public IPlatform Platform { protected get; set; }

		[System.NonSerialized]
		public BattleStateMachine BattleFSM;

		protected override void Start()
		{
			base.Start();
			modPath = Mod.GetCurrentModPath();
			StartCoroutine(CreateCells(SaveType.Auto));
			if (titleText != null)
			{
				string title = "讀取";
				title = Data.GetString("Load");
				titleText.text = title;
			}
		}

		private async void OnClick(WgSaveLoadFile wgFile)
		{
			ModInfo currentMod = Mod.GetCurrentModInfo();
			// A save with no mod id is compared as if it had the fixed default id.
			string text = (wgFile.gameData.ModId.IsNullOrEmpty() ? "J2" : wgFile.gameData.ModId);
			if (text != currentMod.Id)
			{
				string text2 = wgFile.gameData.ModName;
				string text3 = Data.GetString("LoadWhenModDifferent");
				// Placeholder {0} receives the save's mod and {1} the running mod, each written as
				// "name (id)".
				text3 = string.Format(text3, text2 + " (" + text + ")", currentMod.Name + " (" + currentMod.Id + ")");
				UI.ShowDialog(string.Empty, text3, null, true);
				return;
			}
			string text4 = Data.Get<StringTableItem>("LoadFile")?.StringValue ?? string.Empty;
			string text5 = string.Empty;
			switch (wgFile.type)
			{
			case SaveType.Auto:
				text5 = Data.Get<StringTableItem>("SaveTypeAuto")?.StringValue ?? "自動存檔";
				break;
			case SaveType.Fast:
				text5 = Data.Get<StringTableItem>("SaveTypeFast")?.StringValue ?? "快速存檔";
				break;
			case SaveType.Manual:
				// Only manual saves carry a slot number: slot 4 fills {0} with 4, and that label
				// then fills {0} of the LoadFile text.
				text5 = Data.Get<StringTableItem>("SaveTypeManual")?.StringValue ?? "存檔{0}";
				text5 = string.Format(text5, wgFile.number);
				break;
			}
			text4 = string.Format(text4, text5);
			if (await Game.UI.ShowDialogAsync(string.Empty, text4, false))
			{
				UI.Close<UILoad>();
				UI.Close<UISystem>();
				UI.Close<UITitle>();
				BattleFSM?.CloseUI();
				LoadData(wgFile);
			}
		}

		private async void LoadData(WgSaveLoadFile wgFile)
		{
			UIMask uiMask = UI.Get<UIMask>();
			// A mask is shown only when none is already open.
			if (uiMask == null)
			{
				UI.ShowMask(GameConfig.LoadingImage.Random(), true, false, true, true);
			}
			Data.GetString("Load");
			// Game.Load runs after this await, not in the same step as the mask call.
			await 0;
			Game.Load(wgFile.number, wgFile.type);
		}

		private IEnumerator CreateCells(SaveType type)
		{
			for (int i = 0; i < GameConfig.SaveFileMaxCount; i++)
			{
				string saveFilePath = GameConfig.GetSaveFilePath(type, i + 1, modPath);
				if (!Platform.IsSaveFileExist(saveFilePath))
				{
					continue;
				}
				WgSaveLoadFile wgSaveLoadFile = Object.Instantiate(filePrefab, filesParent);
				// The first existing file across all passes becomes first, so if any auto save
				// exists, first is an auto cell.
				if ((Object)first == (Object)null)
				{
					first = wgSaveLoadFile;
				}
				wgSaveLoadFile.platform = Platform;
				wgSaveLoadFile.type = type;
				wgSaveLoadFile.number = i + 1;
				// The cell name is the enum name plus the slot, for example "Fast2".
				wgSaveLoadFile.name = wgSaveLoadFile.type.ToString("g") + wgSaveLoadFile.number;
				wgSaveLoadFile.onSelected += OnSeletedFileCell;
				wgSaveLoadFile.Data = Data;
				wgSaveLoadFile.InLoading = true;
				wgSaveLoadFile.UisaveLoad = ((Component)this).gameObject.transform;
				wgSaveLoadFile.UiScreenShot = screenshot;
				wgSaveLoadFile.UiNameLevel = PlayerNameLevel;
				fileObjects.Add(wgSaveLoadFile);
				count++;
			}
			// Each pass starts the next one (Auto, Fast, Manual), and count and fileObjects keep
			// growing across passes, so the empty check runs only after all three.
			if (type == SaveType.Auto)
			{
				StartCoroutine(CreateCells(SaveType.Fast));
			}
			else if (type == SaveType.Fast)
			{
				StartCoroutine(CreateCells(SaveType.Manual));
			}
			else if (count == 0 && (Object)NoFile != (Object)null)
			{
				string noText = "沒有存檔";
				noText = Data.GetString("NoFile");
				NoFile.text = noText;
				((Component)NoFile).gameObject.SetActive(true);
			}
			else
			{
				// This branch is also reached when count is 0 but the text object is missing; an
				// empty list is then simply walked.
				StartCoroutine(DisplayCells());
			}
			inputSelectable.ResetInputNavations();
			yield return null;
		}

		private IEnumerator DisplayCells()
		{
			foreach (WgSaveLoadFile go in fileObjects)
			{
				// One cell is displayed per frame, and a cell becomes clickable only when its turn
				// comes.
				yield return null;
				go.Display(null);
				go.onClick += OnClick;
			}
			yield return null;
		}
	}
}
