/*
 * A form that lists the test fixtures by serial number in a drop-down and maps each drop-down
 * index to its port description. The constructor stores the interface, builds the controls, fills
 * the list, then runs UpdateUI without language texts. Pressing Start writes the selected
 * fixture's serial number into the form's caption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Brivovo.HW.Shared.CommonLib;


namespace TiProgApp.ModeForms.TestFixture
{
	public partial class TestFixtureFormUI : ModeFormUI
	{
		#region Properties
		public Button StartButton
		{
			get { return btn_Start; }
		}
		#endregion


		#region Private methods

        private void UpdateAllLanguageDependantTexts()
        {
            Text = ModeSelector.ModeKeyToUIText(m_formInterface.ModeKey);
        }
		#endregion


		#region Event handlers

		private void btn_Start_Click(object sender, EventArgs e)
		{
            // Both checks guard the lookup: with an empty map or SelectedIndex -1 (nothing
            // selected) the dictionary indexer would throw.
            if (m_mapOfTestFixtureListIndexToPortDescription.Count > 0 && cbox_TestFixture.SelectedIndex != -1)
                Text = m_mapOfTestFixtureListIndexToPortDescription[cbox_TestFixture.SelectedIndex].SerialNumber;
        }
        #endregion


        #region Public methods

        public TestFixtureFormUI(TestFixtureFormInterface formInterface)
		{
            m_formInterface = formInterface;

            // Must come before FillListOfTestFixtures, which uses cbox_TestFixture.
            InitializeComponent();

            FillListOfTestFixtures();

            // false skips the language texts, so the mode name does not replace the serial number
            // that FillListOfTestFixtures put in the caption.
            UpdateUI(false);
        }
        #endregion

        #region Protected methods
        protected override void UpdateUI(bool updateLanguageDependantTexts)
        {
			// Only a true argument replaces the caption with the mode's text, overwriting any
			// serial number shown there.
			if (updateLanguageDependantTexts)
			{
				UpdateAllLanguageDependantTexts();
			}
        }
        #endregion

        private void FillListOfTestFixtures()
        {
            cbox_TestFixture.Items.Clear();
            // Clearing both keeps the map keys aligned with the combo items when the list is
            // refilled.
            m_mapOfTestFixtureListIndexToPortDescription.Clear();

            SortedListOfPorts testFixtureList = Program.TestFixtureCommPortNames;
            int i;

            foreach (IPortDescription testFixturePortInfo in testFixtureList)
            {
                // Items.Add returns the new item's index (0 for the first fixture, 1 for the
                // next), so each map key equals a combo index.
                i = cbox_TestFixture.Items.Add(testFixturePortInfo.SerialNumber);
                m_mapOfTestFixtureListIndexToPortDescription[i] = testFixturePortInfo;
            }
            if (m_mapOfTestFixtureListIndexToPortDescription.Count > 0)
            {
                // With at least one fixture, the first is preselected and its serial number
                // becomes the caption; with none, the box stays empty and SelectedIndex stays -1.
                Text = m_mapOfTestFixtureListIndexToPortDescription[0].SerialNumber;
                cbox_TestFixture.SelectedIndex = 0;
            }
        }


        #region Data
        private Dictionary<int, IPortDescription> m_mapOfTestFixtureListIndexToPortDescription = new Dictionary<int, IPortDescription>();

        /// <summary>
        /// UpdateAllLanguageDependantTexts reads ModeKey from this.
        /// </summary>
        private TestFixtureFormInterface m_formInterface;
        #endregion


          

	}
}
