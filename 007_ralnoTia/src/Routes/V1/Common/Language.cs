/*
 * Exposes create, read, update and delete over HTTP for language records, all under one base path
 * from GetRoutePath. Both GET handlers answer from CommonCache.Languages without a database query.
 * POST, PUT and DELETE write through MySqlORM.DB and then call CommonCache.Rest, which is reached
 * only when the write returned without throwing. A path with an {id} segment and one without it
 * are registered for each method, and the id arrives in the data dictionary. Every handler catches
 * all exceptions and replies 400 with the exception message as the body.
 */
using SimpleHttp;
using System;
using System.IO;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Common
{
    public class Language : BaseRoute
    {
        private string route = "";

        public Language()
        {
            route = GetRoutePath(this);
            //get
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToList builds a new list object, so serialization walks that list rather
                    // than the cached one.
                    var modelList = CommonCache.Languages.ToList();
                    var model = SerializeData(modelList);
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
            }, ApiMethods.Method.GET.ToString());

            //get item
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Convert.ToUInt64 runs inside the predicate, once per cached language. "12"
                    // matches Id 12, while "abc" throws FormatException and "-1" throws
                    // OverflowException, and both end in the 400 branch. If the cache is empty,
                    // the id is never parsed, and the null that Find returns is serialized with a
                    // 200.
                    var model = CommonCache.Languages.Find(ul => ul.Id == Convert.ToUInt64(data["id"]));
                    var modelList = SerializeData(model);
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(modelList, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            //post
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            String Receivejson = reader.ReadToEnd();
                            // The whole body is read as text and deserialized. The entity that
                            // InsertOrUpdate returns, not the deserialized model, is what gets
                            // serialized back.
                            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Languages>(Receivejson);
                            Languages entitie = MySqlORM.DB.GetRepository<Languages>().InsertOrUpdate(model);
                            var modelList = SerializeData(entitie);
                            // Because this call comes after the database write, a failed write
                            // skips it and the client gets a 400.
                            CommonCache.Rest();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(modelList, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            //update
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            String Receivejson = reader.ReadToEnd();
                            // The {id} path value is not read here; the deserialized body alone is
                            // passed to InsertOrUpdate.
                            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Languages>(Receivejson);
                            Languages entitie = MySqlORM.DB.GetGuidRepository<Languages>().InsertOrUpdate(model);
                            var modelList = SerializeData(entitie);
                            CommonCache.Rest();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(modelList, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            //delete
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            Languages entitie = new Languages();
                            // Only Id is set, and this entity becomes the delete condition.
                            // uint.Parse accepts 0 to 4294967295, so "5000000000" or "-1" throws
                            // OverflowException and lands in the 400 branch before any delete.
                            entitie.Id = uint.Parse(data["id"]);
                            var deletedCount = MySqlORM.DB.Delete<Languages>().Where(entitie).ExecuteAffrows();
                            CommonCache.Rest();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            // The body is the affected-row count from ExecuteAffrows, not the
                            // deleted record.
                            GZipResponse(SerializeData(deletedCount), myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
