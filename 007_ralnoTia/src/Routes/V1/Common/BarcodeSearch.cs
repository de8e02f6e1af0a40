/*
 * Registers a GET endpoint that finds menu items whose ItemCode equals the last path segment and
 * returns them serialized and compressed. When nothing matches, the 200 reply carries the
 * serialization of null. Any exception becomes a 400 with the exception message as its body.
 */
using FreeSql;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Common
{
    public class BarcodeSearch : BaseRoute
    {
        string route;
        public BarcodeSearch()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    List<MenuItems> items = null;
                    // The {id} placeholder in the route comes back as data["id"] and is compared
                    // exactly with ItemCode, and every matching row is loaded, not only the first.
                    var dbItems = ralnoTia.Common.MySqlORM.DB.Select<MenuItems>().Where(ul => ul.ItemCode == data["id"]).ToList();

                    if (dbItems.Any())
                    {
                        items = GetDBItems(dbItems);
                    }


                    // items is still null here when no row matched, because GetDBItems is only
                    // called for a non-empty result.
                    var content = SerializeData(items);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(content, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }




}
