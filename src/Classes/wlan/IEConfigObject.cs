using System;
using System.Collections.Generic;

namespace WiFiScanner.Classes.wlan
{
   /// <summary>
   /// Describes how one field of an element is decoded and shown.
   /// </summary>
   public class IEConfigObject
    {
        /// <summary>
        /// An empty field description, filled through the property setters.
        /// </summary>
        public IEConfigObject()
        {
        }

        /// <summary>
        /// A field of bitLength bits named name, whose values are shown through valuesMapping.
        /// </summary>
        public IEConfigObject(string name, int bitLength, Dictionary<int, string> valuesMapping)
        {
            Name = name;
            BitLength = bitLength;
            ValuesMapping = valuesMapping;
        }

        public string Name { get; set; } //Full name of the element
        public int BitLength { get; set; } //Size in bits of the element
        public Dictionary<int, string> ValuesMapping { get; set; } //Dictionary to use to map values
        public string OutputFormat { get; set; } //String format.
        /// <summary>
        /// Defaults to -1 when no multiplier is set.
        /// </summary>
        public int Multiplier { get; set; } = -1;
        public string ShortName { get; set; } //For searching on the database.
        public bool DoNotShowInTree { get; set; } //Do not show this entry in the tree structure
        /// <summary>
        /// Holds the most recently decoded value of this field.
        /// </summary>
        public object LastValue { get; set; } // This is the inmediate last value of this IE.
    }
}
