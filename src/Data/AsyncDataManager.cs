/*
 * AsyncDataManager fills the base class's per-type item tables. It finds every Item subclass in
 * the assembly, loads one data file per type and parses the files in parallel. The async path
 * resolves the types, loads the bytes on the main thread, parses on the thread pool, and then runs
 * Inital. The synchronous ReadData override runs the same steps on the calling thread. Parsed
 * tables go into a fresh concurrent dictionary that replaces dict only after every type has been
 * tried. A type that fails to parse is logged and left out.
 */
using FileHelpers;
using Fenratro.Resource;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ninject;
using Fenratro.Utility;
using System.Text;
using System.Collections;

using UniRx.Async;

namespace Fenratro.Data
{
    public class AsyncDataManager : DataManager
    {
        public AsyncDataManager(IResourceProvider resource, [Optional] string path = "Config/TextFiles/")
        : base(resource, path)
        {
        }
        /// <summary>
        /// Inital runs only after ReadDataAsync has replaced dict, so it sees every table that
        /// parsed.
        /// </summary>
        public override async Task RestAsync(IResourceProvider resource, string path = "Config/TextFiles/")
        {
            this.resource = resource;
            await ReadDataAsync(path);
            Inital();
        }

        /// <summary>
        /// This method is async void, so callers cannot await it, and the JSON check throws before
        /// the first await. The bytes load on the calling thread. The one table is then parsed on a
        /// task with ParallelizedCsvDataSource, whatever attributes T carries, and stored in dict
        /// under T.
        /// </summary>
        public async void ResetAsync<T>(IResourceProvider resource, string path = "Config/TextFiles/") where T : Item
        {
            var type = typeof(T);
            if (type.HasAttribute<JsonConfig>()) { throw new NotSupportedException("Json is not support !!"); }
            var data = resource.LoadBytes(path + type.Name + ".txt");
            await Task.Factory.StartNew(() => 
            {
                dict[type] = new ParallelizedCsvDataSource<T>(data);
            });
        }

        async Task ReadDataAsync(string path)
        {
            var result = GetTypeInfo();
            await UniTask.SwitchToMainThread();
            PreLoadData(path, result);
            await UniTask.SwitchToThreadPool();
            var task = new Task(() => { ParallelCreateItem(result); });
            task.Start();
            await task;
        }

        ItemTypeInfo[] GetTypeInfo()
        {
            // Only types in the assembly that declares Item are found. IsSubclassOf leaves Item
            // itself out, and types marked Hidden are skipped.
            var baseType = typeof(Item);
            var typeResult = baseType.Assembly.GetTypes()
                .Select(t => new { t = t, isJsonConfig = t.HasAttribute<JsonConfig>() })
                .Where(a => a.t.IsSubclassOf(baseType) && !a.t.HasAttribute<Hidden>());
            return typeResult.Select(a => new ItemTypeInfo() { type = a.t, isJson = a.isJsonConfig }).ToArray();
        }

        void PreLoadData(string path, ItemTypeInfo[] result)
        {
            for (int i = 0; i < result.Length; i++)
            {
                // Indexing result[i] writes into the array's own struct, whereas a foreach would
                // change only a copy. With the default path, AreaItem reads
                // Config/TextFiles/AreaItem.txt, while a JsonConfig type named X reads
                // Config/X.json.
                if(result[i].isJson)
                {
                    result[i].data = resource.LoadBytes("Config/" + result[i].type.Name + ".json");
                }
                else
                {
                    result[i].data = resource.LoadBytes(path + result[i].type.Name + ".txt");
                }
            }
        }

        void ParallelCreateItem(ItemTypeInfo[] result)
        {
            var dict = new ConcurrentDictionary<Type, IDictionary>();

            var genericType = typeof(CsvDataSource<>);
            var parallelGenericType = typeof(ParallelizedCsvDataSource<>);

            System.Threading.Tasks.Parallel.ForEach(result, info =>
            {
                var type = info.type;
                // ParallelReadAttribute selects the parallelized CSV source. JSON types replace
                // this choice below with a Dictionary<string, T>.
                var genericDataSource = type.HasAttribute<ParallelReadAttribute>()
                ? parallelGenericType.MakeGenericType(type)
                : genericType.MakeGenericType(type);

                IDictionary db = null;
                try
                {
                    if (info.isJson)
                    {
                        var content = Encoding.UTF8.GetString(info.data);
                        genericDataSource = typeof(Dictionary<,>).MakeGenericType(typeof(string), type);
                        db = JsonConvert.DeserializeObject(content, genericDataSource) as IDictionary;
                    }
                    else
                    {
                        // The source is built by its constructor from the raw bytes and is then
                        // used only through IDictionary.
                        db = Activator.CreateInstance(genericDataSource, info.data) as IDictionary;
                    }
                    if (!dict.TryAdd(type, db))
                    {
                        Logger.LogError(type.Name + " 無法加到字典中 !!");
                    }
                }
                catch (TargetInvocationException invocation) when (invocation.InnerException is ConvertException e)
                {
                    // FileHelpers reports the row and column of the bad field, which points to the
                    // failing cell in the source file; the data source's constructor throws it
                    // through Activator.
                    Logger.LogError($"解析 {type.Name} 時發生錯誤 !!\r\n行數 : {e.LineNumber}, 欄位 : {e.ColumnNumber}, 類型 = {e.FieldType.Name}, 名稱 = {e.FieldName}\r\n{e}");
                }
                catch (Exception e)
                {
                    Logger.LogError($"解析 {type.Name} 時發生錯誤 !!\r\n{e}");
                }
            });

            // dict is assigned once, at the end, so readers keep the previous tables until the
            // whole parallel pass has finished.
            this.dict = dict;
        }

        protected override void ReadData(string path)
        {
            var result = GetTypeInfo();
            PreLoadData(path, result);
            ParallelCreateItem(result);
        }

        struct ItemTypeInfo
        {
            public Type type;
            public bool isJson;
            public byte[] data;
        }
    }
}
