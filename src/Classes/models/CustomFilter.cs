/*
 * Plain data holder pairing a filter's ID, name and text with two property-name strings.
 */
namespace WiFiScanner.Classes.models
{
    public class CustomFilter
    {
        public int ID { get; set; }
        public string FilterName { get; set; }
        public string FilterText { get; set; }
        public string FilterNamePropertyName { get; set; }
        public string FilterTextPropertyName { get; set; }
    }

}
