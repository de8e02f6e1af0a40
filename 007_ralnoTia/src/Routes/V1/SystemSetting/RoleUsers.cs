/*
 * Manages which users belong to which roles through HTTP handlers that the constructor registers
 * on a path from GetRoutePath. Reads go straight to MySqlORM.DB. The PUT handler replaces one
 * user's whole set of role rows inside a single transaction, while DELETE removes one role-user
 * pair addressed by the path. Each result is serialized with SerializeData and sent through
 * GZipResponse with CORS, and any exception becomes a 400 response whose body is the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Enum;
using SimpleHttp;
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class RoleUsers : BaseRoute
    {
        private string route;

        public RoleUsers()
        {
            this.route = GetRoutePath(this);


            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SystemRoleUsers> items = MySqlORM.DB.Select<SystemRoleUsers>().ToList();
                    string encodeString = SerializeData(items);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(encodeString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());


            // Filters on RoleId, and ToOne returns only the first match, so one membership row
            // comes back even when the role has many users.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    SystemRoleUsers item = MySqlORM.DB.Select<SystemRoleUsers>().Where(ul => ul.RoleId == uint.Parse(data["id"])).ToOne();
                    string encodeString = SerializeData(item);

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(encodeString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.GET.ToString());


            // PUT treats {id} as a user id and the body as a JSON array that becomes that user's
            // complete membership list.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string text = reader.ReadToEnd();
                            List<SystemRoleUsers> items = JsonConvert.DeserializeObject<List<SystemRoleUsers>>(text);

                            List<SystemRoleUsers> myEntity = new List<SystemRoleUsers>();
                            // Running the delete and the inserts in one transaction means a failed
                            // insert leaves the user's previous rows in place instead of an
                            // emptied set.
                            MySqlORM.DB.Transaction(() =>
                            {
                                // Every existing row for the user is removed first, so rows absent
                                // from the body are dropped; with an empty or null array nothing
                                // more happens and the response stays an empty list.
                                MySqlORM.DB.Delete<SystemRoleUsers>().Where(r => r.UserId == int.Parse(data["id"])).ExecuteAffrows();
                                if (items != null && items.Any())
                                {
                                    List<long> ids = new List<long>();
                                    foreach (SystemRoleUsers item in items)
                                    {
                                        // Each item is inserted as sent, including its own UserId;
                                        // the path id is not copied into it.
                                        long id = (long)MySqlORM.DB.Insert<SystemRoleUsers>(item).ExecuteIdentity();

                                        ids.Add(id);
                                    }

                                    // The re-read filters by the path id, so only rows whose
                                    // UserId equals it appear in the response; an item sent with
                                    // another UserId is stored but not returned.
                                    myEntity = MySqlORM.DB.Select<SystemRoleUsers>().Where(r => r.UserId == int.Parse(data["id"])).ToList();
                                }
                            });

                            string encodeString = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(encodeString, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            // DELETE addresses one pair; uint.Parse throws on a negative userId such as "-1", and
            // that is answered as 400.
            Route.Add(route + "/{roleId}/{userId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            SystemRoleUsers item = new SystemRoleUsers();
                            item.RoleId = int.Parse(data["roleId"]);
                            item.UserId = uint.Parse(data["userId"]);

                            // Where receives the entity, so the ORM builds the condition from its
                            // values; the body is the affected-row count, 0 when nothing matched,
                            // still with status 200.
                            int result = MySqlORM.DB.Delete<SystemRoleUsers>().Where(item).ExecuteAffrows();


                            string encodeString = SerializeData(result);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(encodeString, myRequest, myResponse);
                        }
                    }

                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
