/*
 * Pairs menu item text and key text with an optional command.
 */
namespace Ralleria.VOCALOID
{
    public class MenuShortCut
    {
        public string MenuItem { get; set; } = string.Empty;
        public string KeyText { get; set; } = string.Empty;
        public DelegateCommand? Command { get; set; }
    }
}
