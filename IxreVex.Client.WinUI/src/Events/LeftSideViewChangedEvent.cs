using Prism.Events;

using IxreVex.Client.WinUI.Models;

namespace IxreVex.Client.WinUI.Events
{
    /// <summary>
    /// Represents an event that is triggered when the left side view is changed.
    /// </summary>
    public class LeftSideViewChangedEvent : PubSubEvent<LeftSideView>
    {
        /// <summary>
        /// This property holds the view only when the event is built with the one-argument
        /// constructor. Subscribers otherwise receive the view through Publish.
        /// </summary>
        public LeftSideView ActiveLeftSideView { get; set; }
        public LeftSideViewChangedEvent() { }

        public LeftSideViewChangedEvent(LeftSideView activeLeftSideView) { this.ActiveLeftSideView = activeLeftSideView; }
    }
}
