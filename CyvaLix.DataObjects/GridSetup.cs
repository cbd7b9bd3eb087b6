namespace CyvaLix.DataObjects
{
    /// <summary>
    /// Columns and rows a grid menu shows per screen, in each orientation; null leaves the app's
    /// default.
    /// </summary>
    public class GridSetup
    {
        public int? ColumnsInPortrait { get; set; }

        public int? RowsInPortrait { get; set; }

        public int? ColumnsInLandscape { get; set; }

        public int? RowsInLandscape { get; set; }
    }
}
