using System;

namespace Caldafen.Bigbox.Converters {
    /// <summary>
    /// Statistics of the selected game list, as the Filter*Converters show them. A field that was
    /// never filled in keeps its marker: int.MinValue, DateTime.MinValue or null.
    /// </summary>
    public class FilterDetails {
        public int      GameCountTotal     { get; set; } = int.MinValue;
        public int      GameCountCompleted { get; set; } = int.MinValue;
        public int      PlayCount          { get; set; } = int.MinValue;
        public DateTime GamePlayedLastDate { get; set; } = DateTime.MinValue;
        public string   GamePlayedLastName { get; set; } = null;
        public string   GamePlayedMostName { get; set; } = null;
    }
}
