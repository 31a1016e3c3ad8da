using System;

namespace WiFiScanner.Classes.models
{
    /// <summary>
    /// One suggestion of the suggestions JSON; its ID is the AlertTypes name of the rule it belongs to.
    /// </summary>
    public class Suggestion
    {
        /// <summary>AlertTypes name of the rule.</summary>
        public string ID { get; set; }
        /// <summary>Alert title.</summary>
        public string Title { get; set; }
        /// <summary>Subtitle; may hold $ssid, $bssid, $channel, $width and $band.</summary>
        public string SubTitle { get; set; }
        /// <summary>Advice text, wrapped for the current theme.</summary>
        public string Text { get; set; }
        /// <summary>Advice text as received.</summary>
        public string OriginalText { get; set; }
        /// <summary>Category name.</summary>
        public string Category { get; set; }
        /// <summary>Priority name.</summary>
        public string Priority { get; set; }
        /// <summary>The priority named by Priority.</summary>
        public Priority PriorityObject { get; set; }
        /// <summary>Link to a support article.</summary>
        public string SupportArticle { get; set; }

        /// <summary>
        /// ID and title, for the log.
        /// </summary>
        public override string ToString()
        {
            return ID + ": " + Title;
        }
    }

    /// <summary>
    /// A suggestion priority with its colours.
    /// </summary>
    public class Priority
    {
        /// <summary>Priority name.</summary>
        public string Name { get; set; }
        /// <summary>Text colour, e.g. #FFFFFFFF.</summary>
        public string FontColorCode { get; set; }
        /// <summary>Background colour.</summary>
        public string ColorCode { get; set; }
    }

    /// <summary>
    /// Root of the suggestions JSON.
    /// </summary>
    public class SuggestionJSONWrapper
    {
        /// <summary>All priorities.</summary>
        public System.Collections.Generic.List<Priority> priorities { get; set; } = new System.Collections.Generic.List<Priority>();
        /// <summary>All suggestions.</summary>
        public System.Collections.Generic.List<Suggestion> suggestions { get; set; } = new System.Collections.Generic.List<Suggestion>();
    }
}
