/*
 * DisplayName counts from one: Lane 0 shows "Take1", and Lane 2 shows "Take3".
 */
namespace Ralleria.VOCALOID
{
    public class TakeComboBoxItem
    {
        public int Lane { get; set; }
        public string DisplayName
        {
            get => $"Take{Lane + 1}";
        }
    }
}
