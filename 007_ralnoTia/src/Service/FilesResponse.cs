/*
 * Maps an incoming HttpListener request URL to a file path under the configured fileFolder, next
 * to the running assembly, for the caller to serve. SendResponse handles URLs that have a file
 * extension, plus the root, and keeps the result inside that folder. SendPages sends every
 * extensionless URL to the folder's index.html. An empty string means the request is not mapped.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Configuration;

namespace ralnoTia.Service
{
    public class FilesResponse
    {
        public static string SendResponse(HttpListenerRequest request)
        {
            string param = string.Empty;
            string txtPath = string.Empty;
            string fileNameExtension = Path.GetExtension(request.RawUrl.ToLower());

            // Only URLs with an extension, or exactly "/", are mapped here. Any other
            // extensionless URL falls through to an empty result.
            if (!string.IsNullOrEmpty(fileNameExtension) || request.RawUrl == "/")
            {
                string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/";

                // The query string is dropped, so "/css/a.css?v=2" maps to "/css/a.css".
                if (request.RawUrl.Contains('?'))
                    txtPath = request.RawUrl.Split('?')[0];
                else
                    txtPath = request.RawUrl;

                // Only the root URL reaches this branch, and it becomes the folder's index.html.
                if (string.IsNullOrEmpty(fileNameExtension))
                {
                    txtPath += "/index.html";
                }
                try
                {
                    param = exePath + txtPath;

                    FileInfo fileInfo = new FileInfo(param);

                    string baseFolder = exePath + ConfigurationManager.AppSettings["fileFolder"];
                    param = baseFolder + txtPath;

                    // Paths such as "/../app.config" that resolve outside the base folder are
                    // rejected with an empty string.
                    if (!IsInsideFolder(param, baseFolder))
                        return string.Empty;

                    return param;
                }
                catch
                {
                    return param;
                }
            }
            return string.Empty;
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            try
            {
                // Both paths are made absolute, and the root gets exactly one trailing separator.
                // That way a sibling folder such as "www2" does not count as inside "www". The
                // comparison ignores case, and any path error counts as outside.
                string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public static string SendPages(HttpListenerRequest request)
        {
            string param = string.Empty;
            string txtPath = "/index.html";
            string fileNameExtension = Path.GetExtension(request.RawUrl.ToLower());

            // Extensionless URLs are treated as page routes, and all of them get the same
            // index.html whatever the path. URLs with an extension return empty.
            if (string.IsNullOrEmpty(fileNameExtension))
            {
                string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/";
                try
                {
                    param = exePath + txtPath;

                    FileInfo fileInfo = new FileInfo(param); 

                    param = exePath + ConfigurationManager.AppSettings["fileFolder"] + txtPath;

                    return param;
                }
                catch
                {
                    return param;
                }
            }
            return string.Empty;
        }
    }
}
