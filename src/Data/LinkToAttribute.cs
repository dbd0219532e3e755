/*
 * Marks a field with the name of another member it is tied to; a field may carry one such mark,
 * and it is inherited.
 */
using System;

namespace Fenratro.Data
{
    [AttributeUsage(AttributeTargets.Field,
                    Inherited = true,
                    AllowMultiple = false)]
    sealed class LinkToAttribute : Attribute
    {
        /// <summary>
        /// The name of the target member, as given to the constructor.
        /// </summary>
        public string FieldName { get; private set; }

        public LinkToAttribute(string fieldName)
        {
            FieldName = fieldName;
        }
    }
}
