/*
 * Base for chain providers that implement only typed Load<T>. LoadBytes reads a TextAsset through
 * it, and LoadAsync waits one frame and then loads synchronously. The remaining members return
 * null or false or do nothing, which ResourceManager treats as not handled by this provider.
 */
using System.Threading.Tasks;
using UniRx.Async;
using UnityEngine;

namespace Fenratro.Resource
{
	public abstract class ObjectResourceProvider : IChainedResourceProvider
	{
		public IChainedResourceProvider Successor { get; set; }

		protected ICoroutineRunner runner;

		public ObjectResourceProvider(ICoroutineRunner runner)
		{
			this.runner = runner;
		}
		public virtual byte[] LoadBytes(string path)
		{
			var text = Load<TextAsset>(path);
			// Uses UnityEngine.Object's bool conversion, which is false for both null and
			// destroyed assets.
			if (text)
			{
				return text.bytes;
			}
			return null;
		}
		public virtual async Task<T> LoadAsync<T>(string path) where T : Object
		{
			await UniTask.Yield();
			return Load<T>(path);
		}
		public virtual Task<bool> LoadSceneAsync(string path)
		{
			// A null task is how a provider reports that it cannot load scenes; ResourceManager
			// skips it without awaiting.
			return null;
		}
		public virtual void Unload(string path)
		{
		}
		public virtual bool CheckHasResource(string path)
		{
			return false;
		}

		public virtual string[] GetAllBundleReferenceCount()
		{
			return null;
		}

		public virtual void Unload()
		{
		}

		public virtual void Reset(ICoroutineRunner runner, Fenratro.Mod.IModManager modManager, params System.Type[] dontCatchType)
		{
		}

		public abstract T Load<T>(string path) where T : Object;
	}
}
