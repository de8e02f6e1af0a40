/*
 * Exposes HTTP endpoints for cash drawer setting rows, all registered in the constructor under one
 * base path taken from GetRoutePath. GET returns every row or one row by id, POST and PUT both
 * upsert the JSON body, and DELETE removes one row by id. Every handler answers any exception with
 * status 400 and the exception message as the body. Every write calls InitCacheList.InitSetting
 * after the database change and before the response is sent.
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
	public class CashDrawer : BaseRoute
	{
		/// <summary>
		/// Base path shared by all five handlers; the by-id handlers append "/{id}", and the
		/// matched value reaches the handler as data["id"].
		/// </summary>
		private string route;

		public CashDrawer()
		{
			this.route = base.GetRoutePath(this);
			Route.Add(route, delegate(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
			{
				try
				{
					// Reads every row with no filter or paging; an empty table yields an empty
					// list before serialization.
					var ProductList = MySqlORM.DB.Select<SettingCashDrawerLists>().ToList();
					string result = SerializeData(ProductList);
					myResponse.WithContentType("application/json");
					myResponse.WithCORS();
					myResponse.WithCode(HttpStatusCode.OK);
					base.GZipResponse(result, myRequest, myResponse);
				}
				catch (Exception ex)
				{
					// Any exception in the try, whether from the database, parsing or
					// serialization, ends here as 400 with only ex.Message as the body.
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
					// The id is parsed as ulong, so a non-numeric or negative value throws and the
					// client gets 400. When no row matches, ToOne yields null, and that null is
					// what gets serialized.
					var cash = MySqlORM.DB.Select<SettingCashDrawerLists>().Where(ul => ul.Id == ulong.Parse((data["id"]))).ToOne();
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
                   
							// The Id inside the body decides whether InsertOrUpdate adds a new row
							// or updates an existing one; the returned entity is what goes back to
							// the client.
							SettingCashDrawerLists _cash = JsonConvert.DeserializeObject<SettingCashDrawerLists>(s);
							var record = MySqlORM.DB.GetGuidRepository<SettingCashDrawerLists>().InsertOrUpdate(
											_cash
										) ;
							string result = SerializeData(record);
							// Runs only after the write succeeded; if it throws, the catch still
							// answers 400 although the row is already saved.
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
							// The {id} path value is never read, so PUT behaves like POST and the
							// Id inside the body picks the row.
							SettingCashDrawerLists _cashDrawer = JsonConvert.DeserializeObject<SettingCashDrawerLists>(s);
							var record = MySqlORM.DB.GetGuidRepository<SettingCashDrawerLists>().InsertOrUpdate(_cashDrawer);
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
			}, ApiMethods.Method.PUT.ToString());
			Route.Add(route + "/{id}", delegate(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
			{
				try
				{
					using (Stream inputStream = myRequest.InputStream)
					{
						// The reader is created but the body is never read; the delete uses only
						// the path id.
						using (new StreamReader(inputStream, myRequest.ContentEncoding))
						{
							var _cashDrawer = new SettingCashDrawerLists();
							// Only Id is set and the entity is passed to Where, so the delete
							// matches on the primary key. Parsing as uint means an id above
							// uint.MaxValue throws and returns 400.
							_cashDrawer.Id = uint.Parse(data["id"]);
							int record = MySqlORM.DB.Delete<SettingCashDrawerLists>().Where(_cashDrawer).ExecuteAffrows();
							// The response body is the affected-row count, so 0 means no row had
							// that id.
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
