/*
 * Handles a POST whose body is a JSON array of item ids and answers, as gzipped JSON, with the
 * category each item belongs to. Every lookup is served from in-memory caches, with no database
 * call. Each id is looked up in the item-to-category mapping cache, then in the category cache for
 * id and name, then in the common language cache for that category's translations. Ids with no
 * mapping are dropped from the result. Any exception turns into a 400 whose body is the exception
 * message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.Models.Query;

namespace ralnoTia.Routes.V1.Menus.Query
{
    public class CategoriesFromItem : BaseRoute
    {
        private string route;
        public CategoriesFromItem()
        {
            // The base path comes from GetRoutePath applied to this class; the handler below is
            // registered on it for POST only.
            route = GetRoutePath(this);
            /**
                * /v1/menu/categories-from-item
                * QUERY categories from many item Id
                */
            Route.Add(route, (myRequest, myResponse, data) =>
            {

                try
                {

                    using (var inputStream = myRequest.InputStream)
                    using (var read = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        var body = read.ReadToEnd();
                        // A body of [3,7] yields two lookups in that order; a body that is not a
                        // JSON array of integers throws here and is answered with 400.
                        var itemList = JsonConvert.DeserializeObject<List<int>>(body);

                        List<ItemQueryModel> availableItemList = new List<ItemQueryModel>();

                        foreach(var item in itemList)
                        {
                            // FirstOrDefault keeps only the first mapping found, so an item linked
                            // to several categories reports just one of them.
                            var myItem = MenuListCache.MenuCategoriesToItems.Where(m => m.ItemId == item).FirstOrDefault();
                            if(myItem != null)
                            {
                                ItemQueryModel itm = new ItemQueryModel();
                                var myCategories = MenuListCache.MenuCategories.Where(m => m.Id == myItem.CategoryId).FirstOrDefault();
                                itm.ItemId = myItem.ItemId;
                                itm.CategoryId = myCategories.Id;
                                itm.CategoryName = myCategories.Name;
                                // Language rows are matched on both RefId and FormSlug, so rows of
                                // other forms that share the same numeric id are excluded.
                                itm.CategoryLanguage = CommonCache.LanguageList.Where(c => c.RefId == myItem.CategoryId).Where(c => c.FormSlug == (int)FormSlug.Types.Category).ToList();
                                availableItemList.Add(itm);
                            }
                        }

                        string json = SerializeData(availableItemList);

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
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
