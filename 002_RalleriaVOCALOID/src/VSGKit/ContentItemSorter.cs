using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// A column of the contents window, named after its header element.
    /// </summary>
    public readonly struct CellColumn : IEquatable<CellColumn>
    {
        public enum EnumCellColumn
        {
            Date,
            Name,
            Kind,
            Size,
            Status
        }

        public EnumCellColumn Value { get; }

        public CellColumn(EnumCellColumn value)
        {
            Value = value;
        }

        /// <summary>
        /// Maps the x:Name of a column header to its column; an unknown name gives the date
        /// column.
        /// </summary>
        public static CellColumn headerNameToCellColumn(string headerName)
        {
            // Any header name not listed here, including a null one, sorts by date, which is also
            // the starting primary column.
            return headerName switch
            {
                "NameDescription" => new CellColumn(EnumCellColumn.Name),
                "KindDescription" => new CellColumn(EnumCellColumn.Kind),
                "SizeDescription" => new CellColumn(EnumCellColumn.Size),
                "StatusDescription" => new CellColumn(EnumCellColumn.Status),
                _ => new CellColumn(EnumCellColumn.Date),
            };
        }

        public bool Equals(CellColumn other) => Value == other.Value;
        public override bool Equals(object obj) => obj is CellColumn other && Equals(other);
        /// <summary>
        /// The hash is the enum value, so it agrees with Equals, which compares only Value.
        /// </summary>
        public override int GetHashCode() => (int)Value;
    }

    /// <summary>
    /// Orders the contents by the primary column, each column keeping its own direction (newest
    /// date first, the others ascending until flipped); ties fall back to the name, then the id.
    /// </summary>
    public class ContentItemSorter : IComparer<VSGContentItem>
    {
        /// <summary>
        /// Every column needs an entry here, because Flip and Compare index this dictionary
        /// directly and would throw for a missing column. Date starts descending so that the newest
        /// content comes first.
        /// </summary>
        private readonly Dictionary<CellColumn.EnumCellColumn, bool> ascending = new Dictionary<CellColumn.EnumCellColumn, bool>()
        {
            { CellColumn.EnumCellColumn.Date, false },
            { CellColumn.EnumCellColumn.Name, true },
            { CellColumn.EnumCellColumn.Kind, true },
            { CellColumn.EnumCellColumn.Size, true },
            { CellColumn.EnumCellColumn.Status, true },
        };

        public CellColumn Primary { get; set; } = new CellColumn(CellColumn.EnumCellColumn.Date);

        public void Flip(CellColumn column)
        {
            ascending[column.Value] = !ascending[column.Value];
        }

        public int Compare(VSGContentItem x, VSGContentItem y)
        {
            // A null item sorts before every item, and two nulls compare as equal.
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int result = CompareBy(Primary.Value, x, y);
            // The direction applies only to the primary column. The name and id tie-breaks below
            // always run ascending, which keeps the order stable when the primary column is
            // flipped.
            if (!ascending[Primary.Value])
            {
                result = -result;
            }
            if (result == 0)
            {
                result = string.Compare(x.Detail.Name, y.Detail.Name, StringComparison.CurrentCulture);
            }
            if (result == 0)
            {
                result = x.Detail.Id.CompareTo(y.Detail.Id);
            }
            return result;
        }

        private static int CompareBy(CellColumn.EnumCellColumn column, VSGContentItem x, VSGContentItem y)
        {
            switch (column)
            {
                case CellColumn.EnumCellColumn.Date:
                    // Nullable.Compare puts a missing date or size before any value. Undated
                    // contents therefore come last under the default descending date order.
                    return Nullable.Compare(x.Detail.Date, y.Detail.Date);
                case CellColumn.EnumCellColumn.Name:
                    return string.Compare(x.Detail.Name, y.Detail.Name, StringComparison.CurrentCulture);
                case CellColumn.EnumCellColumn.Kind:
                    return string.Compare(x.Detail.Kind, y.Detail.Kind, StringComparison.CurrentCulture);
                case CellColumn.EnumCellColumn.Size:
                    return Nullable.Compare(x.Detail.FileSize, y.Detail.FileSize);
                case CellColumn.EnumCellColumn.Status:
                    // Status sorts by its integer value, not by its display text.
                    return x.Status.Intval.CompareTo(y.Status.Intval);
                default:
                    return 0;
            }
        }
    }
}
