using System.Collections.Generic;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    /// <summary>
    /// One page of menu items with the total item count.
    /// </summary>
    public class ItemPaginationModel
    {
        public long PageTotal { get; set; }
        public List<MenuItems> MenuItems { get; set; }
    }
}
