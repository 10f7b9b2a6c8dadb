/*
 * Groups the settings for installing a service: its file location, credentials, account choice and
 * an auto-accept flag, all carried as a value-type struct.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Service.installer.Params
{
    public struct InstallerParams
    {
        /// <summary>
        /// These defaults are not applied automatically; a default instance starts with null path
        /// and name.
        /// </summary>
        public const string DEFAULT_SERVICE_PATH = ".\\";
        public const string DEFAULT_SERVICE_NAME = "Service.windows.exe";

        public string ServicePath { get; set; }
        public string ServiceName { get; set; }
        /// <summary>
        /// Joins path and name with no separator, so the path needs its trailing backslash: .\ plus
        /// Service.windows.exe gives .\Service.windows.exe.
        /// </summary>
        public string ServiceLocation
        {
            get
            {
                return ServicePath + ServiceName;
            }
        }
        public string UserName { get; set; }
        public string Password { get; set; }

        public bool AutoAccept { get; set; }
        public ServiceAccount? ServiceAccount { get; set; }
        public List<ServiceAccount> AllowedServiceAccounts { get; set; }

        /// <summary>
        /// True only when both the user name and the password are non-empty.
        /// </summary>
        public bool CredentialsProvided => !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);

        /// <summary>
        /// Copies every property, but both copies share the same AllowedServiceAccounts list
        /// object.
        /// </summary>
        public InstallerParams Clone()
        {
            return new InstallerParams()
            {
                AutoAccept = this.AutoAccept,
                ServiceName = this.ServiceName,
                ServicePath = this.ServicePath,
                UserName = this.UserName,
                Password = this.Password,
                ServiceAccount = this.ServiceAccount,
                AllowedServiceAccounts = this.AllowedServiceAccounts,
            };
        }

    }
}
