/*
 * Defines a state entry whose default values describe the "all" filter choice, and an API response
 * that wraps a list of these entries.
 */
using System;
using System.Collections.Generic;

namespace ShopManager
{
    public class State
    {
        /// <summary>
        /// SelectedFilters.SelectedAllId marks the "all" entry.
        /// </summary>
        public String Id { get; set; } = SelectedFilters.SelectedAllId;
        public String Name { get; set; } = SelectedFilters.SelectedAll;
        public String Description { get; set; } = SelectedFilters.SelectedAll;
    }

    public class StatesData : ApiResponse
    {
        public List<State> Data { get; set; }

        public StatesData()
        {
            // A newly constructed response starts with an empty list rather than null.
            this.Data = new List<State>();
        }

    }
}
