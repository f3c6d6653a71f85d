/*
 * Holds a warning code with Japanese and English text, returning Ja only when Yassfs.Language is
 * "ja", and En otherwise.
 */
namespace bralafen.Net
{
    internal class WarningMessage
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
