/*
 * Picks the data template for a media item from its type string. VOCALOID items get the MIDI
 * template and WAV items the audio template; every other item gets the MIDI AI template.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.Media
{
    public class MediaTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MIDITemplate { get; set; }
        public DataTemplate MIDIAITemplate { get; set; }
        public DataTemplate AudioTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // A null item casts to null and gets the MIDI AI template; an item that is not a
            // MediaInfo makes this cast throw.
            MediaInfo info = (MediaInfo)item;

            if (info != null)
            {
                if (info.Type == MediaInfo.TypeStrVocaloid)
                {
                    return MIDITemplate;
                }
                else if (info.Type == MediaInfo.TypeStrWav)
                {
                    return AudioTemplate;
                }
            }

            return MIDIAITemplate;
        }
    }
}
