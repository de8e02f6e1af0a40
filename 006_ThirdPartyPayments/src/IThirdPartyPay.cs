/*
 * Contract for a third-party payment provider: create a QR-code sale, read back its URL,
 * reference, tips and amount, and query or void transactions.
 */
namespace ThirdPartyPayments
{
    public interface IThirdPartyPay
    {
        string GetResult(uint orderNo);
        string GetTips();
        string GetSaleAmount();
        bool TransactionQuery(string _reference);
        void GetQRCode(uint orderNo, uint paymentId, decimal amount);
        bool TransactionVoid(string _reference);
        string GetQRCodeURL();
        string GetReferenceId();
        string Response();
    }
}
