/*
 * Exposes list, lookup, create, update and delete HTTP endpoints for SystemThirdPartyPayments
 * rows. The constructor registers five handlers on the SimpleHttp route table under one base path,
 * so nothing is served until an instance is built. Reads go through MySqlORM.DB selects; POST and
 * PUT deserialize the JSON body and pass it to a repository InsertOrUpdate; DELETE removes the row
 * named by the id in the path. After a successful write or delete, InitCacheList.InitSetting is
 * called. Every handler answers through GZipResponse, with 200 and the serialized result on
 * success, or 400 and the exception message when anything in its try block throws.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class ThirdPartyPayments : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; every registration below appends to it, so list and create
        /// share the bare path and the single-row verbs use it plus an {id} segment.
        /// </summary>
        string route;
        public ThirdPartyPayments()
        {
            // Must be set before any Route.Add, because each registration captures the
            // concatenated path at that moment; constructing a second instance adds all five
            // handlers again.
            route = GetRoutePath(this);

            // List handler: returns every row with no filter or paging, so the response grows with
            // the table.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var resultData = MySqlORM.DB.Select<SystemThirdPartyPayments>().ToList();
                    var response = SerializeData(resultData);
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK);

                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any exception from the ORM, parsing or serialization ends here, and the raw
                    // exception message becomes the response body with status 400.
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    // 返回错误信息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Single-row lookup: data holds the values bound from the path template, so GET
            // route/12 filters on Id == 12. A non-numeric or negative id makes ulong.Parse throw,
            // which lands in the catch and returns 400 with the parse message.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var resultData = MySqlORM.DB.Select<SystemThirdPartyPayments>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var response = SerializeData(resultData);
                    myResponse.WithCORS()
                              .WithCode(HttpStatusCode.OK);

                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    // 返回错误信息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Create handler: the whole body is read as text, deserialized into one entity and
            // handed to the repository's InsertOrUpdate; malformed JSON throws in JsonConvert and
            // returns 400.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            string sourceData = reader.ReadToEnd();
                            SystemThirdPartyPayments _content = JsonConvert.DeserializeObject<SystemThirdPartyPayments>(sourceData);
                            var resultData = MySqlORM.DB.GetGuidRepository<SystemThirdPartyPayments>().InsertOrUpdate(_content);
                            // Runs only after the write has returned, so a failed write never
                            // reaches it; the body sent back is the serialized value
                            // InsertOrUpdate returned.
                            InitCacheList.InitSetting();
                            var response = SerializeData(resultData);
                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);

                            GZipResponse(response, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    // 返回错误信息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // PUT reuses the POST body handling; data["id"] is never read here, so the row written
            // is the one described by the body's fields.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            string sourceData = reader.ReadToEnd();
                            SystemThirdPartyPayments _content = JsonConvert.DeserializeObject<SystemThirdPartyPayments>(sourceData);
                            var resultData = MySqlORM.DB.GetGuidRepository<SystemThirdPartyPayments>().InsertOrUpdate(_content);
                            InitCacheList.InitSetting();
                            var response = SerializeData(resultData);

                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);

                            GZipResponse(response, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    // 返回错误信息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.PUT.ToString());

            // Delete by path id: an entity carrying only the parsed Id is used as the Where
            // filter, and ExecuteAffrows returns the number of rows removed, so deleting an absent
            // id 7 still answers 200 with 0.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            SystemThirdPartyPayments _where = new SystemThirdPartyPayments();
                            // uint.Parse accepts 0 to 4294967295; anything else, including a
                            // negative, empty or non-numeric segment, throws and yields 400.
                            _where.Id = uint.Parse(data["id"]);
                            var resultData = MySqlORM.DB.Delete<SystemThirdPartyPayments>().Where(_where).ExecuteAffrows();
                            var response = SerializeData(resultData);
                            // Called after the delete even when no row matched; if it throws, the
                            // client gets 400 although the delete already ran.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);

                            GZipResponse(response, myRequest, myResponse);
                        }
                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    // 返回错误信息
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
