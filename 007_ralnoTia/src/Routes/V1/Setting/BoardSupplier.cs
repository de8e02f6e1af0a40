/*
 * Provides create, read, update and delete over HTTP for BoardSuppliers records, reading and
 * writing through MySqlORM.DB on every call. POST and PUT deserialize a JSON body and pass it to
 * InsertOrUpdate on the Guid repository. DELETE removes the record matching the path id. After
 * each write that returns without throwing, the handler calls InitCacheList.InitSetting before
 * answering. Every handler turns any exception into a 400 whose body is the exception message.
 */
using System;
using SimpleHttp;
using System.IO;
using ralnoTia.Enum;
using ralnoTia.Common;
using Retail.Entity;

namespace ralnoTia.Routes.V1.Setting
{
    public class BoardSupplier: BaseRoute
    {
        private string route = "";

        public BoardSupplier()
        {
            route = GetRoutePath(this);
            //get
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Select with no Where condition returns every row, so the response grows with
                    // the table.
                    var list = MySqlORM.DB.Select<BoardSuppliers>().ToList();
                    var model = SerializeData(list);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(model, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            //get item
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A non-numeric id such as "x" makes Convert.ToUInt64 throw, which ends in the
                    // 400 branch. ToOne yields at most one record, and that record is serialized
                    // with a 200.
                    var model = MySqlORM.DB.Select<BoardSuppliers>().Where((ul => ul.Id == Convert.ToUInt64(data["id"]))).ToOne();
                    var modelList = SerializeData(model);
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(modelList, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            //post
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            String Receivejson = reader.ReadToEnd();
                            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<BoardSuppliers>(Receivejson);
                            // The entity that InsertOrUpdate returns, not the deserialized model,
                            // is what is sent back.
                            BoardSuppliers entitie = MySqlORM.DB.GetGuidRepository<BoardSuppliers>().InsertOrUpdate(model);
                            var modelList = SerializeData(entitie);
                            // Runs only after the write returned without an exception and before
                            // the response is written, so the client's 200 comes after this call
                            // finishes.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(modelList, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            //update
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            String Receivejson = reader.ReadToEnd();
                            // The {id} path segment is not read; which record is written depends
                            // on the body alone, as in the POST handler.
                            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<BoardSuppliers>(Receivejson);
                            BoardSuppliers entitie = MySqlORM.DB.GetGuidRepository<BoardSuppliers>().InsertOrUpdate(model);
                            var modelList = SerializeData(entitie);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(modelList, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            //delete
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            BoardSuppliers entitie = new BoardSuppliers();
                            // uint.Parse accepts 0 to 4294967295. "12" gives 12, while "-3" or a
                            // non-numeric value throws and reaches the 400 branch before any
                            // delete runs.
                            entitie.Id = uint.Parse(data["id"]);
                            // The entity, holding only Id, is the delete condition, and
                            // ExecuteAffrows returns the affected-row count that becomes the
                            // response body.
                            var deletedCount = MySqlORM.DB.Delete<BoardSuppliers>().Where(entitie).ExecuteAffrows();
                            // Called whatever the count is, including 0, since nothing checks it.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(SerializeData(deletedCount), myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
