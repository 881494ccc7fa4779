namespace Ralleria.VOCALOID
{
    /// <summary>
    /// The choices of the render cache size: bytes, the text shown for each, and the one stored in
    /// the user settings.
    /// </summary>
    public static class CacheCapacity
    {
        private const ulong GigaByte = 1024UL * 1024UL * 1024UL;

        /// <summary>
        /// The cache limit in bytes; SizeNone gives 0 (no cache).
        /// </summary>
        public static ulong GetBytes(CacheCapacityOption option)
        {
            switch (option)
            {
                case CacheCapacityOption.Size1GB: return GigaByte;
                case CacheCapacityOption.Size2GB: return 2 * GigaByte;
                case CacheCapacityOption.Size4GB: return 4 * GigaByte;
                case CacheCapacityOption.Size8GB: return 8 * GigaByte;
                default: return 0;
            }
        }

        public static string GetDisplayName(CacheCapacityOption option)
        {
            switch (option)
            {
                case CacheCapacityOption.Size1GB: return Properties.Resources.PreferencesDlg_Advanced_CacheCapacityOption_1GB;
                case CacheCapacityOption.Size2GB: return Properties.Resources.PreferencesDlg_Advanced_CacheCapacityOption_2GB;
                case CacheCapacityOption.Size4GB: return Properties.Resources.PreferencesDlg_Advanced_CacheCapacityOption_4GB;
                case CacheCapacityOption.Size8GB: return Properties.Resources.PreferencesDlg_Advanced_CacheCapacityOption_8GB;
                default: return Properties.Resources.PreferencesDlg_Advanced_CacheCapacityOption_None;
            }
        }

        /// <summary>
        /// The option stored in the user settings; a stored number that names no option reads as
        /// SizeNone.
        /// </summary>
        public static CacheCapacityOption OptionFromUserSettings
        {
            get
            {
                var option = (CacheCapacityOption)UserSettings.Instance.CacheCapacityOption;
                return Enum.IsDefined(option) ? option : CacheCapacityOption.SizeNone;
            }
        }
    }
}
