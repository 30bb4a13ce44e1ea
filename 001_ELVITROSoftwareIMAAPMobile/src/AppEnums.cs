namespace ELVITRO.Software.IMAAPMobile
{
    /// <summary>
    /// The forms of a crash record, as numbered by the server.
    /// </summary>
    public enum FormIds
    {
        All = 0,
        Crash = 1,
        Vehicle = 2,
        Casualty = 3
    }

    /// <summary>
    /// The components a user may be given; each name equals the server's MobileComponentKey.
    /// </summary>
    public enum ComponentPrivilege
    {
        AddRouteRiskData,
        CrashDetailsPage,
        CrashTemplate,
        DefaultNotificationPanel,
        DeleteRecordFromPreview,
        FooterTab,
        IncidentTemplate,
        LatestIncidentsPanel,
        ListRouteRiskData,
        NotifyStakeholders,
        RecentCrashesPanel,
        RecordsListing,
        ReportAnIncident,
        ReportIncidentForTO,
        SearchRecord
    }
}
