/*
 * Answers GET on its route path with a list read from configuration: the "store" app setting is
 * decrypted by Encrypt.StringDecrypt and split on '|'. Errors such as a missing setting or a
 * failed decryption return 400 with the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System.Linq;
using System.Net;
using System;
using ralnoTia.Common;
using ralnoTia.Enum;
using System.Configuration;

namespace ralnoTia.Routes.V1.Setting
{
    public class Store: BaseRoute
    {
        private string route;
        public Store()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // RemoveEmptyEntries drops blank pieces, so a decrypted value like "A||B|"
                    // yields ["A","B"].
                    string[] ResultData = Encrypt.StringDecrypt(ConfigurationManager.AppSettings["store"]).Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToArray();
                    var jsonString = SerializeData(ResultData);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    this.GZipResponse(jsonString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    this.GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
