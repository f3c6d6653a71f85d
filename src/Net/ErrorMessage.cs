/*
 * Pairs a numeric code with Japanese and English text. GetMessage returns Ja only when
 * Yassfs.Language is "ja", and En otherwise.
 */
namespace bralafen.Net
{
    internal class ErrorMessage
    {
        public int Code { get; set; }
        public string? Ja { get; set; }
        public string? En { get; set; }
        public string? GetMessage()
        {
            return (Yassfs.Language == "ja") ? Ja : En;
        }
    }
}
