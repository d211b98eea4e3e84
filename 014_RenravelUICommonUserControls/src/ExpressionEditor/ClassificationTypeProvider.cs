/*
 * Supplies the keyword classification type from the ambient highlighting style registry captured
 * at construction. It is resolved on the first read of Keyword and then cached, and RegisterAll
 * triggers that read.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using System.Windows.Media;
using System.Collections.Generic;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
    public class ClassificationTypeProvider
    {
        private readonly IHighlightingStyleRegistry registry;

        private IClassificationType keyword;

        public IClassificationType Keyword
        {
            get
            {
                if (this.keyword == null)
                {
                    // Looks up an existing registration first, so providers that share the ambient
                    // registry reuse one classification type instead of registering a second one.
                    this.keyword = this.registry.GetClassificationType("Keyword");
                    if (this.keyword == null)
                    {
                        this.keyword = new ClassificationType("Keyword", "Keyword");
                        this.registry.Register(this.keyword, new HighlightingStyle(Color.FromArgb(255, 0, 170, 255)));
                    }
                }
                return keyword;
            }
        }

        public IHighlightingStyleRegistry Registry
        {
            get { return registry; }
        }

        public ClassificationTypeProvider()
        {
            registry = AmbientHighlightingStyleRegistry.Instance;
        }

        public IEnumerable<IClassificationType> RegisterAll()
        {
            // Reading Keyword forces the lookup or registration, and the array holds that single
            // type.
            return new IClassificationType[] { Keyword };
        }
    }
}
