/*
 * Stored token entity linking a token string to a user, an expiry time and user data; its numeric
 * Id key is left out of JSON output.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.Data
{
    public class Token
    {
        [JsonIgnore]
        public int Id { get; set; }
        public string TokenId { get; set; }
        public string UserId { get; set; }
        public DateTime ExpireTime { get; set; }
        public int OriginalSeconds { get; set; }
        public bool UpdateOnCall { get; set; }
        public string UserData { get; set; }
    }
}
