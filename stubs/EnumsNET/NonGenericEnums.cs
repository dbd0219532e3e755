// Stand-in for the pre-4 Enums.NET API that the game calls (NonGenericEnums, the ToInt32 extension); each member hands on to Enums.NET 4.
using System;
using System.Collections.Generic;

namespace EnumsNET.NonGeneric
{
    public static class NonGenericEnums
    {
        public static IReadOnlyList<EnumMember> GetMembers(Type enumType) => Enums.GetMembers(enumType);

        public static bool TryParse(Type enumType, string value, out object result) => Enums.TryParse(enumType, value, out result);

        public static bool TryParse(Type enumType, string value, bool ignoreCase, out object result) => Enums.TryParse(enumType, value, ignoreCase, out result);

        public static object ToObject(Type enumType, object value) => Enums.ToObject(enumType, value);
    }
}

namespace EnumsNET
{
    /// <summary>The pre-4 extension form of Enums.ToInt32, handed on to Enums.NET 4.</summary>
    public static class EnumValueExtensions
    {
        public static int ToInt32<TEnum>(this TEnum value) where TEnum : struct, Enum => Enums.ToInt32(value);
    }
}
