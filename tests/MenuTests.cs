/*
 * Exercises the menu HTTP routes end to end through the shared server fixture, then checks both
 * the JSON replies and the rows stored through MySqlORM.DB. Most tests start from Menu(), which
 * posts a uniquely named group, category, item and two modifiers, so tests sharing one database
 * only ever match their own rows. Group() re-reads the full menu list and picks out one group, so
 * nested categories, items and modifiers are checked as the list route returns them.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using Xunit;

[Collection("Server")]
public class MenuTests
{
    private readonly ServerFixture server;

    public MenuTests(ServerFixture server) { this.server = server; }

    /// <summary>
    /// Paths here carry their own "v1/" prefix and are passed to the fixture unchanged.
    /// </summary>
    Task<JToken> Call(string method, string path, object body = null) => server.Call(method, path, body);

    // A group with one category holding one item (ItemCode = name) linked to the first of two modifiers.
    private async Task<(uint g, uint c, uint i, uint m1, uint m2)> Menu()
    {
        // The name is "T" plus the first 10 hex digits of a new Guid, for example "T3f2a9c0b1d".
        // Group, category and item names and the item code all derive from it, so lookups by name
        // hit only this call's rows.
        string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
        uint g = (uint)(await Call("POST", "v1/menus/group", new { Name = name, Status = 1 }))["Id"];
        // The category route takes a "lists" array and answers with an array, so [0] is the single
        // category posted here.
        uint c = (uint)(await Call("POST", "v1/menus/category", new { lists = new[] { new { GroupId = g, Name = name + " soups", Status = 1 } } }))[0]["Id"];
        // The modifier category is posted with two items; the test treats mods[0] as "Extra" and
        // mods[1] as "No salt", the order they were sent in.
        var mods = (await Call("POST", "v1/batch/bmodify", new { Name = name, Status = 1, ModifyItemLists = new[] { new { Name = "Extra", Price = 1, Status = 1 }, new { Name = "No salt", Price = 0, Status = 1 } } }))["ModifyItemLists"];
        var item = new { Name = name + " tomato", ItemCode = name, Price = 5, Status = 1 };
        // One request creates the item together with its category link and its link to the first
        // modifier only, which leaves m2 free for the batch test.
        uint i = (uint)(await Call("POST", "v1/menus/item", new { Item = item, Category = new[] { new { CategoryId = c } }, ModifyItems = new[] { new { ModifyId = (uint)mods[0]["Id"] } } }))["Item"]["Id"];
        return (g, c, i, (uint)mods[0]["Id"], (uint)mods[1]["Id"]);
    }

    /// <summary>
    /// First throws when the group is missing from the list, which fails the test at this point.
    /// </summary>
    private async Task<JToken> Group(uint g) => (await Call("GET", "v1/menus/menulists")).First(x => (uint)x["Id"] == g);

    [Fact]
    public async Task Build_ItemWithModifierShowsUnderItsCategory()
    {
        var (g, c, i, m1, _) = await Menu();
        var items = (await Group(g))["CategoryLists"].Single(x => (uint)x["Id"] == c)["Items"];
        Assert.Equal(i, (uint)items.Single()["Id"]);
        Assert.Equal(m1, (uint)items.Single()["Modifies"].Single()["Id"]);
        // The single-category route must list the same item that the menu list shows.
        Assert.Equal(i, (uint)(await Call("GET", "v1/menus/category/" + c))["Items"].Single()["Id"]);
        uint s = (uint)(await Call("POST", "v1/menus/section", new { Name = "Sides" + g, Status = 1 }))["Id"];
        Assert.Equal(s, (uint)(await Call("PUT", "v1/menus/section/" + s, new { Name = "Extras" + g, Status = 1 }))["Id"]);
        // Both section names include g, so any row still named "Sides" + g means the PUT added a
        // section instead of renaming this one.
        Assert.False(MySqlORM.DB.Select<MenuSections>().Where(x => x.Name == "Sides" + g).Any());
    }

    [Fact]
    public async Task Sort_CategoriesComeBackInNewOrder_GroupTakesSort()
    {
        var (g, c, _, _, _) = await Menu();
        uint c2 = (uint)(await Call("POST", "v1/menus/category", new { lists = new[] { new { GroupId = g, Name = "Second", Status = 1 } } }))[0]["Id"];
        await Call("PUT", "v1/sort/scategory", new[] { new { Id = c, SortOrder = 2 }, new { Id = c2, SortOrder = 1 } });
        await Call("PUT", "v1/sort/sgroup", new[] { new { Id = g, SortOrder = 7 } });
        var group = await Group(g);
        Assert.Equal(new[] { c2, c }, group["CategoryLists"].Select(x => (uint)x["Id"]));
        Assert.Equal(7, (int)group["Sort"]);
    }

    [Fact]
    public async Task Batch_ItemToModifyReplacesTheItemsModifiers()
    {
        var (_, _, i, _, m2) = await Menu();
        // Before this call the item links only to m1; afterwards it must link to m2 alone, so the
        // batch call replaces the links rather than adding to them.
        await Call("PUT", "v1/batch/bitemtomodify", new[] { new { ItemId = i, Value = new[] { m2 } } });
        Assert.Equal(m2, (uint)(await Call("GET", "v1/menus/item/" + i))["Modifies"].Single()["Id"]);
    }

    [Fact]
    public async Task CloneCategory_CopiesItemsAndModifierLinks()
    {
        var (g, c, i, m1, _) = await Menu();
        // The variant and its translation row exist so the clone has a child row and a translation
        // keyed by that child's id to copy.
        var variant = MySqlORM.DB.GetRepository<MenuItemVariants>().Insert(new MenuItemVariants { ItemId = i, Name = "Large" });
        MySqlORM.DB.Insert(new LanguageList { RefId = variant.Id, FormSlug = 4, Language = "zh", Value = "Large" + g }).ExecuteAffrows();
        // The clone route answers with the bare number 1 here.
        Assert.Equal(1, (int)await Call("POST", "v1/menus/clone/clonecategory", new { Id = c, GroupId = g, Name = "Copy", Status = 1 }));
        var copy = (await Group(g))["CategoryLists"].Single(x => (string)x["Name"] == "Copy");
        Assert.NotEqual(c, (uint)copy["Id"]);
        Assert.NotEqual(i, (uint)copy["Items"].Single()["Id"]);
        Assert.Equal(m1, (uint)copy["Items"].Single()["Modifies"].Single()["Id"]);
        // ToOne gives null when the copied item has no variant, so a missing copy fails as a null
        // dereference on .Id.
        uint copied = MySqlORM.DB.Select<MenuItemVariants>().Where(v => v.ItemId == (uint)copy["Items"].Single()["Id"]).ToOne().Id;
        // The copied translation must point at the new variant's id while keeping the same
        // FormSlug and value.
        Assert.True(MySqlORM.DB.Select<LanguageList>().Where(l => l.RefId == copied && l.FormSlug == 4 && l.Value == "Large" + g).Any());
    }

    [Fact]
    public async Task BatchTax_NewTaxKeepsItsTranslation()
    {
        string name = "Tax" + Guid.NewGuid().ToString("N").Substring(0, 10);
        await Call("PUT", "v1/batch/btax", new[] { new { name, language = new[] { new { language = "zh", value = name } } } });
        var tax = MySqlORM.DB.Select<MenuTaxes>().Where(t => t.Name == name).ToOne();
        Assert.Equal(tax.Id, MySqlORM.DB.Select<LanguageList>().Where(l => l.Value == name).ToOne().RefId);
    }

    [Fact]
    public async Task Search_ByBarcodeAndName_FindsItemAndMissesUnknown()
    {
        var (_, _, i, _, _) = await Menu();
        // The code read back is the name from Menu(), since Menu() sets ItemCode to that name.
        string code = (string)(await Call("GET", "v1/common/searchitembyid/" + i))[0]["ItemCode"];
        Assert.Equal(i, (uint)(await Call("GET", "v1/common/barcodesearch/" + code)).Single()["Id"]);
        // The item's name is the code plus " tomato", so a name search with the code alone must
        // still find it.
        Assert.Equal(i, (uint)(await Call("GET", "v1/common/itemnamesearch/" + code)).Single()["Id"]);
        // An unknown code gives a JSON null, not an empty array.
        Assert.Equal(JTokenType.Null, (await Call("GET", "v1/common/barcodesearch/nosuch" + code)).Type);
        Assert.Equal(JTokenType.Null, (await Call("GET", "v1/common/itemnamesearch/nosuch" + code)).Type);
    }
}
