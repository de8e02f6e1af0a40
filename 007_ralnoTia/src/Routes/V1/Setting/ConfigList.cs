/*
 * Serves HTTP endpoints for configuration setting rows, registered in the constructor under one
 * base path. GET responses load each row's OptionList child collection through IncludeMany, so the
 * options arrive nested in each config. POST and PUT both take a JSON array and upsert its items
 * one by one, while DELETE removes a single row by id. Every failure returns 400 with the
 * exception message, and every write calls InitCacheList.InitSetting before answering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using FreeSql;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using Newtonsoft.Json;

namespace ralnoTia.Routes.V1.Setting
{
	public class ConfigList : BaseRoute
	{
		private string route;

		public ConfigList()
		{
			this.route = base.GetRoutePath(this);
			Route.Add(route, delegate(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
			{
				try
				{
					// IncludeMany asks the ORM to fill each config's OptionList along with the
					// parent rows, so one request returns configs and their options together.
					var ProductList = MySqlORM.DB.Select<SettingConfigLists>().IncludeMany(options => options.OptionList).ToList();
					string result = SerializeData(ProductList);
					myResponse.WithContentType("application/json");
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.OK);
					base.GZipResponse(result, myRequest, myResponse);
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json");
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.BadRequest);
					base.GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, ApiMethods.Method.GET.ToString());
			Route.Add(route + "/{id}", delegate(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
			{
				try
				{
					// The filter is applied before the include, so child options are loaded only
					// for the matched row. A non-numeric id throws and returns 400; no match gives
					// a null entity to serialize.
					var cash = MySqlORM.DB.Select<SettingConfigLists>().Where(ul => ul.Id == ulong.Parse((data["id"]))).IncludeMany(options => options.OptionList).ToOne();
					string text = SerializeData(cash);
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.OK);
					base.GZipResponse(text, myRequest, myResponse);
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json");
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.BadRequest);
					base.GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, ApiMethods.Method.GET.ToString());
			Route.Add(route, delegate(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
			{
				try
				{
                    using (Stream inputStream = myRequest.InputStream)
					{
						using (StreamReader streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
						{
							string s = streamReader.ReadToEnd();
                   
							// The body must be a JSON array, even for one item. A single object
							// fails to deserialize, and an empty body yields null, which throws at
							// the foreach. Both cases end as 400.
							List<SettingConfigLists> _config = JsonConvert.DeserializeObject<List<SettingConfigLists>>(s);
							List<SettingConfigLists> lists = new List<SettingConfigLists>();
							// Each item is upserted separately with a fresh repository, keyed by
							// its own Id. An empty array writes nothing, but InitSetting still
							// runs and an empty list is returned.
							foreach (var item in _config)
							{
								var item_record = MySqlORM.DB.GetGuidRepository<SettingConfigLists>().InsertOrUpdate(
											item
										) ;
								// Results are collected in input order, so the response matches
								// the request array element for element. If any item throws,
								// control jumps to the catch, and the client sees only the error,
								// not which earlier items were processed.
								lists.Add(item_record);
							}
							
							
							string result = SerializeData(lists);
							// Runs once after the whole batch rather than per item, so the refresh
							// sees every item written by this request.
							InitCacheList.InitSetting();
							myResponse.WithContentType("application/json");
							myResponse.WithCORS();
							myResponse.WithCode(HttpStatusCode.OK);
							base.GZipResponse(result, myRequest, myResponse);
						}
					}
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json");
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.BadRequest);
					base.GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, ApiMethods.Method.POST.ToString());
			Route.Add(route + "/{id}", delegate(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
			{
				try
				{
					using (Stream inputStream = myRequest.InputStream)
					{
						using (StreamReader streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
						{
							string s = streamReader.ReadToEnd();
							// The {id} path value is ignored and this handler repeats POST, so the
							// body array alone decides which rows change. It may touch several
							// rows, or none with that id.
							List<SettingConfigLists> _config = JsonConvert.DeserializeObject<List<SettingConfigLists>>(s);
							List<SettingConfigLists> lists = new List<SettingConfigLists>();
							foreach (var item in _config)
							{
								var item_record = MySqlORM.DB.GetGuidRepository<SettingConfigLists>().InsertOrUpdate(
											item
										) ;
								lists.Add(item_record);
							}
							
							
							string result = SerializeData(lists);
							InitCacheList.InitSetting();
							myResponse.WithContentType("application/json");
							myResponse.WithCORS();
							myResponse.WithCode(HttpStatusCode.OK);
							base.GZipResponse(result, myRequest, myResponse);
						}
					}
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json");
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.BadRequest);
					base.GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, ApiMethods.Method.PUT.ToString());
			Route.Add(route + "/{id}", delegate(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
			{
				try
				{
					using (Stream inputStream = myRequest.InputStream)
					{
						// The body is never read; deletion uses only the id from the path.
						using (new StreamReader(inputStream, myRequest.ContentEncoding))
						{
							var _config = new SettingConfigLists();
							// Only the primary key is set, so Where(_config) deletes by Id.
							// Parsing as uint means an id above uint.MaxValue throws and returns
							// 400.
							_config.Id = uint.Parse(data["id"]);
							int record = MySqlORM.DB.Delete<SettingConfigLists>().Where(_config).ExecuteAffrows();
							// The response is the affected-row count; 0 means no config had that
							// id.
							string result = SerializeData(record);
							InitCacheList.InitSetting();
							myResponse.WithContentType("application/json");
							myResponse.WithCORS();
							myResponse.WithCode(HttpStatusCode.OK);
							base.GZipResponse(result, myRequest, myResponse);
						}
					}
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json");
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.BadRequest);
					base.GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, ApiMethods.Method.DELETE.ToString());
		}
	}
}
