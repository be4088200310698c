using Data.Enums;
using System;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface ILicenseService
    {
        Task<LicenseType> TryCheckLicense(Version updaterVersion);
    }
}
