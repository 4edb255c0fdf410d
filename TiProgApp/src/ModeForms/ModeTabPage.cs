using System;
using Crownwood.DotNetMagic.Controls;

namespace TiProgApp.ModeForms
{
	/// <summary>
	/// Implements docking page for mode forms
	/// </summary>
	public class ModeTabPage : TabPage
	{

		/// <summary>
		/// Base form interface object
		/// </summary>
		private readonly ModeFormInterface m_modeFormInterface;
		public ModeSelector.ModeSelectorNodeKey ModeKey
		{
			// The mode key is kept in Tag; changing Tag elsewhere breaks this cast.
			get { return (ModeSelector.ModeSelectorNodeKey)Tag; }
		}
		public ModeFormInterface FormInterface
		{
			get { return m_modeFormInterface; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="modeKey">Specified mode family key</param>
		/// <param name="modeFormInterface">Interface object to be witch form objcet is dockerized</param>
		public ModeTabPage(ModeSelector.ModeSelectorNodeKey modeKey, ModeFormInterface modeFormInterface)
			:base(modeFormInterface.Form.Text, modeFormInterface.Form)
		{
			//
			// Set tag mode key
			//
			Tag = modeKey;

			//
			// Set mode form interface
			//
			m_modeFormInterface = modeFormInterface;

			//
			// Register for change of text of form
			//
			modeFormInterface.Form.TextChanged += new EventHandler(modeFormUI_TextChanged);
		}

		/// <summary>
		/// Event if form text changes
		/// </summary>
		void modeFormUI_TextChanged(object sender, EventArgs e)
		{
			//
			// Sets title according to form text
			//
			Title = ((ModeFormUI)sender).Text;
		}
	}
}
