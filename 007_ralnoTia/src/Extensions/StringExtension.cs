/*
 * Truncates a string to at most a given length, and turns null or empty input into an empty
 * string.
 */
namespace ralnoTia.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// 字符串截取
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string CutString(this string str,int length)
        {
            if(!string.IsNullOrEmpty( str))
            {
                // For example, ("abcdef", 3) gives "abc" and ("ab", 3) gives "ab". A negative
                // length on a non-empty string makes Substring throw ArgumentOutOfRangeException.
                return str.Length > length ? str.Substring(0, length) : str;
            }
            else
            {
                return ""; 
            }
        }
    }
}
