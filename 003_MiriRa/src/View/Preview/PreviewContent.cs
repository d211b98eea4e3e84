/*
 * Carries the result of a preview request: fixed content and URL, plus settable modal and
 * translation flags.
 */
namespace MiriRa.View.Preview {
    public class PreviewContent {
        public bool DisplayModal { get; set; }

        public string Content { get; private set; }

        public string ContentUrl { get; private set; }

        public string Translations { get; set; }

        public PreviewContent(string content, string contentUrl) {
            Content = content;
            ContentUrl = contentUrl;
        }
    }
}
