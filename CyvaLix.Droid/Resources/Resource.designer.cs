// The resource ids an Android build generates from Resources/ (layout/Tabbar.xml,
// layout/Toolbar.xml, drawable/icon.png).
namespace CyvaLix.Droid
{
    /// <summary>Ids of the app's Android resources.</summary>
    public partial class Resource
    {
        /// <summary>Ids of Resources/drawable.</summary>
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
        }

        /// <summary>Ids of Resources/layout.</summary>
        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }
    }
}
