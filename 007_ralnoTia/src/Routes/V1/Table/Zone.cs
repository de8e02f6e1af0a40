/*
 * Registers the zone endpoints: list all zones with their table lists, fetch zones by id, create
 * or update a zone from a JSON body, and delete by id. All five handlers are added in the
 * constructor under one base path, so constructing the class is what makes the endpoints exist.
 * Each handler builds its result with the ORM and serializes it. It sets CORS and a status code on
 * the response, then hands the text to GZipResponse. Any exception inside a handler becomes a 400
 * reply whose body is the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using ralnoTia.Common;
using ralnoTia.Entity.Tables;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Table
{
    public class Zone : BaseRoute
    {
        /// <summary>
        /// Base path computed once from this instance; the item endpoints append "/{id}" to it.
        /// </summary>
        private string route;

        public Zone()
        {
            // Resolved before any registration, because every Route.Add below is keyed on this
            // path.
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // IncludeMany loads each zone's ZoneTableLists in the same query, so the JSON
                    // nests the tables under their zone.
                    var zones = MySqlORM.DB.Select<Zones>()
                    .IncludeMany(m => m.ZoneTableLists)
                    .ToList();

                    string outputData = SerializeData(zones);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    // Status and headers are set before GZipResponse, so they are in place when
                    // the body is written.
                    GZipResponse(outputData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // Failures from the query or serialization land here. The reply keeps the JSON
                    // content type, but its body is the plain exception message.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // ZoneId Endpoint
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse throws on a non-numeric or negative id such as "abc" or "-1",
                    // and the catch turns that into a 400.
                    ulong zoneId = ulong.Parse(data["id"]);
                    List<Zones> zones = null;
                    // An id of 0 acts as a wildcard: "/0" returns every zone, but without the
                    // ZoneTableLists that the list endpoint includes.
                    if (zoneId == 0) {
                        zones = MySqlORM.DB.Select<Zones>().ToList();
                    }
                    else
                    {
                        // Any other id yields the list of zones whose Id matches, so an unknown id
                        // still answers 200 with an empty list.
                        zones = MySqlORM.DB.Select<Zones>().Where(ul => ul.Id == zoneId).ToList();
                    }
                    string outputData = SerializeData(zones);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(outputData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // POST
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The whole body is read as text in the request's declared encoding. The
                    // usings dispose the reader and the input stream afterwards.
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        string jsonData = reader.ReadToEnd();

                        // Deserialize Zone Data
                        Zones m = Newtonsoft.Json.JsonConvert.DeserializeObject<Zones>(jsonData);
                        // InsertOrUpdate decides between insert and update from the deserialized
                        // entity itself, and the entity it returns is what gets serialized back.
                        var newZone = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(m);
                        string outputData = SerializeData(newZone);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(outputData, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }

            }, ApiMethods.Method.POST.ToString());

            // PUT
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        // Same steps as POST: the body's contents choose the row that is written,
                        // and the {id} in the path is not read.
                        string jsonData = reader.ReadToEnd();
                        Zones m = Newtonsoft.Json.JsonConvert.DeserializeObject<Zones>(jsonData);
                        var newZone = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(m);
                        string outputData = SerializeData(newZone);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(outputData, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            // DELETE
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        // The body is not read; only the path id matters. An entity carrying just
                        // that Id serves as the delete filter.
                        var zone = new Zones();
                        // uint.Parse caps the id at 4294967295, so "/4294967296" overflows and
                        // ends in the 400 branch, even though the GET route parses it as a ulong.
                        zone.Id = uint.Parse(data["id"]);

                        int count = MySqlORM.DB.Delete<Zones>().Where(zone).ExecuteAffrows();
                        // The reply body is the affected-row count, so 0 tells the caller that no
                        // zone had that Id.
                        string outputData = SerializeData(count);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(outputData, myRequest, myResponse);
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
