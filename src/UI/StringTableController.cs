namespace Fenratro.UI
{
    /// <summary>
    /// Looks texts up in the string table (Game.Data); a key the table lacks gives the key itself.
    /// </summary>
    public class StringTableController
    {
        public string this[string key]
        {
            get { return GetValue(key); }
        }

        public string GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            return Game.Data != null ? Game.Data.GetString(key) : key;
        }
    }
}
