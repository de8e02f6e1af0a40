/*
 * Exposes endpoints for zone tables, each table carrying selected orders. The constructor
 * registers the handlers under the path from GetRoutePath. Two GETs attach only orders whose
 * status is Order or Served. A POST chooses insert or update from the body's Id, a PUT upserts
 * through the repository, and a DELETE removes by path id. Every handler serializes its result and
 * writes it through GZipResponse with CORS and a status code. An exception anywhere in a handler
 * is reported as 400, with the exception message as the body.
 */
using SimpleHttp;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Tables;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Table
{
    public class ZoneTable : BaseRoute
    {
        /// <summary>
        /// Base path for this class's endpoints; the item routes append "/{id}".
        /// </summary>
        private string route;

        public ZoneTable()
        {
            route = GetRoutePath(this);

            // Lists every table, with no zone filter applied.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The second IncludeMany argument filters only the attached orders. A table
                    // whose orders all have other statuses still appears, just with no orders
                    // listed.
                    var tables = MySqlORM.DB.Select<ZoneTables>()
                    .IncludeMany(t => t.OrderList, then => then.Where(list => list.Status == OrderStatus.Order || list.Status == OrderStatus.Served))
                    .ToList();

                    string outputData = SerializeData(tables);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(outputData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // ZoneTableId Endpoint
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToOne yields a single table object rather than a list, unlike the zone-by-id
                    // route. The same Order/Served filter applies to its orders.
                    var zoneTables = MySqlORM.DB.Select<ZoneTables>()
                        .Where(ul => ul.Id == ulong.Parse(data["id"]))
                        .IncludeMany(t => t.OrderList, then => then.Where(list => list.Status == OrderStatus.Order || list.Status == OrderStatus.Served))
                        .ToOne();

                    string outputData = SerializeData(zoneTables);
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
                    using (var body = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        string jsonData = reader.ReadToEnd();
                        // Fields missing from the JSON keep their defaults, so a body without Id
                        // deserializes with Id 0 and takes the insert branch.
                        ZoneTables z = Newtonsoft.Json.JsonConvert.DeserializeObject<ZoneTables>(jsonData);
                        // Id 0 inserts a new row; any other Id updates the matching row from the
                        // body via SetSource. Either way only the affected-row count is returned,
                        // for example 1 on a hit and 0 for an update whose Id matches nothing.
                        int count = z.Id == 0 ? MySqlORM.DB.Insert<ZoneTables>(z).ExecuteAffrows() : MySqlORM.DB.Update<ZoneTables>().SetSource(z).ExecuteAffrows();
                        string outputData = SerializeData(count);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(outputData, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    // A malformed body makes DeserializeObject throw. An empty body deserializes
                    // to null and then fails at z.Id. Both cases end here as a 400.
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
                        string jsonData = reader.ReadToEnd();
                        // Unlike POST, this hands the whole entity to the repository's
                        // InsertOrUpdate and returns the saved entity instead of a count. The path
                        // {id} is not read.
                        ZoneTables t = Newtonsoft.Json.JsonConvert.DeserializeObject<ZoneTables>(jsonData);
                        var newZoneTable = MySqlORM.DB.GetGuidRepository<ZoneTables>().InsertOrUpdate(t);
                        string outputData = SerializeData(newZoneTable);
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
                        // Only the path id is used; the request body is never read.
                        var tables = new ZoneTables();
                        // Parsed as uint, so a non-numeric id or one above 4294967295 throws and
                        // returns 400.
                        tables.Id = uint.Parse(data["id"]);

                        int count = MySqlORM.DB.Delete<ZoneTables>().Where(tables).ExecuteAffrows();
                        // A count of 0 means no table had that Id.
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
