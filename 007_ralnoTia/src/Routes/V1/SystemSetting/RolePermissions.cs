/*
 * Exposes the role-to-permission link rows over HTTP. The constructor derives one base path with
 * GetRoutePath and registers list, single-row, save and delete handlers on that path and on
 * sub-paths with placeholders. Every handler reads or writes through the shared MySqlORM.DB
 * instance, serializes the outcome with SerializeData and sends it through GZipResponse with CORS
 * enabled. Any exception, including a malformed path segment or body, is caught inside its handler
 * and answered with 400 Bad Request, with the exception message as the body, so no error leaves a
 * route.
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
    public class RolePermissions : BaseRoute
    {
        /// <summary>
        /// Base path for every handler here; it is assigned before the first Route.Add because each
        /// registration builds its pattern from it.
        /// </summary>
        private string route;

        public RolePermissions()
        {
            this.route = GetRoutePath(this);


            // GET on the base path returns every link row, unfiltered and unpaged.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SystemRolePermissions> items = MySqlORM.DB.Select<SystemRolePermissions>().ToList();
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


            // GET with an id matches on RoleId, not on a row key, and ToOne keeps only the first
            // matching row, so a role linked to several permissions yields just one of them; no
            // match still answers 200 with whatever SerializeData makes of null.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    SystemRolePermissions item = MySqlORM.DB.Select<SystemRolePermissions>().Where(ul => ul.RoleId == uint.Parse(data["id"])).ToOne();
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


            // POST hands the deserialized body to InsertOrUpdate, which inserts or updates
            // depending on whether the row's key already exists, and replies with the saved
            // entity.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string text = reader.ReadToEnd();
                            SystemRolePermissions formData = JsonConvert.DeserializeObject<SystemRolePermissions>(text);

                            SystemRolePermissions myEntity = MySqlORM.DB.GetGuidRepository<SystemRolePermissions>().InsertOrUpdate(formData);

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


            // PUT repeats the POST steps; the {id} segment is never read, so the body alone
            // decides which row is written.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string text = reader.ReadToEnd();
                            SystemRolePermissions formData = JsonConvert.DeserializeObject<SystemRolePermissions>(text);

                            SystemRolePermissions myEntity = MySqlORM.DB.GetGuidRepository<SystemRolePermissions>().InsertOrUpdate(formData);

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

            // DELETE takes both keys from the path; int.Parse throws on text such as "x", and the
            // catch turns that into a 400 response.
            Route.Add(route + "/{roleId}/{permissionId}", (myRequest, myResponse, data) =>
             {
                 try
                 {
                     using (Stream receiveStream = myRequest.InputStream)
                     {
                         using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                         {
                             SystemRolePermissions item = new SystemRolePermissions();
                             item.RoleId = int.Parse(data["roleId"]);
                             item.PermissionId = int.Parse(data["permissionId"]);

                             // The entity itself is passed to Where, so the ORM builds the
                             // condition from its values rather than from a lambda.
                             int result = MySqlORM.DB.Delete<SystemRolePermissions>().Where(item).ExecuteAffrows();

                             // The body is the affected-row count: for route/3/7 it is 1 if that
                             // link existed and 0 if not, both sent with status 200.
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
