/*
 * Both licence readers must refuse a path with no file behind it and a JSON file whose key is
 * plain text; for the plain-text file the JSON reader also returns no licence and the expired
 * message.
 */
using System;
using System.IO;
using LanvoRo.LicenseManager;
using Xunit;

namespace LanvoRo.Tests
{
    /// <summary>The licence files' reader, which the Revit licence check and the licence windows rest on.</summary>
    public class LicenceTests
    {
        [Fact]
        public void LicenceFilesThatAreMissingOrNotProtectedForThisUserAreRefused()
        {
            string path = Path.Combine(Path.GetTempPath(), $"lanvoro-{Guid.NewGuid():N}.json");
            Assert.False(ReadLicHelper.ReadLanvoRoLic(path, out _).Item1);
            Assert.False(ReadLicHelper.ReadAutodeskStoreLic(path));

            // The key is stored unprotected, and the finally block deletes the temporary file even
            // when an assert fails.
            File.WriteAllText(path, "{ \"licenseKey\": \"plain text\" }");
            try
            {
                (bool valid, var license) = ReadLicHelper.ReadLanvoRoLic(path, out string message);
                Assert.False(valid);
                Assert.Null(license);
                Assert.Equal("License has expired!", message);
                Assert.False(ReadLicHelper.ReadAutodeskStoreLic(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
