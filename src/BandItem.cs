/*
 * Holds one band activity record as string properties: the activity and its type, start and end
 * time, distance, steps, calories, speed, an id, an update time and a time zone.
 */
using System;
using Evvinor.Common.Util;


    namespace Evvinor.Plugin.DeviceCommonLib
    {
        /// <summary>
        /// Every property is a plain auto-property with no parsing or checks, so numbers and times
        /// stay as text.
        /// </summary>
        public class BandItem
        {
            public string Activity { get; set; }
            public string Starttime { get; set; }
            public string Endtime { get; set; }
            public string Distance { get; set; }
            public string Step { get; set; }
            public string Calory { get; set; }
            public string Speed { get; set; }
            public string Type { get; set; }
            public string Id { get; set; }
            public string UpdateTime { get; set; }
            public string Timezone { get; set; }
        }
}
