/*
 * Holds one node of an information-element tree, with a name, details text, raw bytes, display
 * fields and child nodes. Both constructors create an empty ObservableCollection for
 * ChildElements, so views bound to it see children added later.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace WiFiScanner
{
    #region IE
    public class IEElement
    {
        public IEElement()
        {
            this.ChildElements = new ObservableCollection<IEElement>();
        }
        public IEElement(string name, string details)
        {
            this.ChildElements = new ObservableCollection<IEElement>();
            this.IEName = name;
            this.IEDetails = details;
        }
        public string Length { get; set; }
        public string ID { get; set; }
        public string IEName { get; set; }
        public string IEDetails { get; set; }
        public string HelpInfo { get; set; }
        public byte[] IEData { get; set; }
        public string Value { get; set; }
        public string ShortDisplayName { get; set; }
        public ObservableCollection<IEElement> ChildElements { get; set; }

         /// <summary>
         /// Gives "name: details".
         /// </summary>
         public override string ToString()
         {
             return IEName + ": " + IEDetails;
         }

        /// <summary>
        /// A space always follows the separator, so " =" yields "name = details".
        /// </summary>
        public string ToString(string separator)
        {
            return IEName + separator + " " + IEDetails;
        }
    }
    #endregion IE

}
