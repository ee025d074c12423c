using System;

namespace Assets.Code.Libaries.Generic
{
    public static class StringExtensions
    {
        public static T FromString<T>(this string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
