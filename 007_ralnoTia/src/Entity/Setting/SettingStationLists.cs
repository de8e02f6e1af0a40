/*
 * Maps one row of the setting_station_lists table through FreeSql and serializes it with
 * Newtonsoft.Json under opt-in rules, where each property, including the two lists, carries
 * JsonProperty. OptionList and StationListsToMenuCategory are not columns. Their
 * Navigate("StationId") attribute tells FreeSql to fill them with the child rows whose StationId
 * equals this Id. Initializers set defaults only for objects created in code: ModifyListCol,
 * ModifyCol, ModifyRow and ItemCol start at 5, IsMaster at 0, and DayStart and DayEnd at a full
 * day. Loaded rows carry their stored values instead. The printer, terminal and template columns
 * are nullable uints, while CashDrawer is a required uint. CreatedAt is kept out of updates by
 * CanUpdate = false, and both timestamps are ServerTime-marked.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 站点列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "setting_station_lists")]
    public class SettingStationLists
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 呼叫器
        /// </summary>
        [JsonProperty, Column(Name = "caller_id", DbType = "tinyint")]
        public sbyte? CallerId { get; set; }

        /// <summary>
        /// 菜单分页
        /// </summary>
        [JsonProperty, Column(Name = "is_menu_pagination", DbType = "tinyint")]
        public sbyte? IsMenuPagination { get; set; }

        /// <summary>
        /// 现金抽屉
        /// </summary>           
        [JsonProperty, Column(Name = "cash_drawer", DbType = "int unsigned")]
        public uint CashDrawer { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 票据打印机
        /// </summary>
        [JsonProperty, Column(Name = "receipt_printer", DbType = "int unsigned")]
        public uint? ReceiptPrinter { get; set; }

        /// <summary>
        /// 表单打印机
        /// </summary>
        [JsonProperty, Column(Name = "checklist_printer", DbType = "int unsigned")]
        public uint? ChecklistPrinter { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        [JsonProperty, Column(Name = "serial_number", DbType = "varchar(145)")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        [JsonProperty, Column(Name = "payment_method", DbType = "varchar(245)")]
        public string PaymentMethod { get; set; }

        /// <summary>
        /// 显示版布局
        /// </summary>
        [JsonProperty, Column(Name = "dashboard", DbType = "varchar(245)")]
        public string Dashboard { get; set; }

        /// <summary>
        /// 餐厅布局
        /// </summary>
        [JsonProperty, Column(Name = "takeorder", DbType = "varchar(245)")]
        public string TakeOrder { get; set; }

        /// <summary>
        /// 订单显示器布局
        /// </summary>
        [JsonProperty, Column(Name = "order_displayer", DbType = "varchar(245)")]
        public string OrderDisplayer { get; set; }

        /// <summary>
        /// 终端机
        /// </summary>
        [JsonProperty, Column(Name = "terminal", DbType = "int unsigned")]
        public uint? Terminal { get; set; }

        /// <summary>
        /// 付款单模板
        /// </summary>
        [JsonProperty, Column(Name = "payment_template")]
        public uint? PaymentTemplate { get; set; }

        /// <summary>
        /// 结账单模板
        /// </summary>
        [JsonProperty, Column(Name = "checklist_template")]
        public uint? ChecklistTemplate { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty, Column(Name = "sort")]
        public uint? Sort { get; set; }

        /// <summary>
        /// Business day start and end as "HH:mm:ss" (TimeSpan.Parse), used by the driver report
        /// </summary>
        [JsonProperty, Column(Name = "day_start", DbType = "varchar(20)")]
        public string DayStart { get; set; } = "00:00:00";

        /// <summary>
        /// DayEnd is stored as varchar(20) text, so neither the database nor this class checks that
        /// it holds a valid time. A value that TimeSpan.Parse cannot read would only surface when
        /// it is parsed. With the defaults, the span from DayStart's 00:00:00 to 23:59:59 is 86,399
        /// seconds, one second short of 24 hours, so a second-resolution window bounded by both
        /// values covers an entire calendar day. A new station built in code keeps that full-day
        /// window until both strings are assigned.
        /// </summary>
        [JsonProperty, Column(Name = "day_end", DbType = "varchar(20)")]
        public string DayEnd { get; set; } = "23:59:59";

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 站点选项
        /// </summary>
        [JsonProperty, Navigate("StationId")]
        public List<SettingStationOptions> OptionList { get; set; }

        /// <summary>
        /// 站点菜单分类
        /// </summary>
        [JsonProperty, Navigate("StationId")]
        public List<SettingStationListsToMenuCategory> StationListsToMenuCategory { get; set; }

        /// <summary>
        /// 修饰器列
        /// </summary>
        [JsonProperty, Column(Name = "modify_list_col", DbType = "smallint")]
        public short ModifyListCol { get; set; } = 5;
        /// <summary>
        /// 修饰器列（旧）
        /// </summary>
        [JsonProperty, Column(Name = "modify_col", DbType = "smallint")]
        public short ModifyCol { get; set; } = 5;
        /// <summary>
        /// 修饰器行（旧）
        /// </summary>
        [JsonProperty, Column(Name = "modify_row", DbType = "smallint")]
        public short ModifyRow { get; set; } = 5;
        /// <summary>
        /// 商品列
        /// </summary>
        [JsonProperty, Column(Name = "item_col", DbType = "smallint")]
        public short ItemCol { get; set; } = 5;

        /// <summary>
        /// 是不是主站台
        /// </summary>
        [JsonProperty, Column(Name = "is_master", DbType = "tinyint")]
        public sbyte? IsMaster { get; set; } = 0;
    }

}
