/*
 * Supplies hover quick info for the expression editor. GetContext turns a view offset into a
 * Context through ContextFactory. RequestSession then picks a content provider by the context's
 * Type, renders its content and opens a session over the context's range. Contexts other than
 * identifiers and function calls get a session only when they carry an error message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace Renravel.UI.Common.UserControls.ExpressionEditor.QuickInfoProvider
{
    public class QuickInfoProvider : QuickInfoProviderBase
    {
        protected override IEnumerable<Type> ContextTypes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new[] {typeof(Context)};
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object GetContext(IEditorView view, int offset)
        {
            var factory = new ContextFactory();

            return factory?.CreateContext(snapshotOffset: new TextSnapshotOffset(snapshot: view.CurrentSnapshot, offset: offset), includeArgumentInfo: false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool RequestSession(IEditorView view, object context)
        {
            // Contexts of any other type fail the cast and return false.
            var quickInfoContext = context as Context;
            if (quickInfoContext != null)
            {
                if (quickInfoContext.InitializationSnapshotRange != null)
                {
                    var session = new QuickInfoSession
                    {
                        Context = context
                    };

                    if (quickInfoContext.Type == ContextType.Identifier)
                    {
                        session.Content = new IdentifierContentProvider(dataType: quickInfoContext.DataType, description: quickInfoContext.Description, errorMessage: quickInfoContext.ErrorMessage).GetContent();
                    }
                    else if (quickInfoContext.Type == ContextType.FunctionCall)
                    {
                        session.Content = new FunctionCallContentProvider(dataType: quickInfoContext.DataType, description: quickInfoContext.Description, errorMessage: quickInfoContext.ErrorMessage, method: quickInfoContext.MethodDefinition).GetContent();
                    }
                    else if (quickInfoContext.ErrorMessage != null)
                    {
                        session.Content = new DefaultContentProvider(errorMessage: quickInfoContext.ErrorMessage).GetContent();
                    }

                    // A Default context without an error leaves Content null, so no session opens
                    // and false is returned.
                    if (session.Content != null)
                    {
                        // The session opens over the range recorded by the factory, which lies in
                        // the view's current snapshot.
                        session.Open(view: view, range: quickInfoContext.InitializationSnapshotRange.Value);

                        return true;
                    }
                }
            }

            return false;
        }
    }
}
