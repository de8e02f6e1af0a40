/*
 * Lists the HTTP methods as a nested enum whose implicit values run from 0 (POST) to 4 (OPTIONS).
 */
using System;

namespace ralnoTia.Enum
{
    public static class ApiMethods
    {
        /// <summary>
        /// API methods
        /// </summary>
        public enum Method
        {
            // 0
            POST,
            // 1
            GET,
            // 2
            DELETE,
            // 3
            PUT,
            // 4
            OPTIONS
        }
    }
}
