/*
 * Searches MenuItems by a substring of Name. The search text comes either from the URL on the GET
 * route/{id} or from the Key of a JSON ItemQueryModel body on the POST route. Both handlers run
 * the same query, hand any matches to GetDBItems and return the result gzipped. Failures come back
 * as 400 with the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.Models.Query;

namespace ralnoTia.Routes.V1.Common
{
    public class ItemNameSearch : BaseRoute
    {
        private string route;
        public ItemNameSearch()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Stays null when nothing matches, so a search with no hits returns 200 with
                    // whatever SerializeData makes of null rather than an empty list.
                    List<MenuItems> menuModels = null;
                    // FreeSql turns Contains into a LIKE '%text%' match, so "tea" matches "Green
                    // Tea". The {id} segment is used as raw text, not parsed as a number.
                    var ItemList = MySqlORM.DB.Select<MenuItems>().Where(ul => ul.Name.Contains(data["id"])).ToList();
                    if (ItemList.Any())
                    {
                        menuModels = GetDBItems(ItemList);
                    }
                    var Item = SerializeData(menuModels);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(Item, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream input = myRequest.InputStream)
                    using (StreamReader reader = new StreamReader(input, myRequest.ContentEncoding))
                    {
                        string requestBody = reader.ReadToEnd();
                        // An empty body deserializes to null, so reading items.Key below throws
                        // and the request returns 400.
                        ItemQueryModel items = JsonConvert.DeserializeObject<ItemQueryModel>(requestBody);

                        List<MenuItems> menuModels = null;
                        var ItemList = MySqlORM.DB.Select<MenuItems>().Where(ul => ul.Name.Contains(items.Key)).ToList();
                        if (ItemList.Any())
                        {
                            menuModels = GetDBItems(ItemList);
                        }
                        var Item = SerializeData(menuModels);
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(Item, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
