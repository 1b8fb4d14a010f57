using System;

namespace XlDeviceAccess.Api {
    public static class MarshalHelper {
        /// <summary>
        /// The text up to the first NUL, or the whole array when there is none.
        /// </summary>
        public static string FromNullTerminatedCharArray(char[] chars) {
            var length = Array.IndexOf(chars, '\0');
            return new string(chars, 0, length < 0 ? chars.Length : length);
        }
    }
}
