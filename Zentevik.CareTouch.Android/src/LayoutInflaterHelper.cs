/*
 * Fills an inflated event layout from an EventInfo with labels, time, severity colouring, extra
 * text, and a row of event images with their overlays. InflateEventInfoView first disposes and
 * removes image views left from an earlier fill of the same view. It then builds new image views
 * for each image, cropping bitmaps wider than the application's maximum texture size and rescaling
 * them through bitmap density. DisposeAllChildViews walks a view tree, recycling ImageView bitmaps
 * and disposing views; the chat adapter also calls it before replacing reused content.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.Platform.Android;
namespace Zentevik.CareTouch.Android
{
	public sealed class LayoutInflaterHelper
	{
		public static void InflateEventInfoView(Context context, EventInfo eventInfo, global::Android.Views.View view)
		{
			// event_scale_factor is read as a float resource; factor divides the image density
			// below and multiplies the scroll offset, so both use the same scale.
			var outValue = new TypedValue();
			context.Resources.GetValue(Resource.Dimension.event_scale_factor, outValue, true);
			float factor = outValue.Float;

			var bedLabelTextView = view.FindViewById<TextView>(Resource.Id.bedLabelTextView);
			var patientNameTextView = view.FindViewById<TextView>(Resource.Id.patientNameTextView);

			bedLabelTextView.Text = eventInfo.GetDisplayBedLabel();
			bedLabelTextView.Visibility = ViewStates.Visible;

			if (!string.IsNullOrEmpty(eventInfo.PatientDisplayName))
			{
				patientNameTextView.Visibility = ViewStates.Visible;
				patientNameTextView.Text = eventInfo.PatientDisplayName;
			}
			else
			{
				patientNameTextView.Visibility = ViewStates.Gone;
			}

			// With no bed label, the operator name is shown in its place through the localized
			// prefix format; with neither, the label is hidden.
			if (string.IsNullOrEmpty(bedLabelTextView.Text))
			{
				if (string.IsNullOrEmpty(eventInfo.Operator))
				{
					bedLabelTextView.Visibility = ViewStates.Gone;
				}
				else
				{
					bedLabelTextView.Text = string.Format(Business.Resources.Resx.AppResx.EventDetailsActivityOperatorPrefix, eventInfo.Operator);
				}
			}

			var detailsTextView = view.FindViewById<TextView>(Resource.Id.detailsTextView);

			detailsTextView.Text = EventMessageHelper.GetFormattedTimeString(eventInfo, Zentevik.Platform.Android.Utils.GetCurrentCulture(), DateFormat.Is24HourFormat(context));

			int severityImageResourceId = ResourceHelper.GetSeverityImageResource(eventInfo.Severity, false);
			var textColor = ColorHelper.GetTextColorForEventSeverity(eventInfo.Severity).GetAndroidColor();
			var eventTextView = view.FindViewById<TextView>(Resource.Id.eventTextView);
			eventTextView.Text = eventInfo.Text;
			eventTextView.SetTextColor(textColor);
			// A severity image becomes the text background only when one exists (non-zero) and it
			// is not the checkmark drawable.
			if (severityImageResourceId != 0 && severityImageResourceId != Resource.Drawable.ic_checkmark_24)
			{
				eventTextView.SetBackgroundResource(severityImageResourceId);
			}

			var additionalTextTextView = view.FindViewById<TextView>(Resource.Id.additionalTextTextView);

			if (string.IsNullOrEmpty(eventInfo.AdditionalText))
			{
				additionalTextTextView.Visibility = ViewStates.Gone;
			}
			else
			{
				additionalTextTextView.Visibility = ViewStates.Visible;
				additionalTextTextView.Text = eventInfo.AdditionalText;
			}

			// A maximum of 0 turns off the width crop below.
			int maxTextureSize = ((CareTouchApplication)context.ApplicationContext).MaximumTextureSize;

			var eventImagesLayout = view.FindViewById<LinearLayout>(Resource.Id.eventImagesLayout);

			// The same view can be filled again, so old image views are disposed first to recycle
			// their bitmaps, then detached.
			if (eventImagesLayout.ChildCount != 0)
			{
				DisposeAllChildViews(eventImagesLayout);
				eventImagesLayout.RemoveAllViews();
			}

			foreach (var info in eventInfo.Images)
			{
				int bitmapWidth;

				// Image and overlays go straight into eventImagesLayout unless overlay strings
				// exist, in which case a RelativeLayout is inserted so overlays stack over the
				// image. If GetImage returns null, no ImageView is added but overlays still are.
				ViewGroup mainViewGroup = eventImagesLayout;

				var imageView = new ImageView(context);
				imageView.SetAdjustViewBounds(true);

				using (var image = EventImageHelper.GetImage(info))
				{
					if (image != null)
					{
						bitmapWidth = image.AndroidBitmap.Width;

						// Keeps the rightmost maxTextureSize columns and shifts the scroll centre
						// fraction to match. Example: width 5000, maximum 4096, centre 0.5 gives
						// lengthRemover 904 and a new centre of (2048 - 904) / 4096 ≈ 0.28; a
						// result below 0 is replaced by 1. The new centre is written back into
						// info.
						if (bitmapWidth > maxTextureSize && maxTextureSize != 0)
						{
							int lengthRemover = bitmapWidth - maxTextureSize;

							global::Android.Graphics.Bitmap newBitmap = global::Android.Graphics.Bitmap.CreateBitmap(image.AndroidBitmap, lengthRemover, 0, maxTextureSize, image.AndroidBitmap.Height);
							image.AndroidBitmap.Recycle();
							image.AndroidBitmap = newBitmap;

							float newScrollCenter = ((info.ScrollCenter * maxTextureSize) - lengthRemover) / maxTextureSize;
							info.ScrollCenter = newScrollCenter < 0 ? 1 : newScrollCenter;
							bitmapWidth = maxTextureSize;
						}

						// Lowering the stored density makes Android draw the bitmap larger:
						// density 160, screen density 2 and factor 1 give 80.
						int density = image.AndroidBitmap.Density;

						image.AndroidBitmap.Density = (int)(density / context.Resources.DisplayMetrics.Density / factor);

						imageView.SetImageBitmap(image.AndroidBitmap);

						if (info.OverlayStrings.Count > 0)
						{
							mainViewGroup = new RelativeLayout(context);

							mainViewGroup.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							eventImagesLayout.AddView(mainViewGroup);
						}
						imageView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

						if (info.LayoutFormat == ImageLayoutFormats.Fit)
						{
							mainViewGroup.AddView(imageView);

							// Posted so the container has been laid out and has a real Width; an
							// image wider than that is switched to match-parent so, with adjusted
							// bounds, it shrinks to fit. Any exception in the deferred change is
							// ignored.
							mainViewGroup.Post(() =>
							{
								try
								{
									if (bitmapWidth > mainViewGroup.Width)
									{
										var layoutParameters = imageView.LayoutParameters;
										layoutParameters.Width = ViewGroup.LayoutParams.MatchParent;
										imageView.LayoutParameters = layoutParameters;
									}
								}
								catch
								{
								}
							});
						}
						else
						{
							var horizontalScrollView = new HorizontalScrollView(context);

							horizontalScrollView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

							horizontalScrollView.AddView(imageView);

							mainViewGroup.AddView(horizontalScrollView);

							// Pixel offset of the scroll centre; for example, width 1000, centre
							// 0.5, density 2 and factor 1 give 1000. The posted step subtracts
							// half the scroll view's measured width and clamps at 0, so that point
							// sits mid-viewport.
							int scrollBy = (int)(bitmapWidth * info.ScrollCenter * context.Resources.DisplayMetrics.Density * factor);

							try
							{
								horizontalScrollView.Post(() =>
								{
									try
									{
										int newScrollBy = scrollBy - (horizontalScrollView.MeasuredWidth / 2);

										if (newScrollBy < 0)
										{
											newScrollBy = 0;
										}

										horizontalScrollView.ScrollTo(newScrollBy, 0);
									}
									catch { }
								});
							}
							catch { }
						}
					}
				}

				foreach (var overlay in EventImageHelper.GetOverlays(info))
				{
					if (overlay != null)
					{
						// The overlay's density is scaled only while SetImageBitmap runs, and the
						// overlay object is disposed once its ImageView is attached.
						using (overlay)
						{
							var overlayImageView = new ImageView(context);

							overlayImageView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

							var density = overlay.AndroidBitmap.Density;

							overlay.AndroidBitmap.Density = (int)(density / context.Resources.DisplayMetrics.Density / factor);

							overlayImageView.SetImageBitmap(overlay.AndroidBitmap);

							overlay.AndroidBitmap.Density = density; //must reset Density

							mainViewGroup.AddView(overlayImageView);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the background callback, then, for views whose type is exactly ImageView
		/// (subclasses are skipped), recycles and disposes the bitmap, expecting a BitmapDrawable.
		/// The bitmap is only cleared from the view on the main looper thread. ViewGroup children
		/// are handled recursively with disposeParent true, so every descendant is disposed, while
		/// the starting view is disposed only when asked.
		/// </summary>
		public static void DisposeAllChildViews(global::Android.Views.View view, bool disposeParent = false)
		{
			if (view.Background != null)
			{
				view.Background.SetCallback(null);
			}
			
			if (view.GetType() == typeof(ImageView))
			{
				var imageView = (ImageView)view;
				var drawable = (BitmapDrawable)imageView.Drawable;

				if (!drawable.Bitmap.IsRecycled)
				{
					drawable.Bitmap.Recycle();
				}

				drawable.Bitmap.Dispose();

				if (Looper.MainLooper.IsCurrentThread)
				{
					imageView.SetImageBitmap(null);
				}
			}

			if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					DisposeAllChildViews(group.GetChildAt(i), true);
				}
			}

			if (disposeParent)
			{
				view.Dispose();
			}
		}
	}
}
