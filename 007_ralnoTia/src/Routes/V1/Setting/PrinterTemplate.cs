/*
 * Handles HTTP CRUD for SettingPrinterTemplates, registering five handlers in the constructor on
 * one base path plus "/{id}", told apart by the method string. GETs query DB directly, POST and
 * PUT deserialize the JSON body and upsert it through the GUID repository, and DELETE removes a
 * template together with the SettingPrinterFormats rows whose ParentId equals its Id. Each
 * successful write then calls InitCacheList.InitSetting, so the refresh sees the finished change.
 * Results go out serialized with CORS through GZipResponse, and any exception becomes a 400 whose
 * body is the exception message.
 */
using SimpleHttp;
using System;
using System.Net;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Setting;
using Newtonsoft.Json;
using System.IO;
using ralnoTia.Common;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Setting
{
    public class PrinterTemplate : BaseRoute
    {
        /// <summary>
        /// Base path for this resource; every registration below reuses it, bare or with "/{id}".
        /// </summary>
        string route;
        public PrinterTemplate()
        {
            // Set before registration because each Route.Add builds its URL from it.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Lists every template row; an empty table gives an empty serialized list with
                    // status 200.
                    var result = DB.Select<SettingPrinterTemplates>().ToList();
                    string myEntity = SerializeData(result);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myEntity, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Parsing the id inside the predicate means input like "x" throws and lands in
                    // the catch, giving a 400 and not a query.
                    var result = DB.Select<SettingPrinterTemplates>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string myEntity = SerializeData(result);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myEntity, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStream = myRequest.InputStream)
                    using (var myReader = new StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        string postData = myReader.ReadToEnd();
                        // A body that cannot be deserialized throws here, before any database
                        // work, so nothing is written.
                        SettingPrinterTemplates temp = JsonConvert.DeserializeObject<SettingPrinterTemplates>(postData);
                        // InsertOrUpdate decides from the entity whether to add or change a row;
                        // its return value becomes the response.
                        var myEntity = DB.GetGuidRepository<SettingPrinterTemplates>().InsertOrUpdate(temp);
                        string json = SerializeData(myEntity);
                        // Reached only when the write succeeded, so a failed upsert never triggers
                        // this call.
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStream = myRequest.InputStream)
                    using (var myReader = new StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        string postData = myReader.ReadToEnd();
                        // The {id} path segment is unused; as in the POST, the body alone
                        // determines the row that is written.
                        SettingPrinterTemplates temp = JsonConvert.DeserializeObject<SettingPrinterTemplates>(postData);
                        var myEntity = DB.GetGuidRepository<SettingPrinterTemplates>().InsertOrUpdate(temp);
                        string json = SerializeData(myEntity);
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStream = myRequest.InputStream)
                    using (var myReader = new StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        SettingPrinterTemplates item = new SettingPrinterTemplates();
                        // Only the key is set, so Where(item) matches by Id alone; "/5" targets
                        // template 5 and its formats with ParentId 5.
                        item.Id = uint.Parse(data["id"]);
                        // Starts at 0 because the lambda assigns it; if no template matched, the
                        // reply reads 0.
                        int myEntity = 0;
                        // Both deletes run in one transaction, so the template and its child
                        // formats are removed together, or an exception inside rolls both back and
                        // the catch replies 400.
                        DB.Transaction(() =>
                        {
                            myEntity = DB.Delete<SettingPrinterTemplates>().Where(item).ExecuteAffrows();
                            // Child format rows are deleted by ParentId; their count is discarded,
                            // and only the template count goes back to the client.
                            DB.Delete<SettingPrinterFormats>().Where(f => f.ParentId == item.Id).ExecuteAffrows();
                        });
                        
                        string json = SerializeData(myEntity);
                        // Runs after the transaction has completed, so the refresh sees both
                        // deletions.
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
