/*
 * A base form for the card screens that shows an open or save file dialog on the form's UI thread
 * and returns the chosen path, or null when the user does not confirm it. SafeShowFileDialog
 * checks InvokeRequired. From another thread it marshals the call synchronously through a cached
 * delegate to FileDialogWrapper, so the caller waits until the dialog closes. The constructor
 * creates one OpenFileDialog and one SaveFileDialog, and every call reuses them, overwriting their
 * title, filter and file name.
 */
using System;
using System.Windows.Forms;


namespace TiProgApp.ModeForms.Cards
{
    public class CardsFormUI : ModeFormUI
    {
        #region Public methods

        /// <summary>
        /// Creates no dialogs, tool tip or delegate; only the base constructor's setup runs.
        /// </summary>
        protected CardsFormUI()
        {
        }


        public CardsFormUI(CardsFormInterface formInterface)
        {
            m_formInterface = formInterface;

            // Cached once so the cross-thread path in SafeShowFileDialog reuses this delegate
            // instead of building one per call.
            m_delegateOfFileDialog = FileDialogWrapper;

            m_openFileDialog = new OpenFileDialog();
            // RestoreDirectory makes the dialog put back the process's current directory after it
            // closes, so browsing does not change where relative paths resolve.
            m_openFileDialog.RestoreDirectory = true;
            m_saveFileDialog = new SaveFileDialog();
            m_saveFileDialog.RestoreDirectory = true;

            m_toolTip = new ToolTip();
            m_toolTip.IsBalloon = true;
        }


        /// <summary>
        /// Callable from any thread; returns the chosen path, or null for any result other than OK.
        /// </summary>
        public string SafeShowFileDialog(bool isForOpen, string title, string filter, string initialPath)
        {
            if (InvokeRequired)
            {
                //
                // Reschedule method call
                //
                DelegateOfFileDialog delegateToExec = m_delegateOfFileDialog;
                object[] argList = { isForOpen, title, filter, initialPath };
                // Invoke blocks until the UI thread has shown and closed the dialog, so the string
                // result can be returned to this thread.
                return (string)Invoke(delegateToExec, argList);
            }
            else
            {
                return FileDialogWrapper(isForOpen, title, filter, initialPath);
            }
        }
        #endregion


        #region Private methods

        string FileDialogWrapper(bool isForOpen, string title, string filter, string initialPath)
        {
            //
            // We need to defend the code that is operating on the file, sometimes the file name is lost and we lose the exception.
            // In this case, we try to open the same dialog withoud the file name. 
            //   
            DialogResult dialogResult = DialogResult.Cancel;
            string filePath = "";
            // Runs at most two passes (i = 2, then 1). A pass that completes breaks out. A pass
            // that throws clears initialPath and continues, so the second dialog opens without a
            // preset name. If both passes throw, the loop ends without a break and the result
            // check below decides the return value.
            for (int i = 2; i > 0; i--)
            {
                try
                {
                    if (isForOpen)
                    {
                        m_openFileDialog.Title = title;
                        m_openFileDialog.Filter = filter;
                        m_openFileDialog.FileName = initialPath;
                        // Passing this makes the form the dialog's owner, keeping the dialog modal
                        // over it.
                        dialogResult = m_openFileDialog.ShowDialog(this);
                        // FileName is read even after Cancel; the check after the loop discards
                        // it.
                        filePath = m_openFileDialog.FileName;
                    }
                    else
                    {
                        m_saveFileDialog.Title = title;
                        m_saveFileDialog.Filter = filter;
                        m_saveFileDialog.FileName = initialPath;
                        dialogResult = m_saveFileDialog.ShowDialog(this);
                        filePath = m_saveFileDialog.FileName;
                    }
                }
                catch (Exception)
                {
                    initialPath = "";
                    continue;
                }
                break;
            }

            if (dialogResult != DialogResult.OK)
            {
                // Cancel and every other non-OK result map to null, so callers test for null
                // rather than for an empty string.
                filePath = null;
            }

            return filePath;
        }
        #endregion


        #region Data protected

        //
        // State of processing
        //
        DelegateOfFileDialog m_delegateOfFileDialog;


        //
        // State of the application
        //
        protected OpenFileDialog m_openFileDialog;
        protected SaveFileDialog m_saveFileDialog;
        protected ToolTip m_toolTip;
        /// <summary>
        /// Set only by the public constructor; available to derived forms.
        /// </summary>
        protected CardsFormInterface m_formInterface;
        #endregion


        #region Data private
        /// <summary>
        /// Matches FileDialogWrapper's signature so that Invoke can pass the four boxed arguments
        /// in order.
        /// </summary>
        private delegate string DelegateOfFileDialog(bool isForOpen, string title, string filter, string initialPath);
        #endregion
    }
}
