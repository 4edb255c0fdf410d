using System;
using System.Windows.Forms;

using Brivovo.TiProg.Transport;

namespace TiProgApp.ModeForms
{
    //! Defines mode forms for TiProg UI.
	public abstract class ModeFormInterface
	{
        //! Main form interface.
        public abstract Form Form { get; } 

        //! Selected mode.
        public ModeSelector.ModeSelectorNodeKey ModeKey { get { return m_modeKey; } }

        //! Main title of the form. Such as file path name when appropriate.
        public virtual string MainTitle { get { return ""; } }

        //! Calls when another mode is going to be selected. 
        //! The returned value shows if the selection is allowed.
        public abstract bool CheckForAllowToClose();

        /// <summary>
        /// Called when this mode is deselected.
        /// </summary>
        public abstract void OnDisactivate(); 

        //! Calls when all language dependant strings should be forcelly updated.
		public abstract void UpdateAllLanguageDependantTexts();

        //! Saves the form data.
		public virtual bool Save(bool saveAs) 
		{
			return true;
		}
		
        //! Calls when the mode has been selected. Actually should do the job of Form.OnActivate.
		public virtual void OnSelected ()
		{
		}

        //! Thread safe and works even when the form is not visible.
		public DialogResult ShowMessage(String text,  String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// MessageBox must run on the form's UI thread; a call from a worker thread blocks in
			// Invoke until the user answers.
			if ( ! Form.InvokeRequired )
			{
				return MessageBoxWrapper(text, caption, buttons, icon);
			}
			else
			{
				return (DialogResult)Form.Invoke(m_delegateOfMessageBox, new object [] { text, caption, buttons, icon });
			}
		}
        
        // Local definitions

		private delegate DialogResult DelegateOfMessageBox(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon);
		
        // Attributes

		private DelegateOfMessageBox m_delegateOfMessageBox;
        private readonly ModeSelector.ModeSelectorNodeKey m_modeKey;

        // Private helpers

		private DialogResult MessageBoxWrapper(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(Form, text, caption, buttons, icon);
		}

        protected ModeFormInterface( ModeSelector.ModeSelectorNodeKey mode )
        {
            m_modeKey = mode;
			// The delegate is built once so that each cross-thread ShowMessage call can reuse it.
			m_delegateOfMessageBox = MessageBoxWrapper;
        }
	}
}
