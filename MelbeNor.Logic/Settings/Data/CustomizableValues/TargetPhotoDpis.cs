/*
 * Built-in choices for the target photo DPI, 150 up to 600, the same set as the minimum list; user
 * values follow them.
 */
using System.Collections.Generic;

namespace MelbeNor.Logic.Settings.Data.CustomizableValues
{
    public class TargetPhotoDpis : Dpis
    {
        protected override List<Item> GetDefaultItems()
        {
            List<Item> items = new List<Item>();
            items.Add(new Item(false, 150));
            items.Add(new Item(false, 200));
            items.Add(new Item(false, 250));
            items.Add(new Item(false, 300));
            items.Add(new Item(false, 600));
            return items;
        }
    }
}
