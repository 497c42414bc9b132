/*
 * Holds a license path and a trial path and forwards them to RetrieveLic.InitializeAsync when
 * initialization is awaited.
 */
using System;

using LicenseManagerForRvt.Helpers;
using System.Threading.Tasks;

namespace LanvoRo.LicenseManager.EntitlementAS
{
    public class LicenseInitializer
    {
        private readonly string _licPath;
        private readonly string _trialPath;

        /// <summary>
        /// Paths are stored as given, with no checks.
        /// </summary>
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
