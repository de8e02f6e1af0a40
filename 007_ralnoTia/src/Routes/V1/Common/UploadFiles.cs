/*
 * Accepts a POST with uploaded files, saves each one under a folder for the current day beneath
 * the application base directory, and returns the path of a stored file relative to the configured
 * folder as JSON. ParseBody turns the request body into named files. An empty result is rejected
 * with a 400 carrying "Please Upload File!".
 */
using SimpleHttp;
using System;
using System.Configuration;
using System.IO;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Common
{
    public class UploadFiles : BaseRoute
    {
        private string route = "";
        private string fileFolder = "";

        public UploadFiles()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var saveFilePath = "";
                    var itemFiles = myRequest.ParseBody(data);
                    if (itemFiles.Count == 0) throw new InvalidOperationException("Please Upload File!");

                    //get upload path
                    var date = DateTime.Now.ToString("yyyyMMdd");
                    var Path = AppDomain.CurrentDomain.BaseDirectory;
                    // The fileFolder field is recomputed on every request from the base directory,
                    // the fileFolder setting and today's date as yyyyMMdd, which gives a path of
                    // the form base, setting, then /uploads/yyyyMMdd/.
                    fileFolder = Path + ConfigurationManager.AppSettings["fileFolder"] + "/uploads/" + date + "/";

                    //save files to server directory
                    Random ram = new Random();
                    foreach (var itemFile in itemFiles.Values)
                    {
                        // Each name is the Unix time followed by a random non-negative int and the
                        // original extension, so time T, random R and "photo.jpg" give "TR.jpg".
                        // saveFilePath is overwritten on each pass, so only the last file's path
                        // is returned.
                        saveFilePath = fileFolder + HelperFunctions.UnixTimeNow().ToString() + ram.Next().ToString() + System.IO.Path.GetExtension(itemFile.FileName);
                        itemFile.Save(saveFilePath, false);
                    }
                    UploadFileModel file = new UploadFileModel();
                    // Stripping the base directory, the setting and one slash leaves a path that
                    // starts at uploads/, for example uploads/yyyyMMdd/TR.jpg.
                    file.FilePath = saveFilePath.Replace(Path + ConfigurationManager.AppSettings["fileFolder"] + "/", "");
                    var model = SerializeData(file);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(model, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
