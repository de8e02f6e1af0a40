/*
 * Serves roles together with their permission lists over HTTP, through handlers that the
 * constructor registers on a path from GetRoutePath. Reads use IncludeMany, so each role arrives
 * with its Permissions collection loaded. The POST handler saves a role and rewrites its
 * SystemRolePermissions rows, and DELETE removes a role along with its permission rows, with each
 * of these writes done inside one MySqlORM.DB transaction. Results go through SerializeData and
 * GZipResponse with CORS, and any exception is answered with 400 and the exception message.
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
using FreeSql.Internal.Model;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class Roles : BaseRoute
    {
        private string route;

        public Roles()
        {
            this.route = GetRoutePath(this);


            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // IncludeMany loads the related permission rows for every role in the list, so
                    // one call returns all roles with their permissions nested.
                    List<SystemRoles> items = MySqlORM.DB.Select<SystemRoles>().IncludeMany(p => p.Permissions).ToList();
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


            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Matches on the role's Id; ToOne yields null when no role has that id, and
                    // the response is still 200.
                    SystemRoles item = MySqlORM.DB.Select<SystemRoles>().Where(ul => ul.Id == int.Parse(data["id"])).IncludeMany(p => p.Permissions).ToOne();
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


            // POST both creates and updates: InsertOrUpdate decides by the role's key, and the
            // permission list in the body becomes the role's full set.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string text = reader.ReadToEnd();
                            SystemRoles item = JsonConvert.DeserializeObject<SystemRoles>(text);

                            SystemRoles myEntity = new SystemRoles();

                            // The role write and the permission rewrite share one transaction, so
                            // a failure in any step leaves both unchanged.
                            MySqlORM.DB.Transaction(() =>
                            {
                                myEntity = MySqlORM.DB.GetGuidRepository<SystemRoles>().InsertOrUpdate(item);

                                if (item.Permissions != null && item.Permissions.Any())
                                {
                                    //先全部删除 再全部添加
                                    MySqlORM.DB.Delete<SystemRolePermissions>().Where(s => s.RoleId == item.Id).ExecuteAffrows();
                                    foreach (SystemRolePermissions p in item.Permissions)
                                    {
                                        // Each permission is bound to the id of the saved role,
                                        // which overrides any RoleId sent in the body.
                                        p.RoleId = myEntity.Id;
                                        MySqlORM.DB.Insert<SystemRolePermissions>(p).ExecuteAffrows();
                                    }
                                }
                                else
                                {
                                    // A missing or empty Permissions list clears every permission
                                    // of the role rather than leaving them untouched.
                                    MySqlORM.DB.Delete<SystemRolePermissions>().Where(s => s.RoleId == item.Id).ExecuteAffrows();
                                }
                            });

                            // The reply is the entity returned by InsertOrUpdate, not a fresh read
                            // through IncludeMany.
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
            }, ApiMethods.Method.POST.ToString());

            

            // DELETE removes the role and its permission links together, taking the id only from
            // the path.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            SystemRoles item = new SystemRoles();
                            item.Id = int.Parse(data["id"]);

                            int myEntity = 0;
                            MySqlORM.DB.Transaction(() =>
                            {
                                // The returned count covers only the role row: for an id with one
                                // role and three permissions the body is 1, and for an unknown id
                                // it is 0, both with status 200; the permission deletions are not
                                // counted.
                                myEntity = MySqlORM.DB.Delete<SystemRoles>().Where(o => o.Id == item.Id).ExecuteAffrows();
                                MySqlORM.DB.Delete<SystemRolePermissions>().Where(o => o.RoleId == item.Id).ExecuteAffrows();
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
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
