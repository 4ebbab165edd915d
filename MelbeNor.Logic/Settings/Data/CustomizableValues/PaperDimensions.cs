/*
 * Supplies the built-in paper sheets, larger first, and picks two of them as licence limits: A4
 * for users without a licence and A3 as the largest sheet an office licence allows. Both limits
 * are looked up by name in a freshly built default list.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelbeNor.Logic.Settings.Data.CustomizableValues
{
    public class PaperDimensions : Dimensions
    {
        protected override List<Item> GetDefaultItems()
        {
            List<Item> items = new List<Item>();
            items.Add(new Item(false, "SRA3", 450, 320));
            items.Add(new Item(false, "SRA4", 320, 225));
            items.Add(new Item(false, "A3", 420, 297));
            items.Add(new Item(false, "A4", 297, 210));
            return items;
        }

        public virtual Item tvItem
        {
            get
            {
                return GetDefaultItems().Where(i => i.name == "A4").First();
            }
        }

        public virtual Item maxOfficeItem
        {
            get
            {
                return GetDefaultItems().Where(i => i.name == "A3").First();
            }
        }

        /// <summary>
        /// A sheet counts as too big only if it fits A3 (420 by 297) neither straight nor turned:
        /// A4 fits straight, 297 by 420 fits turned, and SRA3 at 450 by 320 fits neither.
        /// </summary>
        public virtual bool isBiggerThanMaxOffice(Item i)
        {
            bool normal = i.width <= maxOfficeItem.width && i.height <= maxOfficeItem.height;
            bool rotated = i.height <= maxOfficeItem.width && i.width <= maxOfficeItem.height;
            return !normal && !rotated;
        }
    }
}
