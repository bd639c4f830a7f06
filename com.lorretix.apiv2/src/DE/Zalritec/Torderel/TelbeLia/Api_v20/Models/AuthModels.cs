using System;
using System.Collections.Generic;

namespace DE.Zalritec.Torderel.TelbeLia.Api_v20.Models
{
    /// <summary>
    /// Answer to POST auth: the bearer token with its expiry, and a refresh token with its own.
    /// </summary>
    public class LoginResponse
    {
        public string BearerToken { get; set; }
        public DateTime? BearerExpiry { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? RefreshExpiry { get; set; }
    }

    /// <summary>
    /// Answer to GET auth: the tenants of the logged-in user with the user's rights in each.
    /// </summary>
    public class Token
    {
        public List<Tenant> Tenants { get; set; }

        public class Tenant
        {
            public int Id { get; set; }
            public IEnumerable<string> Rights { get; set; }
            public TenantAccount Account { get; set; }
        }

        public class TenantAccount
        {
            public int? Id { get; set; }
        }
    }

    /// <summary>
    /// Answer to GET user: the user's id and whether the terms and the privacy policy are agreed.
    /// </summary>
    public class UserAPIModel
    {
        public int? Id { get; set; }
        public UserProfile Profile { get; set; }

        public class UserProfile
        {
            public bool HasAgreedTos { get; set; }
            public bool HasAgreedPrivacy { get; set; }
        }
    }

    /// <summary>
    /// One entry of GET signature-settings; Id is the signature level's number.
    /// </summary>
    public class SignatureSettingItem
    {
        public int Id { get; set; }
    }
}
