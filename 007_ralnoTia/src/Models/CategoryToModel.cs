/*
 * Pairs one order type id or one station id with the menu-category link rows that belong to it,
 * exposed as public fields.
 */
using System.Collections.Generic;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.Models
{
    public class OrderTypeToMenuCategoryModel
    {
        public uint OrderTypeId;
        public List<SystemOrderTypeToMenuCategory> Category;
    }

    public class StationToMenuCategoryModel
    {
        public uint StationId;
        public List<Entity.Setting.SettingStationListsToMenuCategory> Category;
    }
}
