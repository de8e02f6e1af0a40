/*
 * Registers a GET endpoint that closes the batch for a terminal given directly by ID in the path.
 * It hands the operator ID from the JWT and the terminal ID to BTerminal.CloseBatch. The resulting
 * BatchResponseModel is returned as gzipped JSON with a 200. Any exception is returned as a 400
 * with its message.
 */
using Payment.Models;
using SimpleHttp;
using System;
using System.Net;
using ralnoTia.BLL;
using ralnoTia.Common;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Payments {
    public class BatchTerminal : BaseRoute {
        readonly string route;
        public BatchTerminal() {
            route = GetRoutePath(this);
            Route.Add(route + "/{TerminalID}", (myRequest, myResponse, data) =>
            {
                try
                {
                    string authorization = myRequest.Headers.Get("Authorization");
                    string operatorID = JWT_Token.GetToken(authorization);
                    // A non-numeric or negative TerminalID makes uint.Parse throw, which the catch
                    // reports as a 400.
                    uint TerminalID = uint.Parse(data["TerminalID"]);

                    BatchResponseModel response = new BatchResponseModel();
                    BTerminal terminalBLL = new BTerminal();

                    // All batch work for this route happens inside BTerminal.CloseBatch; the route
                    // only parses input and shapes the response.
                    response = terminalBLL.CloseBatch(operatorID, TerminalID);
                    string SerializedData = SerializeData(response);
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(SerializedData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
