/*
 * One licence as the licence server returns it in the "data" object of its replies and as it is
 * saved, encrypted, in the licence and trial files. The member names are the JSON keys.
 */
namespace LicenseManagerForRvt.Helpers
{
    public class LicenseInfo
    {
        public long id { get; set; }

        public long? orderId { get; set; }

        public long productId { get; set; }

        public long? userId { get; set; }

        public string licenseKey { get; set; }

        /// <summary>Empty for a licence that runs for validFor days from createdAt, or forever.</summary>
        public string expiresAt { get; set; }

        public int? validFor { get; set; }

        public string createdAt { get; set; }

        public string updatedAt { get; set; }

        /// <summary>The activation of this machine; present in the activation reply.</summary>
        public ActivationData activationData { get; set; }
    }

    public class ActivationData
    {
        public long id { get; set; }

        /// <summary>Set once the activation has been withdrawn.</summary>
        public string deactivated_at { get; set; }
    }
}
