/*
 * Keeps a built-in list of sizes supplied by each subclass, plus sizes the user adds, and offers
 * both as one list and through lookups by name. Sizes are whole numbers in tenths of a centimetre,
 * so 150 by 100 means 15 by 10 cm. Custom sizes store only numbers, and their names are generated
 * from them.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelbeNor.Logic.Settings.Data.CustomizableValues
{
    public abstract class Dimensions
    {
        public List<CustomItem> customItems = new List<CustomItem>();

        protected abstract List<Item> GetDefaultItems();

        /// <summary>
        /// Builds a fresh list on each call, defaults first and then customs in the order they were
        /// added, so changing the returned list changes no stored data.
        /// </summary>
        public virtual List<Item> GetAllItems()
        {
            List<Item> all = GetDefaultItems();
            foreach(CustomItem customItem in customItems)
            {
                all.Add(new Item(true, customItem.GetName(), customItem.width, customItem.height));
            }
            return all;
        }

        public virtual Item GetItemByName(string name)
        {
            // Names aren't checked for uniqueness; the first match wins, so a default size shadows
            // a custom one with the same name.
            return GetAllItems().Where(i => i.name == name).FirstOrDefault();
        }

        public virtual CustomItem GetCustomItemByName(string name)
        {
            return customItems.Where(i => i.GetName() == name).FirstOrDefault();
        }
        

        public class Item
        {
            public bool custom;
            private string _name;
            public virtual string name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }
            public int width;
            public int height;

            public Item()
            {

            }

            public Item(bool custom, string name, int width, int height)
            {
                this.custom = custom;
                this.name = name;
                this.width = width;
                this.height = height;
            }

            public virtual string GetName()
            {
                if (this.name != null)
                {
                    return name;
                }
                else
                {
                    // Fallback when no name is set: width 125 and height 90 give 12.5x9cm, with
                    // the decimal separator following the current culture.
                    return ((width / 10.0).ToString() + "x" + (height / 10.0).ToString()) + "cm";
                }
            }
        }

        public class CustomItem
        {
            public int width;
            public int height;

            public virtual string GetName()
            {
                return ((width / 10.0).ToString() + "x" + (height / 10.0).ToString()) + "cm";
            }
        }
    }
}
