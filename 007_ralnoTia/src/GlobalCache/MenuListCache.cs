/*
 * Keeps an in-memory copy of every menu-related table as static lists, so other code can read them
 * without querying the database. Each list lives in a private field and is exposed through a
 * property. The setter swaps the whole reference under one shared lock, while the getter reads it
 * without locking. Rest reloads the tables one after another from MySqlORM.DB and assigns each
 * result through those setters, so until Rest is called every property returns the empty list it
 * started with. Callers share the same list instances, so a change made to a returned list is seen
 * by every other reader.
 */
using FreeSql;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;

namespace ralnoTia.GlobalCache
{
    public static class MenuListCache
    {

        /// <summary>
        /// One lock object guards all eighteen setters, so two threads assigning any of the lists,
        /// even different ones, run one after the other.
        /// </summary>
        private static object lockme = new object();

        /// <summary>
        /// Starts as an empty list rather than null, so code that reads the cache before Rest runs
        /// sees zero entries instead of a null reference; every other backing field here follows
        /// the same rule.
        /// </summary>
        private static List<MenuAddons> _MenuAddons = new List<MenuAddons>();

        public static List<MenuAddons> MenuAddons
        {
            // Returns the current list reference without taking the lock. A reader that already
            // holds it keeps the old list after a later assignment, because the setter replaces
            // the reference instead of changing the list.
            get { return _MenuAddons; }
            set
            {
                // Only the reference assignment happens inside the lock. The value is stored as
                // given, so assigning null makes later reads return null.
                lock (lockme)
                {
                    _MenuAddons = value;
                }
            }
        }

        private static List<MenuCategories> _MenuCategories = new List<MenuCategories>();

        public static List<MenuCategories> MenuCategories
        {
            get { return _MenuCategories; }
            set
            {
                lock (lockme)
                {
                    _MenuCategories = value;
                }
            }
        }

        private static List<MenuCategoriesToItems> _MenuCategoriesToItems = new List<MenuCategoriesToItems>();

        public static List<MenuCategoriesToItems> MenuCategoriesToItems
        {
            get { return _MenuCategoriesToItems; }
            set
            {
                lock (lockme)
                {
                    _MenuCategoriesToItems = value;
                }
            }
        }

        private static List<MenuCourse> _MenuCourse = new List<MenuCourse>();

        public static List<MenuCourse> MenuCourse
        {
            get { return _MenuCourse; }
            set
            {
                lock (lockme)
                {
                    _MenuCourse = value;
                }
            }
        }

        private static List<MenuGroups> _MenuGroups = new List<MenuGroups>();

        public static List<MenuGroups> MenuGroups
        {
            get { return _MenuGroups; }
            set
            {
                lock (lockme)
                {
                    _MenuGroups = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other lists, these entries come back from Rest with their HappyHour
        /// collection already filled in.
        /// </summary>
        private static List<MenuItems> _MenuItems = new List<MenuItems>();

        public static List<MenuItems> MenuItems
        {
            get { return _MenuItems; }
            set
            {
                lock (lockme)
                {
                    _MenuItems = value;
                }
            }
        }

        private static List<MenuItemToModifies> _MenuItemToModifies = new List<MenuItemToModifies>();

        public static List<MenuItemToModifies> MenuItemToModifies
        {
            get { return _MenuItemToModifies; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToModifies = value;
                }
            }
        }

        private static List<MenuItemToHappyHour> _MenuItemToHappyHour = new List<MenuItemToHappyHour>();

        /// <summary>
        /// Holds the happy-hour link rows as a standalone table, loaded separately from the
        /// HappyHour collections attached to each cached MenuItems entry.
        /// </summary>
        public static List<MenuItemToHappyHour> MenuItemToHappyHour
        {
            get { return _MenuItemToHappyHour; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToHappyHour = value;
                }
            }
        }

        private static List<MenuCategoryToModifies> _MenuCategoryToModifies = new List<MenuCategoryToModifies>();

        public static List<MenuCategoryToModifies> MenuCategoryToModifies
        {
            get { return _MenuCategoryToModifies; }
            set
            {
                lock (lockme)
                {
                    _MenuCategoryToModifies = value;
                }
            }
        }

        private static List<MenuItemToPrinters> _MenuItemToPrinters = new List<MenuItemToPrinters>();

        public static List<MenuItemToPrinters> MenuItemToPrinters
        {
            get { return _MenuItemToPrinters; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToPrinters = value;
                }
            }
        }

        private static List<MenuItemToSections> _MenuItemToSections = new List<MenuItemToSections>();

        public static List<MenuItemToSections> MenuItemToSections
        {
            get { return _MenuItemToSections; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToSections = value;
                }
            }
        }

        private static List<MenuItemVariants> _MenuItemVariants = new List<MenuItemVariants>();

        public static List<MenuItemVariants> MenuItemVariants
        {
            get { return _MenuItemVariants; }
            set
            {
                lock (lockme)
                {
                    _MenuItemVariants = value;
                }
            }
        }

        private static List<MenuSections> _MenuSections = new List<MenuSections>();

        public static List<MenuSections> MenuSections
        {
            get { return _MenuSections; }
            set
            {
                lock (lockme)
                {
                    _MenuSections = value;
                }
            }
        }

        private static List<MenuSectionItems> _MenuSectionItems = new List<MenuSectionItems>();

        public static List<MenuSectionItems> MenuSectionItems
        {
            get { return _MenuSectionItems; }
            set
            {
                lock (lockme)
                {
                    _MenuSectionItems = value;
                }
            }
        }

        private static List<MenuSectionModifies> _MenuSectionModifies = new List<MenuSectionModifies>();

        public static List<MenuSectionModifies> MenuSectionModifies
        {
            get { return _MenuSectionModifies; }
            set
            {
                lock (lockme)
                {
                    _MenuSectionModifies = value;
                }
            }
        }

        private static List<ModifyCategories> _ModifyCategories = new List<ModifyCategories>();

        public static List<ModifyCategories> ModifyCategories
        {
            get { return _ModifyCategories; }
            set
            {
                lock (lockme)
                {
                    _ModifyCategories = value;
                }
            }
        }

        private static List<ModifyItems> _ModifyItems = new List<ModifyItems>();

        public static List<ModifyItems> ModifyItems
        {
            get { return _ModifyItems; }
            set
            {
                lock (lockme)
                {
                    _ModifyItems = value;
                }
            }
        }

        private static List<ModifyItemToPrinters> _ModifyItemToPrinters = new List<ModifyItemToPrinters>();

        public static List<ModifyItemToPrinters> ModifyItemToPrinters
        {
            get { return _ModifyItemToPrinters; }
            set
            {
                lock (lockme)
                {
                    _ModifyItemToPrinters = value;
                }
            }
        }

        /// <summary>
        /// Reloads all eighteen lists from the database in a fixed order, one query at a time, with
        /// no lock held across the whole reload. A reader running meanwhile can see new data for
        /// tables already assigned and old data for the rest. If a query throws, the exception
        /// leaves Rest and every table after it keeps its previous list.
        /// </summary>
        public static void Rest()
        {
            // FreeSql appends each OrderBy to the ORDER BY clause, so rows sort by Sort and then
            // by Id. For example, rows (Sort 2, Id 1), (Sort 1, Id 3) and (Sort 1, Id 2) are
            // cached as Id 2, Id 3, Id 1.
            MenuAddons = MySqlORM.DB.Select<MenuAddons>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuCategories = MySqlORM.DB.Select<MenuCategories>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuCategoriesToItems = MySqlORM.DB.Select<MenuCategoriesToItems>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuCourse = MySqlORM.DB.Select<MenuCourse>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuGroups = MySqlORM.DB.Select<MenuGroups>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            // IncludeMany loads each item's HappyHour collection along with the items, so cached
            // MenuItems entries carry their happy-hour rows without a later query.
            MenuItems = MySqlORM.DB.Select<MenuItems>()
                .IncludeMany(m => m.HappyHour)
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id).ToList();
            MenuItemToModifies = MySqlORM.DB.Select<MenuItemToModifies>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuItemToHappyHour = MySqlORM.DB.Select<MenuItemToHappyHour>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuCategoryToModifies = MySqlORM.DB.Select<MenuCategoryToModifies>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuItemToPrinters = MySqlORM.DB.Select<MenuItemToPrinters>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuItemToSections = MySqlORM.DB.Select<MenuItemToSections>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuItemVariants = MySqlORM.DB.Select<MenuItemVariants>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuSections = MySqlORM.DB.Select<MenuSections>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuSectionItems = MySqlORM.DB.Select<MenuSectionItems>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            MenuSectionModifies = MySqlORM.DB.Select<MenuSectionModifies>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            ModifyCategories = MySqlORM.DB.Select<ModifyCategories>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            ModifyItems = MySqlORM.DB.Select<ModifyItems>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            // Last assignment; only after it returns do all eighteen lists hold data from this
            // reload.
            ModifyItemToPrinters = MySqlORM.DB.Select<ModifyItemToPrinters>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
        }
    }
}
