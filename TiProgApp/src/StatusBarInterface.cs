/*
 * Drives the status bar: it owns a StatusBarUI, shows the connection state as an icon and a
 * caption, and holds the progress panel's visibility and value. The constructor subscribes to
 * language changes and to the transport's connection-state events. Both lead to
 * UpdateConnectionState, which rereads the cached state. The constructor also starts a 250 ms
 * timer that steps an activity animation while an operation is in progress. The progress
 * properties are read and written under a lock on this instance and request a UI refresh only when
 * their value changes; the panel is visible exactly while the state is OperationInProgress.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brivovo.HW.Shared.CommonLib;


namespace TiProgApp
{
    public class StatusBarInterface
    {
        #region public properties

        public StatusBarUI StatusBarControl
        {
            get
            {
                return m_statusBarUI;
            }
        }


        public bool ProgressPanel_Visible
        {
            get
            {
                // Getters and setters share the lock on this instance, so a setter's compare,
                // store and refresh request happen as one step relative to other callers.
                lock (this)
                {
                    return m_progressPanel_visible;
                }
            }

            set
            {
                lock (this)
                {
                    // Assigning the current value again triggers no refresh.
                    if (m_progressPanel_visible != value)
                    {
                        m_progressPanel_visible = value;
                        OnDataChange();
                    }
                }
            }
        }


        public uint ProgressPanel_Value
        {
            get
            {
                lock (this)
                {
                    return m_progressPanel_value;
                }
            }

            // No range is enforced; any changed value is stored and triggers a refresh.
            set
            {
                lock (this)
                {
                    if (m_progressPanel_value != value)
                    {
                        m_progressPanel_value = value;
                        OnDataChange();
                    }
                }
            }
        }

        #endregion


        #region private methods

        private void OnDataChange()
        {
            // Runs while the calling setter still holds the lock on this instance.
            m_statusBarUI.SafeUpdateUI();
        }
        #endregion


        #region Public methods

        public StatusBarInterface(MainFormInterface mainFormInterface)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                m_mainFormInterface = mainFormInterface;

                m_statusBarUI = new StatusBarUI(this);
                m_statusBarUI.Style = Program.VisualStyle;

                Program.UpdateLanguage += OnUpdateLanguage;

                TransportSharedAccess sharedAccess = Program.TransportContainer.GetSharedAccess();
                // Each connection-state change reruns UpdateConnectionState, which ignores the
                // event arguments and reads the cached state.
                sharedAccess.ConnectionStateChanged += OnUpdateConnectionState;

                //
                // Prepare animation for OperationInProgress
                //
                m_imageListOfActivity = new ImageList();
                m_imageListOfActivity.ColorDepth = ColorDepth.Depth32Bit;
                // The strip is cut into frames as wide as the list's ImageSize, so the frame count
                // is the strip's width divided by that width.
                m_imageListOfActivity.Images.AddStrip(Resources.StatusBmp_Activity);
                // The frames are cut now, on the UI thread; else the worker thread whose operation
                // starts cuts them while the timer counts them, and the count can read 0.
                IntPtr framesOfActivity = m_imageListOfActivity.Handle;

                m_operationInProgressTimer = new Timer();
                // 250 ms per tick advances the animation four frames a second.
                m_operationInProgressTimer.Interval = 250;
                m_operationInProgressTimer.Tick += OperationInProgressTimerTick;
                // Started once and left running; each tick checks the state itself and does
                // nothing outside OperationInProgress.
                m_operationInProgressTimer.Start();

                // Sets the initial icon and caption before any event arrives.
                UpdateConnectionState();
            }
        }
        #endregion


        #region Event handlers

        private void OnUpdateLanguage(System.Object sender, System.EventArgs e)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                UpdateAllLanguageDependantTexts();
            }
        }


        private void OnUpdateConnectionState(System.Object sender, ConnectionStateChangedEventArgs connectionStateArgs)
        {
            UpdateConnectionState();
        }
        #endregion


        #region Private methods

        /// <summary>
        /// The connection caption is the only language-dependent text here, so a language change
        /// just rebuilds it.
        /// </summary>
        void UpdateAllLanguageDependantTexts()
        {
            UpdateConnectionState();
        }


        void UpdateConnectionState()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                // The same cached value the timer tick reads, so both agree on whether an
                // operation is in progress.
                TransportState.TypeOfConnectionState cnnState = Program.TransportContainer.GetCachedConnectionState();

                Bitmap icon = null;
                string caption = null;

                // A state not listed leaves icon and caption null, and the checks below then keep
                // the current image and text.
                switch (cnnState)
                {
                    case TransportState.TypeOfConnectionState.Offline:
                        {
                            icon = Resources.StatusBmp_ConnectionOffline;
                            caption = Resources.StatusText_ConnectionOffline;
                        }
                        break;

                    case TransportState.TypeOfConnectionState.Connecting:
                        {
                            icon = Resources.StatusBmp_ConnectionUnknown;
                            caption = Resources.StatusText_ConnectionUnknown;
                        }
                        break;

                    case TransportState.TypeOfConnectionState.Ready:
                        {
                            icon = Resources.StatusBmp_ConnectionOK;
                            caption = Resources.StatusText_ConnectionOK;
                        }
                        break;

                    case TransportState.TypeOfConnectionState.OperationInProgress:
                        {
                            // Shows the current frame at once; after that the timer replaces it on
                            // each tick while the state lasts.
                            icon = GetOperationInProgressAnimation();
                            caption = Resources.StatusText_ConnectionOperationInProgress;
                        }
                        break;

                    case TransportState.TypeOfConnectionState.NoResponse:
                        {
                            icon = Resources.StatusBmp_ConnectionNoResponse;
                            caption = Resources.StatusText_ConnectionNoResponse;
                        }
                        break;

                    case TransportState.TypeOfConnectionState.Error:
                        {
                            // Error reuses the no-response icon and differs only in its caption.
                            icon = Resources.StatusBmp_ConnectionNoResponse;
                            caption = Resources.StatusText_ConnectionError;
                        }
                        break;

                    case TransportState.TypeOfConnectionState.UpgradeFirmware:
                        {
                            icon = Resources.StatusBmp_ConnectionUpgrade;
                            caption = Resources.StatusText_ConnectionUpgradeFirmware;
                        }
                        break;
                }

                if (icon != null)
                {
                    m_statusBarUI.ConnectionStateImage = icon;
                }

                if (caption != null)
                {
                    string serialPortName = Program.TransportContainer.GetCachedCOMPortName();
                    // Example: port name "COM3" and caption T give "COM3: T"; an empty name leaves
                    // the caption unchanged.
                    if (serialPortName.Length > 0)
                    {
                        caption = serialPortName + ": " + caption;
                    }

                    m_statusBarUI.ConnectionStateText = caption;
                }

                //
                // Update progress panel if needed
                //
                ProgressPanel_Visible = (cnnState == TransportState.TypeOfConnectionState.OperationInProgress);
            }
        }


        private Bitmap GetOperationInProgressAnimation()
        {
            // m_animationIndex starts at 0 and is kept in range by the modulo in the timer tick.
            return (Bitmap)m_imageListOfActivity.Images[m_animationIndex];
        }


        private void OperationInProgressTimerTick(object sender, EventArgs e)
        {
            TransportState.TypeOfConnectionState cnnState = Program.TransportContainer.GetCachedConnectionState();
            // In any other state the tick leaves the image alone.
            if (cnnState == TransportState.TypeOfConnectionState.OperationInProgress)
            {
                m_animationIndex++;
                // Example with 8 frames: index 7 becomes 8, and 8 % 8 = 0, so the animation wraps
                // to the first frame.
                m_animationIndex %= m_imageListOfActivity.Images.Count;

                m_statusBarUI.ConnectionStateImage = GetOperationInProgressAnimation();
            }
        }
        #endregion


        #region Data

        //
        // References
        //
        private MainFormInterface m_mainFormInterface;


        //
        // State of data
        //
        int m_animationIndex;
        /// <summary>
        /// Holds the activity frames, indexed by m_animationIndex.
        /// </summary>
        ImageList m_imageListOfActivity;
        System.Windows.Forms.Timer m_operationInProgressTimer;


        //
        // State of the application
        //
        private StatusBarUI m_statusBarUI = null;
        /// <summary>
        /// Read and written only under the lock in ProgressPanel_Visible.
        /// </summary>
        bool m_progressPanel_visible = false;
        /// <summary>
        /// Read and written only under the lock in ProgressPanel_Value.
        /// </summary>
        uint m_progressPanel_value = 0;
        #endregion
    }
}
