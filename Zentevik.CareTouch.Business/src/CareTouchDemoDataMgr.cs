/*
 * Serves canned and randomly generated responses for a demo session from in-memory data: a contact
 * list, a one-institution topology of units, beds and roles, template events, and text read from
 * embedded resources. The constructor loads contacts, resource text and event templates, but the
 * topology stays empty until CreateDefaultTopology runs. ManageDemoTopology, and most generators,
 * read the topology or the contact list by position. The current user's assignment state lives in
 * role user lists and in the favorite-bed map: the staff assignment requests change it, and the
 * assignment, staff list and random event builders read it back. NotificationsIncluded, set during
 * authentication, decides whether roles are built or reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using EventInfo = CareEvent.EventCommunication.Model.EventInfo;

namespace Zentevik.CareTouch.Business
{
	/// <summary>
	/// This class is used to manage creating and handling dummy information that is provided for Demo mode upon authenication.
	/// </summary>
	public class CareTouchDemoDataMgr
	{
		/// <summary>
		/// Source of sequence ids, conversation lookups, the stored events of a bed and app
		/// settings, and the sink for generated events and chat messages.
		/// </summary>
		private readonly CareTouchProvider _provider;
		/// <summary>
		/// Supplies the logged-in user's id and status, which are copied onto _currentUser at the
		/// start of each generic request, and the user id passed when chat messages are stored.
		/// </summary>
		private readonly AuthenticationMgr _authMgr;
		/// <summary>
		/// Resource name prefix of the form "&lt;assembly name&gt;.Resources.Demo.", used both to
		/// pick demo resources and to rebuild their keys in GetImageString.
		/// </summary>
		private readonly string _embeddedDemoResourcesLocation;

		#region Properties

		/// <summary>
		/// Gets or sets whether or not the demo is in performance mode
		/// </summary>
		public bool IsPerformanceMode { get; set; }

		/// <summary>
		/// Holds the single institution built by CreateDefaultTopology; it stays empty before that
		/// call, so every topology reader sees nothing until then.
		/// </summary>
		private readonly EventInstitutionList _topology = new EventInstitutionList();
		/// <summary>
		/// The demo user. The same object sits at index 0 of _contacts and is added to role user
		/// lists, and assignment checks compare other users against its Id.
		/// </summary>
		private readonly EventUser _currentUser = new EventUser();
		/// <summary>
		/// Pool for Default random events: the three attachable alarms plus three events without
		/// images, six templates in all.
		/// </summary>
		private readonly EventInfoList _preparedEvents = new EventInfoList();
		private readonly EventInfoList _attachableEvents = new EventInfoList();
		private readonly EventInfoList _labResultEvents = new EventInfoList();
		private readonly EventInfoList _providerNoteEvents = new EventInfoList();
		private readonly EventUserList _contacts = new EventUserList();
		/// <summary>
		/// Fixed id returned by authentication and added as the recipient of generated chats;
		/// HandleGenericRequest changes only _currentUser.Id, not this field.
		/// </summary>
		private Guid CurrentUserId = new Guid("7b2266fe-43db-4b2b-b367-b3d59a478e17");
		/// <summary>
		/// Full text of each demo resource, keyed by its full resource name; filled once by
		/// LoadDemoImages and read by GetImageString.
		/// </summary>
		private readonly Dictionary<string, string> _fileNameToImageString = new Dictionary<string, string>();
		/// <summary>
		/// Per-patient cache of generated events, so repeated requests for one patient return the
		/// same events and ids.
		/// </summary>
		private readonly Dictionary<string, EventInfoList> _patientIdToEvents = new Dictionary<string, EventInfoList>();
		/// <summary>
		/// used for quickly getting a patient event back from an id
		/// </summary>
		private readonly Dictionary<Guid, EventInfo> _eventIdIdToPatientEvents = new Dictionary<Guid, EventInfo>();
		/// <summary>
		/// Favorite bed labels per unit name. An entry is created on the first favorite in a unit
		/// and removed by a clear request; the assignment topology and staff lists read it.
		/// </summary>
		private readonly Dictionary<string, HashSet<string>> _favoriteBedsByUnit = new Dictionary<string, HashSet<string>>();
		/// <summary>
		/// One shared generator. The event picker and the interval methods take _lock around it,
		/// because System.Random is not built for concurrent callers.
		/// </summary>
		private readonly Random _random = new Random();
		private readonly object _lock = new object();
		/// <summary>
		/// Indexes 0 and 1 trigger attachments in GenerateRandomChatMessage: 0 attaches an event
		/// and 1, the empty text, a provider note, matching MessageWithEventIndex and
		/// MessagwWithProviderNoteIndex.
		/// </summary>
		private readonly string[] SampleChatMessages = new string[] { "Take a look at this", "", "Hello", "Yes", "No", "Please return your mobile device for end of shift.", "Pizza is here!!" };
		
		/// <summary>
		/// Cleared when authentication uses the no-notification user name. When false,
		/// CreateDefaultTopology builds no roles, and assignment, bed lookup and staff list output
		/// leave roles out.
		/// </summary>
		public bool NotificationsIncluded { get; set; } = true;
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Constructor
		/// </summary>
		public CareTouchDemoDataMgr() : this(CareTouchProvider.Instance, AuthenticationMgr.Instance) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="authMgr"></param>
		public CareTouchDemoDataMgr(CareTouchProvider provider, AuthenticationMgr authMgr)
		{
			_provider = provider;
			_authMgr = authMgr;
			// The prefix comes from the executing assembly's simple name; for an assembly named X
			// it becomes "X.Resources.Demo.".
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			_embeddedDemoResourcesLocation = string.Format("{0}.Resources.Demo.", thisAssembly.GetName().Name);
			// Order matters: contacts first creates the demo user, and images are loaded before
			// the events because the event templates read image text through GetImageString. The
			// topology is not built here.
			InitializeDefaultContacts();
			LoadDemoImages();
			InitializeDefaultEvents();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Reads every embedded resource whose name starts with the demo prefix into
		/// _fileNameToImageString as text, once per instance.
		/// </summary>
		private void LoadDemoImages()
		{
			//all resources in Resources->Demo are embedded files and are read into memory here.
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			string[] resourceList = thisAssembly.GetManifestResourceNames();
			foreach (string resourceName in resourceList)
			{
				// Resources outside the demo folder are skipped, so the map holds only demo
				// content.
				if (StringHelper.StartsWith(resourceName, _embeddedDemoResourcesLocation))
				{
					//we found one get it into a string.
					using (Stream stream = thisAssembly.GetManifestResourceStream(resourceName))
					using (StreamReader reader = new StreamReader(stream))
					{
						// The whole resource is kept as one string, which the event templates
						// assign directly to ImageString.
						_fileNameToImageString[resourceName] = reader.ReadToEnd();
					}
				}
			}
		}

		/// <summary>
		/// Looks up a demo resource by its short name. For example, "TachyNumericImage" becomes the
		/// prefix plus "TachyNumericImage". A missing resource yields null, so the image is built
		/// with a null string instead of failing.
		/// </summary>
		private string GetImageString(string fileName)
		{
			string fullFileName = _embeddedDemoResourcesLocation + fileName;
			if (_fileNameToImageString.ContainsKey(fullFileName))
			{
				return _fileNameToImageString[fullFileName];
			}
			return null;
		}

		
		/// <summary>
		/// Fetch the unit or bed from the topology.
		/// </summary>
		/// <param name="institutionName"></param>
		/// <param name="unitName"></param>
		/// <param name="bedName"></param>
		/// <param name="selectedDelegate"></param>
		/// <returns></returns>
		private EventInstitution FindUnitOrBed(string institutionName, string unitName, string bedName, EventUser selectedDelegate)
		{
			// Works on a deep copy of the matching institution, so trimming its zones and beds and
			// editing delegates never alters _topology. Returns null when the institution or unit
			// is absent, or when a bed name is given and no bed in the unit has that label.
			foreach (EventInstitution tempInstitution in _topology)
			{
				if (StringHelper.IsEqual(tempInstitution.Name, institutionName))
				{
					EventInstitution clone = CopyHelper.DeepCopy(tempInstitution);
					foreach (EventZone unit in clone.Zones)
					{
						if (StringHelper.IsEqual(unit.Name, unitName))
						{
							// Trims the copy to the matched unit. Every path after this returns,
							// so the foreach over clone.Zones never advances over the changed
							// list.
							clone.Zones.Clear();
							clone.Zones.Add(unit);
							if (NotificationsIncluded)
							{
								// Only roles that list the current user get their delegate entry
								// changed: a null delegate removes the user's entry, any other
								// value sets or replaces it.
								foreach (EventRole unitRole in unit.Roles)
								{
									foreach (EventUser user in unitRole.UserList)
									{
										if (user.Id == _currentUser.Id)
										{
											if (selectedDelegate == null)
											{
												unitRole.Delegates.Remove(_currentUser.Id);
											}
											else
											{
												unitRole.Delegates[_currentUser.Id] = selectedDelegate;
											}
										}
									}
								}
							}
							// An empty bed name means a unit request, so the unit comes back with
							// its roles but no beds.
							if (string.IsNullOrEmpty(bedName))
							{
								unit.Locations.Clear();
								return clone;
							}
							else
							{
								// Delegate edits run on each bed visited before the match as well,
								// but those beds are cleared from the copy right after.
								foreach (EventLocation location in unit.Locations)
								{
									if (NotificationsIncluded)
									{
										foreach (EventRole locationRole in location.Roles)
										{
											foreach (EventUser user in locationRole.UserList)
											{
												if (user.Id == _currentUser.Id)
												{
													if (selectedDelegate == null)
													{
														locationRole.Delegates.Remove(_currentUser.Id);
													}
													else
													{
														locationRole.Delegates[_currentUser.Id] = selectedDelegate;
													}
												}
											}
										}
									}
									// The same rule holds here: the bed list is cleared and the
									// method returns at once, so the enumeration never resumes
									// over the changed list.
									if (StringHelper.IsEqual(location.Label, bedName))
									{
										unit.Locations.Clear();
										unit.Locations.Add(location);
										return clone;
									}
								}
							}
							// The unit exists but none of its beds carries the label.
							return null;
						}
					}
					// Only the first institution with the name is searched; if it lacks the unit,
					// the result is null.
					break;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the template events once. Three urgent alarms carry a numeric image and a wave
		/// image with one overlay, each read from embedded text, and form the attachable set. The
		/// rest are lab results, a provider note, and three plain events.
		/// </summary>
		private void InitializeDefaultEvents()
		{
			EventInfo tachyEvent = new EventInfo(Guid.NewGuid());
			tachyEvent.Actions.Add(EventActions.Play, String.Empty);
			tachyEvent.Actions.Add(EventActions.Snooze, String.Empty);
			tachyEvent.Actions.Add(EventActions.SnoozeDuration, @"15");
			tachyEvent.Actions.Add(EventActions.Fetch, @"1000");
			tachyEvent.Actions.Add(EventActions.Relink, String.Empty);
			// Zone and Institution are overwritten by GenerateRandomEvent whenever it picks a bed
			// for the event.
			tachyEvent.Zone = ZoneName;
			tachyEvent.EventRingtoneId = Guid.Empty;
			tachyEvent.Institution = InstitutionName;
			tachyEvent.Kind = EventKinds.Urgent;
			tachyEvent.Severity = EventSeverities.HighUrgencyLevel;
			tachyEvent.Priority = 2;
			tachyEvent.Text = "✱✱✱xTachy 162>140";
			tachyEvent.VibrateDuration = 0;

			ImageInfo tachyImage = new ImageInfo() { LayoutFormat = ImageLayoutFormats.NumericImage, ImageString = this.GetImageString("TachyNumericImage") };
			ImageInfo tachyWaveImage = new ImageInfo() { LayoutFormat = ImageLayoutFormats.WavesImage, ScrollCenter = 0.383068377f, ImageString = this.GetImageString("TachyWaveImage") };
			tachyWaveImage.OverlayStrings.Add(this.GetImageString("TachyOverlayImage"));
			// Image order is kept as added: numeric image first, wave image second.
			tachyEvent.Images.Add(tachyImage);
			tachyEvent.Images.Add(tachyWaveImage);

			EventInfo abpEvent = new EventInfo(Guid.NewGuid());
			abpEvent.Actions.Add(EventActions.Play, String.Empty);
			abpEvent.Actions.Add(EventActions.Snooze, String.Empty);
			abpEvent.Actions.Add(EventActions.SnoozeDuration, @"15");
			abpEvent.Actions.Add(EventActions.Fetch, @"1000");
			abpEvent.Actions.Add(EventActions.Relink, String.Empty);
			abpEvent.Zone = ZoneName;
			abpEvent.EventRingtoneId = Guid.Empty;
			abpEvent.Institution = InstitutionName;
			abpEvent.Kind = EventKinds.Urgent;
			abpEvent.Severity = EventSeverities.HighUrgencyLevel;
			abpEvent.Priority = 1;
			abpEvent.Text = "✱✱✱ ABP Disconnect";
			abpEvent.VibrateDuration = 0;

			ImageInfo abpImage = new ImageInfo() { LayoutFormat = ImageLayoutFormats.NumericImage, ImageString = this.GetImageString("AbpNumericImage") };
			ImageInfo abpWaveImage = new ImageInfo() { LayoutFormat = ImageLayoutFormats.WavesImage, ScrollCenter = 0.854214072f, ImageString = this.GetImageString("AbpWaveImage") };
			abpWaveImage.OverlayStrings.Add(this.GetImageString("AbpOverlayImage"));
			abpEvent.Images.Add(abpImage);
			abpEvent.Images.Add(abpWaveImage);

			EventInfo stMultiEvent = new EventInfo(Guid.NewGuid());
			stMultiEvent.Actions.Add(EventActions.Play, String.Empty);
			stMultiEvent.Actions.Add(EventActions.Snooze, String.Empty);
			stMultiEvent.Actions.Add(EventActions.SnoozeDuration, @"15");
			stMultiEvent.Actions.Add(EventActions.Fetch, @"1000");
			stMultiEvent.Actions.Add(EventActions.Relink, String.Empty);
			stMultiEvent.Zone = ZoneName;
			stMultiEvent.EventRingtoneId = Guid.Empty;
			stMultiEvent.Institution = InstitutionName;
			stMultiEvent.Kind = EventKinds.Urgent;
			stMultiEvent.Priority = 1;
			stMultiEvent.Severity = EventSeverities.MediumUrgencyLevel;
			stMultiEvent.Text = "✱✱ST Multi V3 ,V4";
			stMultiEvent.VibrateDuration = 0;

			ImageInfo stMultiImage = new ImageInfo() { LayoutFormat = ImageLayoutFormats.NumericImage, ImageString = this.GetImageString("StMultiNumericImage") };
			ImageInfo stMultiImageWaveImage = new ImageInfo() { LayoutFormat = ImageLayoutFormats.WavesImage, ScrollCenter = 0.754527211f, ImageString = this.GetImageString("StMultiWaveImage") };
			stMultiImageWaveImage.OverlayStrings.Add(this.GetImageString("StMultiOverlayImage"));
			stMultiEvent.Images.Add(stMultiImage);
			stMultiEvent.Images.Add(stMultiImageWaveImage);

			// Same action set as the alarms, but non-urgent and without images, so it is not in
			// the attachable pool.
			EventInfo rlEvent = new EventInfo()
			{
				EventId = Guid.NewGuid(),
				Zone = ZoneName,
				EventRingtoneId = Guid.Empty,
				Institution = InstitutionName,
				Kind = EventKinds.NonUrgent,
				Priority = 0,
				Severity = EventSeverities.Informational,
				Text = "RL Lead Off",
				VibrateDuration = 0,
			};
			rlEvent.Actions.Add(EventActions.Play, String.Empty);
			rlEvent.Actions.Add(EventActions.Snooze, String.Empty);
			rlEvent.Actions.Add(EventActions.SnoozeDuration, @"15");
			rlEvent.Actions.Add(EventActions.Fetch, @"1000");
			rlEvent.Actions.Add(EventActions.Relink, String.Empty);

			// Has no Zone and lacks the SnoozeDuration and Relink actions that the alarm templates
			// carry.
			EventInfo badLeadEvent = new EventInfo()
			{
				EventId = Guid.NewGuid(),
				EventRingtoneId = Guid.Empty,
				Institution = InstitutionName,
				Kind = EventKinds.Communication,
				Priority = 0,
				Severity = EventSeverities.NoAlarm,
				Text = "Bathroom Assist",
				VibrateDuration = 0,
			};
			badLeadEvent.Actions.Add(EventActions.Play, String.Empty);
			badLeadEvent.Actions.Add(EventActions.Snooze, String.Empty);
			badLeadEvent.Actions.Add(EventActions.Fetch, @"1000");

			// Carries only the Play action.
			EventInfo MewsScoreEvent = new EventInfo()
			{
				EventId = Guid.NewGuid(),
				EventRingtoneId = Guid.Empty,
				Institution = InstitutionName,
				Kind = EventKinds.Urgent,
				Priority = 0,
				Severity = EventSeverities.SevereUrgencyLevel,
				Text = "EWS Score (9)",
				VibrateDuration = 0,
			};
			MewsScoreEvent.Actions.Add(EventActions.Play, String.Empty);

			// Lab templates put their report in Text, one result per line, under a Header title;
			// they form the LabResultEvent pool.
			EventInfo ChemEvent = new EventInfo()
			{
				EventId = Guid.NewGuid(),
				EventRingtoneId = Guid.Empty,
				Institution = InstitutionName,
				Kind = EventKinds.LabResult,
				Text = "MRN: 123456\nPatient Number: 6325\nLactate - 2.0 mmol/l\nGlucose - 85 mg/dl",
				Header = "Chemistry",
				VibrateDuration = 0,
			};
			ChemEvent.Actions.Add(EventActions.Play, String.Empty);

			EventInfo ToxicologyEvent = new EventInfo()
			{
				EventId = Guid.NewGuid(),
				EventRingtoneId = Guid.Empty,
				Institution = InstitutionName,
				Kind = EventKinds.LabResult,
				Text = "MRN: 222444\nHydrocodone Negative <50 ng/mL\nCodeine Positive 82 ng/mL",
				Header = "Toxicology",
				VibrateDuration = 0,
			};
			ToxicologyEvent.Actions.Add(EventActions.Play, String.Empty);

			EventInfo CbcEvent = new EventInfo()
			{
				EventId = Guid.NewGuid(),
				EventRingtoneId = Guid.Empty,
				Institution = InstitutionName,
				Kind = EventKinds.LabResult,
				Text = "MRN: 221555\nWBC - 3.7 L\nRBC - 4.02 L\nHemoglobin - 14.4\nHematocrit - 40.9\nMCV - 102 H\nMCH - 35.7 H\nPlatelets - 82 L",
				Header = "Complete Blood Count",
				VibrateDuration = 0,
			};
			CbcEvent.Actions.Add(EventActions.Play, String.Empty);

			const string metoprololInstructions = "5mg Metoprolol IV x 1 now and then 2.5mg Metoprolol IV q 6 H for increased HR. Do not give dose if HR < 50.";
			// Built by the helper with empty values for the two string arguments after the zone;
			// only institution, zone and note text are set.
			EventInfo notFound = EventMessageHelper.CreateProviderNoteEvent(Guid.NewGuid(), InstitutionName, ZoneName, string.Empty, string.Empty, metoprololInstructions);

			// The same instances go into both lists, so changes GenerateRandomEvent makes to an
			// attachable template also show through _preparedEvents.
			_attachableEvents.Add(tachyEvent);
			_attachableEvents.Add(abpEvent);
			_attachableEvents.Add(stMultiEvent);
			_preparedEvents.AddRange(_attachableEvents);
			_preparedEvents.Add(rlEvent);
			_preparedEvents.Add(badLeadEvent);
			_preparedEvents.Add(MewsScoreEvent);

			_labResultEvents.Add(ChemEvent);
			_labResultEvents.Add(ToxicologyEvent);
			_labResultEvents.Add(CbcEvent);

			_providerNoteEvents.Add(notFound);
		}

		/// <summary>
		/// Creates the demo user and eight contacts. Each contact is assigned to one of two
		/// institution objects that share a name but hold different zones; one contact is assigned
		/// to both.
		/// </summary>
		private void InitializeDefaultContacts()
		{
			EventZone icu = new EventZone(ZoneName);
			EventZone tele3 = new EventZone(ZoneName2);
			EventInstitution icuInstitution = new EventInstitution(InstitutionName);
			EventInstitution tele3Institution = new EventInstitution(InstitutionName);
			icuInstitution.Zones.Add(icu);
			tele3Institution.Zones.Add(tele3);

			// The demo user takes the fixed id here. HandleGenericRequest later overwrites it with
			// the authenticated id.
			_currentUser.Id = CurrentUserId;
			_currentUser.DisplayName = UserDisplayName;
			_currentUser.IsConnected = true;
			_currentUser.Assignments.Add(icuInstitution);
			_currentUser.DeviceType = MobileDeviceTypes.SpectraLink8450;
			const string contactId1 = "4d6a7f22-6a67-4a89-b9f0-c02989464aba";
			EventUser contact1 = new EventUser()
			{
				DisplayName = ContactDisplayName1,
				Id = new Guid(contactId1),
				UserStatus = UserStatuses.Available,
				Number = "1238",
				DeviceType = MobileDeviceTypes.SpectraLink8450
			};
			contact1.Assignments.Add(icuInstitution);
			const string contactId2 = "d652acee-0b89-4c24-89ad-43f3d0a70ced";
			EventUser contact2 = new EventUser()
			{
				DisplayName = ContactDisplayName2,
				Id = new Guid(contactId2),
				UserStatus = UserStatuses.Available,
				Number = "0004",
				DeviceType = MobileDeviceTypes.SpectraLink8450
			};
			contact2.Assignments.Add(icuInstitution);
			const string contactId3 = "4a01efac-89bc-49a1-ad85-894e7f41b783";
			EventUser contact3 = new EventUser()
			{
				DisplayName = ContactDisplayName3,
				Id = new Guid(contactId3),
				UserStatus = UserStatuses.Busy,
				Number = "1234",
				DeviceType = MobileDeviceTypes.SpectraLink8450
			};
			contact3.Assignments.Add(icuInstitution);
			const string contactId4 = "4a01efac-89bc-49a1-ad85-894e7f41b784";
			EventUser contact4 = new EventUser()
			{
				DisplayName = ContactDisplayName4,
				Id = new Guid(contactId4),
				UserStatus = UserStatuses.Available,
				DeviceType = MobileDeviceTypes.SpectraLink8450
			};
			contact4.Assignments.Add(tele3Institution);
			const string contactId5 = "4a01efac-89bc-49a1-ad85-894e7f41b785";
			EventUser contact5 = new EventUser()
			{
				DisplayName = ContactDisplayName5,
				Id = new Guid(contactId5),
				UserStatus = UserStatuses.Available,
				DeviceType = MobileDeviceTypes.NurseConnect
			};
			contact5.Assignments.Add(tele3Institution);
			const string contactId6 = "4a01efac-89bc-49a1-ad85-894e7f41b786";
			EventUser contact6 = new EventUser()
			{
				DisplayName = ContactDisplayName6,
				Id = new Guid(contactId6),
				UserStatus = UserStatuses.Busy,
				Number = "1982",
				DeviceType = MobileDeviceTypes.NurseConnect
			};
			contact6.Assignments.Add(tele3Institution);
			const string contactId7 = "2131b05a-a6d3-422d-9cee-d44ba88ae5d1";
			EventUser contact7 = new EventUser()
			{
				DisplayName = ContactDisplayName7,
				Id = new Guid(contactId7),
				UserStatus = UserStatuses.Available,
				Number = "1488",
				DeviceType = MobileDeviceTypes.NurseConnect
			};
			contact7.Assignments.Add(icuInstitution);
			contact7.Assignments.Add(tele3Institution);
			const string contactId8 = "b5ca1455-8080-4e65-9c5d-b6349551cff6";
			EventUser contact8 = new EventUser()
			{
				DisplayName = ContactDisplayName8,
				Id = new Guid(contactId8),
				UserStatus = UserStatuses.Busy,
				Number = "1776",
				DeviceType = MobileDeviceTypes.NurseConnect
			};
			contact8.Assignments.Add(tele3Institution);

			// This order sets the indexes other code relies on. Index 0 is the demo user, which
			// chat generation and the delegate list skip, and CreateDefaultTopology places entries
			// 1 to 8 into roles by position. The nine entries match NumberOfDefaultUsers, the
			// count ManageDemoModeUsers trims back to.
			_contacts.Add(_currentUser);
			_contacts.Add(contact1);
			_contacts.Add(contact2);
			_contacts.Add(contact4);
			_contacts.Add(contact5);
			_contacts.Add(contact7);
			_contacts.Add(contact8);
			_contacts.Add(contact3);
			_contacts.Add(contact6);
		}

		/// <summary>
		/// Used for populating topology for mine communication, staff assignment info, and provider notes
		/// </summary>
		/// <param name="delegatedRoles"></param>
		/// <returns></returns>
		private EventInstitution GetAssignmentsTopology(bool delegatedRoles)
		{
			// Builds a fresh institution holding only what the current user is tied to. A unit
			// role is copied by name, without users, when the user is in it. A bed is kept when
			// the user holds a role there or it is a favorite in its unit. A unit is kept if it
			// keeps any role or bed.
			EventInstitution response = new EventInstitution(InstitutionName);

			// Zones from every topology institution are merged into this single response
			// institution.
			foreach (EventInstitution easyTouchDemoTopologyDataInstitution in _topology)
			{
				foreach (EventZone unit in easyTouchDemoTopologyDataInstitution.Zones)
				{
					EventZone tempUnit = new EventZone(unit.Name);
					tempUnit.Aliases.AddRange(unit.Aliases);
					if (NotificationsIncluded)
					{
						foreach (EventRole unitRole in unit.Roles)
						{
							if (unitRole.UserList.Exists(x => x.Id == _currentUser.Id))
							{
								tempUnit.Roles.Add(new EventRole(unitRole.Name));
							}
						}
					}
					foreach (EventLocation location in unit.Locations)
					{
						// The deep copy lets the roles be cleared without touching the shared
						// topology bed.
						EventLocation clone = CopyHelper.DeepCopy(location);
						clone.Roles.Clear();
						if (NotificationsIncluded)
						{
							foreach (EventRole locationRole in location.Roles)
							{
								if (locationRole.UserList.Exists(x => x.Id == _currentUser.Id))
								{
									clone.Roles.Add(new EventRole(locationRole.Name));
								}
							}
						}
						HashSet<string> locationLabels;
						// Example: a bed where the user is Buddy Nurse is kept with that one role
						// name, and a favorite bed with no role for the user is kept with an empty
						// role list.
						if (clone.Roles.Count > 0 || (_favoriteBedsByUnit.TryGetValue(unit.Name, out locationLabels) && locationLabels.Contains(clone.Label)))
						{
							tempUnit.Locations.Add(clone);
						}
					}
					if (tempUnit.Roles.Count > 0 || tempUnit.Locations.Count > 0)
					{
						response.Zones.Add(tempUnit);
					}
				}
			}
			// In delegated mode, each kept bed's roles are replaced by the single Delegated role
			// name; unit roles are left as built.
			if (delegatedRoles)
			{
				foreach (EventZone responseInstitution in response.Zones)
				{
					foreach (EventLocation location in responseInstitution.Locations)
					{
						location.Roles.Clear();
						location.Roles.Add(DelegatedRole);
					}
				}
			}
			return response;
		}

		/// <summary>
		/// Lists every topology unit, unlike GetAssignmentsTopology. Each unit role is flagged by
		/// whether the current user holds it, and beds are added only for the requested units.
		/// </summary>
		private List<AssignmentInstitution> GetStaffAssignmentsList(IEnumerable<string> expandedUnits)
		{
			List<AssignmentInstitution> response = new List<AssignmentInstitution>();
			foreach (EventInstitution easyTouchDemoTopologyDataInstitution in _topology)
			{
				AssignmentInstitution assignmentInstitution = new AssignmentInstitution();
				assignmentInstitution.Id = easyTouchDemoTopologyDataInstitution.Name;
				assignmentInstitution.Name = easyTouchDemoTopologyDataInstitution.Name;
				foreach (EventZone unit in easyTouchDemoTopologyDataInstitution.Zones)
				{
					AssignmentUnit assignmentUnit = new AssignmentUnit();
					assignmentUnit.Id = unit.Name;
					assignmentUnit.Name = unit.Name;
					if (NotificationsIncluded)
					{
						foreach (EventRole unitRole in unit.Roles)
						{
							AssignmentUnitRole assignmentUnitRole = new AssignmentUnitRole();
							assignmentUnitRole.Id = unitRole.Name;
							assignmentUnitRole.Name = unitRole.Name;
							assignmentUnitRole.IsAssigned = unitRole.UserList.Exists(x => x.Id == _currentUser.Id);
							assignmentUnit.UnitRoles.Add(assignmentUnitRole);
						}
					}

					if (NotificationsIncluded)
					{
						// Location role choices come from the unit's first bed only, so every bed
						// in a unit is taken to offer the same roles; a unit with no beds lists
						// none.
						EventLocation firstLocation = unit.Locations.FirstOrDefault();
						if (firstLocation != null)
						{
							foreach (string locationRole in firstLocation.RoleNames)
							{
								AssignmentLocationRole assignmentLocationRole = new AssignmentLocationRole();
								assignmentLocationRole.Id = locationRole;
								assignmentLocationRole.Name = locationRole;
								assignmentUnit.LocationRoles.Add(assignmentLocationRole);
							}
						}
					}
					// Ids are unit names. Units not in expandedUnits come back with
					// LocationsIncluded false and no beds.
					assignmentUnit.LocationsIncluded = expandedUnits.Contains(assignmentUnit.Id);
					if (assignmentUnit.LocationsIncluded)
					{
						foreach (EventLocation location in unit.Locations)
						{
							AssignmentLocation assignmentLocation = new AssignmentLocation();
							assignmentLocation.Id = location.Label;
							assignmentLocation.Label = location.Label;
							assignmentLocation.MobileLabel = location.MobileLabel;
							assignmentLocation.PatientDisplayName = location.Patient.DisplayName;
							assignmentLocation.PatientId = location.Patient.PatientId;
							HashSet<string> favoriteBeds;
							// A bed is a favorite when its label is in its own unit's favorite
							// set.
							assignmentLocation.IsFavorite = _favoriteBedsByUnit.TryGetValue(unit.Name, out favoriteBeds) && favoriteBeds.Contains(assignmentLocation.Id);
							assignmentUnit.Locations.Add(assignmentLocation);
							if (NotificationsIncluded)
							{
								foreach (EventRole locationRole in location.Roles)
								{
									// A bed lists only the names of roles that include the current
									// user.
									if (locationRole.UserList.Exists(x => x.Id == _currentUser.Id))
									{
										assignmentLocation.AssignedRoles.Add(locationRole.Name);
									}
								}
							}
						}
					}
					assignmentInstitution.Units.Add(assignmentUnit);
				}
				response.Add(assignmentInstitution);
			}
			return response;
		}

		/// <summary>
		/// Used to generate a random event, does so based off the universal list provided in initialization that is set up for demo mode.
		/// </summary>
		/// <param name="eventType">the event type to be generated</param>
		/// <param name="randomTime">whether or not to randomize the received time of the event</param>
		/// <param name="assignmentsRequired"></param>
		/// <returns></returns>
		public EventInfo GenerateRandomEvent(DemoEventType eventType = DemoEventType.Default, bool randomTime = false, bool assignmentsRequired = true)
		{
			// Maps each bed the current user is assigned to, or has marked favorite, to its unit
			// name. With assignmentsRequired false the map stays empty, and the event keeps the
			// location fields it already had.
			Dictionary<EventLocation, string> locations = new Dictionary<EventLocation, string>();
			if (assignmentsRequired)
			{
				foreach (EventZone unit in GetAssignmentsTopology(false).Zones)
				{
					foreach (EventLocation location in unit.Locations)
					{
						locations[location] = unit.Name;
					}
				}
				// No assigned or favorite beds means no event; the startup generators check for
				// null before storing.
				if (locations.Count == 0)
				{
					return null;
				}
			}
			
			// The lock covers the random picks and the changes made to the shared template.
			lock (_lock)
			{
				EventInfo response;
				switch (eventType)
				{
					case DemoEventType.AttachableEvent:
						// The chosen template itself is changed in place and returned without
						// copying, so a later call overwrites its fields. Callers that keep the
						// event take a deep copy first.
						response = _attachableEvents[_random.Next(_attachableEvents.Count)];
						break;
					case DemoEventType.LabResultEvent:
						response = _labResultEvents[_random.Next(_labResultEvents.Count)];
						break;
					case DemoEventType.ProviderNote:
						response = _providerNoteEvents[_random.Next(_providerNoteEvents.Count)];
						break;
					default:
						response = _preparedEvents[_random.Next(_preparedEvents.Count)];
						break;

				}
				if (locations.Count != 0)
				{
					// A random entry of the bed map supplies the bed label, unit name, aliases and
					// patient for the event.
					KeyValuePair<EventLocation, string> location = locations.ElementAt(_random.Next(locations.Count));
					response.Location = location.Key.Label;
					response.MobileLocation = response.Location;
					response.Zone = location.Value;
					response.Institution = InstitutionName;
					response.LocationAliases = location.Key.AliasNames;
					response.PatientDisplayName = location.Key.Patient.DisplayName;
					response.PatientUniqueId = location.Key.Patient.PatientId;
				}
				// A new id on each call keeps copies of one template distinct.
				response.EventId = Guid.NewGuid();
				if (randomTime)
				{
					// Next(43200) yields 0 to 43199 seconds, so the event falls up to just under
					// twelve hours in the past; both timestamps shift by the same offset.
					TimeSpan randomOffset = TimeSpan.FromSeconds(_random.Next(HalfDayInSeconds));
					response.ReceiveDate = DateTimeOffset.UtcNow.Subtract(randomOffset);
					response.EventTime = DateTimeOffset.Now.Subtract(randomOffset);
				}
				else
				{
					// ReceiveDate is taken in UTC and EventTime in local time.
					response.ReceiveDate = DateTimeOffset.UtcNow;
					response.EventTime = DateTimeOffset.Now;
				}
				response.SequenceId = _provider.GetNextSequenceId();
				return response;
			}
		}

		/// <summary>
		/// Used to generate a random chat message, will sometimes send an event or provider note
		/// </summary>
		/// <returns></returns>
		public ChatMessage GenerateRandomChatMessage()
		{
			// Next(1, Count) starts at 1, skipping the demo user at index 0, so the sender is
			// always another contact.
			EventUser recipient = _contacts[_random.Next(1, _contacts.Count)];
			int messageIndex = _random.Next(this.SampleChatMessages.Length);
			string message = this.SampleChatMessages[messageIndex];
			ChatMessage response = new ChatMessage
			{
				SequenceId = _provider.GetNextSequenceId(),
				SenderId = recipient.Id,
				SenderName = recipient.DisplayName,
				Message = message,
				DateTime = DateTimeOffset.Now
			};
			// Every generated chat goes to the fixed demo user id.
			response.Recipients.Add(CurrentUserId);
			// Reuses the conversation the provider already knows for this message; an empty id
			// means none exists, so a new one is made.
			response.ConversationId = _provider.GetConversationId(response);
			if (response.ConversationId == Guid.Empty)
			{
				response.ConversationId = Guid.NewGuid();
			}
			// Index 0 attaches a random attachable alarm, serialized and base64 encoded.
			// Assignments are not required, so this works even when the user has no beds.
			if (messageIndex == MessageWithEventIndex)
			{
				EventInfo expectedEvent = GenerateRandomEvent(DemoEventType.AttachableEvent, false, false);
				response.ContentType = MessageContentTypes.Event;
				response.Content = Convert.ToBase64String(Singleton.Parser.GetEventObjectBinary(expectedEvent, false));
			}
			else if (messageIndex == MessagwWithProviderNoteIndex)
			{
				// Index 1 has empty text. It carries a provider note when notifications are on,
				// and otherwise has its text replaced so it is not sent empty.
				if (NotificationsIncluded)
				{
					EventInfo expectedProviderNote = GenerateRandomEvent(DemoEventType.ProviderNote, false, false);
					response.ContentType = MessageContentTypes.ProviderNote;
					response.Content = Convert.ToBase64String(Singleton.Parser.GetEventObjectBinary(expectedProviderNote, false));
					response.AttachedProviderNoteId = expectedProviderNote.EventId;
				}
				else //if can't get provider note send regular text message
				{
					response.Message = "Hi";
				}
			}
			return response;
		}

		/// <summary>
		/// Used to generate an authentication response, will successfully authenitcate if the given credentials are correct
		/// </summary>
		/// <param name="authRequest"></param>
		/// <returns></returns>
		public EventAuthenticationResponse GenerateAuthenticationResponse(EventAuthenticationRequest authRequest)
		{
			// User id, display name and current sequence id are filled whatever the outcome; only
			// Result tells a failed login apart.
			EventAuthenticationResponse response = new EventAuthenticationResponse(authRequest.RequestId, new EventResult())
			{
				UserId = CurrentUserId,
				UserDisplayName = UserDisplayName,
				CurrentNumericId = _provider.GetCurrentSequenceId()
			};

			// Only the password decides success; the user name is never checked against a list.
			if (!StringHelper.IsExactlyEqual(authRequest.Password, DemoUserPassword))
			{
				response.Result.Result = EventResults.CredentialFailed;
			}
			else
			{
				// Any user name other than the no-notification one, as judged by IsEqual, turns
				// notifications back on. This must happen before CreateDefaultTopology for roles
				// to be left out of the topology it builds.
				this.NotificationsIncluded = !StringHelper.IsEqual(authRequest.Username, "NoNotification");
				response.ExcludedFeatures = this.NotificationsIncluded ? ExcludedFeatures.None : ExcludedFeatures.StaffAssignments;
			}
			return response;
		}

		/// <summary>
		/// Used for generating an assignment response, an assignment response describes the topology that is usesd for provider notes as well as the message center.
		/// </summary>
		/// <param name="requestId"></param>
		/// <param name="areAssignmentsDelegated"></param>
		/// <returns></returns>
		public GetMyAssignmentsResponse GenerateAssignmentResponse(string requestId, bool areAssignmentsDelegated)
		{
			GetMyAssignmentsResponse response = new GetMyAssignmentsResponse(requestId);
			EventInstitution eventInstitution = GetAssignmentsTopology(areAssignmentsDelegated);
			// AssignedZones gets a deep copy, so removing role-less units from it does not also
			// remove them from AssignedLocations.
			response.AssignedZones.Add(CopyHelper.DeepCopy(eventInstitution));
			// Example: a unit kept only for a favorite bed has no roles, so it drops out of
			// AssignedZones but still appears in AssignedLocations.
			response.AssignedZones.ForEach(inst => inst.Zones.RemoveAll(unit => unit.Roles.Count == 0));
			response.AssignedLocations.Add(eventInstitution);
			return response;
		}

		/// <summary>
		/// Used to generate the provider note locations response, which populates the locations allowed when creating a provider note
		/// </summary>
		/// <param name="requestId"></param>
		public GetProviderNoteLocationsResponse GenerateProviderNoteLocationsResponse(string requestId)
		{
			GetProviderNoteLocationsResponse response = new GetProviderNoteLocationsResponse(requestId);
			// Beds for provider notes are the same assigned and favorite beds, without delegated
			// role names.
			EventInstitution eventInstitution = GetAssignmentsTopology(false);
			response.Locations.Add(eventInstitution);
			return response;
		}

		/// <summary>
		/// Used to generate response when requesting pateint events
		/// </summary>
		/// <param name="request"></param>
		/// <param name="generateAtLeastOne"></param>
		/// <returns></returns>
		public PatientEventsResponse GeneratePatientsEventsResponse(PatientEventsRequest request, bool generateAtLeastOne = false)
		{
			// The comparer orders events by EventId, largest first. BinarySearch with it returns
			// the complement of the insert position when an id is absent, which keeps Events
			// sorted.
			GenericComparer<EventInfo> descendingePatientComparer = new GenericComparer<EventInfo>((x, y) => y.EventId.CompareTo(x.EventId));
			PatientEventsResponse response = new PatientEventsResponse
			{
				RequestId = request.RequestId
			};
			//heres some junk info for getting the patient bed:
			string bedLabel = string.Empty;
			// These stay empty when no bed holds the patient, so the generated events then carry
			// empty location and patient fields.
			string unitName = string.Empty;
			string institutionName = string.Empty;
			string patientName = string.Empty;
			string patiendId = string.Empty;
			// Finds the first bed whose patient id matches, copies its labels and patient data,
			// and merges the events the provider has stored for that bed into the response.
			Action findLocationForPatient = () =>
			{
				foreach (EventInstitution inst in _topology)
				{
					foreach (EventZone unit in inst.Zones)
					{
						foreach (EventLocation location in unit.Locations)
						{
							if (StringHelper.IsEqual(location.Patient.PatientId, request.PatientId))
							{
								bedLabel = location.Label;
								unitName = unit.Name;
								institutionName = inst.Name;
								patientName = location.Patient.DisplayName;
								patiendId = location.Patient.PatientId;
								foreach (EventInfo eventInfo in _provider.GetEventsForLocation(bedLabel, institutionName))
								{
									int descendingeIndex = response.Events.BinarySearch(eventInfo, descendingePatientComparer);
									// The complement of the search result is the sorted insert
									// position.
									response.Events.Insert(~descendingeIndex, eventInfo);
								}
								return;
							}
						}
					}
				}
			};
			findLocationForPatient();
			//heres real code
			EventInfoList eventToReturn;
			// Events are generated only on the first request for a patient id; later requests
			// reuse the cached list, so ids stay valid for EventRequest lookups.
			if (!_patientIdToEvents.TryGetValue(request.PatientId, out eventToReturn))
			{
				eventToReturn = new EventInfoList();
				// Next(10) gives 0 to 9 events, so generateAtLeastOne raises the range to 1 to 10;
				// performance mode uses 300, or 301.
				int numberOfEvents = IsPerformanceMode ? NumberOfPatientsEventsPerformance : _random.Next(NumberOfPatientsEvents);
				if (generateAtLeastOne)
				{
					numberOfEvents++;
				}
				for (int i = 0; i < numberOfEvents; i++)
				{
					// The deep copy is needed because GenerateRandomEvent returns the shared
					// template.
					EventInfo evt = CopyHelper.DeepCopy(GenerateRandomEvent(DemoEventType.Default, true, false));
					evt.Location = bedLabel;
					evt.MobileLocation = bedLabel;
					evt.Zone = unitName;
					evt.Institution = institutionName;
					evt.PatientDisplayName = patientName;
					evt.PatientUniqueId = patiendId;
					// ToArray takes a snapshot of the keys, so removing entries does not change
					// the collection being enumerated; only Relink remains.
					foreach (EventActions key in evt.Actions.Keys.ToArray())
					{
						if (key != EventActions.Relink)
						{
							evt.Actions.Remove(key);
						}
					}
					eventToReturn.Add(evt);
					// Registers the event by id so GetMatchingDemoEvent can return it later.
					_eventIdIdToPatientEvents[evt.EventId] = evt;
				}
				_patientIdToEvents[request.PatientId] = eventToReturn;
			}
			foreach (EventInfo eventInfo in eventToReturn)
			{
				int descendingeIndex = response.Events.BinarySearch(eventInfo, descendingePatientComparer);
				// Events whose id is already in the response are skipped.
				if (descendingeIndex < 0)
				{
					response.Events.Insert(~descendingeIndex, eventInfo);
				}
			}
			return response;
		}

		/// <summary>
		/// Used to generate a response to message delegation page, which lists the delegates available
		/// </summary>
		/// <param name="requestId"></param>
		/// <returns></returns>
		public GetAvailableDelegatesResponse GenerateAvailableUsersResponse(string requestId)
		{
			GetAvailableDelegatesResponse response = new GetAvailableDelegatesResponse(requestId);
			// GetRange(1, Count - 1) returns every contact except the demo user at index 0,
			// including any performance users that were added.
			response.Delegates.AddRange(_contacts.GetRange(1, _contacts.Count - 1));
			return response;
		}

		/// <summary>
		/// Used for generation an event settings response
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public EventSettingsResponse GenerateSettingsResponse(EventSettingsRequest request)
		{
			EventManagementSettingsToValueDictionary managementSettings = new EventManagementSettingsToValueDictionary();
			DeviceSettingsToValueDictionary deviceSettings = new DeviceSettingsToValueDictionary();
			// Load fills fixed management values, LoadDeviceSettings reads the app setting from
			// the provider, and SaveDeviceSettings echoes the sent settings back without storing
			// them. Other request types get two empty dictionaries.
			if (request.RequestType == SettingsRequestType.Load)
			{
				managementSettings[EventManagementSettings.CheckForEventInterval] = 10.ToString();
				managementSettings[EventManagementSettings.AllowRemovingButton] = 1.ToString();
				managementSettings[EventManagementSettings.AllowReassignmentButton] = 1.ToString();
				managementSettings[EventManagementSettings.MaximumNumberOfReassignments] = 1.ToString();
				managementSettings[EventManagementSettings.MobileContactURI] = @"sip:";
			}
			else if (request.RequestType == SettingsRequestType.LoadDeviceSettings)
			{
				deviceSettings[DeviceSettings.ApplicationSettings] = _provider.GetAppStringSetting(ApplicationSettingType.SIPInfo);
			}
			else if (request.RequestType == SettingsRequestType.SaveDeviceSettings)
			{
				deviceSettings = request.DeviceSettings;
			}
			return new EventSettingsResponse(request.RequestId, managementSettings, deviceSettings);
		}

		/// <summary>
		/// Used for generation a get users response
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public GetUsersResponse GenerateGetUsersResponse(GetUsersRequest request)
		{
			GetUsersResponse response = new GetUsersResponse();
			response.RequestId = request.RequestId;
			response.RequestType = request.RequestType;
			if (request.RequestType == UsersRequestTypes.Selection)
			{
				// Results follow contact-list order. Ids with no contact are ignored, and a
				// repeated id does not repeat a user.
				IEnumerable<EventUser> newContacts = _contacts.Where(x => request.SelectedUsers.Contains(x.Id));
				response.Users.AddRange(newContacts);
			}
			else
			{
				response.Users.AddRange(_contacts);
			}
			return response;
		}

		/// <summary>
		/// Used to generate response to staff assignments or message delgation topology
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public StaffAssignmentsResponse GenerateStaffAssignmentsResponse(StaffAssignmentsGetRequest request)
		{
			StaffAssignmentsResponse response = new StaffAssignmentsResponse { RequestId = request.RequestId };
			// The requested unit ids decide which units include their beds.
			response.Institutions.AddRange(GetStaffAssignmentsList(request.RequestedUnitIds));
			return response;
		}

		/// <summary>
		/// Used to generate response to staff assignment updates
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public StaffAssignmentsResponse GenerateStaffAssignmentsResponse(StaffAssignmentsUpdateRequest request)
		{
			StaffAssignmentsResponse response = new StaffAssignmentsResponse();
			response.RequestId = request.RequestId;
			// Collects the units touched by role or favorite changes, so the response includes
			// their beds.
			HashSet<string> expandedUnitIds = new HashSet<string>();
			foreach (EventInstitution assignmentInstitution in _topology)
			{
				foreach (EventZone unit in assignmentInstitution.Zones)
				{
					foreach (AssignmentChangeUpdates unitUpdate in request.UnitUpdates)
					{
						// Unit updates are matched by unit name, and only the first matching
						// update for a unit is applied.
						if (unitUpdate.Id == unit.Name)
						{
							foreach (string assignedRoleId in unitUpdate.AssignedRoleIds)
							{
								// Role ids are role names. An id naming no role on the unit leaves
								// Find returning null, so requests must carry only existing names;
								// the user is added without checking whether it is already
								// present.
								unit.Roles.Find(x => assignedRoleId == x.Name).UserList.Add(_currentUser);
							}
							foreach (string unassignedRoleId in unitUpdate.UnassignedRoleIds)
							{
								// RemoveAll removes every entry for the current user's id from the
								// role.
								unit.Roles.Find(x => unassignedRoleId == x.Name).UserList.RemoveAll(x => x.Id == _currentUser.Id);
							}
							break;
						}
					}
					foreach (EventLocation location in unit.Locations)
					{
						// A label in both lists counts as added, because removal sits in the else
						// branch. Favorites are matched by label in every unit, so a label shared
						// by two units is marked in both.
						if (request.AddedFavoriteLocations.Contains(location.Label))
						{
							HashSet<string> locationLabels;
							if (_favoriteBedsByUnit.TryGetValue(unit.Name, out locationLabels))
							{
								locationLabels.Add(location.Label);
							}
							else
							{
								_favoriteBedsByUnit[unit.Name] = new HashSet<string> { location.Label };
							}
							expandedUnitIds.Add(unit.Name);
						}
						else if (request.RemovedFavoriteLocations.Contains(location.Label))
						{
							HashSet<string> locationLabels;
							if (_favoriteBedsByUnit.TryGetValue(unit.Name, out locationLabels))
							{
								locationLabels.Remove(location.Label);
							}
							expandedUnitIds.Add(unit.Name);
						}
						foreach (AssignmentChangeUpdates locationUpdate in request.LocationUpdates)
						{
							// Location updates are matched by bed label; the first match per bed
							// is applied, and its unit is expanded.
							if (locationUpdate.Id == location.Label)
							{
								foreach (string assignedRoleId in locationUpdate.AssignedRoleIds)
								{
									location.Roles.Find(x => assignedRoleId == x.Name).UserList.Add(_currentUser);
								}
								foreach (string unassignedRoleId in locationUpdate.UnassignedRoleIds)
								{
									location.Roles.Find(x => unassignedRoleId == x.Name).UserList.RemoveAll(x => x.Id == _currentUser.Id);
								}
								expandedUnitIds.Add(unit.Name);
								break;
							}
						}
					}
				}
			}
			response.Institutions.AddRange(GetStaffAssignmentsList(expandedUnitIds));
			return response;
		}

		/// <summary>
		/// Used for generating response to assignment delteion
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public StaffAssignmentsResponse GenerateStaffAssignmentsResponse(StaffAssignmentsClearRequest request)
		{
			StaffAssignmentsResponse response = new StaffAssignmentsResponse();
			response.RequestId = request.RequestId;
			// An empty unit list means every unit is cleared.
			bool clearingAll = request.Units.Count == 0;
			//NOTE: delegates are not cleared, since we can't remove ourselves right now in demo data
			foreach (EventInstitution assignmentInstitution in _topology)
			{
				foreach (EventZone unit in assignmentInstitution.Zones)
				{
					if (clearingAll || request.Units.Contains(unit.Name))
					{
						// Clearing a unit drops its favorites and the current user's unit and bed
						// roles; delegate entries stay.
						_favoriteBedsByUnit.Remove(unit.Name);
						unit.Roles.ForEach(x => x.UserList.RemoveAll(e => e.Id == _currentUser.Id));
						foreach (EventLocation location in unit.Locations)
						{
							location.Roles.ForEach(x => x.UserList.RemoveAll(e => e.Id == _currentUser.Id));
						}
					}
				}
			}
			return response;
		}

		/// <summary>
		/// Used for handling a generic request
		/// </summary>
		/// <param name="request"></param>
		/// <param name="currentDelegate"></param>
		/// <returns></returns>
		public IEventMessage HandleGenericRequest(GenericRequest request, EventUser currentDelegate)
		{
			// The id and status are synced first, so every role and delegate check in the handlers
			// uses the logged-in user's id.
			_currentUser.Id = _authMgr.UserId;
			_currentUser.UserStatus = _authMgr.UserStatus;
			switch (request.RequestType)
			{
				case GenericRequestTypes.TopologyRequest:
					TopologyResponse topologyResponse = new TopologyResponse(request.RequestId);
					// The response lists the live topology institutions, not copies.
					topologyResponse.InstitutionList.AddRange(_topology);
					return topologyResponse;
				case GenericRequestTypes.BedInfo:
					EventInstitution bedTopology = FindUnitOrBed(request.Institution, request.Zone, request.Location, currentDelegate);
					BedInfoResponse bedInfoResponse = new BedInfoResponse(request.RequestId);
					if (bedTopology != null)
					{
						bedInfoResponse.Institutions.Add(bedTopology);
						return bedInfoResponse;
					}
					// A bed that is not found still gets a response, marked MissingBed.
					bedInfoResponse.Result.Result = EventResults.MissingBed;
					return bedInfoResponse;
				case GenericRequestTypes.UnitInfo:
					EventInstitution unitTopology = FindUnitOrBed(request.Institution, request.Zone, string.Empty, currentDelegate);
					if (unitTopology != null)
					{
						UnitInfoResponse unitInfoResponse = new UnitInfoResponse(request.RequestId);
						unitInfoResponse.Institutions.Add(unitTopology);
						return unitInfoResponse;
					}
					// A missing unit falls out of the switch, and the method returns null.
					break;
				case GenericRequestTypes.GroupDetailsRequest:
					// Contacts are matched in list order. Each match is removed from the id list,
					// and the loop stops once the list is empty, so ids with no contact are
					// ignored.
					GuidList userIds = _provider.GetConversationGroup(request.Id);
					GroupDetailsResponse response = new GroupDetailsResponse();
					response.GroupId = request.Id;
					foreach (EventUser user in _contacts)
					{
						if (userIds.Count == 0)
						{
							break;
						}
						if (userIds.Remove(user.Id))
						{
							response.Users.Add(user);
						}
					}
					return response;
				case GenericRequestTypes.EventRequest:
					// Here request.Id is the event id. The found event is stamped with the request
					// id.
					EventInfo toReturn = GetMatchingDemoEvent(request.Id);
					if (toReturn != null)
					{
						toReturn.RequestId = request.RequestId;
					}
					return toReturn;
				default:
					break;
			}
			return null;
		}

		/// <summary>
		/// Gets a demo event by id, either from the generated patient events or from the embedded demo resources.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public EventInfo GetMatchingDemoEvent(Guid id)
		{
			// Generated patient events are checked first, before any resource is read.
			EventInfo cached;
			if (_eventIdIdToPatientEvents.TryGetValue(id, out cached))
			{
				return cached;
			}
			Assembly assemblyFromType = Assembly.GetAssembly(typeof(CareTouchDemoCommunicationMgr));
			// Takes the first resource whose name contains the id's default hyphenated string
			// form.
			string fullResourceName = assemblyFromType.GetManifestResourceNames().FirstOrDefault(x => x.Contains(id.ToString()));

			if (!string.IsNullOrEmpty(fullResourceName))
			{
				byte[] rawData = EmbeddedResourceHelper.GetFormattedData(assemblyFromType, fullResourceName, true);
				Exception parseError;
				// The resource is parsed as a fetch event response. A parse that yields no
				// EventInfo leads to null.
				if (Singleton.Parser.GetXmlEventObject(rawData, EventMessages.FetchEventResponse, out parseError) is EventInfo result)
				{
					// Adds an empty Relink action, the one action generated patient events keep.
					result.Actions[EventActions.Relink] = "";
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Used to generate a random challenge value
		/// </summary>
		/// <returns></returns>
		public string GenerateChallenge()
		{
			// Sixteen random bytes become 32 hex characters; any dashes the helper inserts are
			// removed.
			byte[] randomData = new byte[16];
			using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
			{
				generator.GetBytes(randomData);
			}
			return ConversionHelper.ToHexString(randomData, true).Replace("-", string.Empty);
		}

		/// <summary>
		/// Used for cotnrolling how often events are enerated from timer.
		/// </summary>
		/// <returns></returns>
		public int GenerateIntervalBetweenEvents()
		{
			lock (_lock)
			{
				// The upper bound of Random.Next is exclusive, so this returns 14 to 17.
				return _random.Next(MinEventInterval, MaxEventInterval);
			}
		}

		/// <summary>
		/// Used for controlling how often chats are generated from timer.
		/// </summary>
		/// <returns></returns>
		public int GenerateIntervalBetweenChats()
		{
			lock (_lock)
			{
				// Returns 10 to 15.
				return _random.Next(MinChatInterval, MaxChatInterval);
			}
		}

		/// <summary>
		/// Used to generate random labs from timer.
		/// </summary>
		/// <returns></returns>
		public int GenerateIntervalBetweenLabs()
		{
			lock (_lock)
			{
				// Returns 22 to 29.
				return _random.Next(MinLabInterval, MaxLabInterval);
			}
		}

		/// <summary>
		/// This is for third party developers who are using CareTouchProivder, and is needed for initializing data the client expects.
		/// </summary>
		public void SetupDataForNewUser()
		{
			// Events draw their beds from the topology as it stands before ManageDemoTopology adds
			// or trims units.
			this.GenerateInitialDemoModeEvents();
			this.ManageDemoModeUsers();
			this.ManageDemoTopology();
		}

		/// <summary>
		/// Used for generating initial events and chats that the client will receive when they log in upon startup
		/// </summary>
		public void GenerateInitialDemoModeEvents()
		{
			// Ten events and three labs normally, or 600 and 100 in performance mode.
			int numberOfEvents = IsPerformanceMode ? NumberOfInitialEventsPerformance : NumberOfInitialEvents;
			int numberOfLabs = IsPerformanceMode ? NumberOfInitialLabsPerformance : NumberOfInitialLabs;
			EventInfoList eventList = new EventInfoList();
			for (int i = 0; i < numberOfEvents; i++)
			{
				// Copied because the generator returns the shared template; a null result, when
				// the user has no beds, is skipped.
				EventInfo temp = CopyHelper.DeepCopy(GenerateRandomEvent(DemoEventType.Default, true));
				if (temp != null)
				{
					// Regular events are marked not current; lab results keep their template
					// value.
					temp.IsCurrentEvent = false;
					eventList.Add(temp);
				}
			}
			for (int i = 0; i < numberOfLabs; i++)
			{
				EventInfo temp = CopyHelper.DeepCopy(GenerateRandomEvent(DemoEventType.LabResultEvent, true));
				if (temp != null)
				{
					eventList.Add(temp);
				}
			}
			// Events and labs are handed to the provider in one batch.
			_provider.StoreEvents(eventList);
		}

		/// <summary>
		/// Used for managing performance mode specific requests for users
		/// </summary>
		public void ManageDemoModeUsers()
		{
			if (IsPerformanceMode)
			{
				// Runs only while the contact list is under 600, so a later call does not add
				// another 600.
				if (_contacts.Count < NumberOfInitialUsersPerformance)
				{
					EventZone zone = new EventZone(PerformanceZoneName);
					EventInstitution institution = new EventInstitution(InstitutionName);
					institution.Zones.Add(zone);
					for (int i = 0; i < NumberOfInitialUsersPerformance; i++)
					{
						string name = i.ToString();
						EventUser userInfo = new EventUser();
						userInfo.DisplayName = "User" + name;
						userInfo.Id = Guid.NewGuid();
						userInfo.UserStatus = UserStatuses.Available;
						// About half the users get a number.
						if (_random.Next(2) == 1)
						{
							userInfo.Number = name;
						}
						userInfo.Assignments.Add(institution);
						_contacts.Add(userInfo);
						// Users 0 to 49 each get one read message in their own new conversation.
						if (i < NumberOfInitialConversationsPerformance)
						{
							ChatMessage message = new ChatMessage
							{
								SequenceId = _provider.GetNextSequenceId(),
								Id = Guid.NewGuid(),
								ConversationId = Guid.NewGuid(),
								Message = name,
								SenderId = userInfo.Id,
								SenderName = name,
								Status = MessageStatuses.Read
							};
							message.Recipients.Add(CurrentUserId);
							_provider.StoreChatMessage(ref message, _authMgr.UserId);
						}
						else if (i == NumberOfInitialUsersPerformance - 1)
						{
							//last one has the messages:
							const string conversationName = "Long Conversation";
							// Only the last user, index 599, gets the long conversation; users 50
							// to 598 get no messages.
							userInfo.DisplayName = conversationName;
							Guid conversationId = Guid.NewGuid();
							ChatMessageList messages = new ChatMessageList();
							for (int messageCount = 0; messageCount < NumberOfTextMessagesInConversationPerformance; messageCount++)
							{
								ChatMessage message = new ChatMessage()
								{
									SequenceId = _provider.GetNextSequenceId(),
									Id = Guid.NewGuid(),
									ConversationId = conversationId,
									Message = string.Format("Hello {0}", messageCount),
									SenderId = userInfo.Id,
									SenderName = name,
									Status = MessageStatuses.Read
								};
								message.Recipients.Add(CurrentUserId);
								// The first message is stored on its own and the other 599 in one
								// batch through StoreChatMessages.
								if (messageCount == 0)
								{
									_provider.StoreChatMessage(ref message, _authMgr.UserId);
								}
								else
								{
									messages.Add(message);
								}
							}
							_provider.StoreChatMessages(messages);
						}
					}
				}
			}
			else
			{
				// Outside performance mode the list is trimmed back to the nine default contacts.
				if (_contacts.Count > NumberOfDefaultUsers)
				{
					_contacts.RemoveRange(NumberOfDefaultUsers, _contacts.Count - NumberOfDefaultUsers);
				}
			}
		}

		/// <summary>
		/// Used for managing performance mode specific requests for topology
		/// </summary>
		public void ManageDemoTopology()
		{
			// Reads index 0, so CreateDefaultTopology must have run first.
			EventInstitution institution = _topology[0];
			if (IsPerformanceMode)
			{
				// Adds 20 units of 50 beds, 1000 beds in all. The zone count guard keeps repeat
				// calls from adding them again.
				if (institution.Zones.Count < NumberOfUnitsPerformance)
				{
					for (int i = 0; i < NumberOfUnitsPerformance; i++)
					{
						// Units are named Unit0 to Unit19, each aliased to the ICU zone name.
						EventZone zone = new EventZone(PerformanceZoneName + i);
						zone.Aliases.Add(ZoneName);
						EventRole zoneRole = new EventRole(UnitRole);
						// Roles go to contact index 1, not the demo user, so these units enter the
						// assignment topology only through favorites or later assignment updates.
						zoneRole.UserList.Add(_contacts[1]);
						zone.Roles.Add(zoneRole);
						institution.Zones.Add(zone);
						for (int j = 0; j < NumberOfBedsPerUnitPerformance; j++)
						{
							// Labels follow the pattern U{unit}Bed{bed}, for example U3Bed7.
							EventLocation location = new EventLocation(string.Format("U{0}Bed{1}", i, j));
							location.MobileLabel = location.Label;
							location.Aliases.Add(new EventLocationAlias(Bed1));
							location.Patient.DisplayName = "Patient" + j;
							EventRole role = new EventRole(Role1);
							role.UserList.Add(_contacts[1]);
							location.Roles.Add(role);
							zone.Locations.Add(location);
						}
					}
				}
			}
			else
			{
				// Outside performance mode, only the first two zones, the default units, are kept.
				if (institution.Zones.Count > 2)
				{
					institution.Zones.RemoveRange(2, institution.Zones.Count - 2);
				}
			}
		}

		/// <summary>
		/// Used for generation a chat message update instance
		/// </summary>
		/// <param name="messageId"></param>
		/// <param name="senderId"></param>
		/// <param name="groupId"></param>
		/// <param name="sequenceId"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		public ChatMessageUpdate CreateChatMessageUpdate(Guid messageId, Guid senderId, Guid groupId, long sequenceId, MessageStatuses status)
		{
			// Copies the arguments into a new update; status becomes UpdateType.
			return new ChatMessageUpdate()
			{
				Id = messageId,
				SenderId = senderId,
				GroupId = groupId,
				UpdateType = status,
				SequenceId = sequenceId
			};
		}

		/// <summary>
		/// Used for creating default topology that the client will recieve after logging in.
		/// </summary>
		public void CreateDefaultTopology()
		{
			// Rebuilds the whole topology as one institution with two units of six beds each.
			// Contacts are picked by index, so the order in InitializeDefaultContacts decides who
			// holds each role.
			EventInstitution institution = new EventInstitution(InstitutionName);
			EventZone icu = new EventZone(ZoneName);
			EventZone tele3Zone = new EventZone(ZoneName2);

			EventRole icuNurse = new EventRole(Role1);
			icuNurse.UserList.Add(_contacts[1]);
			// The demo user is a Nurse only through this template, which Bed1 and Bed2 use; Bed3
			// to Bed6 use the template without the demo user.
			icuNurse.UserList.Add(_currentUser);
			icuNurse.UserList.Add(_contacts[2]);
			EventRole icuNurseTele3Nurse = new EventRole(Role1);
			icuNurseTele3Nurse.UserList.Add(_contacts[1]);
			icuNurseTele3Nurse.UserList.Add(_contacts[2]);
			EventRole buddyNurse = new EventRole(Role2);
			buddyNurse.UserList.Add(_currentUser);
			EventRole buddyNurse2 = new EventRole(Role2);
			buddyNurse2.UserList.Add(_contacts[3]);
			EventRole careTech = new EventRole(Role3);
			careTech.UserList.Add(_currentUser);
			EventRole careTech2 = new EventRole(Role3);
			careTech2.UserList.Add(_contacts[3]);

			//the below beds are used for both delegation and for holding values for patients

			EventLocation bed1 = new EventLocation(Bed1);
			bed1.MobileLabel = Bed1;
			bed1.Patient.DisplayName = Bed1Patient;
			bed1.Patient.PrimaryId = "MRN0206743";
			// GeneratePatientsEventsResponse finds a bed by this patient id.
			bed1.Patient.PatientId = "1397cb9b-8502-4c99-9664-23cc31a3bed4";
			bed1.Patient.Dob = new DateTime(1989, 06, 18);
			bed1.Number = "10001";
			EventLocationAlias alias1bed1 = new EventLocationAlias("Bed1 Bathroom");
			alias1bed1.Number = "10000";
			bed1.Aliases.Add(alias1bed1);

			EventLocation bed2 = new EventLocation(Bed2);
			bed2.MobileLabel = Bed2;
			bed2.Patient.DisplayName = Bed2Patient;
			bed2.Patient.PrimaryId = "MRN0189046";
			bed2.Patient.PatientId = "a3e32207-1636-41e5-9cd1-2a8806136dcd";
			bed2.Patient.Dob = new DateTime(1965, 01, 04);
			bed2.Number = "10002";

			EventLocation bed3 = new EventLocation(Bed3);
			bed3.MobileLabel = Bed3;
			bed3.Patient.DisplayName = Bed3Patient;
			bed3.Patient.PrimaryId = "MRN0230881";
			bed3.Patient.PatientId = "51169c29-8e8a-483b-893d-1429127ec4c8";
			bed3.Patient.Dob = new DateTime(1977, 12, 23);
			bed3.Number = "10003";

			EventLocation bed4 = new EventLocation(Bed4);
			bed4.MobileLabel = Bed4;
			bed4.Patient.DisplayName = Bed4Patient;
			bed4.Patient.PrimaryId = "MRN0550293";
			bed4.Patient.PatientId = "a6f69a86-abd4-4cc7-af27-efe13d9dc9db";
			bed4.Patient.Dob = new DateTime(1990, 02, 01);
			bed4.Number = "10004";

			EventLocation bed5 = new EventLocation(Bed5);
			bed5.MobileLabel = Bed5;
			bed5.Patient.DisplayName = Bed5Patient;
			bed5.Patient.PrimaryId = "MRN0400987";
			bed5.Patient.PatientId = "cdf87a6a-17b9-4ebf-a5f8-341900ef4dcb";
			bed5.Patient.Dob = new DateTime(1988, 11, 11);
			bed5.Number = "10005";

			EventLocation bed6 = new EventLocation(Bed6);
			bed6.MobileLabel = Bed6;
			bed6.Patient.DisplayName = Bed6Patient;
			bed6.Patient.PrimaryId = "MRN0444907";
			bed6.Patient.PatientId = "11b674d4-9f71-43b9-9b45-5c47926ff3e2";
			bed6.Patient.Dob = new DateTime(1972, 08, 06);
			bed6.Number = "10006";

			// With notifications off, no bed roles are added at all.
			if (NotificationsIncluded)
			{
				// Each bed gets deep copies, so assignment edits on one bed never reach another
				// bed sharing a template.
				bed1.Roles.Add(CopyHelper.DeepCopy(icuNurse));
				bed1.Roles.Add(CopyHelper.DeepCopy(careTech2));
				bed1.Roles.Add(CopyHelper.DeepCopy(buddyNurse2));

				bed2.Roles.Add(CopyHelper.DeepCopy(icuNurse));
				bed2.Roles.Add(CopyHelper.DeepCopy(careTech2));
				bed2.Roles.Add(CopyHelper.DeepCopy(buddyNurse2));

				bed3.Roles.Add(CopyHelper.DeepCopy(icuNurseTele3Nurse));
				// The demo user is Care Tech and Buddy Nurse on Bed3 and Bed4; Bed5 and Bed6 hold
				// contact index 3 instead.
				bed3.Roles.Add(CopyHelper.DeepCopy(careTech));
				bed3.Roles.Add(CopyHelper.DeepCopy(buddyNurse));

				bed4.Roles.Add(CopyHelper.DeepCopy(icuNurseTele3Nurse));
				bed4.Roles.Add(CopyHelper.DeepCopy(careTech));
				bed4.Roles.Add(CopyHelper.DeepCopy(buddyNurse));

				bed5.Roles.Add(CopyHelper.DeepCopy(icuNurseTele3Nurse));
				bed5.Roles.Add(CopyHelper.DeepCopy(careTech2));
				bed5.Roles.Add(CopyHelper.DeepCopy(buddyNurse2));

				bed6.Roles.Add(CopyHelper.DeepCopy(icuNurseTele3Nurse));
				bed6.Roles.Add(CopyHelper.DeepCopy(careTech2));
				bed6.Roles.Add(CopyHelper.DeepCopy(buddyNurse2));
			}

			// The second unit's beds give the demo user no role; Tele2 gets two roles with no
			// users.
			EventRole telemNurse = new EventRole(Role1);
			telemNurse.UserList.Add(_contacts[4]);
			telemNurse.UserList.Add(_contacts[5]);
			EventRole buddyNurse3 = new EventRole(Role2);
			buddyNurse3.UserList.Add(_contacts[6]);
			EventRole icuNurse2 = new EventRole(Role1);
			EventRole buddyNurse4 = new EventRole(Role2);

			EventLocation tele1 = new EventLocation(Tele1);
			tele1.Patient.DisplayName = ICU1Patient;
			tele1.Patient.PrimaryId = "MRN0206744";
			// On these beds, the patient id equals the primary id.
			tele1.Patient.PatientId = "MRN0206744";
			tele1.Number = "10020";
			tele1.Patient.Dob = new DateTime(1966, 05, 20);

			EventLocation tele2 = new EventLocation(Tele2);
			tele2.Patient.DisplayName = ICU2Patient;
			tele2.Patient.PrimaryId = "MRN4903465";
			tele2.Patient.PatientId = "MRN4903465";
			tele2.Number = "10021";

			EventLocation tele3 = new EventLocation(Tele3);
			tele3.Patient.DisplayName = ICU3Patient;
			tele3.Patient.PrimaryId = "MRN4390821";
			tele3.Patient.PatientId = "MRN4390821";

			EventLocation tele4 = new EventLocation(Tele4);
			tele4.Patient.DisplayName = ICU4Patient;
			tele4.Patient.PrimaryId = "MRN0550294";
			tele4.Patient.PatientId = "MRN0550294";
			tele4.Patient.Dob = new DateTime(1959, 09, 19);

			EventLocation tele5 = new EventLocation(Tele5);
			tele5.Patient.DisplayName = ICU5Patient;
			tele5.Patient.PrimaryId = "MRN0400988";
			tele5.Patient.PatientId = "MRN0400988";
			tele5.Patient.Dob = new DateTime(1949, 08, 11);

			EventLocation tele6 = new EventLocation(Tele6);
			tele6.Patient.DisplayName = ICU6Patient;
			tele6.Patient.PrimaryId = "MRN14448887";
			tele6.Patient.PatientId = "MRN14448887";
			if (NotificationsIncluded)
			{
				tele1.Roles.Add(CopyHelper.DeepCopy(telemNurse));
				tele1.Roles.Add(CopyHelper.DeepCopy(buddyNurse3));

				tele2.Roles.Add(CopyHelper.DeepCopy(icuNurse2));
				tele2.Roles.Add(CopyHelper.DeepCopy(buddyNurse4));

				tele3.Roles.Add(CopyHelper.DeepCopy(telemNurse));
				tele3.Roles.Add(CopyHelper.DeepCopy(buddyNurse3));

				tele4.Roles.Add(CopyHelper.DeepCopy(telemNurse));
				tele4.Roles.Add(CopyHelper.DeepCopy(buddyNurse3));

				tele5.Roles.Add(CopyHelper.DeepCopy(telemNurse));
				tele5.Roles.Add(CopyHelper.DeepCopy(buddyNurse3));

				tele6.Roles.Add(CopyHelper.DeepCopy(telemNurse));
				tele6.Roles.Add(CopyHelper.DeepCopy(buddyNurse3));
			}

			// The demo user is the unit-level role holder in the first unit only; the second
			// unit's holder is contact index 8.
			EventRole currentUserNurse = new EventRole(UnitRole);
			currentUserNurse.UserList.Add(_currentUser);
			EventRole tele3ChargeNurse = new EventRole(UnitRole);
			tele3ChargeNurse.UserList.Add(_contacts[8]);
			EventRole unitSecretary = new EventRole(UnitRole2);
			unitSecretary.UserList.Add(_contacts[8]);
			EventRole unitProvider = new EventRole(UnitRole3);
			unitProvider.UserList.Add(_contacts[7]);

			if (NotificationsIncluded)
			{
				icu.Roles.Add(CopyHelper.DeepCopy(currentUserNurse));
				icu.Roles.Add(CopyHelper.DeepCopy(unitProvider));
				icu.Roles.Add(CopyHelper.DeepCopy(unitSecretary));

				tele3Zone.Roles.Add(CopyHelper.DeepCopy(tele3ChargeNurse));
				tele3Zone.Roles.Add(CopyHelper.DeepCopy(unitProvider));
				tele3Zone.Roles.Add(CopyHelper.DeepCopy(unitSecretary));
			}
			icu.Locations.AddRange(new EventLocationList { bed1, bed2, bed3, bed4, bed5, bed6 });
			tele3Zone.Locations.AddRange(new EventLocationList { tele1, tele2, tele3, tele4, tele5, tele6 });
			institution.Zones.Add(icu);
			institution.Zones.Add(tele3Zone);
			// Clearing before adding makes a repeat call replace the topology instead of adding a
			// second institution; the favorite map is not reset.
			_topology.Clear();
			_topology.Add(institution);
		}

		/// <summary>
		/// Used to create a demo mode neolok video resposne, which will open a url to a neolook video
		/// </summary>
		/// <param name="neolookVideoGetRequest"></param>
		/// <returns></returns>
		public NeolookVideoResponse GenerateNeolookVideoResponse(NeolookVideoGetRequest neolookVideoGetRequest)
		{
			// Returns a fixed address whatever the request holds; only the request id is copied.
			return new NeolookVideoResponse
			{
				RequestId = neolookVideoGetRequest.RequestId,
				NeolookUrl = "http://www.neolooksolutions.com/video/line-of-sight"
			};
		}
		#endregion
		#region Constants

		#region Event Data
		/// <summary>
		/// Compared with the sent password in GenerateAuthenticationResponse.
		/// </summary>
		private const string DemoUserPassword = "cedemo";
		private const int DemoPingInterval = 10;
		/// <summary>
		/// Must equal the number of entries InitializeDefaultContacts adds, nine, because
		/// ManageDemoModeUsers trims back to it.
		/// </summary>
		private const int NumberOfDefaultUsers = 9;
		/// <summary>
		/// Twelve hours: 12 × 60 × 60 = 43200 seconds.
		/// </summary>
		private const int HalfDayInSeconds = 43200;
		/// <summary>
		/// Each Max value is the exclusive upper bound passed to Random.Next.
		/// </summary>
		private const int MaxEventInterval = 18;
		private const int MinEventInterval = 14;
		private const int MaxChatInterval = 16;
		private const int MinChatInterval = 10;
		private const int MaxLabInterval = 30;
		private const int MinLabInterval = 22;
		/// <summary>
		/// Indexes into SampleChatMessages that select an attachment.
		/// </summary>
		private const int MessageWithEventIndex = 0;
		private const int MessagwWithProviderNoteIndex = 1;
		#endregion
		#region Performance Constants
		/// <summary>
		/// With 50 beds per unit this gives 1000 extra beds.
		/// </summary>
		private const int NumberOfUnitsPerformance = 20;
		private const int NumberOfBedsPerUnitPerformance = 50;
		private const int NumberOfInitialEventsPerformance = 600;
		private const int NumberOfInitialLabsPerformance = 100;
		/// <summary>
		/// Also the contact-count threshold below which performance users are added.
		/// </summary>
		private const int NumberOfInitialUsersPerformance = 600;
		private const int NumberOfInitialConversationsPerformance = 50;
		private const int NumberOfTextMessagesInConversationPerformance = 600;
		private const int NumberOfPatientsEventsPerformance = 300;
		#endregion
		#region Event Data Constants
		private const int NumberOfDefaultUnits = 2;
		private const int NumberOfInitialEvents = 10;
		private const int NumberOfInitialLabs = 3;
		/// <summary>
		/// Exclusive bound of Random.Next, giving 0 to 9 events per patient.
		/// </summary>
		private const int NumberOfPatientsEvents = 10;
		#endregion
		#region Contacts List
		private const string ContactDisplayName1 = "Adams, Casey";
		private const string ContactDisplayName2 = "Brooks, Dana";
		private const string ContactDisplayName3 = "Carter, Evan";
		private const string ContactDisplayName4 = "Dalton, Fay";
		private const string ContactDisplayName5 = "Ellis, Glen";
		private const string ContactDisplayName6 = "Foster, Hope";
		private const string ContactDisplayName7 = "Grant, Ivy";
		private const string ContactDisplayName8 = "Hale, Jules";
		#endregion
		#region Disaplay Values
		private const string UserDisplayName = "Demo User";
		private const string InstitutionName = "My Institution";

		private const string ZoneName = "ICU";
		private const string ZoneName2 = "Tele 3S";

		/// <summary>
		/// Prefix for performance unit names, and the zone name of the performance users'
		/// institution.
		/// </summary>
		private const string PerformanceZoneName = "Unit";

		private const string Bed1 = "Bed1";
		private const string Bed2 = "Bed2";
		private const string Bed3 = "Bed3";
		private const string Bed4 = "Bed4";
		private const string Bed5 = "Bed5";
		private const string Bed6 = "Bed6";

		private const string Tele1 = "Tele1";
		private const string Tele2 = "Tele2";
		private const string Tele3 = "Tele3";
		private const string Tele4 = "Tele4";
		private const string Tele5 = "Tele5";
		private const string Tele6 = "Tele6";

		private const string Role1 = "Nurse";
		private const string Role2 = "Buddy Nurse";
		private const string Role3 = "Care Tech";

		private const string UnitRole = "Charge Nurse";
		private const string UnitRole2 = "Unit Secretary";
		private const string UnitRole3 = "Provider";

		/// <summary>
		/// Role name put on every bed when the assignment topology is built for delegation.
		/// </summary>
		private const string DelegatedRole = "Delegated";

		private const string Bed1Patient = "Atkins, Annabel";
		private const string Bed2Patient = "Collins, Christopher";
		private const string Bed3Patient = "Janny, Mike";
		private const string Bed4Patient = "Macunzi, Monica";
		private const string Bed5Patient = "Smith, John";
		private const string Bed6Patient = "Zue, Mariah";

		private const string ICU1Patient = "Doe, John";
		private const string ICU2Patient = "Not Admitted";
		private const string ICU3Patient = "Not Admitted";
		private const string ICU4Patient = "Togochi, Yamato";
		private const string ICU5Patient = "Sanchez, Jonnathen";
		private const string ICU6Patient = "Not Admitted";

		private const string Dash = "-";
		#endregion
		#endregion
	}
}
