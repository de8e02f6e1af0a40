/*
 * Serves the SettingDistanceFee table over HTTP: list, single fetch by Id, create, update and
 * delete, each registered in the constructor against the path GetRoutePath returns. Writes go
 * through the ORM and then call InitCacheList.InitSetting before the 200 response. Every handler
 * turns any exception into status 400 whose body is the exception message, sent through
 * GZipResponse like the success body.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Setting
{
    public class DistanceFee : BaseRoute
    {
        /// <summary>
        /// Shared prefix; the "/{id}" routes append to it.
        /// </summary>
        private string route;

        public DistanceFee()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // Returns the entire table with no filter.
                    var conifgs = DB.Select<SettingDistanceFee>().ToList();
                    var response = SerializeData(conifgs);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
             }, ApiMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // UInt32.Parse here rejects "-1" with an exception, giving 400, whereas the
                    // DELETE handler below parses with Int32.Parse and accepts it; ToOne returns
                    // one record by Id, not a list.
                    var conifgs = DB.Select<SettingDistanceFee>().Where(ul => ul.Id == UInt32.Parse(data["id"])).ToOne();
                    var response = SerializeData(conifgs);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            // A single JSON object is expected; the upsert result, not the input,
                            // is what gets serialized back.
                            var body_data = JsonConvert.DeserializeObject<SettingDistanceFee>(json);
                            var insertedrecord = DB.GetGuidRepository<SettingDistanceFee>().InsertOrUpdate(body_data);
                            var response = SerializeData(insertedrecord);
                            // The refresh comes after the write and before the response, so a
                            // failure here reports 400 although the row is already stored.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(response, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // The {id} segment is ignored; the row touched is chosen solely from the body object
            // handed to InsertOrUpdate.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {

                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            var body_data = JsonConvert.DeserializeObject<SettingDistanceFee>(json);
                            var insertedrecord = DB.GetGuidRepository<SettingDistanceFee>().InsertOrUpdate(body_data);
                            var response = SerializeData(insertedrecord);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(response, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
                
            }, ApiMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // The stream and reader are opened but not read; only data["id"] matters.
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Only Id is set on this entity, which then serves as the Delete
                            // filter; Int32.Parse accepts negative text such as "-3", so that
                            // value reaches the database instead of failing early.
                            var where = new SettingDistanceFee();
                            where.Id = Int32.Parse(data["id"]);
                            var deletedCount = DB.Delete<SettingDistanceFee>().Where(where).ExecuteAffrows();
                            // Responds with the number of deleted rows, 0 when nothing matched.
                            var response = SerializeData(deletedCount);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(response, myRequest, myResponse);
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
