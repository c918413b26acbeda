using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// Alert dialog fragment with a title, a message or a list, and up to three buttons. Each button
    /// runs its handler and then closes the dialog, which raises Dismissed.
    /// </summary>
    public class SimpleDialogFragmentEx : DialogFragmentEx
    {
        private readonly SimpleDialogFragmentArgs _args;
        private EventHandler<DialogClickEventArgs> _positiveHandler;
        private EventHandler<DialogClickEventArgs> _neutralHandler;
        private EventHandler<DialogClickEventArgs> _negativeHandler;

        public SimpleDialogFragmentEx(SimpleDialogFragmentArgs args)
        {
            _args = args;
        }

        public SimpleDialogFragmentEx(string title, string message, string positiveButton)
            : this(new SimpleDialogFragmentArgs { TitleString = title, MessageString = message, PositiveButtonString = positiveButton })
        {
        }

        /// <summary>
        /// Shown below the message as a list, when set before the dialog is shown.
        /// </summary>
        public RecyclerView.Adapter RecyclerAdapter { get; set; }

        public void SetPositiveHandler(EventHandler<DialogClickEventArgs> handler)
        {
            _positiveHandler = handler;
        }

        public void SetNeutralHandler(EventHandler<DialogClickEventArgs> handler)
        {
            _neutralHandler = handler;
        }

        public void SetNegativeHandler(EventHandler<DialogClickEventArgs> handler)
        {
            _negativeHandler = handler;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Cancelable = _args.CanCancel;

            var builder = new AlertDialog.Builder(Activity);
            builder.SetCancelable(_args.CanCancel);

            string title = GetText(_args.TitleString, _args.TitleResource);
            if (!string.IsNullOrEmpty(title))
            {
                builder.SetTitle(title);
            }

            string message = GetText(_args.MessageString, _args.MessageResource);
            if (!string.IsNullOrEmpty(message))
            {
                builder.SetMessage(message);
            }

            if (RecyclerAdapter != null)
            {
                var list = new RecyclerView(Activity);
                list.SetLayoutManager(new LinearLayoutManager(Activity));
                list.SetAdapter(RecyclerAdapter);
                builder.SetView(list);
            }

            // A button is shown only when it has a text; a button without a handler just closes
            // the dialog.
            string positive = GetText(_args.PositiveButtonString, _args.PositiveButtonRes);
            if (!string.IsNullOrEmpty(positive))
            {
                builder.SetPositiveButton(positive, (sender, e) => _positiveHandler?.Invoke(sender, e));
            }

            string neutral = GetText(_args.NeutralButtonString, _args.NeutralButtonRes);
            if (!string.IsNullOrEmpty(neutral))
            {
                builder.SetNeutralButton(neutral, (sender, e) => _neutralHandler?.Invoke(sender, e));
            }

            string negative = GetText(_args.NegativeButtonString, _args.NegativeButtonRes);
            if (!string.IsNullOrEmpty(negative))
            {
                builder.SetNegativeButton(negative, (sender, e) => _negativeHandler?.Invoke(sender, e));
            }

            return builder.Create();
        }

        /// <summary>
        /// The string when one is given, else the string resource, else empty.
        /// </summary>
        private string GetText(string text, int resourceId)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            return resourceId != 0 ? Activity.GetString(resourceId) : string.Empty;
        }
    }
}
