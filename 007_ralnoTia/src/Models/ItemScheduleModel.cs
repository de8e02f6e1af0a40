namespace ralnoTia.Models
{
    /// <summary>
    /// The scheduled time for one item of one order, given in seconds.
    /// </summary>
    public class ItemScheduleModel
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public int OrderID { get; set; }
        /// <summary>
        /// 菜品ID
        /// </summary>
        public int ItemID { get; set; }
        /// <summary>
        /// 排菜时间（秒）
        /// </summary>
        public int ScheduledTime { get; set; }
    }
}
