namespace ralnoTia.Models.Report
{
    /// <summary>
    /// A cash in/out or safe drop print request: the SettingCashHistory id and the operator id.
    /// </summary>
    public class CashPayoutModel
    {
        public uint Id { get; set; }
        public string OperatorId { get; set; }
    }
}
