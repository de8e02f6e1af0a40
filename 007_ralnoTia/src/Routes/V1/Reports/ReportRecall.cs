using SimpleHttp;
using System;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using Newtonsoft.Json.Linq;
using ThirdPartyPayments;
using Newtonsoft.Json;
using ralnoTia.Entity.Setting;
using System.Web.Hosting;

namespace ralnoTia.Routes.V1.Reports
{
    public partial class ReportRecall : BaseRoute
	{
        string route;
        public ReportRecall()
		{
            route = GetRoutePath(this);
            // The route is registered once per instance; the {query} segment carries the filter
            // parameters.
            SimpleHttp.Route.Add(route + "/filter?{query}", ans, ApiMethods.Method.GET.ToString());
        }

		private decimal gratuityForIndividual(OrderPayments arg)
        {
            // The title match ignores case, and the first matching option wins.
            var isSeparateGratituity = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());


            decimal total = 0;

            // Any Status other than 1, or no "gratuityForIndividual" option at all, leaves the
            // gratuity in the amount. Example: Paid 50.00 with Gratuity 5.00 gives 45.00 when
            // Status is 1, else 50.00.
            if (isSeparateGratituity?.Status == 1)
            {
                total = arg.Paid - arg.Gratuity;
            }
            else
            {
                total = arg.Paid;
            }

            return total;
        }
    }
}
