namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    using ELVITRO.Software.Data.Shared;

    /// <summary>
    /// Master data bundle delivered to the device: forms, fields, lookups, privileges and mobile
    /// components.
    /// </summary>
    public class MobileMasterData
    {
        /// <summary>
        /// Gets or sets the Lookup Details
        /// </summary>
        [OneToMany]
        public List<LookupDetail> Lookups { get; set; }

        /// <summary>
        /// Gets or sets Lookup Masters
        /// </summary>
        [OneToMany]
        public List<LookupMaster> LookupMasters { get; set; }

        /// <summary>
        /// Gets or sets all the form fields
        /// </summary>
        [OneToMany]
        public List<FormField> Fields { get; set; }

        /// <summary>
        /// Gets or sets the field type details
        /// </summary>
        [OneToMany]
        public List<FieldTypeDetail> FieldTypes { get; set; }

        /// <summary>
        /// Gets or sets list of forms
        /// </summary>
        [OneToMany]
        public List<Form> Forms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has privilege to save the crash
        /// </summary>
        public bool IsUserHasSaveCrashPrivilege { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a crash can be deleted or not
        /// </summary>
        public bool CanDeleteCrash { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether attachment of crash is viewed
        /// </summary>
        public bool ViewCrashAttachment { get; set; }

        /// <summary>
        /// Gets or sets the mobile application version
        /// </summary>
        public string MobileApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the user has role with user group assigned
        /// </summary>
        public bool IsUserRoleAssigned { get; set; }

        /// <summary>
        /// Gets or sets a the flag to check whether user is anonymous
        /// </summary>
        public bool IsPrivateUser { get; set; }

        /// <summary>
        /// Gets or sets the username
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets details about dependent form fields 
        /// </summary>
        [OneToMany]
        public List<DependentFormFieldsVisibility> DependentFormFieldDetails { get; set; }

        /// <summary>
        /// Gets or sets mobile components.
        /// </summary>
        [OneToMany]
        public List<MobileComponentViewType> MobileComponents { get; set; }
    }
}
