using System;
using System.Collections.Generic;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace Tests
{
    /// <summary>Records the events that other modules of the host would receive.</summary>
    public class Recorder
    {
        public List<string> Events { get; } = new List<string>();

        [EventSubscription("topic://Shell/ProjectItemsLayoutRestoreOrSave")]
        public void OnLayout(object sender, EventArgs<bool> e) { Events.Add("Layout " + (e.Data ? "restore" : "save")); }

        [EventSubscription("DataBaseChanged")]
        public void OnDataBaseChanged(object sender, DbChangeEventArgs e) { Events.Add("DataBaseChanged " + e.Reason); }

        [EventSubscription("topic://Shell/ProjectOpened")]
        public void OnProjectOpened(object sender, EventArgs e) { Events.Add("ProjectOpened"); }
    }
}
