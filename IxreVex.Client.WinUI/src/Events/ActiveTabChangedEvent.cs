using Prism.Events;

using IxreVex.Client.WinUI.Models;

namespace IxreVex.Client.WinUI.Events
{
    /// <summary>
    /// Represents an event triggered when the active tab is changed.
    /// </summary>
    public class ActiveTabChangedEvent : PubSubEvent<TabItem>
    {
        /// <summary>
        /// The payload is also carried in this property, separately from the value given to
        /// PubSubEvent.Publish.
        /// </summary>
        public TabItem SelectedTab { get; set; }
        public ActiveTabChangedEvent() { }

        public ActiveTabChangedEvent(TabItem selectedTab) { this.SelectedTab = selectedTab; }

    }
}
