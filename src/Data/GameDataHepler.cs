/*
 * Loads and saves a game as one byte array: a 4-byte title length, the compressed TitleSave, then
 * the compressed GameData running to the end. GetTitleSave reads only the title for save lists,
 * while LoadFile skips past it to the game itself. Both directions use SaveResolver, so vectors
 * round-trip through the same formatters. The async forms run their synchronous versions on the
 * caller's thread and return already finished tasks.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Fenratro.Data.Converter;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;
using Ninject;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// Reads and writes save files: a length-prefixed TitleSave block, then the GameData block,
    /// each LZ4 MessagePack, so the header reads without the rest.
    /// </summary>
    public static class GameDataHepler
    {
        private static IFormatterResolver Resolver => SaveResolver.Instance;

        /// <summary>
        /// The engine's vectors through the formatters of Fenratro.Data.Converter (the contractless
        /// resolver would follow their properties, such as normalized, without end), everything
        /// else as the contractless resolver writes it.
        /// </summary>
        private sealed class SaveResolver : IFormatterResolver
        {
            public static readonly SaveResolver Instance = new SaveResolver();

            public IMessagePackFormatter<T> GetFormatter<T>()
            {
                return Cache<T>.Formatter;
            }

            /// <summary>
            /// Each T gets its formatter looked up once, on the first GetFormatter&lt;T&gt; call,
            /// and then reuses it.
            /// </summary>
            private static class Cache<T>
            {
                public static readonly IMessagePackFormatter<T> Formatter = Find();

                private static IMessagePackFormatter<T> Find()
                {
                    if (typeof(T) == typeof(Vector3))
                    {
                        return (IMessagePackFormatter<T>)(object)new Vector3Formatter();
                    }
                    if (typeof(T) == typeof(Vector2))
                    {
                        return (IMessagePackFormatter<T>)(object)new Vector2Formatter();
                    }
                    // GameData, TitleSave and every other type take this path.
                    return ContractlessStandardResolverAllowPrivate.Instance.GetFormatter<T>();
                }
            }
        }

        public static TitleSave GetTitleSave(Stream stream)
        {
            var length = new byte[4];
            stream.Read(length, 0, 4);
            // The prefix holds only the title's length, so exactly that many bytes follow as the
            // title block.
            var block = new byte[BitConverter.ToInt32(length, 0)];
            stream.Read(block, 0, block.Length);
            return LZ4MessagePackSerializer.Deserialize<TitleSave>(block, Resolver);
        }

        public static TitleSave GetTitleSave(byte[] bytes)
        {
            return GetTitleSave(new MemoryStream(bytes));
        }

        public static GameData LoadFile(byte[] bytes, IKernel kernel)
        {
            int titleLength = BitConverter.ToInt32(bytes, 0);
            // The body is whatever follows the title: a 1000-byte file with a 120-byte title gives
            // a 876-byte body starting at offset 124.
            var block = new byte[bytes.Length - 4 - titleLength];
            Array.Copy(bytes, 4 + titleLength, block, 0, block.Length);
            var data = LZ4MessagePackSerializer.Deserialize<GameData>(block, Resolver);
            // Deserialization only creates the object, so Ninject injects its dependencies into it
            // afterwards.
            kernel.Inject(data);
            return data;
        }

        public static Task<GameData> LoadFileAsync(byte[] bytes, IKernel kernel)
        {
            return Task.FromResult(LoadFile(bytes, kernel));
        }

        public static byte[] SaveFile(GameData data, IKernel kernel)
        {
            // The title is built from the same data and written first, so that GetTitleSave never
            // has to touch the body.
            var title = LZ4MessagePackSerializer.Serialize(new TitleSave(data), Resolver);
            var body = LZ4MessagePackSerializer.Serialize(data, Resolver);
            var bytes = new byte[4 + title.Length + body.Length];
            BitConverter.GetBytes(title.Length).CopyTo(bytes, 0);
            title.CopyTo(bytes, 4);
            body.CopyTo(bytes, 4 + title.Length);
            return bytes;
        }

        public static Task<byte[]> SaveFileAsync(GameData data, IKernel kernel)
        {
            return Task.FromResult(SaveFile(data, kernel));
        }
    }
}
