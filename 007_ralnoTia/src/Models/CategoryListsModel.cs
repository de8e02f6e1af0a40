/*
 * Wraps a list of menu category rows in one object under the property lists.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Models
{
    public class CategoryListsModel
    {
        public List<MenuCategories> lists { get; set; }
    }
}
