using System;
using System.Linq;
using System.Reflection;

namespace XlDeviceAccess.Api {
    public static class EnumExtension {
        /// <summary>
        /// The attribute of the value's enum member, or null when the value has no member or the
        /// member no such attribute.
        /// </summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute {
            return value.GetType().GetMember(value.ToString()).FirstOrDefault()?.GetCustomAttribute<T>();
        }
    }
}
