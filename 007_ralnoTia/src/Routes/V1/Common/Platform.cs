/*
 * Serves platform records over HTTP through five handlers that the constructor registers on one
 * route path: list all, fetch one by id, create or update, write under an id path, and delete by
 * id. Both write handlers deserialize one JSON object and pass it to InsertOrUpdate on the
 * repository from GetGuidRepository, sending back whatever that call returns. Results go out
 * through SerializeData and GZipResponse with CORS headers and status 200; any exception yields
 * 400 with the exception message as the body.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using ralnoTia.Common;
using ralnoTia.Entity.Common;

namespace ralnoTia.Routes.V1.Common
{
    public class Platform : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; the by-id, PUT and DELETE handlers append "/{id}".
        /// </summary>
        private string route;
        public Platform()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Unfiltered GET returning every platform row in one array.
                    var locationPlatforms = MySqlORM.DB.Select<PlatformLists>().ToList();
                    var data2 = SerializeData(locationPlatforms);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(data2, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.GET.ToString());

            // GET with an id segment, filled from the "{id}" placeholder.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse throws on non-numeric or negative text, which the catch turns
                    // into a 400; an id with no matching row still answers 200 with whatever ToOne
                    // yields.
                    var locationPlatforms = MySqlORM.DB.Select<PlatformLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var data2 = SerializeData(locationPlatforms);
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(data2, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.GET.ToString());

            // POST on the base path takes one JSON object; it uses GetGuidRepository like PUT, so
            // the two write handlers differ only in their URL.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var codeData = reader.ReadToEnd();
                            var locationPlatform = JsonConvert.DeserializeObject<PlatformLists>(codeData);
                            // The value InsertOrUpdate returns is serialized unchanged as the
                            // response.
                            var locationPlatformId = MySqlORM.DB.GetGuidRepository<PlatformLists>().InsertOrUpdate(locationPlatform);
                            var data1 = SerializeData(locationPlatformId);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.POST.ToString());


            // PUT with an id segment: the record written is the one described by the body.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var codeData = reader.ReadToEnd();
                            var locationPlatform = JsonConvert.DeserializeObject<PlatformLists>(codeData);
                            var locationPlatformId = MySqlORM.DB.GetGuidRepository<PlatformLists>().InsertOrUpdate(locationPlatform);
                            var data1 = SerializeData(locationPlatformId);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A blank entity with only the parsed Id is the match condition for
                            // Delete.
                            var q = new PlatformLists();
                            // uint.Parse throws on "-1" or on anything above 4294967295, giving a
                            // 400 with no delete.
                            q.Id = uint.Parse(data["id"]);
                            // ExecuteAffrows gives the number of rows removed, so 0 means nothing
                            // matched, still with status 200.
                            int platformCount = MySqlORM.DB.Delete<PlatformLists>().Where(q).ExecuteAffrows();
                            var data1 = SerializeData(platformCount);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.DELETE.ToString());
        }
    }
}
