/*
 * Keeps process-wide, in-memory copies of the setting tables as static lists, and Rest reads each
 * one from the database through MySqlORM.DB. Every list has a public field and a property whose
 * setter swaps the whole list reference under one shared lock, while getters read the field
 * without locking. Until Rest runs, every list is the empty list it starts with. Rest must be
 * called again whenever database changes should become visible here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;

namespace ralnoTia.GlobalCache
{
    /// <summary>
    /// Static class, so there is exactly one copy of every list per process and no instance to
    /// create.
    /// </summary>
    public static class SettingListCache
    {
        /// <summary>
        /// One lock object shared by every setter, so only one list reference is swapped at a time.
        /// It guards neither reads nor changes made to the contents of a list.
        /// </summary>
        private static object lockme = new object();

        /// <summary>
        /// Starts as an empty list so readers see no rows rather than null before Rest runs. Being
        /// a public field, it can also be assigned directly without taking the lock.
        /// </summary>
        public static List<SettingCashDrawerLists> _SettingCashDrawerLists = new List<SettingCashDrawerLists>();
        public static List<SettingCashDrawerLists> SettingCashDrawerLists
        {
            get
            {
                // Returns the cached list object itself, so a caller that is enumerating it keeps
                // the old list even after Rest swaps in a new one.
                return _SettingCashDrawerLists;
            }
            set
            {
                // Only the reference assignment is locked, and the same pattern repeats for every
                // list property below.
                lock (lockme)
                {
                    _SettingCashDrawerLists = value;
                }
            }
        }
        public static List<SettingConfigLists> _SettingConfigLists = new List<SettingConfigLists>();
        public static List<SettingConfigLists> SettingConfigLists
        {
            get
            {
                // The returned list is the live cached one, so adding or removing items through it
                // changes what every other reader sees, and no lock is taken for that.
                return _SettingConfigLists;
            }
            set
            {
                lock (lockme)
                {
                    _SettingConfigLists = value;
                }
            }
        }
        public static List<SettingConfigOptions> _SettingConfigOptions = new List<SettingConfigOptions>();
        public static List<SettingConfigOptions> SettingConfigOptions
        {
            get
            {
                return _SettingConfigOptions;
            }
            set
            {
                lock (lockme)
                {
                    _SettingConfigOptions = value;
                }
            }
        }
        public static List<SettingDiscountLists> _SettingDiscountLists = new List<SettingDiscountLists>();
        public static List<SettingDiscountLists> SettingDiscountLists
        {
            get
            {
                return _SettingDiscountLists;
            }
            set
            {
                lock (lockme)
                {
                    _SettingDiscountLists = value;
                }
            }
        }
        public static List<SettingPrinterFormats> _SettingPrinterFormats = new List<SettingPrinterFormats>();
        public static List<SettingPrinterFormats> SettingPrinterFormats
        {
            get
            {
                return _SettingPrinterFormats;
            }
            set
            {
                lock (lockme)
                {
                    _SettingPrinterFormats = value;
                }
            }
        }
        public static List<SettingPrinterLists> _SettingPrinterLists = new List<SettingPrinterLists>();
        public static List<SettingPrinterLists> SettingPrinterLists
        {
            get
            {
                return _SettingPrinterLists;
            }
            set
            {
                lock (lockme)
                {
                    _SettingPrinterLists = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other lists, Rest fills each template in this one with its Formats collection
        /// as well.
        /// </summary>
        public static List<SettingPrinterTemplates> _SettingPrinterTemplates = new List<SettingPrinterTemplates>();
        public static List<SettingPrinterTemplates> SettingPrinterTemplates
        {
            get
            {
                return _SettingPrinterTemplates;
            }
            set
            {
                lock (lockme)
                {
                    _SettingPrinterTemplates = value;
                }
            }
        }

        public static List<SettingStationLists> _SettingStationLists = new List<SettingStationLists>();
        public static List<SettingStationLists> SettingStationLists
        {
            get
            {
                return _SettingStationLists;
            }
            set
            {
                lock (lockme)
                {
                    _SettingStationLists = value;
                }
            }
        }
        public static List<SettingStationOptions> _SettingStationOptions = new List<SettingStationOptions>();
        public static List<SettingStationOptions> SettingStationOptions
        {
            get
            {
                return _SettingStationOptions;
            }
            set
            {
                lock (lockme)
                {
                    _SettingStationOptions = value;
                }
            }
        }
        public static List<SettingTaxLists> _SettingTaxLists = new List<SettingTaxLists>();
        public static List<SettingTaxLists> SettingTaxLists
        {
            get
            {
                return _SettingTaxLists;
            }
            set
            {
                lock (lockme)
                {
                    _SettingTaxLists = value;
                }
            }
        }
        public static List<SettingTerminalLists> _SettingTerminalLists = new List<SettingTerminalLists>();
        public static List<SettingTerminalLists> SettingTerminalLists
        {
            get
            {
                return _SettingTerminalLists;
            }
            set
            {
                lock (lockme)
                {
                    _SettingTerminalLists = value;
                }
            }
        } 
        public static List<SettingTickets> _SettingTickets = new List<SettingTickets>();
        public static List<SettingTickets> SettingTickets
        {
            get
            {
                return _SettingTickets;
            }
            set
            {
                lock (lockme)
                {
                    _SettingTickets = value;
                }
            }
        }
        public static List<SettingTipsLists> _SettingTipsLists = new List<SettingTipsLists>();
        public static List<SettingTipsLists> SettingTipsLists
        {
            get
            {
                return _SettingTipsLists;
            }
            set
            {
                lock (lockme)
                {
                    _SettingTipsLists = value;
                }
            }
        }
        public static List<SettingDistanceFee> _SettingDistanceFee = new List<SettingDistanceFee>();
        public static List<SettingDistanceFee> SettingDistanceFee
        {
            get
            {
                return _SettingDistanceFee;
            }
            set
            {
                lock (lockme)
                {
                    _SettingDistanceFee = value;
                }
            }
        }
        public static List<SettingGratuityFee> _SettingGratuityFee = new List<SettingGratuityFee>();
        public static List<SettingGratuityFee> SettingGratuityFee
        {
            get
            {
                return _SettingGratuityFee;
            }
            set
            {
                lock (lockme)
                {
                    _SettingGratuityFee = value;
                }
            }
        }
        public static List<SettingServiceFee> _SettingServiceFee = new List<SettingServiceFee>();
        public static List<SettingServiceFee> SettingServiceFee
        {
            get
            {
                return _SettingServiceFee;
            }
            set
            {
                lock (lockme)
                {
                    _SettingServiceFee = value;
                }
            }
        }
        public static List<SettingMenuType> _SettingMenuType = new List<SettingMenuType>();
        public static List<SettingMenuType> SettingMenuType
        {
            get
            {
                return _SettingMenuType;
            }
            set
            {
                lock (lockme)
                {
                    _SettingMenuType = value;
                }
            }
        }
        public static List<SettingVirtualCredit> _SettingVirtualCredit = new List<SettingVirtualCredit>();
        public static List<SettingVirtualCredit> SettingVirtualCredit
        {
            get
            {
                return _SettingVirtualCredit;
            }
            set
            {
                lock (lockme)
                {
                    _SettingVirtualCredit = value;
                }
            }
        }
        /// <summary>
        /// 重置
        /// </summary>
        public static void Rest()
        {
            // Reloads every list from the database, eighteen queries run synchronously by ToList
            // plus whatever IncludeMany needs for the template formats. Each result goes through
            // its locking setter. The lists are swapped one at a time, so a reader can briefly see
            // new lists next to old ones. If any query throws, the lists already assigned keep
            // their new rows and the rest keep their old ones.
            SettingCashDrawerLists = MySqlORM.DB.Select<SettingCashDrawerLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            // FreeSql appends each OrderBy to the ORDER BY clause, so rows here and in the similar
            // queries come back sorted by Sort with Id breaking ties. For example, rows with
            // (Sort, Id) of (2,5), (1,9) and (1,3) come back as Id 3, Id 9, Id 5.
            SettingConfigLists = MySqlORM.DB.Select<SettingConfigLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingConfigOptions = MySqlORM.DB.Select<SettingConfigOptions>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingDiscountLists = MySqlORM.DB.Select<SettingDiscountLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy( s => s.Id)
                                    .ToList();
            // This flat list of printer formats is loaded on its own and keeps every status. It is
            // separate from the Formats collections filled into each template at the next step.
            SettingPrinterFormats = MySqlORM.DB.Select<SettingPrinterFormats>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingPrinterLists = MySqlORM.DB.Select<SettingPrinterLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            // Fills each template's Formats with only the formats whose Status is 1, sorted by
            // Sort. The templates themselves get no ORDER BY, so their order is whatever the
            // database returns.
            SettingPrinterTemplates = MySqlORM.DB.Select<SettingPrinterTemplates>()
                                    .IncludeMany(t => t.Formats, then => then.Where(s => s.Status == 1).OrderBy(s => s.Sort))
                                    .ToList();
            // The station, station option, tax, terminal and tips lists use the same Sort-then-Id
            // order as the lists above.
            SettingStationLists = MySqlORM.DB.Select<SettingStationLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingStationOptions = MySqlORM.DB.Select<SettingStationOptions>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingTaxLists = MySqlORM.DB.Select<SettingTaxLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy( s => s.Id ) 
                                    .ToList();
            SettingTerminalLists = MySqlORM.DB.Select<SettingTerminalLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            // Ordered by Id alone, as are the distance, gratuity, service fee, menu type and
            // virtual credit lists that follow.
            SettingTickets = MySqlORM.DB.Select<SettingTickets>()
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingTipsLists = MySqlORM.DB.Select<SettingTipsLists>()
                                    .OrderBy(s => s.Sort)
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingDistanceFee = MySqlORM.DB.Select<SettingDistanceFee>()
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingGratuityFee = MySqlORM.DB.Select<SettingGratuityFee>()
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingServiceFee = MySqlORM.DB.Select<SettingServiceFee>()
                                    .OrderBy(s => s.Id)
                                    .ToList();
            SettingMenuType = MySqlORM.DB.Select<SettingMenuType>()
                                    .OrderBy(s => s.Id)
                                    .ToList();
            // Last assignment: once Rest returns, each list reflects the database as of its own
            // query, not one shared snapshot.
            SettingVirtualCredit = MySqlORM.DB.Select<SettingVirtualCredit>()
                                    .OrderBy(s => s.Id)
                                    .ToList();
        }
    }
}
