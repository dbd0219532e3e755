/*
 * Keeps a map from each row type to its table and answers lookups by type and id, falling back to
 * the tables of subclasses. The constructor, or RestAsync later, fills the map through the
 * overridable ReadData and then runs Inital. Inital must run after every table is loaded, because
 * links point across tables. It logs row counts, resolves [LinkTo] id columns into row objects,
 * and finally lets rows finish their own setup with this manager and the resource provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Fenratro.Resource;

namespace Fenratro.Data
{
    /// <summary>
    /// Holds the tables, one for each Item type. Once they are read, Inital links the [LinkTo]
    /// columns to the rows they name and lets each IAfterItemParse row complete itself.
    /// </summary>
    public class DataManager : IDataProvider
    {
        protected IResourceProvider resource;

        /// <summary>
        /// Each value is a Dictionary&lt;string, row type&gt;, which is what lets Get&lt;T&gt;()
        /// cast it back.
        /// </summary>
        protected IDictionary<Type, IDictionary> dict = new Dictionary<Type, IDictionary>();

        public DataManager(IResourceProvider resource, string path = "Config/TextFiles/")
        {
            this.resource = resource;
            // ReadData is virtual and runs from this base constructor, so an override executes
            // before a subclass's constructor body.
            ReadData(path);
            Inital();
        }

        protected virtual void ReadData(string path)
        {
        }

        public virtual async Task RestAsync(IResourceProvider resource, string path = "Config/TextFiles/")
        {
            this.resource = resource;
            // Reading runs on a worker thread. Inital runs only after it completes.
            await Task.Run(() => ReadData(path));
            Inital();
        }

        public T Get<T>(string id) where T : Item
        {
            return Get(typeof(T), id) as T;
        }

        private object Get(Type type, string id)
        {
            if (id == null)
                return null;
            var tables = dict;
            IDictionary table;
            // The exact-type table is tried first. Otherwise Get<InventoryItem>("x") searches
            // subclass tables such as EquipInventoryItem and returns the first match in dictionary
            // order.
            if (tables.TryGetValue(type, out table) && table.Contains(id))
                return table[id];
            foreach (var pair in tables)
            {
                if (pair.Key.IsSubclassOf(type) && pair.Value.Contains(id))
                    return pair.Value[id];
            }
            return null;
        }

        public Dictionary<string, T> Get<T>() where T : Item
        {
            IDictionary table;
            // A missing table yields a new empty dictionary on each call. It is not stored in
            // dict, so anything added to it is lost.
            return dict.TryGetValue(typeof(T), out table) ? (Dictionary<string, T>)table : new Dictionary<string, T>();
        }

        public void Reset()
        {
            foreach (var table in dict.Values)
            {
                foreach (var row in table.Values.OfType<IResettable>())
                    row.Reset();
            }
        }

        public string GetString(string key)
        {
            var item = Get<StringTableItem>(key);
            // An unknown key returns the key itself, so missing text shows its key instead of
            // null.
            return item != null ? item.StringValue : key;
        }

        /// <summary>
        /// Fills every [LinkTo] target with the rows its id column names (a comma list fills a
        /// list), then calls OnAfterItemParse on each row that has it.
        /// </summary>
        protected void Inital()
        {
            // Copied to an array so that every loop below works on the same snapshot of the
            // tables.
            var tables = dict.ToArray();
            foreach (var table in tables.OrderBy(t => t.Key.Name))
                Logger.Log(table.Key.Name + ": " + table.Value.Count + " rows", Logger.LogLevel.INFO);
            foreach (var table in tables)
            {
                foreach (var link in GetLinks(table.Key))
                {
                    foreach (var item in table.Value.Values)
                    {
                        var ids = link.source.GetValue(item) as string;
                        // An empty id column or "0" means no link, and the target member is left
                        // untouched.
                        if (string.IsNullOrEmpty(ids) || ids == "0")
                            continue;
                        // A single id that matches no row passes null to the linker.
                        link.linker.Link(item, Resolve(link.target, ids));
                    }
                }
            }
            foreach (var table in tables)
            {
                // Runs only after all tables are linked, so OnAfterItemParse sees linked rows in
                // every table.
                foreach (var item in table.Value.Values.OfType<IAfterItemParse>())
                    item.OnAfterItemParse(resource, this);
            }
        }

        private object Resolve(Type target, string ids)
        {
            if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(List<>))
            {
                // For a List<X> target, each id is trimmed and unknown ids are skipped: "a, b,zz"
                // gives rows a and b when zz is not found.
                var list = (IList)Activator.CreateInstance(target);
                var element = target.GetGenericArguments()[0];
                foreach (var id in ids.Split(','))
                {
                    var value = Get(element, id.Trim());
                    if (value != null)
                        list.Add(value);
                }
                return list;
            }
            return Get(target, ids);
        }

        private static IEnumerable<(FieldInfo source, ILinker linker, Type target)> GetLinks(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Source fields are gathered from the row type and its bases. Target names are
            // resolved starting at the row type, so a subclass member hides a base member of the
            // same name.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    var linkTo = field.GetCustomAttribute<LinkToAttribute>();
                    if (linkTo == null)
                        continue;
                    var targetField = FindMember(type, linkTo.FieldName, (tt, n) => tt.GetField(n, flags));
                    var targetProperty = FindMember(type, linkTo.FieldName, (tt, n) => tt.GetProperty(n, flags));
                    // A field wins over a property of the same name. If neither exists, the link
                    // is skipped with a warning.
                    if (targetField != null)
                        yield return (field, new FieldLinker(targetField), targetField.FieldType);
                    else if (targetProperty != null)
                        yield return (field, new PropertyLinker(targetProperty), targetProperty.PropertyType);
                    else
                        Logger.LogWarning(type.Name + "." + field.Name + " links to " + linkTo.FieldName + ", which " + type.Name + " does not have");
                }
            }
        }

        private static TMember FindMember<TMember>(Type type, string name, Func<Type, string, TMember> find) where TMember : class
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var member = find(t, name);
                if (member != null)
                    return member;
            }
            return null;
        }
    }
}
