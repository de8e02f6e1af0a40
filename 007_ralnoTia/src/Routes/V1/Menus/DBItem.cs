/*
 * Serves one paged GET endpoint that lists the menu items linked to a category. It queries the
 * database for category-to-item links joined to their items, then loads each linked item and
 * attaches its language rows from GlobalCache.CommonCache. It returns the page together with a
 * total count, and any exception becomes 400 Bad Request with the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Menus
{
    public class DBItem : BaseRoute
    {
        private string route = "";

        public DBItem()
        {
            route = GetRoutePath(this);

            // id, page and perpage all come from the path; a non-numeric value in any of them
            // throws and returns 400.
            Route.Add(route + "/bycagegory/{id}/{page}/{perpage}", (myRequest, myResponse, data) => {
                try
                {
                    // The inner join drops links whose item row is missing, and rows are ordered
                    // by item Sort, then item Id. Count runs before Page, so total covers all
                    // matching links, not just this page. Example: 25 matching links with page 2
                    // and perpage 10 give the 11th to 20th links and a total of 25.
                    List<MenuCategoriesToItems> catgories = ralnoTia.Common.MySqlORM.DB.Select<MenuCategoriesToItems, MenuItems>()
                        .InnerJoin((a, b) => a.ItemId == b.Id)
                        .Where((a, b) => a.CategoryId == UInt64.Parse(data["id"]))
                        .OrderBy((a, b) => b.Sort)
                        .OrderBy((a, b) => b.Id)
                        .Count(out long total)
                        .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                    .ToList();
                    List<MenuItems> menuItems = new List<MenuItems>();
                    foreach (var item in catgories)
                    {
                        // Each item is fetched again by id, one query per link; ToOne returns null
                        // when no row matches, and that link is skipped.
                        var myItem = ralnoTia.Common.MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == item.ItemId).ToOne();
                        if (myItem != null) {
                            // Language rows come from the cache rather than the database, keeping
                            // only those whose RefId is this item's id and whose FormSlug is 3.
                            myItem.Language = GlobalCache.CommonCache.LanguageList.Where(c=>c.RefId == myItem.Id).Where(c=>c.FormSlug == 3).ToList();
                            menuItems.Add(myItem);
                        }
                    }
                    var items = GetDBItems(menuItems);
                    // PageTotal receives the row total from Count, for example 25, not a number of
                    // pages.
                    ItemPaginationModel myPagination = new ItemPaginationModel() { PageTotal = total, MenuItems = items };
                    string res = SerializeData(myPagination);
                    myResponse
                      .WithCORS()
                      .WithCode(HttpStatusCode.OK);
                    GZipResponse(res, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
