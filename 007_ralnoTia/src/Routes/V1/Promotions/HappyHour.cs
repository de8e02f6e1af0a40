/*
 * Serves HTTP create, read, update and delete handlers for PromotionHappyHour records. All of them
 * are registered in the constructor under one base path from GetRoutePath. GET on the path lists
 * every record; GET, PUT and DELETE on path/{id} act on one record; POST on the path saves one.
 * Each handler sets CORS and a status, then writes its text through GZipResponse, and any
 * exception becomes a 400 whose body is the exception message. POST, PUT and DELETE call
 * InitCacheList.InitSetting after the database write returns, so the settings cache is reloaded
 * only once the change has been made.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Entity.Promotions;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Promotions
{
    public class HappyHour : BaseRoute
    {
        /// <summary>
        /// Base path for every handler below. It is assigned once in the constructor before any
        /// Route.Add call, so all five registrations share the same prefix.
        /// </summary>
        readonly string route = string.Empty;
        public HappyHour()
        {
            route = GetRoutePath(this);
            // List handler: serializes the full result of Select<PromotionHappyHour>().ToList()
            // with no filter or paging, so an empty table still produces a normal 200 reply rather
            // than an error.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var HappyHours = DB.Select<PromotionHappyHour>().ToList();
                    string returnMessage = SerializeData(HappyHours);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(returnMessage, myRequest, myResponse);
                }
                catch (Exception x)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(x.Message, myRequest, myResponse);
                }
            },
            Enum.ApiMethods.Method.GET.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The {id} segment arrives through data["id"]. ulong.Parse throws a
                    // FormatException for text such as "abc" and an OverflowException for a
                    // negative number, and either one ends in the catch as a 400.
                    var HappyHours = DB.Select<PromotionHappyHour>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string returnMessage = SerializeData(HappyHours);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(returnMessage, myRequest, myResponse);
                }
                catch (Exception x)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(x.Message, myRequest, myResponse);
                }
            },
            Enum.ApiMethods.Method.GET.ToString());
            // Save handler: reads the whole body as text in the request's declared encoding,
            // deserializes it into one PromotionHappyHour and passes it to InsertOrUpdate on the
            // repository, which inserts or updates depending on the entity's key. The response
            // carries the saved entity.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string serializedJson = reader.ReadToEnd();
                            PromotionHappyHour HappyHours = JsonConvert.DeserializeObject<PromotionHappyHour>(serializedJson);
                            var HappyHoursInserted = DB.GetGuidRepository<PromotionHappyHour>().InsertOrUpdate(HappyHours);
                            string returnMessage = SerializeData(HappyHoursInserted);
                            // The cache reload runs only after the write has returned, so a failed
                            // save skips it and leaves the cached settings as they were.
                            ralnoTia.Common.InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(returnMessage, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception x)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(x.Message, myRequest, myResponse);
                }
            },
            Enum.ApiMethods.Method.POST.ToString());
            // Update handler with the same steps as POST: the record written is the one
            // deserialized from the body, and InsertOrUpdate stores it.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string serializedJson = reader.ReadToEnd();
                            PromotionHappyHour HappyHours = JsonConvert.DeserializeObject<PromotionHappyHour>(serializedJson);
                            var HappyHoursInserted = DB.GetGuidRepository<PromotionHappyHour>().InsertOrUpdate(HappyHours);
                            string returnMessage = SerializeData(HappyHoursInserted);
                            ralnoTia.Common.InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(returnMessage, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception x)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(x.Message, myRequest, myResponse);
                }
            },
            Enum.ApiMethods.Method.PUT.ToString());
            // Delete handler: builds an otherwise empty PromotionHappyHour that carries only the
            // Id and passes it to Where, so the match is made on that Id. The response is the
            // affected row count, for example 1 when id 42 exists and 0 when it does not.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            PromotionHappyHour HappyHours = new PromotionHappyHour();
                            // uint.Parse accepts only 0 to 4294967295, so an id such as 5000000000
                            // throws OverflowException and returns 400 before any delete runs.
                            HappyHours.Id = uint.Parse(data["id"]);
                            int affectedRows = DB.Delete<PromotionHappyHour>().Where(HappyHours).ExecuteAffrows();
                            string returnMessage = SerializeData(affectedRows);
                            ralnoTia.Common.InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(returnMessage, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception x)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(x.Message, myRequest, myResponse);
                }
            },
            Enum.ApiMethods.Method.DELETE.ToString());
        }
    }
}
