/*
 * Accessors give one readable and writable slot a shared Value/Type pair, so callers can treat
 * them all the same way. The slot can be a reflected property or field on a parent object, a list
 * element, an EnumArray element, a dictionary entry, or a value held on its own. The parent is set
 * at construction and can be swapped later with SetParent, which points the same accessor at
 * another instance of the same shape. The attribute classes below carry names, descriptions,
 * default variables and editing hints for fields, properties, classes and methods, to be read by
 * reflection.
 */
using Fenratro.Utility;
using System;
using System.Collections;
using System.Reflection;
using Object = UnityEngine.Object;

namespace Fenratro.Flow
{
	public abstract class Accessor
	{
		public abstract object Value { get; set; }

		public abstract Type Type { get; }

		/// <summary>
		/// Object the reflection-based accessors read from and write to; the list and dictionary
		/// accessors pass null here and use their own typed reference instead.
		/// </summary>
		protected object parent;

		public Accessor(object obj)
		{
			parent = obj;
		}

		/// <summary>
		/// Retargets the accessor without rebuilding it; subclasses that keep a typed copy of the
		/// parent override this and still call base so both references stay in step.
		/// </summary>
		public virtual void SetParent(object obj)
		{
			parent = obj;
		}
	}

	public class PropertyAccessor : Accessor
	{
		public override Type Type
		{
			get
			{
				return propInfo.PropertyType;
			}
		}

		public override object Value
		{
			get
			{
				return propInfo.GetValue(parent, null);
			}
			set
			{
				// GetSetMethod() with no argument returns only a public setter, so a property that
				// is read-only or has a non-public setter silently ignores assignment instead of
				// throwing.
				if (propInfo.GetSetMethod() == null)
				{
					return;
				}

				propInfo.SetValue(parent, value, null);
			}
		}

		private PropertyInfo propInfo;

		public PropertyAccessor(object obj, PropertyInfo propInfo) : base(obj)
		{
			this.propInfo = propInfo;
		}
	}

	public class FieldAccessor : Accessor
	{
		public override Type Type
		{
			get
			{
				return fieldInfo.FieldType;
			}
		}

		public override object Value
		{
			get
			{
				return fieldInfo.GetValue(parent);
			}
			set
			{
				fieldInfo.SetValue(parent, value);
			}
		}

		private FieldInfo fieldInfo;

		public FieldAccessor(object obj, FieldInfo fieldInfo) : base(obj)
		{
			this.fieldInfo = fieldInfo;
		}
	}

	public class ListItemAccessor : Accessor
	{
		public int Index { get; set; }

		public override Type Type
		{
			get
			{
				// Reads the first generic argument of the list's runtime type, so a List<int>
				// reports int; the list is expected to be a generic type.
				return list.GetType().GetGenericArguments()[0];
			}
		}

		public override object Value
		{
			get
			{
				return list[Index];
			}
			set
			{
				list[Index] = value;
			}
		}

		private IList list;

		/// <summary>
		/// Passes null as parent, so until SetParent is called only the list field is set; Value
		/// and Type read that field, never parent.
		/// </summary>
		public ListItemAccessor(IList list, int index) : base(null)
		{
			this.list = list;
			this.Index = index;
		}

		public override void SetParent(object obj)
		{
			// The object must implement IList, because the as-cast stores null otherwise.
			this.list = obj as IList;
			base.SetParent(obj);
		}
	}

	public class EnumArrayItemAccessor<TEnum, TValue> : Accessor
		where TEnum : struct, Enum
	{
		public TEnum Index { get; set; }

		public override Type Type
		{
			get
			{
				return typeof(TValue);
			}
		}

		public override object Value
		{
			get
			{
				return array[Index];
			}
			set
			{
				// The boxed value must be a TValue (or null when TValue is a reference type);
				// unboxing any other type throws InvalidCastException.
				array[Index] = (TValue)value;
			}
		}

		private EnumArray<TEnum, TValue> array;

		/// <summary>
		/// Unlike the list and dictionary accessors, this one passes the array as parent, so parent
		/// and array agree from the start.
		/// </summary>
		public EnumArrayItemAccessor(EnumArray<TEnum, TValue> array, TEnum index) : base(array)
		{
			this.array = array;
			this.Index = index;
		}

		public override void SetParent(object obj)
		{
			this.array = obj as EnumArray<TEnum, TValue>;
			base.SetParent(obj);
		}
	}

	public class DictionaryItemAccessor : Accessor
	{
		public object Index { get; set; }

		public override Type Type
		{
			get
			{
				// Reports the second generic argument, the value type, so a Dictionary<string,
				// float> reports float.
				return dict.GetType().GetGenericArguments()[1];
			}
		}

		public override object Value
		{
			get
			{
				// Through the non-generic IDictionary indexer, a Dictionary returns null for a
				// missing key instead of throwing, and the setter adds the key or replaces its
				// value.
				return dict[Index];
			}
			set
			{
				dict[Index] = value;
			}
		}

		private IDictionary dict;

		public DictionaryItemAccessor(IDictionary dict, object index) : base(null)
		{
			this.dict = dict;
			this.Index = index;
		}

		public override void SetParent(object obj)
		{
			this.dict = obj as IDictionary;
			base.SetParent(obj);
		}
	}

	public class VirtualAccessor : Accessor
	{
		/// <summary>
		/// Holds a free-standing value with no parent and seeds it with a default for the given
		/// type; any type not matched below starts as null.
		/// </summary>
		public VirtualAccessor(Type type)
			: base(null)
		{
			this.type = type;
			// The enum test must come first: GetTypeCode of an enum returns its underlying code
			// such as Int32, so the numeric branch would otherwise create a boxed 0 that may not
			// be a defined member. Enum.GetValues sorts members by value, so an enum declared as B
			// = 2, A = 1 starts at A.
			if (type.IsEnum)
				temp = Enum.GetValues(type).GetValue(0);
			else if (IsNumberic(type))
				temp = Activator.CreateInstance(type);
			else if (type == typeof(UnityEngine.Vector3))
				temp = UnityEngine.Vector3.zero;
		}

		/// <summary>
		/// Accepts the integer, floating-point and decimal type codes; Boolean, Char and String
		/// fall to false, so those types start with a null value.
		/// </summary>
		private bool IsNumberic(Type t)
		{
			TypeCode code = Type.GetTypeCode(t);
			bool result;
			switch (code)
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.Decimal:
				case TypeCode.Double:
				case TypeCode.Single:
					result = true;
					break;
				default:
					result = false;
					break;
			}
			return result;
		}

		public override object Value
		{
			get
			{
				return temp;
			}
			set
			{
				temp = value;
			}
		}

		public override Type Type
		{
			get
			{
				return type;
			}
		}

		private object temp;

		private Type type;
	}

	/// <summary> 標記為可編輯(自動產生UI for field) </summary>
	/// <remarks>
	/// ACT 使用
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Field
		| AttributeTargets.Property,
		Inherited = true, AllowMultiple = false)]
	public sealed class InputFieldAttribute : Attribute
	{
		/// <summary> 欄位名稱 </summary>
		public string Name { get; set; }

		/// <summary> 水平 or 垂直 </summary>
		public bool Horizontal { get; set; }

		/// <summary> 映射到的型態 </summary>
		public Type MappingType { get; private set; }

		/// <param name="name"></param>
		/// <param name="horizontal"></param>
		/// <param name="mappingType">映射到的型態</param>
		public InputFieldAttribute(string name = null, bool horizontal = false, Type mappingType = null)
		{
			Name = name;
			Horizontal = horizontal;
			MappingType = mappingType;
		}
	}

	/// <summary> 標記為參數(自動產生輸入端口) </summary>
	/// <remarks>
	/// Flowchart 使用
	/// </remarks>
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public sealed class ArgumentAttribute : Attribute
	{
		/// <summary> 節點/端口 名稱 </summary>
		public string Name { get; private set; }

		/// <summary> 節點/端口 描述(Tooltip) </summary>
		public string Description { get; private set; }

		/// <summary> 端口沒連線時所使用的變數名</summary>
		public string DefaultVariable { get; set; }

		/// <summary> 是否是可選項(就算 <see cref="DefaultVariable"/> 是有效值也不使用) </summary>
		public bool Optional { get; set; }

		/// <summary>
		/// Only this constructor sets Description to an empty string; the single-name overload
		/// leaves it null.
		/// </summary>
		public ArgumentAttribute()
		{
			Description = string.Empty;
		}

		public ArgumentAttribute(string name)
		{
			this.Name = name;
		}

		public ArgumentAttribute(string name, string desc)
		{
			this.Name = name;
			this.Description = desc;
		}

		public ArgumentAttribute(string name, string desc, bool optional)
		{
			this.Name = name;
			this.Description = desc;
			this.Optional = optional;
		}
	}

	/// <summary> 標記節點敘述 </summary>
	/// <remarks>
	/// FlowChart 使用
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class DescriptionAttribute : Attribute
	{
		public string Value { get; set; }

		public DescriptionAttribute(string desc)
		{
			Value = desc;
		}
	}

	/// <summary> 標記為過濾(不產生端口or不自動產生UI for field) </summary>
	/// <remarks>
	/// ACT and FlowChart 使用
	/// </remarks>
	[AttributeUsage(
		AttributeTargets.Method
		| AttributeTargets.Field
		| AttributeTargets.Property
		| AttributeTargets.Event,
		AllowMultiple = false)]
	public sealed class FilterAttribute : Attribute
	{
		public FilterAttribute()
		{

		}
	}

	/// <summary> 分隔 </summary>
	/// <remarks>
	/// FlowChart 使用
	/// </remarks>
	[AttributeUsage(
			AttributeTargets.Field
			| AttributeTargets.Property,
			Inherited = true, AllowMultiple = false)]
	public sealed class SegmentAttribute : UnityEngine.HeaderAttribute
	{
		/// <summary>
		/// Returns the header text stored by UnityEngine.HeaderAttribute, so the text passed in is
		/// also what the inspector shows as a header.
		/// </summary>
		public string Text
		{
			get { return header; }
		}

		public SegmentAttribute(string text) : base(text)
		{

		}
	}

	/// <summary> 標記為註解 </summary>
	/// <remarks>
	/// FlowChart 使用
	/// </remarks>
	[AttributeUsage(
			AttributeTargets.Method
			| AttributeTargets.Field
			| AttributeTargets.Property
			| AttributeTargets.Event,
			AllowMultiple = false)]
	public class CommentAttribute : UnityEngine.HeaderAttribute
	{
		public string Text
		{
			get { return header; }
		}

		public CommentAttribute(string text) : base(text)
		{

		}
	}

	/// <summary> 可編輯的型態 </summary>
	/// <remarks>
	/// 特化屬性用
	/// ACT 使用
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
	public sealed class EditableTypeAttribute : Attribute
	{
		public Type EditableType { get; private set; }
		public bool Inherit { get; private set; }

		/// <param name="type">可編輯的型態</param>
		/// <param name="inherit">是否繼承來自 Type</param>
		public EditableTypeAttribute(Type type, bool inherit = false)
		{
			EditableType = type;
			Inherit = inherit;
		}
	}
}
