/*
 * Reads the current value from a weighing scale on each GET and returns it as JSON, wrapped in a
 * WeightScaleMode object. The port name comes from the weight_scale application setting and is
 * handed to a new WeightScales instance on every request, so nothing is kept between calls. Any
 * failure raised by WeightScales or by serialization becomes a 400 with the exception message.
 */
using SimpleHttp;
using System;
using System.Configuration;
using System.Threading;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Common
{
    public class ItemWeightScale : BaseRoute
    {
        private string route = "";

        public ItemWeightScale()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var portName = ConfigurationManager.AppSettings["weight_scale"];
                    WeightScale.WeightScales weightScales = new WeightScale.WeightScales(portName);
                    // Blocks the request thread for 300 ms between creating the reader and reading
                    // the weight, so every call takes at least that long.
                    Thread.Sleep(300);
                    WeightScaleMode weight = new WeightScaleMode();
                    weight.Weight = weightScales.getWeightScale();
                    var model = SerializeData(weight);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(model, myRequest, myResponse);
                }
                catch(Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
