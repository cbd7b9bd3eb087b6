using System.Collections.Generic;

namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A search category with its subcategories.
    /// </summary>
    public class Category
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<Category> Subcategories { get; set; }
    }
}
