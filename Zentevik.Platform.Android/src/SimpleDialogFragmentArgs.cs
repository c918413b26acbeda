/*
 * Plain settings for a simple dialog. Title, message and each of three buttons have both a
 * resource-id property and a literal-string property, and there is also a cancel flag and a list
 * of string items.
 */
using System.Collections.Generic;

namespace Zentevik.Platform.Android
{
    public class SimpleDialogFragmentArgs
    {
        /// <summary>
        /// 0 is Android's null resource id, so an unset resource property keeps that value.
        /// </summary>
        public int TitleResource { get; set; } = 0;
        public string TitleString { get; set; } = string.Empty;
        public int MessageResource { get; set; } = 0;
        public string MessageString { get; set; } = string.Empty;
        public int PositiveButtonRes { get; set; } = 0;
        public string PositiveButtonString { get; set; } = string.Empty;
        public int NeutralButtonRes { get; set; } = 0;
        public string NeutralButtonString { get; set; } = string.Empty;
        public int NegativeButtonRes { get; set; } = 0;
        public string NegativeButtonString { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true unless a caller turns it off.
        /// </summary>
        public bool CanCancel { get; set; } = true;
        /// <summary>
        /// Initialized to an empty list, so callers can Add items without checking for null.
        /// </summary>
        public List<string> StringListItems { get; set; } = new List<string>(); 
    }
}
