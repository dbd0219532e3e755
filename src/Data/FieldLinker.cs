/*
 * Sets the value of one reflected field on a given object.
 */
using System.Reflection;
using UniRx.Async;


namespace Fenratro.Data
{
    public class FieldLinker : ILinker
    {
        /// <summary>
        /// The field that Link writes into.
        /// </summary>
        FieldInfo fieldInfo;

        public FieldLinker(FieldInfo fieldInfo)
        {
            this.fieldInfo = fieldInfo;
        }

        /// <summary>
        /// 設置LinkTo的屬性
        /// </summary>
        /// <param name="obj">修改目標物件</param>
        /// <param name="value">要修改的值</param>
        public void Link(object obj, object value)
        {
            // Writes into the given instance obj.
            fieldInfo.SetValue(obj, value);
        }
    }
}
