using System.Collections.Generic;

namespace CyvaLix.DataObjects
{
    /// <summary>
    /// An app shown inside the shell: its homepage item, its side-bar items and its main colour.
    /// </summary>
    public class M1App : Item
    {
        public Item HomepageItem { get; set; }

        public List<Item> SideBarItems { get; set; }

        /// <summary>
        /// Hex colour.
        /// </summary>
        public string MainColor { get; set; }
    }
}
