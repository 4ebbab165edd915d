/*
 * Built-in photo sizes in tenths of a centimetre, with the longer side stored as width, so 10x15cm
 * is 150 by 100 and square sizes have equal sides. These names put the shorter side first, while
 * names generated for custom sizes read width then height.
 */
using System.Collections.Generic;

namespace MelbeNor.Logic.Settings.Data.CustomizableValues
{
    public class PhotoDimensions : Dimensions
    {
        protected override List<Item> GetDefaultItems()
        {
            List<Item> items = new List<Item>();
            items.Add(new Item(false, "9x13cm", 130, 90));
            items.Add(new Item(false, "9x16cm", 160, 90));
            items.Add(new Item(false, "10x15cm", 150, 100));
            items.Add(new Item(false, "10x10cm", 100, 100));
            items.Add(new Item(false, "13x18cm", 180, 130));
            items.Add(new Item(false, "13x19cm", 190, 130));
            items.Add(new Item(false, "15x21cm", 210, 150));
            items.Add(new Item(false, "15x23cm", 230, 150));
            items.Add(new Item(false, "18x24cm", 240, 180));
            items.Add(new Item(false, "18x27cm", 270, 180));
            items.Add(new Item(false, "20x30cm", 300, 200));
            items.Add(new Item(false, "20x20cm", 200, 200));
            items.Add(new Item(false, "21x30cm", 300, 210));
            items.Add(new Item(false, "24x30cm", 300, 240));
            items.Add(new Item(false, "30x40cm", 400, 300));
            items.Add(new Item(false, "30x30cm", 300, 300));
            items.Add(new Item(false, "30x45cm", 450, 300));
            return items;
        }
    }
}
