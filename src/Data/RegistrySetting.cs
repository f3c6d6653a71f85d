/*
 * Holds the per-user values kept in the registry, with a default base URL from
 * CaldarelSites.GetDefaultUrl and "ja" as the default language. ToString lists every field in one
 * bracketed line for the debug log.
 */
namespace bralafen.Data
{
    public class RegistrySetting
    {
        public string BaseUrl { get; set; } = CaldarelSites.GetDefaultUrl();
        public string? Language { get; set; } = "ja";
        public string? CorpId { get; set; }
        public string? UserId { get; set; }
        public string? MountPoint { get; set; }
        public string? ArrayId { get; set; }
        public string? JsessionId { get; set; }

        /// <summary>
        /// Null fields print as empty text after their "=" sign.
        /// </summary>
        public override string ToString()
        {
            return "[RegistrySetting"
                   + " BaseUrl=" + this.BaseUrl
                   + ", Language=" + this.Language
                   + ", CorpId=" + this.CorpId
                   + ", UserId=" + this.UserId
                   + ", MountPoint=" + this.MountPoint
                   + ", ArrayId=" + this.ArrayId
                   + ", JsessionId=" + this.JsessionId
                   + "]";
        }
    }
}
