// Stand-in for the hospital's CareEvent server: its topology (institutions, units, beds, patients),
// the roles users hold on units and beds, and the assignment answers built from them.
using System;
using System.Collections.Generic;
using System.Linq;
using CareEvent.EventCommunication.Model;

namespace CareEventServer
{
    public sealed partial class EventServer
    {
        private const string DelegatedRole = "Delegated";

        private readonly Dictionary<Guid, HashSet<string>> _favorites = new Dictionary<Guid, HashSet<string>>();

        private static bool Matches(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private UserData UserById(Guid id)
        {
            return _data.Users.Find(u => u.Id == id);
        }

        private UserData UserByName(string username)
        {
            return _data.Users.Find(u => Matches(u.Username, username));
        }

        private static bool Holds(RoleData role, UserData user)
        {
            return role.Users.Any(u => Matches(u, user.Username));
        }

        private static bool IsAssigned(UnitData unit, UserData user)
        {
            return unit.Roles.Any(r => Holds(r, user)) || unit.Beds.Any(b => b.Roles.Any(r => Holds(r, user)));
        }

        private bool IsFavorite(UserData user, BedData bed)
        {
            return _favorites.TryGetValue(user.Id, out var labels) && labels.Contains(bed.Label);
        }

        /// <summary>
        /// A null institution or unit name matches any.
        /// </summary>
        private (InstitutionData Institution, UnitData Unit, BedData Bed) FindBed(string institution, string unit, string label)
        {
            return (from i in _data.Institutions
                    from u in i.Units
                    from b in u.Beds
                    where Matches(b.Label, label) && (string.IsNullOrEmpty(unit) || Matches(u.Name, unit)) && (string.IsNullOrEmpty(institution) || Matches(i.Name, institution))
                    select (i, u, b)).FirstOrDefault();
        }

        private EventUser ToEventUser(UserData user)
        {
            return new EventUser
            {
                Id = user.Id,
                DisplayName = user.DisplayName,
                UserStatus = user.Status,
                IsConnected = _online.ContainsKey(user.Id),
                Number = user.Number,
                DeviceType = user.DeviceType
            };
        }

        private static EventLocation ToEventLocation(BedData bed)
        {
            var location = new EventLocation(bed.Label) { MobileLabel = bed.MobileLabel, Number = bed.Number };
            location.Patient.PatientId = bed.Patient.Id;
            location.Patient.DisplayName = bed.Patient.Name;
            location.Patient.PrimaryId = bed.Patient.PrimaryId;
            location.Patient.Dob = bed.Patient.Dob ?? DateTime.MinValue;
            location.Aliases.AddRange(bed.Aliases);
            return location;
        }

        private static EventZone NewZone(UnitData unit, IEnumerable<EventLocation> locations = null)
        {
            var zone = new EventZone(unit.Name) { Aliases = unit.Aliases.ToList() };
            zone.Locations.AddRange(locations ?? Enumerable.Empty<EventLocation>());
            return zone;
        }

        /// <summary>
        /// The roles with their users and the delegates standing in for them.
        /// </summary>
        private EventRoleList Roles(IEnumerable<RoleData> roles)
        {
            var list = new EventRoleList();
            foreach (var role in roles)
            {
                var eventRole = new EventRole(role.Name);
                foreach (var user in role.Users.Select(UserByName).Where(u => u != null))
                {
                    eventRole.UserList.Add(ToEventUser(user));
                    if (_delegates.TryGetValue(user.Id, out var delegateId))
                    {
                        eventRole.Delegates[user.Id] = ToEventUser(UserById(delegateId));
                    }
                }
                list.Add(eventRole);
            }
            return list;
        }

        private EventZone WithRoles(EventZone zone, IEnumerable<RoleData> roles)
        {
            zone.Roles = Roles(roles);
            return zone;
        }

        private EventLocation WithRoles(EventLocation location, IEnumerable<RoleData> roles)
        {
            location.Roles = Roles(roles);
            return location;
        }

        /// <summary>
        /// The institutions (all, or the one named) with the zones zoneOf gives for their units;
        /// units it gives null for and institutions left without zones are left out.
        /// </summary>
        private EventInstitutionList Institutions(Func<UnitData, EventZone> zoneOf, string institutionName = null)
        {
            var list = new EventInstitutionList();
            foreach (var i in _data.Institutions.Where(i => string.IsNullOrEmpty(institutionName) || Matches(i.Name, institutionName)))
            {
                var institution = new EventInstitution(i.Name) { Aliases = i.Aliases.ToList() };
                institution.Zones.AddRange(i.Units.Select(zoneOf).Where(z => z != null));
                if (institution.Zones.Count > 0)
                {
                    list.Add(institution);
                }
            }
            return list;
        }

        /// <summary>
        /// The beds the user holds a role on or marked as favorite, with those role names ("Delegated"
        /// while a delegate stands in), and the units the user holds a role on.
        /// </summary>
        private GetMyAssignmentsResponse MyAssignments(UserData user, string requestId)
        {
            var response = new GetMyAssignmentsResponse(requestId);
            var isDelegated = _delegates.ContainsKey(user.Id);
            response.AssignedLocations.AddRange(Institutions(unit =>
            {
                var zone = NewZone(unit);
                foreach (var bed in unit.Beds)
                {
                    var held = bed.Roles.Where(r => Holds(r, user)).Select(r => r.Name).ToList();
                    if (held.Count > 0 || IsFavorite(user, bed))
                    {
                        var location = ToEventLocation(bed);
                        location.Roles.AddRange(isDelegated ? new List<string> { DelegatedRole } : held);
                        zone.Locations.Add(location);
                    }
                }
                return zone.Locations.Count > 0 ? zone : null;
            }));
            response.AssignedZones.AddRange(Institutions(unit =>
            {
                var zone = NewZone(unit);
                zone.Roles.AddRange(unit.Roles.Where(r => Holds(r, user)).Select(r => r.Name).ToList());
                return zone.Roles.Count > 0 ? zone : null;
            }));
            return response;
        }

        /// <summary>
        /// Every unit with its roles (marked where the user holds them), and the beds of the units
        /// asked for.
        /// </summary>
        private List<AssignmentInstitution> StaffAssignments(UserData user, ICollection<string> expandedUnits)
        {
            return _data.Institutions.Select(i => new AssignmentInstitution
            {
                Id = i.Name,
                Name = i.Name,
                Units = i.Units.Select(u => new AssignmentUnit
                {
                    Id = u.Name,
                    Name = u.Name,
                    UnitRoles = u.Roles.Select(r => new AssignmentUnitRole { Id = r.Name, Name = r.Name, IsAssigned = Holds(r, user) }).ToList(),
                    LocationRoles = u.Beds.SelectMany(b => b.Roles).Select(r => r.Name).Distinct().Select(n => new AssignmentLocationRole { Id = n, Name = n }).ToList(),
                    LocationsIncluded = expandedUnits.Contains(u.Name),
                    Locations = !expandedUnits.Contains(u.Name) ? new List<AssignmentLocation>() : u.Beds.Select(b => new AssignmentLocation
                    {
                        Id = b.Label,
                        Label = b.Label,
                        MobileLabel = b.MobileLabel,
                        PatientId = b.Patient.Id,
                        PatientDisplayName = b.Patient.Name,
                        IsFavorite = IsFavorite(user, b),
                        AssignedRoles = b.Roles.Where(r => Holds(r, user)).Select(r => r.Name).ToList()
                    }).ToList()
                }).ToList()
            }).ToList();
        }

        private StaffAssignmentsResponse UpdateStaffAssignments(UserData user, StaffAssignmentsUpdateRequest request)
        {
            var response = new StaffAssignmentsResponse { RequestId = request.RequestId };
            var expanded = new HashSet<string>();
            foreach (var change in request.UnitUpdates)
            {
                var unit = _data.Institutions.SelectMany(i => i.Units).FirstOrDefault(u => Matches(u.Name, change.Id));
                if (unit == null || !ChangeRoles(unit.Roles, change, user))
                {
                    response.FailUpdates.Add(change.Id);
                }
            }
            foreach (var change in request.LocationUpdates)
            {
                var (_, unit, bed) = FindBed(null, null, change.Id);
                if (bed == null || !ChangeRoles(bed.Roles, change, user))
                {
                    response.FailUpdates.Add(change.Id);
                    continue;
                }
                expanded.Add(unit.Name);
            }
            if (!_favorites.TryGetValue(user.Id, out var favorites))
            {
                _favorites[user.Id] = favorites = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
            foreach (var label in request.AddedFavoriteLocations.Concat(request.RemovedFavoriteLocations))
            {
                var (_, unit, bed) = FindBed(null, null, label);
                if (bed == null)
                {
                    response.FailUpdates.Add(label);
                    continue;
                }
                if (request.AddedFavoriteLocations.Contains(label))
                {
                    favorites.Add(bed.Label);
                }
                else
                {
                    favorites.Remove(bed.Label);
                }
                expanded.Add(unit.Name);
            }
            response.Result = response.FailUpdates.Count == 0 ? AssignmentResultCode.Success : AssignmentResultCode.PartialFailure;
            response.Institutions = StaffAssignments(user, expanded);
            return response;
        }

        /// <summary>
        /// False when a role named in the change does not exist there.
        /// </summary>
        private static bool ChangeRoles(List<RoleData> roles, AssignmentChangeUpdates change, UserData user)
        {
            var isKnown = true;
            foreach (var roleId in change.AssignedRoleIds.Concat(change.UnassignedRoleIds))
            {
                var role = roles.Find(r => Matches(r.Name, roleId));
                if (role == null)
                {
                    isKnown = false;
                    continue;
                }
                role.Users.RemoveAll(u => Matches(u, user.Username));
                if (change.AssignedRoleIds.Contains(roleId))
                {
                    role.Users.Add(user.Username);
                }
            }
            return isKnown;
        }

        /// <summary>
        /// Takes the user off every role and favorite of the units named, or of all units.
        /// </summary>
        private StaffAssignmentsResponse ClearStaffAssignments(UserData user, StaffAssignmentsClearRequest request)
        {
            foreach (var unit in _data.Institutions.SelectMany(i => i.Units).Where(u => request.Units.Count == 0 || request.Units.Any(x => Matches(x, u.Name))))
            {
                foreach (var role in unit.Roles.Concat(unit.Beds.SelectMany(b => b.Roles)))
                {
                    role.Users.RemoveAll(u => Matches(u, user.Username));
                }
                if (_favorites.TryGetValue(user.Id, out var favorites))
                {
                    favorites.ExceptWith(unit.Beds.Select(b => b.Label));
                }
            }
            return new StaffAssignmentsResponse { RequestId = request.RequestId, Institutions = StaffAssignments(user, new List<string>()) };
        }
    }
}
