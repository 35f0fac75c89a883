/*
 * Carries two arrays: an array of CardItem entries and an array of BandItem records. Each array is
 * exposed through a property that reads and writes its backing field directly, and a null array
 * stays null.
 */
using System.Security.Cryptography.X509Certificates;
using Evvinor.Common.Util;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public class BandService
    {
        private CardItem[] cardItemTable;
        private BandItem[] items;

        public CardItem[] CardItemTable
        {
            get { return cardItemTable; }
            set { cardItemTable = value; }
        }

        public BandItem[] Items
        {
            get { return items; }
            set { items = value; }
        }
    }

    /// <summary>
    /// Card entry with URLs, title parts, subtitle, description and an is_web_view value, all kept
    /// as strings.
    /// </summary>
    public class CardItem
    {
        public string card_url { get; set; }
        public string image_url { get; set; }
        public string title { get; set; }
        public string title_bold { get; set; }
        public string subtitle { get; set; }
        public string description { get; set; }
        public string is_web_view { get; set; }
    }
}
