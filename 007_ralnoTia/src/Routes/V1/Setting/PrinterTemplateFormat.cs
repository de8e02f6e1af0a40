/*
 * Serves HTTP endpoints for printer format rows stored through FreeSql: list all of them, list
 * those under one parent, bulk-save a template's formats, save one format, and delete one by id.
 * The constructor registers every handler with Route under the path GetRoutePath returns for this
 * class. GET and POST use the plain path, while GET, PUT and DELETE use the path with an {id}
 * segment. Each handler queries or writes through DB, passes the result to SerializeData and then
 * GZipResponse, and answers 400 with the exception message if any step throws. The three writing
 * handlers call InitCacheList.InitSetting once their database work succeeds.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Setting
{
    public class PrinterTemplateFormat : BaseRoute
    {
        /// <summary>
        /// Base path for all five handlers, set once in the constructor before any Route.Add uses
        /// it.
        /// </summary>
        private string route;
        public PrinterTemplateFormat()
        {
            route = GetRoutePath(this);

            // Registered without {id}, so this path serves both the full list (GET) and the bulk
            // save (POST), told apart by the method string passed last.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SettingPrinterFormats> list = DB.Select<SettingPrinterFormats>().ToList();
                    string jsonData = SerializeData(list);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    //送出壓縮後资料
                    GZipResponse(jsonData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Filters on ParentId, not Id, so the {id} segment names a parent and the
                    // reply is a list, empty when nothing matches. A non-numeric or negative id
                    // makes ulong.Parse throw, and the catch turns that into a 400.
                    List<SettingPrinterFormats> list = DB.Select<SettingPrinterFormats>().Where(ul => ul.ParentId == ulong.Parse(data["id"])).ToList();
                    string jsonData = SerializeData(list);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    //送出壓縮後资料
                    GZipResponse(jsonData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string RequestBody = reader.ReadToEnd();
                            // The body is a whole template whose FormatList is taken as the full
                            // desired set of formats for it; the template row itself is not
                            // written here, only its formats.
                            var items = JsonConvert.DeserializeObject<SettingPrinterTemplates>(RequestBody);
                            var formats = items.FormatList;
                            // Ids of the formats currently stored under this template, kept so the
                            // ones the client left out can be found after saving.
                            var beforeformat = DB.Select<SettingPrinterFormats>().Where(f => f.ParentId == items.Id).ToList(e => e.Id);
                            var IdList = new List<uint>();
                            var returnFmts = new List<SettingPrinterFormats>();

                            // A null FormatList makes this loop throw and ends in a 400. Each
                            // format is saved with the ParentId it carries in the body, not one
                            // set from items.Id.
                            foreach (var fmt in formats)
                            {
                                // InsertOrUpdate returns the saved entity, so a newly inserted
                                // format comes back with its Id, which IdList needs for the
                                // comparison below.
                                var add = DB.GetGuidRepository<SettingPrinterFormats>().InsertOrUpdate(fmt);
                                returnFmts.Add(add);
                                IdList.Add(add.Id);
                            }

                            //刪除未存檔的設定
                            var deleteitems = beforeformat.Except(IdList).ToList();
                            // Except yields stored Ids absent from the saved set. For example, if
                            // stored is {1,2,3} and the client sent 1 and 3 plus a new format
                            // saved as 4, IdList is {1,3,4} and only 2 is deleted.
                            var count = DB.Delete<SettingPrinterFormats>(deleteitems).ExecuteAffrows();

                            var jsonData = SerializeData(returnFmts);
                            // Reached only after every save and the delete succeeded; an exception
                            // skips this call along with the 200 reply.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // The {id} path segment is not read. The key inside the body alone decides whether a
            // row is updated or a new one inserted.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string RequestBody = reader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<SettingPrinterFormats>(RequestBody);
                            var add = DB.GetGuidRepository<SettingPrinterFormats>().InsertOrUpdate(items);
                            var jsonData = SerializeData(add);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A stub entity holding only the id; FreeSql's Where(entity) filters
                            // the delete by its primary key. uint.Parse rejects non-numeric ids
                            // and anything above 4294967295, which ends in a 400.
                            SettingPrinterFormats respones = new SettingPrinterFormats()
                            {
                                Id = uint.Parse(data["id"])
                            };

                            var count = DB.Delete<SettingPrinterFormats>().Where(respones).ExecuteAffrows();
                            // The affected-row count is the reply: 0 when no format had that id,
                            // still sent with 200.
                            var jsonData = SerializeData(count);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
