/*
 * Sets the value of one reflected property on a given object through the property's setter.
 */
using System.Reflection;
using UniRx.Async;


namespace Fenratro.Data
{
    public class PropertyLinker : ILinker
    {
        /// <summary>
        /// The property that Link assigns.
        /// </summary>
        PropertyInfo propInfo;

        public PropertyLinker(PropertyInfo propInfo)
        {
            this.propInfo = propInfo;
        }

        /// <summary>
        /// 設置LinkTo的屬性
        /// </summary>
        /// <param name="obj">修改目標物件</param>
        /// <param name="value">要修改的值</param>
        public void Link(object obj, object value)
        {
            // Assigns through the property's setter on obj.
            propInfo.SetValue(obj, value);
        }
    }
}
