/*
 * Gathers a menu item with its category, printer, modifier and section link lists. Variants is
 * typed as object, so any shape can be stored there and readers have to cast it themselves.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    public class ItemModel
    {
        public MenuItems Item
        {
            get; set;
        }

        public List<MenuCategoriesToItems> Category
        {
            get; set;
        }

        public List<MenuItemToPrinters> Printers
        {
            get; set;
        }

        public List<MenuItemToModifies> ModifyItems
        {
            get; set;
        }
        public List<MenuItemToSections> Sections
        {
            get; set;
        }
        public object Variants
        {
            get; set;
        }
    }
}
