namespace ELVITRO.Software.Data.Shared
{
    using System;
    using System.Collections.Generic;
    using ELVITRO.Software.IMAAPMobile.Helpers;

    /// <summary>
    /// A crash as listed by the server and by the local store. It has no key of its own: Crash
    /// derives from it and adds one.
    /// </summary>
    public class CrashViewType
    {
        public long Id { get; set; }

        public string ReferenceNumber { get; set; }

        public long CrashSeverityId { get; set; }

        public string CreatedBy { get; set; }

        public long RowVersion { get; set; }

        public DateTime? CrashDate { get; set; }

        /// <summary>
        /// Minutes since midnight.
        /// </summary>
        public long CrashTime { get; set; }

        public int NumberOfVehicles { get; set; }

        public int NumberOfCasualties { get; set; }

        public long TestBedId { get; set; }

        public string ImageUrl { get; set; }

        /// <summary>
        /// Date and time in the application's formats, for display; not stored.
        /// </summary>
        public string CrashDateTime => $"{CrashDate.FormatDateForApplication()} {((long?)CrashTime).FormatTimeForApplication()}";
    }

    /// <summary>
    /// The criteria of a crash search; dates are unix seconds as text, severity 0 means any.
    /// </summary>
    public class SearchCrashRequestType
    {
        public string FromDate { get; set; }

        public string ToDate { get; set; }

        public string CrashReferenceNumber { get; set; }

        public long CrashSeverity { get; set; }
    }

    /// <summary>
    /// The server's answer to queued crash deletes.
    /// </summary>
    public class CrashDeleteResponseType
    {
        public List<long> WrongVersionedRecords { get; set; } = new List<long>();

        public List<long> MissedRecords { get; set; } = new List<long>();
    }
}
