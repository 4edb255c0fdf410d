/*
 * A base form for the mode screens that applies the program's visual style and offers
 * SafeUpdateUI, a thread-safe way to run the virtual UpdateUI on the form's UI thread. From
 * another thread the call is queued with BeginInvoke and returns at once, so the caller never
 * waits for the refresh; derived forms override UpdateUI to do the work.
 */
using System.Windows.Forms;
using Brivovo.HW.Shared.CommonLib;


namespace TiProgApp.ModeForms
{
    public class ModeFormUI : Crownwood.DotNetMagic.Forms.DotNetMagicForm
    {
        #region Public methods

        public ModeFormUI()
        {
            // Cached once so the cross-thread path reuses the same delegate.
            m_delegateOfUpdateUI = UpdateUI;

            Style = Program.VisualStyle;
        }


        public void SafeUpdateUI(bool updateLanguageDependantTexts)
        {
            if (InvokeRequired)
            {
                //
                // Reschedule method call
                //
                DelegateOfUpdateUI delegateToExec = m_delegateOfUpdateUI;
                object[] argList = { updateLanguageDependantTexts };
                // Asynchronous, unlike the file dialog call: the update runs later on the UI
                // thread and this method returns immediately.
                BeginInvoke(delegateToExec, argList);
            }
            else
            {
                UpdateUI(updateLanguageDependantTexts);
            }
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Empty here, so a form that does not override it ignores SafeUpdateUI.
        /// </summary>
        protected virtual void UpdateUI(bool updateLanguageDependantTexts)
        {
            //
            // The derived classes will implement the functionality
            //
        }
        #endregion


        #region Data

        //
        // State of processing
        //
        DelegateOfUpdateUI m_delegateOfUpdateUI;


        //
        // Nested types
        //
        private delegate void DelegateOfUpdateUI(bool updateLanguageDependantTexts);
        #endregion
    }
}
