// Stand-in for the data behind the traffic service: the devices, users, incidents and position probes
// (PHS) that the gateway and the incident servers keep. Kept in one JSON data file; first incidents come
// from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace TrafficServer
{
    public class DeviceRecord
    {
        public string DeviceId { get; set; }
        public string HardwareId { get; set; }
        public string DeviceModel { get; set; }
        public string SystemVersion { get; set; }
        public string AppVersion { get; set; }
        public DateTime RegisteredUtc { get; set; }
    }

    public class UserRecord
    {
        /// <summary>Null for the users that come from the seed file.</summary>
        public string DeviceId { get; set; }
        public string DisplayName { get; set; }
        public int Submissions { get; set; }
    }

    public class IncidentRecord
    {
        public string Id { get; set; }
        public int Version { get; set; }
        public int Type { get; set; }
        public int EventCode { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime StartTimeUtc { get; set; }
        public DateTime EndTimeUtc { get; set; }
        public string Severity { get; set; }
        public string Impacting { get; set; }
        public string Source { get; set; }
        public string ShortDesc { get; set; }
        /// <summary>Device that reported it; null for seeded incidents.</summary>
        public string ReporterDeviceId { get; set; }
        /// <summary>Device of the last report or update; the incident shows that user as its contributor, and only it may cancel.</summary>
        public string ContributorDeviceId { get; set; }
        /// <summary>Contributor name for incidents without a device (seed).</summary>
        public string ContributorName { get; set; }
        public List<string> ConfirmedBy { get; set; } = new List<string>();
        public List<string> GoneBy { get; set; } = new List<string>();
        public bool Cancelled { get; set; }

        public bool IsActive(DateTime nowUtc)
        {
            return !Cancelled && EndTimeUtc > nowUtc;
        }

        /// <summary>Community grading read by the app: Neutral when new, Confirmed when confirmations lead, Questionable when gone votes lead.</summary>
        public string Accuracy()
        {
            if (ConfirmedBy.Count > GoneBy.Count) return "Confirmed";
            if (GoneBy.Count > ConfirmedBy.Count) return "Questionable";
            return "Neutral";
        }
    }

    public class PhsPoint
    {
        public string DeviceId { get; set; }
        public string VehicleId { get; set; }
        public bool UserInitiated { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Course { get; set; }
        public double SpeedMph { get; set; }
        public string Time { get; set; }
        public string Accuracy { get; set; }
        public DateTime ReceivedUtc { get; set; }
    }

    public class Store
    {
        public int NextDeviceId { get; set; } = 1001;
        public int NextIncidentId { get; set; } = 5001;
        public List<DeviceRecord> Devices { get; set; } = new List<DeviceRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<IncidentRecord> Incidents { get; set; } = new List<IncidentRecord>();
        public List<PhsPoint> PhsPoints { get; set; } = new List<PhsPoint>();

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };

        /// <summary>Reads the data file; when it does not exist yet, starts from the seed file (if any) and writes the data file.</summary>
        public static Store Load(string dataFile, string seedFile)
        {
            if (File.Exists(dataFile))
            {
                return JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile), Options);
            }
            Store store = new Store();
            if (seedFile != null && File.Exists(seedFile))
            {
                store.ApplySeed(JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(seedFile), Options), DateTime.UtcNow);
            }
            store.Save(dataFile);
            return store;
        }

        public void Save(string dataFile)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            Directory.CreateDirectory(dir);
            string tmp = dataFile + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(this, Options));
            File.Move(tmp, dataFile, true);
        }

        private void ApplySeed(SeedFile seed, DateTime nowUtc)
        {
            if (seed == null) return;
            if (seed.Users != null)
            {
                foreach (SeedUser u in seed.Users)
                {
                    Users.Add(new UserRecord { DisplayName = u.DisplayName, Submissions = u.Submissions });
                }
            }
            if (seed.Incidents != null)
            {
                foreach (SeedIncident s in seed.Incidents)
                {
                    IncidentRecord inc = new IncidentRecord();
                    inc.Id = (NextIncidentId++).ToString();
                    inc.Version = 1;
                    inc.Type = s.Type;
                    inc.EventCode = Server.EventCodeForType(s.Type);
                    inc.Latitude = s.Latitude;
                    inc.Longitude = s.Longitude;
                    inc.StartTimeUtc = nowUtc.AddMinutes(-s.StartMinutesAgo);
                    inc.EndTimeUtc = nowUtc.AddHours(s.DurationHours);
                    inc.Severity = s.Severity;
                    inc.Impacting = s.Impacting;
                    inc.Source = "Community";
                    inc.ShortDesc = s.ShortDesc ?? Server.DescForType(s.Type);
                    inc.ContributorName = s.Reporter;
                    for (int i = 0; i < s.Confirmations; i++) inc.ConfirmedBy.Add("seed" + (i + 1));
                    Incidents.Add(inc);
                }
            }
        }
    }

    public class SeedFile
    {
        public List<SeedUser> Users { get; set; }
        public List<SeedIncident> Incidents { get; set; }
    }

    public class SeedUser
    {
        public string DisplayName { get; set; }
        public int Submissions { get; set; }
    }

    public class SeedIncident
    {
        public int Type { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string ShortDesc { get; set; }
        public string Reporter { get; set; }
        public string Severity { get; set; }
        public string Impacting { get; set; }
        public int StartMinutesAgo { get; set; }
        public double DurationHours { get; set; }
        public int Confirmations { get; set; }
    }
}
