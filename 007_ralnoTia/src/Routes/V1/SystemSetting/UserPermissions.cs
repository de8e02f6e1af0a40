/*
 * Serves SystemUserPermissions rows over HTTP, with five handlers added to the SimpleHttp route
 * table when the constructor runs. Listing and lookup select through MySqlORM.DB, and the lookup
 * matches on UserId rather than on a row id. POST and PUT turn the JSON body into an entity for a
 * repository InsertOrUpdate, while DELETE addresses a row by the userId and permissionId pair in
 * the path. Unlike the other setting routes in this document, no handler here calls
 * InitCacheList.InitSetting after a write. Every reply goes through GZipResponse: 200 with the
 * serialized result, or 400 with the exception message.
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
    public class UserPermissions : BaseRoute
    {
        /// <summary>
        /// Base path for all five registrations; lookup and update append {id}, while delete
        /// appends two segments.
        /// </summary>
        string route;
        public UserPermissions()
        {
            // Computed once, before registering; each new instance repeats every Route.Add.
            route = GetRoutePath(this);

            // Returns all permission rows for all users in one unfiltered list.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var resultData = MySqlORM.DB.Select<SystemUserPermissions>().ToList();
                    var response = SerializeData(resultData);
                    myResponse.WithContentType("application/json")
                              .WithCORS()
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

            // The {id} value is a user id: GET route/3 parses 3 and matches UserId == 3. ToOne
            // yields a single row, so a user holding several permissions gets only one of them
            // back here.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // uint.Parse throws on negative, non-numeric or over-range text, which the
                    // catch turns into a 400 carrying the parse message.
                    var resultData = MySqlORM.DB.Select<SystemUserPermissions>().Where(ul => ul.UserId == uint.Parse(data["id"])).ToOne();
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

            // The body is read to the end, deserialized and written with InsertOrUpdate; the value
            // serialized back is whatever InsertOrUpdate returned, and bad JSON lands in the
            // catch.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            string sourceData = reader.ReadToEnd();
                            SystemUserPermissions _content = JsonConvert.DeserializeObject<SystemUserPermissions>(sourceData);
                            var resultData = MySqlORM.DB.GetGuidRepository<SystemUserPermissions>().InsertOrUpdate(_content);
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

            // PUT body handling matches POST; the {id} segment is bound but never consulted, so
            // the row targeted comes from the body's fields.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            string sourceData = reader.ReadToEnd();
                            SystemUserPermissions _content = JsonConvert.DeserializeObject<SystemUserPermissions>(sourceData);
                            var resultData = MySqlORM.DB.GetGuidRepository<SystemUserPermissions>().InsertOrUpdate(_content);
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

            // Delete needs both keys, since one user can hold several permissions: DELETE
            // route/3/8 builds a filter entity with UserId 3 and PermissionId 8. ExecuteAffrows
            // returns the count of removed rows, so an unmatched pair still answers 200 with 0.
            SimpleHttp.Route.Add(route + "/{userId}/{permissionId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            SystemUserPermissions _where = new SystemUserPermissions();
                            // int.Parse, unlike the uint.Parse in the lookup, accepts a leading
                            // minus sign; empty text or values beyond the int range throw and
                            // yield 400.
                            _where.UserId = int.Parse(data["userId"]);
                            _where.PermissionId = int.Parse(data["permissionId"]);
                            var resultData = MySqlORM.DB.Delete<SystemUserPermissions>().Where(_where).ExecuteAffrows();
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
                    // Parse, JSON and database exceptions all arrive here; the message text is
                    // sent as-is with status 400.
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
