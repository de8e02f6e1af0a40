/*
 * Serves HTTP handlers for SettingKioskImages rows: list all, fetch one, create or update, and
 * delete. The constructor adds each handler to SimpleHttp.Route under the base path from
 * GetRoutePath. Handlers sharing {route}/{id} are distinguished only by HTTP method. A handler
 * that succeeds answers 200 with SerializeData output passed to GZipResponse. Any exception inside
 * a handler becomes a 400 whose body is the exception message. Writes refresh the shared settings
 * cache through InitCacheList.InitSetting once the database call has returned.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using SimpleHttp;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using FreeSql.Internal.Model;
namespace ralnoTia.Routes.V1.Setting
{
    public class KioskImage : BaseRoute
    {
        private string route;
        public KioskImage()
        {
            // route must be set before the templates below interpolate it.
            route = GetRoutePath(this);
            #region GET
            // Returns the whole table, with no paging or filtering.
            SimpleHttp.Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Chained OrderBy calls add sort keys in turn, so rows sort by Sort and ties
                    // are broken by Id.
                    var filters = MySqlORM.DB.Select<SettingKioskImages>().OrderBy(s => s.Sort).OrderBy(t => t.Id).ToList();
                    string result = SerializeData(filters);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(result, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());
            #endregion

            #region getById
            SimpleHttp.Route.Add($@"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The id segment is parsed as ulong inside the query. A non-number throws and
                    // the request returns 400.
                    var getById = MySqlORM.DB.Select<SettingKioskImages>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string result = SerializeData(getById);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(result, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            #endregion

            #region POST
            // Creates or updates a row from the JSON body. InsertOrUpdate decides between insert
            // and update from the primary key the body carries.
            SimpleHttp.Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string postbackParamatersString = reader.ReadToEnd();
                            SettingKioskImages model_post = JsonConvert.DeserializeObject<SettingKioskImages>(postbackParamatersString);

                            // The entity returned by InsertOrUpdate is serialized directly,
                            // without reading the row back.
                            SettingKioskImages ret = MySqlORM.DB.GetGuidRepository<SettingKioskImages>().InsertOrUpdate(model_post);
                            // The cache is refreshed only after the write has succeeded. A throw
                            // before this point skips the refresh and goes to the 400 branch.
                            string result = SerializeData(ret);

                            //reset InitCacheList
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
                        }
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
            #endregion

            #region PUT
            // Same flow as POST. The Id inside the body picks the row, and the {id} segment is not
            // read.
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string postbackParamatersString = reader.ReadToEnd();
                            SettingKioskImages model_post = JsonConvert.DeserializeObject<SettingKioskImages>(postbackParamatersString);

                            SettingKioskImages ret = MySqlORM.DB.GetGuidRepository<SettingKioskImages>().InsertOrUpdate(model_post);
                            string result = SerializeData(ret);

                            //reset InitCacheList
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
                        }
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
            #endregion

            #region DELETE
            // Deletes the row named by the {id} segment. The request body is not read.
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            SettingKioskImages model_delete = new SettingKioskImages();
                            // Only Id is set on the entity, so the delete matches on the primary
                            // key alone. A non-numeric or negative id makes uint.Parse throw,
                            // giving 400.
                            model_delete.Id = uint.Parse(data["id"]);

                            // ExecuteAffrows returns how many rows were removed, which is 0 when
                            // the Id doesn't exist, and that count is the response body.
                            var deletedCount = MySqlORM.DB.Delete<SettingKioskImages>().Where(model_delete).ExecuteAffrows();

                            string result = SerializeData(deletedCount);

                            //reset InitCacheList
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
                        }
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
            #endregion
        }
    }
}
