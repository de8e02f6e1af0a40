/*
 * Looks up menu items by a numeric path id, passes any matches through GetDBItems and returns the
 * result as JSON.
 */
using Fleck;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Interface;

namespace ralnoTia.Routes.V1.Common
{
    public class SearchItemById : BaseRoute
    {
        private string route;
        public SearchItemById()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // items stays null unless the query found a row, so an unknown id answers 200
                    // with a serialized null rather than an empty array.
                    List<MenuItems> items = null;
                    // uint.Parse throws on non-numeric, negative or out-of-range ids, and the
                    // catch turns that into a 400 with the exception text.
                    var menuitems = MySqlORM.DB.Select<MenuItems>().Where(ul => ul.Id == uint.Parse(data["id"])).ToList();
                    if (menuitems.Any())
                    {
                        items = GetDBItems(menuitems);
                    }
                    var data1 = SerializeData(items);
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(data1, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ralnoTia.Enum.ApiMethods.Method.GET.ToString());
        }
    }
}
