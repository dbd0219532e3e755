/*
 * Hides a chain of resource providers behind one entry point. Reset links them in a fixed order —
 * builtin, external with mods, asset bundle, editor, dummy — and leaves the asset bundle provider
 * out when it is not active. Each request starts at the head and follows Successor links. The
 * load, check and bundle-list calls stop at the first non-null or true result, while both Unload
 * overloads visit every provider. The constructor only calls Reset, so the chain can be rebuilt
 * later with new dependencies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Logger = Fenratro.Logger;
using Object = UnityEngine.Object;

namespace Fenratro.Resource
{
	/// <summary> 資源管理器 </summary>
	public class ResourceManager : IResourceProvider
	{
		private HashSet<Type> dontCatchType;

		private IChainedResourceProvider provider;
		private AssetBundleResourceProvider assetBundleResourceProvider;

		public ResourceManager(ICoroutineRunner runner,
			Mod.IModManager modManager, [Ninject.OptionalAttribute] params Type[] dontCatchType)
		{
			Reset(runner, modManager, dontCatchType);
		}

		public void Reset(ICoroutineRunner runner, Mod.IModManager modManager, [Ninject.OptionalAttribute] params Type[] dontCatchType)
		{
			assetBundleResourceProvider = new AssetBundleResourceProvider(runner);
			IChainedResourceProvider[] providers =
			{
				new BuiltinResourceProvider(runner),
				new ExternalResourceProvider(runner, modManager),
				assetBundleResourceProvider,
				new EditorResourceProvider(runner),
				new DummyResourceProvider(runner),
			};

			// Trace with the asset bundle provider inactive: i = 0 links builtin to external; at i
			// = 1 the next entry is the bundle provider, so external links to editor and i moves
			// to 2, then bundle links to editor. i = 3 links editor to dummy, giving builtin →
			// external → editor → dummy. The bundle provider must not be last, since i + 2 is
			// indexed.
			for (int i = 0; i < providers.Length - 1; i++)
			{
				if (providers[i + 1] is AssetBundleResourceProvider
					&& !assetBundleResourceProvider.CheckActive())
				{
					providers[i].Successor = providers[i + 2];
					i++;
				}
				providers[i].Successor = providers[i + 1];
			}
			provider = providers[0];
			this.dontCatchType = new HashSet<Type>(dontCatchType);
		}

		public T Load<T>(string path) where T : Object
		{
			T asset = null;

			IChainedResourceProvider source = provider;
			while (source != null)
			{
				// 終於爬完整個責任鏈上面的 Handler(Provider) 了... 幹
				asset = source.Load<T>(path);
				// The != null test uses Unity's overloaded equality, so a destroyed asset counts
				// as missing and the next provider is tried.
				if (asset != null)
					break;
				source = source.Successor;
			}
			return asset;
		}

		public byte[] LoadBytes(string path)
		{
			var source = provider;
			while (source != null)
			{
				var bytes = source.LoadBytes(path);
				if (bytes != null)
				{
					return bytes;
				}
				source = source.Successor;
			}
			// Reached only after every provider in the chain returned null.
			Logger.LogError("Can't find bytes data " + path);
			return null;
		}

		public async Task<T> LoadAsync<T>(string path) where T : Object
		{
			T asset = null;

			IChainedResourceProvider source = provider;
			while (source != null)
			{
				// 終於爬完整個責任鏈上面的 Handler(Provider) 了... 幹
				var loading = source.LoadAsync<T>(path);
				// A provider returning a null task is skipped. Otherwise its task is awaited and a
				// null result moves on, so each ObjectResourceProvider in the chain costs at least
				// one frame.
				if (loading != null)
				{
					await loading;
					if (loading.Result != null)
					{
						asset = loading.Result;
						break;
					}
				}
				source = source.Successor;
			}
			return asset;
		}

		static void DefaultProgressCallback(string resourceName, float progress)
		{
		}

		public async Task<bool> LoadSceneAsync(string path)
		{
			// Only scene paths are trimmed; the other lookups use the path as given.
			path = path.Trim();
			IChainedResourceProvider source = provider;
			while (source != null)
			{
				var loading = source.LoadSceneAsync(path);
				if (loading != null)
				{
					Logger.Log("[ " + source.GetType().Name + " ] 嘗試載入場景: " + path, Logger.LogLevel.MESSAGE);
					await loading;
					// A false result is logged and the next provider is tried; false is returned
					// only when every provider failed.
					if (loading.Result == false)
					{
						Logger.Log("找不到場景: " + path + " in " + source.GetType().Name, Logger.LogLevel.MESSAGE);
					}
					else
					{
						return true;
					}
				}
				source = source.Successor;
			}
			Logger.LogError("完蛋了!! 完全找不到場景: " + path + " !!");
			return false;
		}
		public void Unload(string assetPath)
		{
			IChainedResourceProvider source = provider;
			while (source != null)
			{
				source.Unload(assetPath);
				source = source.Successor;
			}
		}

		public bool CheckHasResource(string path)
		{
			IChainedResourceProvider source = provider;
			while (source != null)
			{
				if (source.CheckHasResource(path))
					return true;
				source = source.Successor;
			}
			return false;
		}

		public string[] GetAllBundleReferenceCount()
		{
			// The local shadows the field, so walking the chain leaves the stored head unchanged.
			var provider = this.provider;
			while (provider != null)
			{
				var bundlelist = provider.GetAllBundleReferenceCount();
				if (bundlelist != null)
					return bundlelist;
				provider = provider.Successor;
			}
			return null;
		}

		public void Unload()
		{
			Logger.Log("~~~~~~~~呼叫卸載~~~~~~~~");
			IChainedResourceProvider source = provider;
			while (source != null)
			{
				source.Unload();
				source = source.Successor;
			}
		}
	}
}
