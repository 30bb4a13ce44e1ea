namespace ELVITRO.Software.IMAAPMobile.Models
{
    public static class Enums
    {
        /// <summary>
        /// Stored as int in Attachment.AttachmentType.
        /// </summary>
        public enum AttachmentType
        {
            Photo = 1,
            Video = 2,
            CollisionSketch = 3
        }
    }

    /// <summary>
    /// Status of a crash record and of its listing row, stored as short.
    /// </summary>
    public enum CrashRecordStatus : short
    {
        /// <summary>
        /// A mandatory field is empty.
        /// </summary>
        Incomplete = 1,

        /// <summary>
        /// The server did not accept the record.
        /// </summary>
        Rejected = 2,

        /// <summary>
        /// Complete and waiting to be sent.
        /// </summary>
        Pending = 3,

        /// <summary>
        /// Saved on the device while the form is being filled; waits to be sent like Pending.
        /// </summary>
        InProgress = 3,

        /// <summary>
        /// Sent and accepted by the server.
        /// </summary>
        Completed = 4
    }

    public enum RouteRiskDataSaveStatus
    {
        None,
        Pending,
        Removed,
        Skipped,
        Saved
    }

    /// <summary>
    /// Why the server refused a queued crash delete; stored in CrashDeleteRequest.FailureReason.
    /// </summary>
    public enum CrashDeleteResponseDenialReason
    {
        CrashRecordWasModifiedInMeantime = 1,
        ServerOperationFailure = 2
    }
}
