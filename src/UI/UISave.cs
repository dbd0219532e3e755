/*
 * Builds the save menu: one manual-save cell for every slot up to SaveFileMaxCount, whether or not
 * a file exists, and displays them one per frame. Clicking a cell raises a lock that blocks key
 * input until the cell reports the save changed, then reselects that cell.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.GameInput;
using Fenratro.Platform;
using Fenratro.UI;
using Fenratro.Utility;
using Ninject;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	internal class UISave : UISaveLoad
	{
		[SerializeField]
		protected GameObject Lock;

		[Inject]
		public IPlatform Platform { protected get; set; }

		private string title = "儲存";

		protected override void Start()
		{
			base.Start();
			StartCoroutine(CreateCells());
			if (titleText != null)
			{
				title = Data.Get<StringTableItem>("Save")?.StringValue;
				titleText.text = title;
			}
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			// While the lock is up, all key input, Cancel included, is dropped, so the menu cannot
			// close during a save.
			if (!Lock.activeSelf)
			{
				base.OnKeyDown(e);
			}
		}

		private IEnumerator CreateCells()
		{
			List<WgSaveLoadFile> list = new List<WgSaveLoadFile>();
			for (int i = 0; i < GameConfig.SaveFileMaxCount; i++)
			{
				WgSaveLoadFile wgSaveLoadFile = Object.Instantiate(filePrefab, filesParent);
				if (i == 0)
				{
					first = wgSaveLoadFile;
				}
				wgSaveLoadFile.platform = Platform;
				wgSaveLoadFile.number = i + 1;
				wgSaveLoadFile.type = SaveType.Manual;
				wgSaveLoadFile.name = wgSaveLoadFile.type.ToString("g") + wgSaveLoadFile.number;
				wgSaveLoadFile.onSelected += OnSeletedFileCell;
				wgSaveLoadFile.Data = Data;
				wgSaveLoadFile.InSaveing = true;
				// Save cells receive the delete button as UisaveLoad, where load cells receive the
				// menu's own transform.
				wgSaveLoadFile.UisaveLoad = DeleteButton;
				wgSaveLoadFile.UiScreenShot = screenshot;
				wgSaveLoadFile.UiNameLevel = PlayerNameLevel;
				list.Add(wgSaveLoadFile);
			}
			inputSelectable.ResetInputNavations();
			foreach (WgSaveLoadFile item in list)
			{
				yield return null;
				item.Display(null);
				item.onClick += OnClick;
			}
			yield return null;
		}

		private void OnClick(WgSaveLoadFile wgFile)
		{
			Lock.SetActive(true);
			// CloseLock unsubscribes itself, so each click's handler fires once.
			wgFile.onChanged += CloseLock;
			wgFile.SaveFile();
		}

		private void CloseLock(WgSaveLoadFile wgFile)
		{
			wgFile.onChanged -= CloseLock;
			Lock.SetActive(false);
			wgFile.SelectMe();
		}
	}
}
