/*
 * Maps a nested list of institutions, zones and locations onto the flat positions of a spinner,
 * with position 0 reserved for a default placeholder entry. Location positions start at 1 and
 * follow list order through institutions, then zones, then locations. GetLocationAt walks that
 * order forward from a position, and GetLocationPostion walks it to find a position from names.
 * The closed and drop-down views share this mapping, and the drop-down also shows the patient
 * name. Every label view they create is kept so Dispose can release it.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;

using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform;
using Zentevik.CareTouch.Business;

namespace Zentevik.CareTouch.Android
{
    public class LocationSelectSpinnerAdapter : BaseAdapter
    {
        /// <summary>
        /// Only the placeholder at DefaultFieldPosition is added on top of the locations, so Count
        /// is LocationCount plus one.
        /// </summary>
        private const int ExtraFieldCount = 1;
        private const int DefaultFieldPosition = 0;

        private LayoutInflater _inflater;
        private readonly EventInstitutionList _locations;
        /// <summary>
        /// Label views from both GetView and GetDropDownView, disposed together with the adapter.
        /// </summary>
        private readonly List<TextView> _locationTextViews = new List<TextView>();
        private bool _isDisposed;

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _inflater = null;
                foreach (TextView view in _locationTextViews)
                {
                    view.Dispose();
                }

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Counts locations only, without the placeholder row.
        /// </summary>
        public int LocationCount
        {
            get
            {
                int total = 0;
                foreach (var institution in _locations)
                {
                    foreach (var zone in institution.Zones)
                    {
                        total += zone.Locations.Count;
                    }
                }
                return total;
            }
        }

        public static int FirstLocationPosition { get { return DefaultFieldPosition + 1; } }

        public LocationSelectSpinnerAdapter(Context context, EventInstitutionList locations)
        {
            _inflater = (LayoutInflater)context.GetSystemService("layout_inflater");
            _locations = locations;
        }

        public EventLocation GetLocationAt(int position)
        {
            string institutionName;
            string zoneName;
            return GetLocationAt(position, out institutionName, out zoneName);
        }

        /// <summary>
        /// Example: with zones of 2 and 3 locations, position 4 becomes 3 after the placeholder
        /// shift. It passes the first zone (3 ≥ 2, leaving 1) and returns the second location of
        /// the second zone. Position 0, or one past the end, yields null and empty names.
        /// </summary>
        public EventLocation GetLocationAt(int position, out string institutionName, out string zoneName)
        {
            if (position != 0)
            {
                position--; //First item is default fieldName

                foreach (var institution in _locations)
                {
                    foreach (var zone in institution.Zones)
                    {
                        if (position < zone.Locations.Count)
                        {
                            institutionName = institution.Name;
                            zoneName = zone.Name;
                            return zone.Locations[position];
                        }

                        position -= zone.Locations.Count;
                    }
                }
            }

            institutionName = string.Empty;
            zoneName = string.Empty;
            return null;
        }

        public int GetLocationPostion(string institutionName, string zoneName, string locationLabel)
        {
            // Counting starts at 1 to skip the placeholder and advances by one per location in
            // every zone, so the result lines up with GetLocationAt.
            int position = FirstLocationPosition;
            foreach (EventInstitution institution in _locations)
            {
                foreach (EventZone zone in institution.Zones)
                {
                    if (StringHelper.IsEqual(institution.Name, institutionName) && StringHelper.IsEqual(zone.Name, zoneName))
                    {
                        foreach (EventLocation location in zone.Locations)
                        {
                            if (StringHelper.IsEqual(location.Label, locationLabel))
                            {
                                return position;
                            }

                            position++;
                        }

                        // If the zone matched but no label did, counting goes on, so a later zone
                        // with the same institution and zone names is still searched.
                        continue;
                    }
                    else
                    {
                        // A non-matching zone is skipped whole by adding its location count; for
                        // example, a first zone of 2 locations moves the start from 1 to 3.
                        position += zone.Locations.Count;
                    }
                }
            }

            // Reached when no institution, zone and label combination matches.
            return -1;
        }


        #region Adapter methods

        public override int Count
        {
            get
            {
                int count = DefaultFieldPosition + ExtraFieldCount;
                foreach (var institution in _locations)
                {
                    foreach (var zone in institution.Zones)
                    {
                        count += zone.Locations.Count;
                    }
                }

                return count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            throw null;
        }

        public override long GetItemId(int position)
        {
            // The id is simply the position; no location identity is used.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TextView bedLabel;
            // A new view caches its label in Tag so a recycled convertView can skip FindViewById;
            // both layouts are inflated without a parent.
            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.notetemplate_spinner_location, null);
                bedLabel = convertView.FindViewById<TextView>(Resource.Id.NoteTemplateSpinnerTextView);
                convertView.Tag = bedLabel;
                _locationTextViews.Add(bedLabel);
            }
            else
            {
                bedLabel = (TextView)convertView.Tag;
            }


            // Position 0 shows the placeholder text; every other position is resolved to a
            // location through GetLocationAt.
            if (position == 0)
            {
                bedLabel.Text = AppResx.ProviderNoteFragmentDefaultLocation;
            }
            else
            {
                EventLocation eventLocation = GetLocationAt(position);
                bedLabel.Text = eventLocation.GetDisplayBedLabel();
            }
            return convertView;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            TextView bedLabel;
            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.notetemplate_spinner_location_dropdown, null);
                bedLabel = convertView.FindViewById<TextView>(Resource.Id.NoteTemplateSpinnerTextView);
                convertView.Tag = bedLabel;
                _locationTextViews.Add(bedLabel);
            }
            else
            {
                bedLabel = (TextView)convertView.Tag;
            }

            // The drop-down shows the placeholder in gray and lists each location with its
            // patient's display name next to the bed label.
            if (position == 0)
            {
                bedLabel.Text = AppResx.ProviderNoteFragmentDefaultLocation;
                bedLabel.SetTextColor(Color.Gray);
            }
            else
            {
                EventLocation eventLocation = GetLocationAt(position);
                bedLabel.Text = EventDataFormatter.GetFormattedLocation(eventLocation.GetDisplayBedLabel(), eventLocation.Patient.DisplayName);
            }
            return convertView;
        }

        #endregion
    }
}
