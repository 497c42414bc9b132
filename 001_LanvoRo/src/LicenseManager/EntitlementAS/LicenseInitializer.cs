using System;

using LicenseManagerForRvt.Helpers;
using System.Threading.Tasks;

namespace LanvoRo.LicenseManager.EntitlementAS
{
    public class LicenseInitializer
    {
        private readonly string _licPath;
        private readonly string _trialPath;

        public LicenseInitializer(string licPath,string trialPath)
        {
            _licPath = licPath;
            _trialPath = trialPath;
        }

        public async Task InitializeLicenseAsync()
        {
            await RetrieveLic.InitializeAsync(_licPath, _trialPath);
        }
    }

}
