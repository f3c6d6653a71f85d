/*
 * Typed form of the result object returned by getSAMLLoginInfo, filled in by Json.NET by property
 * name.
 */
namespace bralafen.Net
{
    internal class GetSAMLLoginInfoResult
    {
        public bool   Enabled { get; set; }
        public string IdPUrl  { get; set; }
        public string Saml    { get; set; }
    }
}
