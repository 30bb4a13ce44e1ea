// Stand-in for the organisation's server, written for this project: the data file's shape, the in-memory state, and the answers in the app's model shapes.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImaapServer
{
    // ---------------------------------------------------------------- the data file (data.json)

    public class DataFile
    {
        public TenantInfo Tenant { get; set; }
        public string SignInUser { get; set; }
        public List<UserInfo> Users { get; set; } = new();
        public List<SettingInfo> Settings { get; set; } = new();
        public List<FormInfo> Forms { get; set; } = new();
        public List<FieldTypeInfo> FieldTypes { get; set; } = new();
        public List<FieldInfo> Fields { get; set; } = new();
        public List<LookupInfo> Lookups { get; set; } = new();
        public List<DependentFieldInfo> DependentFields { get; set; } = new();
        public List<AutoPopulateRuleInfo> AutoPopulateRules { get; set; } = new();
        public List<AutoPopulateApiInfo> AutoPopulateApis { get; set; } = new();
        public List<RouteRiskMasterInfo> RouteRiskMasters { get; set; } = new();
        public List<RouteRisk> RouteRisks { get; set; } = new();
        public List<PlaceInfo> Places { get; set; } = new();
    }

    public class TenantInfo
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string RegistrationKey { get; set; }
        public DateTime SettingsDate { get; set; }
        public Dictionary<string, string> Labels { get; set; } = new();
    }

    public class UserInfo
    {
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
        public bool CanSaveCrash { get; set; }
        public bool CanDeleteCrash { get; set; }
        public bool ViewCrashAttachment { get; set; }
        public bool IsPrivateUser { get; set; }
        public double[] MapCentre { get; set; }
        public double? MapZoom { get; set; }
        public DataSecurityInfo DataSecurity { get; set; }
        public List<string> Privileges { get; set; } = new();
        [JsonIgnore] public string FullName => (FirstName + " " + LastName).Trim();
    }

    public class DataSecurityInfo
    {
        public string Field { get; set; }
        public List<long> Values { get; set; } = new();
    }

    public class SettingInfo
    {
        public short Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }

    public class FormInfo
    {
        public long Id { get; set; }
        public string InternalName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public short? Min { get; set; }
        public short? Max { get; set; }
    }

    public class FieldTypeInfo
    {
        public short Id { get; set; }
        public string Name { get; set; }
    }

    public class FieldInfo
    {
        public long Id { get; set; }
        public long Form { get; set; }
        public string Property { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Lookup { get; set; }
        public string Child { get; set; }
        public bool Mandatory { get; set; }
        public string ApiRoute { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }

    public class LookupInfo
    {
        public long Id { get; set; }
        public string InternalName { get; set; }
        public string Name { get; set; }
        public long? DependsOn { get; set; }
        public List<LookupValueInfo> Values { get; set; } = new();
        public DateTime? ModifiedOn { get; set; }
    }

    public class LookupValueInfo
    {
        public long Id { get; set; }
        public string Value { get; set; }
        public string Colour { get; set; }
        /// <summary>The value's key in code (e.g. the vehicle-damage diagram's area names); default Value.</summary>
        public string Internal { get; set; }
        public long? Parent { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }

    public class DependentFieldInfo
    {
        public string Parent { get; set; }
        public long Value { get; set; }
        public string Child { get; set; }
        public bool Visible { get; set; }
    }

    public class AutoPopulateRuleInfo
    {
        public string Parent { get; set; }
        public string ParentValue { get; set; }
        public string Child { get; set; }
        public string ChildValue { get; set; }
    }

    public class AutoPopulateApiInfo
    {
        public string ApiRoute { get; set; }
        /// <summary>Value typed into the field → (PropertyName → value) of the fields it fills.</summary>
        public Dictionary<string, Dictionary<string, string>> Values { get; set; } = new();
    }

    public class RouteRiskMasterInfo
    {
        public long Id { get; set; }
        public long FeatureId { get; set; }
        public string Feature { get; set; }
        public string Category { get; set; }
        public string Rag { get; set; }
        public string Icon { get; set; }
    }

    public class PlaceInfo
    {
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Long { get; set; }
    }

    // ---------------------------------------------------------------- the app's wire shapes

    public enum ResponseStatus { Success = 0, Error = 1, Question = 2 }
    public enum MessageType { Information = 0, Warning = 1, Error = 2 }
    public enum MessageValueType { VALUE = 0, KEY = 1 }
    public enum RouteRiskDataSaveStatus { None, Pending, Removed, Skipped, Saved }

    public class Message
    {
        public MessageType MessageType { get; set; }
        public string MessageText { get; set; }
        public MessageValueType MessageValueType { get; set; }
        public string MessageKey { get; set; }
    }

    public class ResponseDto<T>
    {
        public T Data { get; set; }
        public ResponseStatus Status { get; set; }
        public List<Message> ResponseMessages { get; set; } = new();
    }

    public class RequestDto<T>
    {
        public T Data { get; set; }
    }

    /// <summary>ArfType: what the app sends is kept whole (unknown members ride along in Extra).</summary>
    public class Arf
    {
        public long Id { get; set; }
        public long RowVersion { get; set; }
        public bool? IsConfirmed { get; set; }
        public Section Crash { get; set; }
        public List<Section> Vehicles { get; set; }
        public List<Section> Casualties { get; set; }
        public List<FileInfoDto> Attachments { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>DataViewType.</summary>
    public class Section
    {
        public long Id { get; set; }
        public bool IsRemoved { get; set; }
        public List<FieldValue> FieldValues { get; set; } = new();
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>FormFieldValueViewType.</summary>
    public class FieldValue
    {
        public long FormId { get; set; }
        public long FormFieldId { get; set; }
        public long FieldTypeId { get; set; }
        public bool IsValid { get; set; } = true;
        public long FieldLookupId { get; set; }
        public long Order { get; set; }
        public JToken LookupDetails { get; set; }
        public string FieldDescription { get; set; }
        public string Index { get; set; }
        public List<FieldName> FieldNames { get; set; }
        public string Value { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsValidationVisible { get; set; }
        public string ApiRoute { get; set; }
        public bool IsVisible { get; set; } = true;
        public string ValidationMessage { get; set; }
        public long ChildFormFieldId { get; set; }
        public long ChildLookupMasterId { get; set; }
        public bool HasChildFormField { get; set; }
        public bool HasVisibleDependentChildFormField { get; set; }
        [JsonExtensionData] public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>FormFieldNameViewType.</summary>
    public class FieldName
    {
        public long Id { get; set; }
        public long FormFieldId { get; set; }
        public short LanguageId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>FileInformationType.</summary>
    public class FileInfoDto
    {
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        public string FileUrl { get; set; }
        public string Id { get; set; }
        public int MaxAttachmentCount { get; set; }
    }

    public class CrashDeleteRequest
    {
        public long CrashId { get; set; }
        public long RowVersion { get; set; }
        public int? FailureReason { get; set; }
    }

    public class SearchCrashRequest
    {
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string CrashReferenceNumber { get; set; }
        public long CrashSeverity { get; set; }
    }

    public class AttachmentUpload
    {
        public string Base64String { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long CrashId { get; set; }
        public string MaxAttachments { get; set; }
    }

    /// <summary>RouteRiskData as sent and kept (a RouteRiskDataRecord's extra members are ignored).</summary>
    public class RouteRisk
    {
        public long Id { get; set; }
        public string Lat { get; set; }
        public string Long { get; set; }
        public long? MasterId { get; set; }
        public string Description { get; set; }
        public bool IsRemoved { get; set; }
        public long RowVersion { get; set; }
    }

    public class RouteRiskSearch
    {
        public long MasterId { get; set; }
        public string Description { get; set; }
        public double NortheastLat { get; set; }
        public double NortheastLong { get; set; }
        public double SouthWestLat { get; set; }
        public double SouthWestLong { get; set; }
    }

    // ---------------------------------------------------------------- the in-memory state

    public class StoredCrash
    {
        public Arf Arf { get; set; }
        public string CreatedBy { get; set; }
        public DateTime SavedAt { get; set; }
    }

    public class StoredAttachment
    {
        public long Id { get; set; }
        public long CrashId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public byte[] Data { get; set; }
    }

    public class Notice
    {
        public long CrashId { get; set; }
        public string User { get; set; }
        public DateTime At { get; set; }
        public Arf Crash { get; set; }
    }

    /// <summary>
    /// Everything the server knows for one run: the data file and what the app has sent. One instance per
    /// ServerHost.Create, registered as a singleton, so a test can read it through app.Services.
    /// Lock on the instance while touching the collections.
    /// </summary>
    public class ServerState
    {
        public DataFile Data { get; }
        public UserInfo SignInUser { get; set; }
        public Dictionary<long, StoredCrash> Crashes { get; } = new();
        public Dictionary<long, StoredAttachment> Attachments { get; } = new();
        public Dictionary<long, RouteRisk> RouteRisks { get; } = new();
        public List<Notice> Notices { get; } = new();
        long nextCrashId = 1001, nextVehicleId = 2001, nextCasualtyId = 3001, nextAttachmentId = 4001, nextRouteRiskId = 7101;

        public ServerState(DataFile data, string signInUser)
        {
            Data = data;
            foreach (var u in data.Users)
                u.Email ??= u.Login + "@" + data.Tenant.Domain;
            var login = signInUser ?? data.SignInUser;
            SignInUser = FindUser(login) ?? throw new ArgumentException($"user '{login}' is not in the data file");
            Check();
            foreach (var r in data.RouteRisks)
            {
                r.RowVersion = Math.Max(r.RowVersion, 1);
                RouteRisks[r.Id] = r;
            }
        }

        /// <summary>Fails at start on a data file the app could not use (unknown names, a property name on two forms).</summary>
        void Check()
        {
            void Need(bool ok, string what) { if (!ok) throw new InvalidDataException("data file: " + what); }
            foreach (var u in Data.Users)
                foreach (var k in u.Privileges)
                    Need(ComponentKeys.Contains(k), $"user {u.Login}: unknown privilege '{k}'");
            foreach (var f in Data.Fields)
            {
                Need(Data.Forms.Any(x => x.Id == f.Form), $"field {f.Id}: unknown form {f.Form}");
                Need(Data.FieldTypes.Any(t => t.Name == f.Type), $"field {f.Id}: unknown type '{f.Type}'");
                Need(f.Lookup == null || Lookup(f.Lookup) != null, $"field {f.Id}: unknown lookup '{f.Lookup}'");
                Need(f.Child == null || Field(f.Child, f.Form) != null, $"field {f.Id}: unknown child '{f.Child}'");
                Need(f.Property == "VehicleReferenceNumber" || Data.Fields.Count(x => x.Property == f.Property) == 1,
                     $"property '{f.Property}' is on more than one form");
            }
            foreach (var d in Data.DependentFields) Need(Field(d.Parent) != null && Field(d.Child) != null, $"dependent field {d.Parent}→{d.Child}");
            foreach (var r in Data.AutoPopulateRules) Need(Field(r.Parent) != null && Field(r.Child) != null, $"auto-populate rule {r.Parent}→{r.Child}");
            Need(Data.RouteRiskMasters.Select(m => m.FeatureId).Distinct().Count() == Data.RouteRiskMasters.Count, "two route-risk masters share a feature");
        }

        public UserInfo FindUser(string login) =>
            Data.Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));

        public long NewCrashId() => nextCrashId++;
        public long NewVehicleId() => nextVehicleId++;
        public long NewCasualtyId() => nextCasualtyId++;
        public long NewAttachmentId() => nextAttachmentId++;
        public long NewRouteRiskId() => nextRouteRiskId++;

        public FieldInfo Field(string property, long? form = null) =>
            Data.Fields.FirstOrDefault(f => f.Property == property && (form == null || f.Form == form));

        public LookupInfo Lookup(string internalName) =>
            Data.Lookups.FirstOrDefault(l => l.InternalName == internalName);

        public short FieldTypeId(string name) =>
            Data.FieldTypes.FirstOrDefault(t => t.Name == name)?.Id
            ?? throw new InvalidDataException($"field type '{name}' is not in the data file");

        // ------------------------------------------------------------ master data in the app's shapes

        DateTime Modified(DateTime? d) => d ?? Data.Tenant.SettingsDate;
        static DateTime Since(long unixSeconds) => DateTimeOffset.FromUnixTimeSeconds(Math.Max(0, unixSeconds)).UtcDateTime;

        public List<object> Settings(long since = 0) => Data.Settings
            .Where(s => since <= 0 || Modified(s.ModifiedOn) > Since(since))
            .Select(s => (object)new
            {
                s.Id, s.Value, Description = s.Key, SettingsKey = s.Key, ApplicationId = (short?)1,
                ValueValidationExpression = (string)null, DefaultValue = s.Value, IsVisible = (bool?)true, IsValueFormField = (bool?)false
            }).ToList();

        public List<object> LookupMasters(long since = 0) => Data.Lookups
            .Where(l => since <= 0 || Modified(l.ModifiedOn) > Since(since))
            .Select(l => (object)new
            {
                IsGroupable = (bool?)false, l.Id, DependentLookupId = l.DependsOn, l.InternalName,
                LookupMasterNameModel = new[] { new { l.Id, LookupMasterId = l.Id, LanguageId = (short)1, l.Name } }
            }).ToList();

        public List<object> LookupDetails(long since = 0) => Data.Lookups
            .SelectMany(l => l.Values.Select((v, i) => (l, v, i)))
            .Where(x => since <= 0 || Modified(x.v.ModifiedOn ?? x.l.ModifiedOn) > Since(since))
            .Select(x => (object)new
            {
                x.v.Id, LookupMasterId = x.l.Id, LookupMasterName = x.l.InternalName, LookupKey = x.v.Value,
                ValueShortCode = x.v.Value, Icon = (string)null, IconExtension = (string)null, ValueColorCode = x.v.Colour,
                SortOrder = (int?)(x.i + 1), DependentLookupDetailId = x.v.Parent, LookupGroupId = (short?)null, InternalValue = x.v.Internal ?? x.v.Value,
                LookupDetailValues = new[] { new { x.v.Id, LookupDetailId = x.v.Id, LookupValue = x.v.Value, LanguageId = (short?)1 } },
                LookupDescription = new object[0]
            }).ToList();

        public List<object> FormFields(long since = 0) => Data.Fields
            .Where(f => since <= 0 || Modified(f.ModifiedOn) > Since(since))
            .Select((f, i) =>
            {
                var child = f.Child == null ? null : Field(f.Child, f.Form);
                return (object)new
                {
                    f.Id, IsMandatory = f.Mandatory, ChildFormFieldId = child?.Id ?? 0,
                    ChildLookupMasterId = child?.Lookup == null ? 0 : Lookup(child.Lookup).Id,
                    FormId = f.Form, Order = OrderOf(f), PropertyTypeId = FieldTypeId(f.Type), Length = (long?)null,
                    IsActive = (bool?)true, IsMandatoryInUserRole = (bool?)f.Mandatory, IsVisibleInARF = (bool?)true,
                    IsVisibleInUDR = (bool?)true, IsVisibleInQB = (bool?)true, IsVisibleInCT = (bool?)true,
                    IsVisibleInStickAnalysis = (bool?)false, IsDynamic = (bool?)false,
                    LookupId = f.Lookup == null ? (long?)null : Lookup(f.Lookup).Id,
                    MaxLimit = (long?)null, MinLimit = (long?)null, GroupId = (short?)null, Index = OrderOf(f).ToString(),
                    Icon = (string)null,
                    FormFieldName = new[] { new { f.Id, FormFieldId = f.Id, LanguageId = (short)1, f.Name } },
                    FormFieldDescription = f.Description == null ? new object[0]
                        : new object[] { new { f.Id, FormFieldId = f.Id, LanguageId = (short)1, f.Description } },
                    f.DefaultValue, IconExtension = (string)null, AccessType = (short)0, PropertyName = f.Property, f.ApiRoute
                };
            }).ToList();

        int OrderOf(FieldInfo f) => Data.Fields.Where(x => x.Form == f.Form).ToList().IndexOf(f) + 1;

        public List<object> FieldTypeDetails() => Data.FieldTypes.Select(t => (object)new
        {
            t.Id, InternalName = t.Name, Type = t.Name,
            FieldTypeName = new[] { new { t.Id, FieldTypeId = (long)t.Id, LanguageId = (short)1, t.Name } }
        }).ToList();

        public List<object> FormsList() => Data.Forms.Select((f, i) => (object)new
        {
            f.Id, f.InternalName, IsActive = true, Order = (short?)(i + 1), MinLimit = f.Min, MaxLimit = f.Max,
            FormNameModel = new[] { new { f.Id, FormId = f.Id, LanguageId = (short)1, f.Name, f.Description } }
        }).ToList();

        public List<object> AutoPopulateValues() => Data.AutoPopulateRules.Select((r, i) => (object)new
        {
            Id = (long)(i + 1), ParentFormFieldId = Field(r.Parent).Id, ChildFormFieldId = Field(r.Child).Id, r.ParentValue, r.ChildValue
        }).ToList();

        public List<object> DependentFieldDetails() => Data.DependentFields.Select(d => (object)new
        {
            ParentFormFieldId = Field(d.Parent).Id, ChildFormFieldId = Field(d.Child).Id, LookupDetailid = d.Value, IsVisible = d.Visible
        }).ToList();

        public static readonly string[] ComponentKeys =
        {
            "AddRouteRiskData", "CrashDetailsPage", "CrashTemplate", "DefaultNotificationPanel", "DeleteRecordFromPreview", "FooterTab",
            "IncidentTemplate", "LatestIncidentsPanel", "ListRouteRiskData", "NotifyStakeholders", "RecentCrashesPanel", "RecordsListing",
            "ReportAnIncident", "ReportIncidentForTO", "SearchRecord"
        };

        /// <summary>MobileMasterData for a user; null for a user with a role and no privileges.</summary>
        public object MasterData(UserInfo u)
        {
            var hasRole = !string.IsNullOrEmpty(u.Role);
            var keys = hasRole ? u.Privileges : new List<string>();
            if (hasRole && keys.Count == 0 && !u.CanSaveCrash && !u.CanDeleteCrash && !u.ViewCrashAttachment)
                return null;
            return new
            {
                Lookups = new object[0], LookupMasters = new object[0], Fields = new object[0], FieldTypes = new object[0], Forms = new object[0],
                IsUserHasSaveCrashPrivilege = hasRole && u.CanSaveCrash, CanDeleteCrash = hasRole && u.CanDeleteCrash,
                ViewCrashAttachment = hasRole && u.ViewCrashAttachment, MobileApplicationVersion = "1.0.0",
                IsUserRoleAssigned = hasRole, u.IsPrivateUser, UserName = u.FullName,
                DependentFormFieldDetails = hasRole ? DependentFieldDetails() : new List<object>(),
                MobileComponents = keys.Select(k => new
                {
                    MobileComponentId = (short)(Array.IndexOf(ComponentKeys, k) + 1), MobileComponentKey = k, MobileComponentName = k
                }).ToList()
            };
        }

        public object UserOf(UserInfo u) => new
        {
            AccountStatus = (short)1, ApplicationCount = 1L, AuthenticationType = (int?)1, u.Email, IsSysAdmin = u.Role == "Administrator",
            LastLoggedInTime = (long?)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), LanguageId = (short?)1, ProfilePicUrl = (string)null,
            PreferredMapLayerId = (string)null, PreferredMapZoomLevel = u.MapZoom,
            PreferredMapCentreLat = u.MapCentre?.Length == 2 ? u.MapCentre[0] : (double?)null,
            PreferredMapCentreLon = u.MapCentre?.Length == 2 ? u.MapCentre[1] : (double?)null,
            PreferredThemeId = (short?)1, ThumbnailUrl = (string)null, UserExtent = (string)null, UserId = u.Login, u.FirstName, u.LastName
        };

        public object DataSecurityOf(UserInfo u) => u.DataSecurity == null
            ? new { FormFieldId = 0L, PrivilegedValues = new List<long>(), HasFullPrivilege = true, PrivilegedValue = (string)null }
            : new
            {
                FormFieldId = Field(u.DataSecurity.Field)?.Id ?? 0, PrivilegedValues = u.DataSecurity.Values, HasFullPrivilege = false,
                PrivilegedValue = string.Join(",", u.DataSecurity.Values)
            };

        public List<object> RouteRiskMastersList() => Data.RouteRiskMasters.Select(m => (object)new
        {
            m.Id, RouteRiskFeatureId = m.FeatureId, RouteRiskFeatureCategoryId = m.Id, RouteRiskFeatureRagId = m.Id,
            Icon = m.Icon, IconFileName = (string)null,
            RouteRiskFeatureViewType = new
            {
                Id = m.FeatureId,
                RouteRiskFeatureNames = new[] { new { Id = m.FeatureId, RouteRiskFeatureId = m.FeatureId, LanguageId = (short)1, Name = m.Feature } }
            },
            RouteRiskFeatureCategoryViewType = new
            {
                m.Id,
                RouteRiskFeatureCategoryNames = new[] { new { m.Id, RouteRiskFeatureCategoryId = m.Id, LanguageId = (short)1, Name = m.Category } }
            },
            RouteRiskFeatureRagViewType = new
            {
                m.Id,
                RouteRiskFeatureRagNames = new[] { new { m.Id, RouteRiskFeatureRagId = m.Id, LanguageId = (short)1, Name = m.Rag } }
            }
        }).ToList();

        // ------------------------------------------------------------ crash records

        FieldValue TemplateValue(FieldInfo f)
        {
            var child = f.Child == null ? null : Field(f.Child, f.Form);
            return new FieldValue
            {
                FormId = f.Form, FormFieldId = f.Id, FieldTypeId = FieldTypeId(f.Type),
                FieldLookupId = f.Lookup == null ? 0 : Lookup(f.Lookup).Id, Order = OrderOf(f), Index = OrderOf(f).ToString(),
                FieldDescription = f.Description, FieldNames = new List<FieldName> { new() { Id = f.Id, FormFieldId = f.Id, LanguageId = 1, Name = f.Name } },
                Value = f.DefaultValue, IsMandatory = f.Mandatory, ApiRoute = f.ApiRoute,
                ChildFormFieldId = child?.Id ?? 0, ChildLookupMasterId = child?.Lookup == null ? 0 : Lookup(child.Lookup).Id,
                HasChildFormField = child != null
            };
        }

        Section TemplateSection(long form) => new() { FieldValues = Data.Fields.Where(f => f.Form == form).Select(TemplateValue).ToList() };

        /// <summary>The blank record (id 0): every crash-form field, and one template vehicle and casualty.</summary>
        public Arf Template() => new()
        {
            Crash = TemplateSection(1), Vehicles = new() { TemplateSection(2) }, Casualties = new() { TemplateSection(3) },
            Attachments = new()
        };

        public static string ValueOf(Section s, long fieldId) => s?.FieldValues?.FirstOrDefault(v => v.FormFieldId == fieldId)?.Value;

        public string CrashValue(Arf a, string property) => Field(property, 1) is { } f ? ValueOf(a.Crash, f.Id) : null;

        public void SetCrashValue(Arf a, string property, string value)
        {
            var f = Field(property, 1);
            var v = f == null ? null : a.Crash.FieldValues.FirstOrDefault(x => x.FormFieldId == f.Id);
            if (v != null) v.Value = value;
        }

        /// <summary>The mandatory fields (per the data file) a record leaves empty, as CrashRecordValidationDetailViewType.</summary>
        public object Validation(Arf a) => Validation(a, out _);

        public object Validation(Arf a, out int missing)
        {
            int count = 0;
            object Result(Section s, long form)
            {
                var empty = Data.Fields.Where(f => f.Form == form && f.Mandatory && string.IsNullOrWhiteSpace(ValueOf(s, f.Id))).ToList();
                count += empty.Count;
                return new
                {
                    s.Id,
                    ValidationDetails = empty.Select(f => new
                    {
                        FormFieldId = f.Id,
                        ViolatedRules = new[]
                        {
                            new
                            {
                                Rule = new { f.Id, FormFieldId = f.Id, ReferenceNumber = "MANDATORY", ValidateWhileSave = true },
                                Messages = new[] { new { f.Id, RuleId = f.Id, LanguageId = (short)1, Message = f.Name + " is required" } }
                            }
                        }
                    }).ToList()
                };
            }
            var crash = Result(a.Crash, 1);
            var vehicles = (a.Vehicles ?? new()).Where(v => !v.IsRemoved).Select(v => Result(v, 2)).ToList();
            var casualties = (a.Casualties ?? new()).Where(c => !c.IsRemoved).Select(c => Result(c, 3)).ToList();
            missing = count;
            return new { CrashValidationResult = crash, VehicleValidationResults = vehicles, CasualtyValidationResults = casualties, IsValid = count == 0 };
        }

        /// <summary>A stored crash as CrashViewType / Crash (the listing row).</summary>
        public object ListingRow(StoredCrash c, string baseUrl)
        {
            var a = c.Arf;
            DateTime? date = long.TryParse(CrashValue(a, "CrashDate"), out var secs) ? DateTimeOffset.FromUnixTimeSeconds(secs).UtcDateTime : null;
            long.TryParse(CrashValue(a, "CrashTime"), out var minutes);
            long.TryParse(CrashValue(a, "CrashSeverityId"), out var severity);
            long.TryParse(CrashValue(a, "TestBedAreaId"), out var testBed);
            if (!int.TryParse(CrashValue(a, "NumberOfVehicles"), out var vehicles)) vehicles = a.Vehicles?.Count(v => !v.IsRemoved) ?? 0;
            if (!int.TryParse(CrashValue(a, "NumberOfCasualties"), out var casualties)) casualties = a.Casualties?.Count(v => !v.IsRemoved) ?? 0;
            var image = Attachments.Values.Where(x => x.CrashId == a.Id && IsImage(x.FileName) && x.Data?.Length > 0 && x.Data.Length < 256 * 1024)
                .OrderBy(x => x.Id).FirstOrDefault();
            return new
            {
                a.Id, ReferenceNumber = CrashValue(a, "ReferenceNumber"), CrashSeverityId = severity, c.CreatedBy, a.RowVersion,
                CrashDate = date?.Date, CrashTime = minutes, NumberOfVehicles = vehicles, NumberOfCasualties = casualties, TestBedId = testBed,
                ImageUrl = image == null ? null : Convert.ToBase64String(image.Data),
                CrashDateTime = date == null ? "" : date.Value.Date.AddMinutes(minutes).ToString("dd-MMM-yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                PrimaryKeyId = 0L, CrashRecordId = 0L, Status = (short)4
            };
        }

        public bool IsImage(string fileName)
        {
            var ext = Path.GetExtension(fileName ?? "").TrimStart('.').ToLowerInvariant();
            var list = Data.Settings.FirstOrDefault(s => s.Key == "IMAGE_EXTENSIONS")?.Value ?? "";
            return ext.Length > 0 && list.Split(',').Select(x => x.Trim().ToLowerInvariant()).Contains(ext);
        }

        public FileInfoDto FileInfo(StoredAttachment x, string baseUrl, int max) => new()
        {
            Id = x.Id.ToString(), FileName = x.FileName, Data = x.Data,
            FileUrl = baseUrl + "files/" + x.Id + "/" + Uri.EscapeDataString(x.FileName ?? "file"), MaxAttachmentCount = max
        };

        public int MaxAttachments() =>
            int.TryParse(Data.Settings.FirstOrDefault(s => s.Key == "MAX_CRASH_ATTACHMENTS")?.Value, out var n) ? n : 0;

        /// <summary>A deep copy of a stored record with its current attachments, ready to send.</summary>
        public Arf Outgoing(StoredCrash c, string baseUrl)
        {
            var copy = Clone(c.Arf);
            copy.Attachments = Attachments.Values.Where(x => x.CrashId == c.Arf.Id).OrderBy(x => x.Id)
                .Select(x => FileInfo(x, baseUrl, MaxAttachments())).ToList();
            return copy;
        }

        public static T Clone<T>(T o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));
    }
}
