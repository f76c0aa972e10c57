using System;
using System.Collections.Generic;

namespace ShopManager
{
    /// <summary>
    /// A new State is by default the "all" entry, so a filter list can start with one unfiltered
    /// choice.
    /// </summary>
    public class State
    {
        /// <summary>
        /// The "-999" Id marks the "all" entry.
        /// </summary>
        public String Id { get; set; } = "-999";
        public String Name { get; set; } = "- alle -";
        public String Description { get; set; } = "- alle -";
    }

    public class StatesData : ApiResponse
    {
        public List<State> Data { get; set; }

        public StatesData()
        {
            // Starts with an empty list so Data is not null before it is filled.
            this.Data = new List<State>();
        }

    }
}
