/*
 * Built-in choices for the minimum photo DPI: 150, 200, 250, 300 and 600; user values are appended
 * after them by the base class.
 */
using System.Collections.Generic;

namespace MelbeNor.Logic.Settings.Data.CustomizableValues
{
    public class MinPhotoDpis : Dpis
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
