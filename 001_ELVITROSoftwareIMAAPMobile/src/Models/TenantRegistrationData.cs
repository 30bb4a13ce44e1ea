namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// This is to hold the request parameter for getting configuration data
    /// </summary>
    public class TenantRegistrationData
    {
        /// <summary>
        /// Request body sent to obtain tenant configuration: organisation, registration key and
        /// device details.
        /// </summary>
        public int Id { get; set; }

        public string OrganizationDomain { get; set; }

        public string RegistrationKey { get; set; }

        public string DeviceId { get; set; }

        public string DeviceModel { get; set; }

        public string DeviceIp { get; set; }

        /// <summary>
        /// Device position in degrees. Both values are 0 when not supplied.
        /// </summary>
        public double DeviceLatitude { get; set; }

        public double DeviceLongitude { get; set; }
    }
}
