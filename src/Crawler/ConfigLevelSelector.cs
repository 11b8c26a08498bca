/**************************************************************
 * File: ConfigLevelSelector.cs
 * Date last modified: 13/12/26.
 * Description: Defines a user selector, i.e. a CSS selector whose match on each page is
 * stored with the comics found there.
 **************************************************************/

using System.Windows.Controls;

namespace Lief.Crawler
{
    public class ConfigLevelSelector
    {
        public string Selector { get; set; } = "";
        /// <summary>
        /// The attribute to read from the match; "" takes the match's text instead.
        /// </summary>
        public string Attribute { get; set; } = "";
        public bool IncludeChildren { get; set; } // Whether the text of the match's children is included
        /// <summary>
        /// A selector with no CSS selector cannot select anything.
        /// </summary>
        public bool Valid => !string.IsNullOrWhiteSpace(Selector);

        public ConfigLevelSelector() {}

        /// <summary>
        /// Reads one row of the Manage page's user selectors: the selector TextBox, the attribute
        /// TextBox and the Include Children CheckBox, in that order.
        /// </summary>
        public ConfigLevelSelector(Grid row)
        {
            Selector = ((TextBox)row.Children[0]).Text;
            Attribute = ((TextBox)row.Children[1]).Text;
            IncludeChildren = ((CheckBox)row.Children[2]).IsChecked == true;
        }
    }
}
