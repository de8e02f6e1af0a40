using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FreeSql.Internal.Model;

namespace ralnoTia.Common
{
    public static class HelperFunctions
    {
        /// <summary>
        /// Shallow copy into a new object of the same type.
        /// </summary>
        public static T MapperCopy<T>(T source)
        {
            return MapperCopy<T, T>(source);
        }

        /// <summary>
        /// Copies every readable property into the writable property of the same name and a fitting type.
        /// </summary>
        public static TDest MapperCopy<TDest, TSource>(this TSource source)
        {
            TDest dest = Activator.CreateInstance<TDest>();
            var sourceProperties = typeof(TSource).GetProperties();
            foreach (var property in typeof(TDest).GetProperties().Where(p => p.CanWrite))
            {
                var from = sourceProperties.FirstOrDefault(p => p.Name == property.Name && p.CanRead && property.PropertyType.IsAssignableFrom(p.PropertyType));
                if (from != null) property.SetValue(dest, from.GetValue(source));
            }
            return dest;
        }

        public static void CheckDir(string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        public static long UnixTimeNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Field -> value of the filter's conditions, field names matched without case.
        /// </summary>
        public static Dictionary<string, string> GetDynamicFilterParameters(DynamicFilterInfo filter)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in filter.Filters)
            {
                parameters[item.Field] = item.Value?.ToString();
            }
            return parameters;
        }
    }
}
