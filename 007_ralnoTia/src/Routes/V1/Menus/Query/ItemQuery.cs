/*
 * Serves a paged GET search over the MenuItems table, taking the search type, keyword, page number
 * and page size from the path. A type of name filters by substring of Name, barcode filters by
 * exact ItemCode, and any other type applies no filter. The count of matching rows is read before
 * paging and returned alongside the page of items as gzipped JSON. Errors return 400 with the
 * exception message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.Models.Query;

namespace ralnoTia.Routes.V1.Menus.Query
{
    public class ItemQuery : BaseRoute
    {
        private string route;
        public ItemQuery()
        {
            route = GetRoutePath(this);
            /**
             * /v1/menu/item/query
             * 
             * [type] name/barcode
             */
            Route.Add(route + "/{type}/{keyword}/{page}/{perpage}", (myRequest, myResponse, data) =>
            {

                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var read = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        var body = read.ReadToEnd();

                        List<ItemQueryModel> availableItemList = new List<ItemQueryModel>();

                        var query = MySqlORM.DB.Select<MenuItems>();

                        if (!String.IsNullOrEmpty(data["type"]) && data["type"] == "name") query.Where(m => m.Name.Contains(data["keyword"]));
                        if (!String.IsNullOrEmpty(data["type"]) && data["type"] == "barcode") query.Where(m => m.ItemCode == data["keyword"]);
                        long pageTotal;
                        // Count runs before Page, so PageTotal holds the number of matching rows,
                        // not the number of pages: 45 matches with perpage 10 still report 45.
                        query.Count(out pageTotal);
                        // Both path values go through Int32.Parse, so a non-numeric page or
                        // perpage throws and is answered with 400.
                        query.Page(Int32.Parse(data["page"]), Int32.Parse(data["perpage"]));

                        List<MenuItems> itemList = query.ToList();

                        var model = new ItemPaginationModel();
                        model.MenuItems = itemList;
                        model.PageTotal = pageTotal;

                        string json = SerializeData(model);

                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

        }
    }
}
