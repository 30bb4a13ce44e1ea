/*
 * Ties a form field Id to privilege data: a full-privilege flag, a list of privileged values and a
 * single value.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    public class UserDataSecuritySettingType
    {
        public long FormFieldId { get; set; }

        [ManyToOne]
        public List<long> PrivilegedValues { get; set; }

        public bool HasFullPrivilege { get; set; }

        public string PrivilegedValue { get; set; }
    }
}
