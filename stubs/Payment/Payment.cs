// Stands in for the PAX card-terminal library (Payment.*) and the terminal it drives: the terminal
// at setting_terminal_lists ip:port answers in-process when that address is this machine (loopback),
// otherwise it cannot be reached. The card presented is the test card ...1111 (VISA).
// Amounts as the callers use them: PaymentModel.Amount in dollars, TipAmt and every amount the
// terminal reports in cents ("1250" = 12.50, PaxHelper.commaAmount turns them back).
// The terminal approves a SALE above 0; RETURN, VOID and ADJUST need OrigRefNum of a sale it took
// (VOID and ADJUST only while its batch is open, a RETURN up to the sale's amount); anything else
// is declined. CloseBatch reports the open batch (count and amount taken) and starts a new one.
// GetTerminalMID answers "1-<its merchant id>", "0-" when it cannot be reached.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Payment.Models;

namespace Payment.Models
{
    public class TerminalConfigModel
    {
        public string Ip, Port, CommunicationType, TimeOut, Manufacturer;
        public sbyte? PinpadSignature, PinpadTipAdjustment;
    }

    public class PaymentModel
    {
        public TerminalConfigModel config;
        public string ECRRefNum, TransType, EdcType, Amount, TipAmt, OrigRefNum, ExtData, SigSavePath;
    }

    public class PaymentResponseData
    {
        public string AuthCode, RefNum, BogusAccountNum, CardType, ApprovedAmount, RequestedAmount, ExtData, SigFileName, ExtraBalance, RemainingBalance;
    }

    public class PaymentResponseModel
    {
        public uint OrderId, OperatorId, PaymentId;
        public int StationId, TerminalId;
        public short PaymentMethod;
        public decimal Tips, Total;
        public string Notes, ResponseCode, ResponseMessage;
        public object ResponseModel;
        public PaymentResponseData ResponseData;
    }

    public class BatchResponseModel
    {
        public string ResponseCode, ResponseMessage, TotalAmount;
        public uint BatchId, TerminalId;
        public int TotalCount;
    }
}

namespace Payment.Enum.Pax
{
    public static class PaxEnums
    {
        public enum EdcType { ALL, CREDIT, DEBIT, EBT, EBT_CASH, EBT_FOOD, EBT_FOODSTAMP, QuickChip }
        public enum TransType { SALE, RETURN, VOID, ADJUST }
    }
}

namespace Payment.Common.Pax
{
    public static class PaxHelper
    {
        public static decimal commaAmount(string cents)
        {
            return string.IsNullOrEmpty(cents) ? 0 : decimal.Parse(cents) / 100;
        }

        public static string findXMl(string tag, string xml)
        {
            return Regex.Match(xml ?? "", "<" + tag + ">(.*?)</" + tag + ">").Groups[1].Value;
        }
    }

    // the same as an extension ("1250".commaAmount()); `using static PaxHelper` calls the plain one
    public static class PaxExtensions
    {
        public static decimal commaAmount(this string cents) => PaxHelper.commaAmount(cents);
    }
}

namespace Payment
{
    public class TerminalPayment
    {
        private readonly PaymentModel request;
        private readonly string manufacturer, model;

        public TerminalPayment(PaymentModel request, string manufacturer, string model)
        {
            this.request = request;
            this.manufacturer = manufacturer;
            this.model = model;
        }

        public dynamic getTerminal(string kind)
        {
            return manufacturer == "PAX" && (kind == "payment" || kind == "batch") ? new PaxTerminal(request, model) : null;
        }
    }

    public class PaxTerminal
    {
        private class Sale { public string RefNum, Trans; public long Amount, Tip; public bool Voided, Settled; }
        // what each terminal (ip:port) has taken, kept while this process runs
        private static readonly Dictionary<string, List<Sale>> taken = new Dictionary<string, List<Sale>>();
        private static int lastRef;
        public const string MerchantId = "880000000001";
        private readonly PaymentModel request;
        private readonly string model;

        public PaxTerminal(PaymentModel request, string model)
        {
            this.request = request;
            this.model = model;
        }

        private bool Reachable => request.config.Ip == "localhost" || IPAddress.TryParse(request.config.Ip, out IPAddress ip) && IPAddress.IsLoopback(ip);

        private List<Sale> Taken()
        {
            string key = request.config.Ip + ":" + request.config.Port;
            if (!taken.ContainsKey(key)) taken[key] = new List<Sale>();
            return taken[key];
        }

        public object GetTerminalInfo()
        {
            return new { ResponseCode = Reachable ? "1" : "0", Manufacturer = "PAX", Model = model, request.config.Ip, request.config.Port };
        }

        public string GetTerminalMID()
        {
            return Reachable ? "1-" + MerchantId : "0-";
        }

        public PaymentResponseModel MakePayment()
        {
            var response = new PaymentResponseModel { ResponseCode = "0", ResponseMessage = "CONNECT ERROR" };
            if (!Reachable) return response;
            lock (taken)
            {
                var list = Taken();
                long amount = string.IsNullOrEmpty(request.Amount) ? -1 : (long)(decimal.Parse(request.Amount) * 100);
                long tip = string.IsNullOrEmpty(request.TipAmt) ? 0 : (long)decimal.Parse(request.TipAmt);
                Sale orig = list.Find(s => s.Trans == "SALE" && s.RefNum == request.OrigRefNum && !s.Voided);
                Sale done = null;
                switch (request.TransType)
                {
                    case "SALE":
                        if (amount > 0) done = new Sale { Trans = "SALE", Amount = amount, Tip = tip };
                        break;
                    case "RETURN":
                        if (amount < 0 && orig != null) amount = orig.Amount + orig.Tip;
                        if (orig != null && amount > 0 && amount <= orig.Amount + orig.Tip) done = new Sale { Trans = "RETURN", Amount = -amount };
                        break;
                    case "VOID":
                        if (orig != null && !orig.Settled) { orig.Voided = true; done = orig; }
                        break;
                    case "ADJUST":
                        if (orig != null && !orig.Settled && amount >= 0) { orig.Tip = amount; done = orig; }
                        break;
                }
                response.ResponseMessage = "DECLINE";
                if (done == null) return response;
                if (done.RefNum == null)
                {
                    done.RefNum = (++lastRef).ToString();
                    list.Add(done);
                }
                string total = (System.Math.Abs(done.Amount) + done.Tip).ToString();
                response.ResponseCode = "1";
                response.ResponseMessage = "APPROVED";
                response.ResponseData = new PaymentResponseData
                {
                    AuthCode = (100000 + int.Parse(done.RefNum)).ToString(), RefNum = done.RefNum, BogusAccountNum = "1111", CardType = "VISA",
                    ApprovedAmount = total, RequestedAmount = total, ExtData = done.Tip > 0 ? "<TipAmount>" + done.Tip + "</TipAmount>" : ""
                };
                return response;
            }
        }

        public BatchResponseModel CloseBatch()
        {
            var response = new BatchResponseModel { ResponseCode = "0", ResponseMessage = "CONNECT ERROR" };
            if (!Reachable) return response;
            lock (taken)
            {
                var open = Taken().Where(s => !s.Settled).ToList();
                open.ForEach(s => s.Settled = true);
                open.RemoveAll(s => s.Voided);
                response.TotalCount = open.Count;
                response.TotalAmount = open.Sum(s => s.Amount + s.Tip).ToString();
                response.ResponseCode = "1";
                response.ResponseMessage = "OK";
                return response;
            }
        }
    }
}
