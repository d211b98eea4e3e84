/*
 * Shows a WinForms open-file dialog from any thread and waits for it, either by marshalling onto a
 * given synchronization context or by running it on a new STA thread. Open returns the dialog
 * result and leaves the final file name in SelectedPath.
 */
using System.Threading;
using System.Windows.Forms;

namespace EvneVex.BundleApplicationFramework
{
    class OpenFileDialogOnStaThread
    {
        private Thread _thread;

        public OpenFileDialogOnStaThread(SynchronizationContext syncContext, nint parentWindowHandle, string localSource, string filter)
        {
            this.SyncContext = syncContext;
            this.ParentWindowHandle = parentWindowHandle;
            this.Dialog = new OpenFileDialog();
            this.Dialog.FileName = localSource;
            this.Dialog.Filter = filter;
            // Filter indexes are 1-based, so this picks the first pattern in filter.
            this.Dialog.FilterIndex = 1;
            this.Dialog.CheckFileExists = true;
            this.Dialog.CheckPathExists = true;
        }

        public string SelectedPath { get; private set; }

        private SynchronizationContext SyncContext { get; }

        private OpenFileDialog Dialog { get; }

        private nint ParentWindowHandle { get; }

        public DialogResult Open()
        {
            DialogResult dialogResult = DialogResult.Cancel;

            if (SyncContext == null)
            {
                _thread = new Thread(() => dialogResult = this.ShowDialog()) { Name = "OpenFileDialogThread" };
                // Windows Forms dialogs need a single-threaded apartment; Join then blocks the
                // caller until the dialog closes.
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
                _thread.Join();
            }
            else
            {
                // Send runs the dialog synchronously on the context's thread, so dialogResult is
                // set before the next line.
                this.SyncContext.Send(_ => dialogResult = this.ShowDialog(), null);
            }

            // Read after either outcome; on Cancel it holds whatever FileName contains then,
            // initially localSource.
            this.SelectedPath = this.Dialog.FileName;

            return dialogResult;
        }

        private DialogResult ShowDialog()
        {
            if (ParentWindowHandle == System.IntPtr.Zero)
            {
                return this.Dialog.ShowDialog();
            }
            else
            {
                // A zero handle shows an unowned dialog; otherwise the handle is wrapped so
                // ShowDialog can take it as the owner window.
                var window = new WindowWrapper(this.ParentWindowHandle);
                return this.Dialog.ShowDialog(window);
            }
        }
    }
}
