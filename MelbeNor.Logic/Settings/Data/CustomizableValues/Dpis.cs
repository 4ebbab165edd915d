/*
 * Keeps built-in DPI choices from each subclass plus values the user adds. GetAllItems merges them
 * into a fresh list on every call, with defaults first and custom values last, marked as custom.
 */
using System.Collections.Generic;

namespace MelbeNor.Logic.Settings.Data.CustomizableValues
{
    public abstract class Dpis
    {
        public List<int> customDpis = new List<int>();

        protected abstract List<Item> GetDefaultItems();

        public virtual List<Item> GetAllItems()
        {
            List<Item> all = GetDefaultItems();
            // Custom values are appended without a duplicate check, so a custom 300 appears next
            // to the default 300.
            foreach (int dpi in customDpis)
            {
                all.Add(new Item(true, dpi));
            }
            return all;
        }

        public class Item
        {
            private bool _custom;
            public virtual bool custom
            {
                get
                {
                    return _custom;
                }
                set
                {
                    _custom = value;
                }
            }
            private int? _dpi;
            /// <summary>
            /// Nullable, so an item can carry no DPI value at all.
            /// </summary>
            public virtual int? dpi
            {
                get
                {
                    return _dpi;
                }
                set
                {
                    _dpi = value;
                }
            }

            public Item()
            {

            }

            public Item(bool custom, int? dpi)
            {
                this.custom = custom;
                this.dpi = dpi;
            }
        }
    }
}
