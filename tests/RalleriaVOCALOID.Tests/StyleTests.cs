using Ralleria.VOCALOID;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class StyleTests
    {
        // Choosing a singer, a preset or a singing skill from a list: the mouse-up that ends the
        // selecting click must not apply the item a second time.
        [Fact]
        public void ClickThatSelectedTheItemIsNotASecondClick()
        {
            var controller = new ClickEventController();
            controller.AppendSelectEvent(2);
            Assert.False(controller.ValidClickEvent(2));
        }

        // A click on the item that is already selected raises no selection event, so it applies
        // the item again.
        [Fact]
        public void ClickOnTheSelectedItemCounts()
        {
            var controller = new ClickEventController();
            controller.AppendSelectEvent(2);
            Assert.False(controller.ValidClickEvent(2));
            Assert.True(controller.ValidClickEvent(2));
        }

        // A drag across the list selects several items before one mouse-up; that mouse-up belongs
        // to the drag.
        [Fact]
        public void MouseUpAfterDragSelectionIsNotAClick()
        {
            var controller = new ClickEventController();
            controller.AppendSelectEvent(0);
            controller.AppendSelectEvent(1);
            controller.AppendSelectEvent(3);
            Assert.False(controller.ValidClickEvent(3));
            Assert.True(controller.ValidClickEvent(3));
        }

        [Fact]
        public void ClickWithNothingSelectedIsNotAClick()
        {
            var controller = new ClickEventController();
            Assert.False(controller.ValidClickEvent(-1));
        }
    }
}
