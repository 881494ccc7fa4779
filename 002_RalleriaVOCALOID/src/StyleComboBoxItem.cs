
/*
 * An item with an Id, a display name and a dirty flag. A reserved Id marks the separator entries
 * that CreateSeparator builds, and IsSeparator tests for that Id by ordinal comparison.
 */
namespace Ralleria.VOCALOID
{
    public class StyleComboBoxItem
    {
        private const string separatorID = "Separator";

        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsDirty { get; set; }

        public bool IsSeparator
        {
            get
            {
                return string.Equals(Id, separatorID, StringComparison.Ordinal);
            }
        }

        public static StyleComboBoxItem CreateSeparator()
        {
            return new StyleComboBoxItem()
            {
                Id = separatorID,
                Name = "-----",
                IsDirty = false
            };
        }

        /// <summary>
        /// Equality uses only Id and IsDirty and ignores Name, and GetHashCode combines the same
        /// two so hashed collections agree. E.g. two items with Id "A" and different names are
        /// equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is not StyleComboBoxItem item)
            {
                return false;
            }
            return Id == item.Id && IsDirty == item.IsDirty;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, IsDirty);
        }
    }
}
