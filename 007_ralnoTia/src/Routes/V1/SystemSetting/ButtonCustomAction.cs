/*
 * Serves create, read, update and delete for SystemButtonCustomActionLists rows over HTTP, with
 * every handler registered in this route class's constructor. GetRoutePath supplies the base path,
 * and five lambdas are added to Route: list all and fetch one on GET, bulk insert-or-update on
 * POST, single insert-or-update on PUT, and delete on DELETE. Each handler reads the path or body,
 * calls the FreeSql DB object, turns the result into text with SerializeData and writes it with
 * GZipResponse. An exception anywhere in a handler becomes a 400 response carrying the exception
 * message.
 */
using ralnoTia.Entity.SystemSetting;
using static ralnoTia.Common.MySqlORM;
using Method = ralnoTia.Enum.ApiMethods.Method;
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class ButtonCustomAction : BaseRoute
    {
        /// <summary>
        /// Base path for all five handlers, set once in the constructor; the id handlers add
        /// "/{id}", whose segment reaches each lambda as data["id"].
        /// </summary>
        String route;
        /// <summary>
        /// Routes exist as soon as an instance is built. GET, PUT and DELETE share the "/{id}"
        /// template and differ only in the method string passed as the last argument.
        /// </summary>
        public ButtonCustomAction()
        {
            route = GetRoutePath(this);

                      

            //Select  
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                // Returns every row, with no filter or paging, so the response size follows the
                // table size.
                try
                {
                    var _result = DB.Select<SystemButtonCustomActionLists>().ToList();
                    String __result = SerializeData(_result);
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    GZipResponse(__result, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any database or serialization error lands here and answers 400, with the
                    // plain exception message as the body under the JSON content type.
                    myResponse
                       .WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());


            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The segment is parsed as ulong, so "/5" looks up Id 5, while "abc" throws
                    // FormatException inside the try and yields 400. When no row matches, ToOne
                    // gives null, and that null is what SerializeData receives.
                    var req = DB.Select<SystemButtonCustomActionLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    String output = SerializeData(req);
                    myResponse
                       .WithCORS()
                       .WithCode(HttpStatusCode.OK);

                    GZipResponse(output, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse
                       .WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            

            //Post  Insert
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The whole body is read as text in the request's declared encoding. It must
                    // be a JSON array such as [{...},{...}], because it is deserialized as a list.
                    using (var input = myRequest.InputStream)
                    using (var reader = new StreamReader(input, myRequest.ContentEncoding))
                    {
                        string s = reader.ReadToEnd();


                        var _found = JsonConvert.DeserializeObject<List<SystemButtonCustomActionLists>>(s);
                        var _list = new List<SystemButtonCustomActionLists>();
                        // Items are written one at a time in body order; InsertOrUpdate chooses
                        // insert or update from each entity's primary key. If a later item throws,
                        // the catch answers 400, and nothing here reverses the items already
                        // written. A body that deserializes to null makes this loop throw, which
                        // also gives 400.
                        foreach (var j in _found)
                        {
                            var _s = DB.GetGuidRepository<SystemButtonCustomActionLists>().InsertOrUpdate(j);
                            _list.Add(_s);
                        }

                        // The reply lists the entities returned by InsertOrUpdate, one per input
                        // item, in input order.
                        var _append = SerializeData(_list);
                        myResponse.WithContentType("application/json")
                           .WithCORS()
                           .WithCode(HttpStatusCode.OK);

                        GZipResponse(_append, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse
                      .WithContentType("application/json")
                      .WithCORS()
                      .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());


           
            // Update    
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var input = myRequest.InputStream)
                    using (var reader = new StreamReader(input, myRequest.ContentEncoding))
                    {
                        string s = reader.ReadToEnd();

                        // Unlike POST, the body here is one JSON object, not an array. The row
                        // that is written is chosen by that object's own primary key, and
                        // data["id"] is not consulted.
                        var _found = JsonConvert.DeserializeObject<SystemButtonCustomActionLists>(s);
                        var _update = DB.GetGuidRepository<SystemButtonCustomActionLists>().InsertOrUpdate(_found);
                        var _append = SerializeData(_update);
                        myResponse.WithContentType("application/json")
                          .WithCORS()
                          .WithCode(HttpStatusCode.OK);

                        GZipResponse(_append, myRequest, myResponse);
                    }

                }
                catch (Exception ex)
                { 
                    myResponse.WithContentType("application/json")
                      .WithCORS()
                      .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message,myRequest, myResponse);
                }
            }, Method.PUT.ToString());



            // Delete  
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var input = myRequest.InputStream)
                    using (var reader = new StreamReader(input, myRequest.ContentEncoding))
                    {
                        var _id = new SystemButtonCustomActionLists();
                        // The segment is parsed as uint, so "/7" deletes Id 7, while "-1" or
                        // anything above 4294967295 throws OverflowException and returns 400. Only
                        // Id is filled in because Where(entity) builds its condition from the
                        // entity's primary key.
                        _id.Id =  uint.Parse(data["id"]);


                        var _s  = DB.Delete<SystemButtonCustomActionLists>().Where(_id).ExecuteAffrows();

                        // The serialized value is the affected-row count from ExecuteAffrows, for
                        // example 1 when a row was removed and 0 when no row had that id. Both
                        // cases still return status 200.
                        var _append = SerializeData(_s);
                        

                        myResponse.WithContentType("application/json")
                           .WithCORS()
                           .WithCode(HttpStatusCode.OK);

                        GZipResponse(_append, myRequest, myResponse);
                    }
                    
                }
                catch (Exception ex)
                { 
                    myResponse.WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message,myRequest, myResponse);
                }

            }, Method.DELETE.ToString());

        }

    }

    
}
