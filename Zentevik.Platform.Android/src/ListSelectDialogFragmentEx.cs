using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// Dialog fragment listing items to pick one from; the handler gets the picked item's index as
    /// Which.
    /// </summary>
    public class ListSelectDialogFragmentEx : DialogFragmentEx
    {
        private readonly string _title;
        private readonly string[] _items;
        private readonly EventHandler<DialogClickEventArgs> _itemSelectedHandler;
        private string _negativeButtonText;

        public ListSelectDialogFragmentEx(string title, IEnumerable<string> items, EventHandler<DialogClickEventArgs> itemSelectedHandler)
        {
            _title = title;
            _items = items.ToArray();
            _itemSelectedHandler = itemSelectedHandler;
        }

        /// <summary>
        /// Adds a button that closes the dialog without a pick.
        /// </summary>
        public void AddNegativeButtonText(string text)
        {
            _negativeButtonText = text;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(_title);
            builder.SetItems(_items, (sender, e) => _itemSelectedHandler?.Invoke(sender, e));
            if (!string.IsNullOrEmpty(_negativeButtonText))
            {
                builder.SetNegativeButton(_negativeButtonText, null);
            }

            return builder.Create();
        }
    }
}
