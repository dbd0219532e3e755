/*
 * Reference-counted Texture2D cache on a lazily created MonoBehaviour singleton. GetTextureAsync
 * returns a pooled texture, or joins or starts a load tracked in loading that moves into pool when
 * it completes, and counts each caller. Return decrements the count and, at zero, queues the entry
 * in willRemove. Update ages queued entries by frame time and, after 20 seconds, drops them from
 * every map and unloads the path. Requesting the path again first pulls it back out of the queue.
 */
using Fenratro.Flow;
using Fenratro.Resource;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;
namespace Fenratro.Resource
{
	public class TexturePoolManager : MonoBehaviour
	{
		private const float timeout = 20;

		private static TexturePoolManager _instance;

		public static TexturePoolManager Instance
		{
			get
			{
				// Unity's equality treats a destroyed instance as null, so a new GameObject and
				// component are created in that case.
				if (_instance != null)
					return _instance;
				GameObject go = new GameObject("TexturePoolManager");
				_instance = go.AddComponent<TexturePoolManager>();
				_instance.resource = Game.Resource;
				return _instance;
			}
		}

		internal class LoadingTexture
		{
			public string Path { get; set; }
			public Texture2D Texture { get; set; }
			public Task<Texture2D> Task { get; set; }
			public float Timeout { get; set; }
			public int ReferenceCount { get; set; }
		}

		[SerializeField]
		private bool debug = false;
		IResourceProvider resource;

		/// <summary>
		/// Maps a texture's hash code back to its path, so Return can take the texture object
		/// instead of the path.
		/// </summary>
		Dictionary<int, string> textureToPath = new Dictionary<int, string>();
		Dictionary<string, LoadingTexture> pool = new Dictionary<string, LoadingTexture>();
		Dictionary<string, LoadingTexture> loading = new Dictionary<string, LoadingTexture>();
		List<LoadingTexture> willRemove = new List<LoadingTexture>();

		private void Update()
		{
			// Timeout grows by scaled frame time; at 60 fps an entry passes 20 after about 1200
			// frames. The i-- after RemoveAt keeps the loop on the entry that shifted into slot i.
			for (int i = 0; i < willRemove.Count; i++)
			{
				willRemove[i].Timeout += Time.deltaTime;
				if (willRemove[i].Timeout > timeout)
				{
					string path = willRemove[i].Path;
					// Entries reach willRemove only from pool, where Texture has been set, so it
					// is available here.
					textureToPath.Remove(willRemove[i].Texture.GetHashCode());
					pool.Remove(path);
					loading.Remove(path);
					willRemove.RemoveAt(i);
					resource.Unload(path);
					i--;
				}
			}
		}

		public async Task<Texture2D> GetTextureAsync(string path)
		{
			// Re-requesting a path queued for removal cancels the removal and resets its timer.
			var index = willRemove.FindIndex(x => x.Path == path);
			if (index > -1)
			{
				willRemove[index].Timeout = 0;
				willRemove.RemoveAt(index);
			}

			if (pool.ContainsKey(path))
			{
				pool[path].ReferenceCount++;
				return pool[path].Texture;
			}

			LoadingTexture loadingToken;
			// Concurrent requests for one path share a single task and token. Each caller
			// increments the same ReferenceCount, so two waiting callers leave the pooled entry at
			// 2.
			if (loading.ContainsKey(path))
			{
				loadingToken = loading[path];
			}
			else
			{
				loadingToken = new LoadingTexture()
				{
					Path = path,
					Task = resource.LoadAsync<Texture2D>(path)
				};
				loading.Add(path, loadingToken);
			}

			loadingToken.ReferenceCount++;
			var texture = await loadingToken.Task;
			if (texture == null)
			{
				// On failure the token is dropped from loading, so the next request starts a new
				// load; the counts gathered on it are discarded.
				loading.Remove(path);
				Logger.LogError("Cant load texture " + path);
			}
			else
			{
				// Only the first continuation to resume moves the shared token into pool; later
				// ones find it there and just return the texture, their count already recorded.
				if (!pool.ContainsKey(path))
				{
					loadingToken.Texture = texture;
					loading.Remove(path);
					pool.Add(path, loadingToken);
					textureToPath.Add(texture.GetHashCode(), path);
				}
			}
			return texture;
		}

		public void Return(Texture2D texture)
		{
			if (texture == null)
			{
				return;
			}
			int hash = texture.GetHashCode();
			if (textureToPath.ContainsKey(hash))
			{
				Return(textureToPath[hash]);
			}
			else
			{
				Logger.LogError("Can't find texture " + texture.name + " in pool !!");
			}
		}

		/// <summary>
		/// Paths not in pool are ignored. At a count of zero or below, the entry is queued for
		/// timed removal but stays usable until Update drops it.
		/// </summary>
		public void Return(string path)
		{
			if (pool.ContainsKey(path))
			{
				pool[path].ReferenceCount--;
				if (pool[path].ReferenceCount <= 0)
				{
					willRemove.Add(pool[path]);
				}
			}
		}

		/// <summary>
		/// True only for completed loads, including ones queued for removal; an in-flight load is
		/// not counted.
		/// </summary>
		public bool IsCached(string path)
		{
			return pool.ContainsKey(path);
		}
		private void OnGUI()
		{
			// The debug overlay is drawn only when the serialized debug flag is set in the
			// inspector.
			if (!debug)
				return;
			GUILayout.Label("Will Remove");
			for (int i = 0; i < willRemove.Count; i++)
			{
				GUILayout.Label(willRemove[i].Timeout + " : " + willRemove[i].Path);
			}
			GUILayout.Space(10);
			GUILayout.Label("Loading");
			foreach (var item in loading)
			{
				GUILayout.Label(item.Value.ReferenceCount + " : " + item.Value.Path);
			}

			GUILayout.Space(10);
			GUILayout.Label("Pooled");
			foreach (var item in pool)
			{
				GUILayout.Label(item.Value.ReferenceCount + " : " + item.Value.Path);
			}
		}
	}
}
