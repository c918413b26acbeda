/*
 * Carries why a progress dialog closes and its closing text, defaulting to Dismissing and empty
 * text.
 */
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
   public class ProgressDialogDismissArgs
   {
      public ProgressDialogDismissStatuses DismissReason { get; set; } = ProgressDialogDismissStatuses.Dismissing;

      public string DismissText { get; set; } = string.Empty;
   }
}
