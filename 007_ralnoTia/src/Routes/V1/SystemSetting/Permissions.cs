using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Enum;
using Method = ralnoTia.Enum.ApiMethods.Method;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class Permissions : BaseRoute
    {
        private string route;
        public Permissions()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<SystemPermissions> customerata = MySqlORM.DB.Select<SystemPermissions>()
                        .OrderBy(s => s.Sort).ToList();

                    string Result = SerializeData(customerata);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(Result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {

                    var customerata = MySqlORM.DB.Select<SystemPermissions>()
                        .Where(ul => ul.Id == (Int32.Parse(data["id"]))).ToOne();

                    string Result = SerializeData(customerata);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(Result, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            //新增&&更新
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            var tt = readStream.ReadToEnd();
                            SystemPermissions request = JsonConvert.DeserializeObject<SystemPermissions>(tt);
                            var tuck = MySqlORM.DB.GetGuidRepository<SystemPermissions>().InsertOrUpdate(request);
                            string Result = SerializeData(tuck);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
            //新增&&更新
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            var tt = readStream.ReadToEnd();
                            SystemPermissions request = JsonConvert.DeserializeObject<SystemPermissions>(tt);
                            var tuck = MySqlORM.DB.GetGuidRepository<SystemPermissions>().InsertOrUpdate(request);
                            string Result = SerializeData(tuck);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());

            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream requestBody = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(requestBody, myRequest.ContentEncoding))
                        {
                            SystemPermissions cat = new SystemPermissions();
                            cat.Id = Int32.Parse(data["id"]);
                            int tuck = MySqlORM.DB.Delete<SystemPermissions>().Where(cat).ExecuteAffrows();
                            string Result = SerializeData(tuck);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(Result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.DELETE.ToString());
        }


    }
}
