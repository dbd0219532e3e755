using UnityEngine;

namespace Fenratro.Resource
{
    public class DummyResourceProvider : ObjectResourceProvider
    {
        public DummyResourceProvider(ICoroutineRunner runner):base(runner){ }

		public override T Load<T>(string path)
		{
			object t = null;
			System.Type T1 = typeof(T);

			if (T1 == typeof(GameObject))
			{
				// Each call creates a new cube in the active scene, and the caller owns it.
				t = GameObject.CreatePrimitive(PrimitiveType.Cube);
			}
			else if (T1 == typeof(Texture2D))
			{
				t = new Texture2D(32, 32);
			}
			return t as T;
		}
	}

    public class EditorResourceProvider : ObjectResourceProvider
    {
        private const string Prefix = "Assets/";
        public EditorResourceProvider(ICoroutineRunner runner) : base(runner) { }

        public override T Load<T>(string path)
        {
			// Always returns default(T) and performs no lookup.
			return default(T);
        }

        public override bool CheckHasResource(string path)
        {
            return false;
        }
    }
}
