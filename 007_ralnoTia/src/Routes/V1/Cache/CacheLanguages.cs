/*
 * Builds a bundle of translated system strings for each language from the in-memory CommonCache
 * and returns it as JSON on a GET. For each cached language it takes the LanguageSystemList
 * entries whose Language equals that language's Id. It joins each entry to its LanguageSystemKeys
 * record by KeyId to fill in the key title and group, and nests the result in a
 * SystemLanguageModel. The wrapping LanguageModel is serialized once, after every language has
 * been processed. Any exception yields a 400 carrying the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models.SystemLanguages;

namespace ralnoTia.Routes.V1.Cache
{
    public class CacheLanguages : BaseRoute
    {
        private string route = "";
        public CacheLanguages()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var modelList = ralnoTia.GlobalCache.CommonCache.Languages;
                    LanguageModel list = new LanguageModel();

                    List<SystemLanguageModel> languageModelList = new List<SystemLanguageModel>();

                    foreach (var lan in modelList)
                    {
                        SystemLanguageModel systemLanguageModel = new SystemLanguageModel();
                        systemLanguageModel.Languages = lan;

                        // FindAll returns a new list, but its elements are the same entry objects
                        // that the cache list holds.
                        List<LanguageSystemLists> languageLists = ralnoTia.GlobalCache.CommonCache.LanguageSystemList.FindAll(l => l.Language == lan.Id);

                        List<LanguageSystemLists> languageListsF = new List<LanguageSystemLists>();

                        foreach (var slan in languageLists)
                        {
                            LanguageSystemKeys systemKeys = ralnoTia.GlobalCache.CommonCache.LanguageSystemKeys.Find(l => l.Id == slan.KeyId);
                            // Entries whose KeyId has no matching key are dropped. For example, a
                            // language with three entries, one of which points at a missing key,
                            // ends up with two.
                            if (systemKeys == null)
                                continue;

                            // These assignments change the cached entry objects themselves, so the
                            // title and group remain set on them after the request.
                            slan.KeyTitle = systemKeys.Title;
                            slan.Group = systemKeys.Group;
                            languageListsF.Add(slan);
                        }

                        systemLanguageModel.LanguageSystemLists = languageListsF;

                        languageModelList.Add(systemLanguageModel);
                    }
                    list.SystemLanguageModel = languageModelList;

                    var model = SerializeData(list);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(model, myRequest, myResponse);
                }
                catch (Exception ex)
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
