using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSStyle;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class StyleTests
    {
        // Choosing a singer, a preset or a singing skill from a list: the mouse-up that ends the
        // selecting click must not apply the item a second time; a click on the item that is
        // already selected raises no selection event, so it applies the item again; a click with
        // nothing selected is no click.
        [Fact]
        public void ClickOnTheSelectedItemCounts()
        {
            var controller = new ClickEventController();
            controller.AppendSelectEvent(2);
            Assert.False(controller.ValidClickEvent(2));
            Assert.True(controller.ValidClickEvent(2));
            Assert.False(controller.ValidClickEvent(-1));
        }

        // Preset search: with no words and no tags every preset stays, in the order given.
        [Fact]
        public void EmptySearchKeepsEveryPreset()
        {
            var styles = new List<Style> { new DirtyStyle("B"), new DirtyStyle("A") };
            Assert.Equal(styles, StyleManager.FilteredStyleList(styles, "", new List<string>(), new List<string>()));
            Assert.Equal(styles, StyleManager.FilteredStyleList(styles, " \u3000 ", null, null));
            Assert.Empty(StyleManager.FilteredStyleList(null, "a", null, null));

            // Tag filtering: a preset that carries none of the chosen genre (or color) tags is dropped.
            Assert.Empty(StyleManager.FilteredStyleList(styles, null, new List<string> { "Rock" }, new List<string>()));
            Assert.Empty(StyleManager.FilteredStyleList(styles, null, new List<string>(), new List<string> { "Bright" }));
        }

        // Browsing presets: the list sorts by the name it shows (an unsaved entry by its suffixed
        // name), either way round, and always into a new list.
        [Fact]
        public void PresetListSortsByShownName()
        {
            var b = new DirtyStyle("B");
            var a = new DirtyStyle("A" + Ralleria.VOCALOID.Design.UI.Style.dirtyStyleNameSuffix);
            var c = new DirtyStyle("C");
            var styles = new List<Style> { b, c, a };
            Assert.Equal(new Style[] { a, b, c }, StyleManager.SortStyle(styles, true));
            Assert.Equal(new Style[] { c, b, a }, StyleManager.SortStyle(styles, false));
            Assert.Equal(new Style[] { c, b, a }, StyleManager.SortStyle(new ObservableCollection<Style>(styles), false));
            Assert.NotSame(styles, StyleManager.SortStyle(styles, true));
            Assert.Empty(StyleManager.SortStyle((List<Style>)null, true));
        }
    }
}
