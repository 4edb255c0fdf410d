/*
 * Builds and runs a docked tree from which the user picks a working mode. Outside test mode the
 * tree holds card families (AVR and PIC chips with their card leaves) and transparent modes (FBUS,
 * MBUS, and SIM with reset and clock options); in test mode it holds only a test-fixture node.
 * Each meaningful node carries a ModeSelectorNodeKey as its Key, and localized texts, options and
 * activation all find nodes through that key. Enter or a left double click climbs from the
 * selected node to the nearest mode-bearing ancestor and asks the main form to activate it, while
 * the SIM options write straight into Program.Config.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32.SafeHandles;
using System.Drawing;
using Brivovo.TiProg.Transport.Interop;
using Brivovo.TiProg.Transport;
using Brivovo.HW.Shared.CommonLib;

namespace TiProgApp
{
	/// <summary>
	/// Owns the mode tree, its docking content and the cached SIM clock choice for the lifetime of
	/// the main form.
	/// </summary>
	public class ModeSelector
	{
		/// <summary>
		/// Receives ActivateModeBySelector calls when the user confirms a mode.
		/// </summary>
		MainFormInterface m_mainFormInterface;
		Crownwood.DotNetMagic.Controls.TreeControl m_treeControl;
		/// <summary>
		/// Docking wrapper around m_treeControl; its title is re-localized on every language
		/// change.
		/// </summary>
		Crownwood.DotNetMagic.Docking.Content m_modeSelectorContent;

		public ModeSelector(MainFormInterface mainFormInterface, Crownwood.DotNetMagic.Controls.TreeControl treeControl)
		{
			// The tracer scope spans the whole setup, so everything logged during construction is
			// grouped under this call.
			using (SscContextTracer ct = new SscContextTracer(Program.Tracer))
			{
				m_mainFormInterface = mainFormInterface;
				m_treeControl = treeControl;

				m_treeControl.KeyPress += new KeyPressEventHandler(m_treeControl_KeyPress);
				m_treeControl.DoubleClick += new EventHandler(m_treeControl_DoubleClick);

				treeControl.SetTreeControlStyle(Crownwood.DotNetMagic.Controls.TreeControlStyles.Office2003);
				treeControl.VerticalGranularity = Crownwood.DotNetMagic.Controls.VerticalGranularity.SmallGranularity;
				treeControl.GroupClickExpand = Crownwood.DotNetMagic.Controls.ClickExpandAction.ExpandOnMouseDown;
				treeControl.GroupAutoCollapse = true;
				treeControl.GroupAutoAllocate = true;
				treeControl.SelectMode = Crownwood.DotNetMagic.Controls.SelectMode.Normal;
				treeControl.SelectedBackColor = System.Drawing.Color.Orange;
				treeControl.SelectedNoFocusBackColor = System.Drawing.Color.Orange;
				treeControl.AutoEdit = false;
				// Double clicks do not expand or collapse groups, so they are left to
				// m_treeControl_DoubleClick, which activates a mode.
				treeControl.DoubleClickExpand = Crownwood.DotNetMagic.Controls.ClickExpandAction.None;

				m_modeSelectorContent = mainFormInterface.DockingManager.Contents.Add(treeControl);
				m_modeSelectorContent.Icon = Resources.ModeSelectorIcon;
				// Fixed, non-localized name for the content, unlike the title, which changes with
				// the language.
				m_modeSelectorContent.UniqueName = "ModeSelector";
				// The selector cannot be closed from its caption, so the mode tree stays
				// reachable.
				m_modeSelectorContent.CloseButton = false;
				mainFormInterface.DockingManager.AddContentWithState(m_modeSelectorContent, Crownwood.DotNetMagic.Docking.State.DockLeft);

				// Nodes must exist before texts are applied, because UpdateTreeNodeTexts finds
				// nodes by key and does nothing for a node that is not there yet; keyed nodes from
				// CreateNode(key) stay blank until then.
				CreateRootNodes();

				UpdateAllLanguageDependantTexts();

				// Later language switches re-run the same text update, so new resource strings
				// replace the old ones in place.
				Program.UpdateLanguage += new EventHandler(OnUpdateLanguage);
			}
		}

		private void OnUpdateLanguage(object sender, EventArgs e)
		{
			using (SscContextTracer ct = new SscContextTracer(Program.Tracer))
			{
				UpdateAllLanguageDependantTexts();
			}
		}

		/// <summary>
		/// The key stored here is what GetModeSelectorNode, the key press and double-click handlers
		/// and KeyOfModeSelected read back; each key is used for one node in the tree built here.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node CreateNode(ModeSelectorNodeKey nodeKey)
		{
			Crownwood.DotNetMagic.Controls.Node node = new Crownwood.DotNetMagic.Controls.Node();
			node.Key = nodeKey;
			return node;
		}

		/// <summary>
		/// For leaves whose text is a fixed card name that is never re-localized.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node CreateNode(ModeSelectorNodeKey nodeKey, string text)
		{
			Crownwood.DotNetMagic.Controls.Node node = CreateNode(nodeKey);
			node.Text = text;
			return node;
		}

		private void CreateRootNodes()
		{
			// Test mode builds only the fixture node; otherwise the Cards root comes first and the
			// Transparent root second.
			if (Program.IsTestMode == false)
			{
				m_treeControl.Nodes.AddRange(
					CreateCardsNodes()
					, CreateTransparentNodes()
					);
			}
			else
			{
				m_treeControl.Nodes.AddRange(
					CreateTestFixtureNodes()
					);
			}
		}

		/// <summary>
		/// Runs once from the constructor and again on every Program.UpdateLanguage event.
		/// </summary>
		private void UpdateAllLanguageDependantTexts()
		{
			// mode selector
            m_modeSelectorContent.Title = Resources.ModeSelector;
            m_modeSelectorContent.FullTitle = Resources.ModeSelector;

			UpdateCardsTexts();
			UpdateTransparentTexts();
			// All three groups are updated in both modes; keys whose nodes were not built are
			// skipped by the null check in UpdateTreeNodeTexts.
			UpdateTestFixtureTexts();
		}

		/// <summary>
		/// A null text or tooltip leaves that property as it is, and a key with no node in the tree
		/// is ignored, so callers can pass keys for either mode.
		/// </summary>
		private void UpdateTreeNodeTexts(ModeSelectorNodeKey nodeKey, string text, string tooltip)
		{
			Crownwood.DotNetMagic.Controls.Node node = GetModeSelectorNode(nodeKey);
			if (node != null)
			{
				if (text != null)
					node.Text = text;

				if (tooltip != null)
					node.Tooltip = tooltip;
			}
		}

		private void UpdateCardsTexts()
		{
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Cards, Resources.ModeSelector_Cards, Resources.ModeSelector_Cards_tooltip);

			// The family nodes get no tooltip; passing null keeps whatever they had.
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Cards_AVR,	Resources.ModeSelector_CardsAVR, null);
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Cards_PIC,	Resources.ModeSelector_CardsPIC, null);
		}

		/// <summary>
		/// Builds the Cards root with its AVR group first and its PIC group second.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node CreateCardsNodes()
		{
			Crownwood.DotNetMagic.Controls.Node card = CreateNode(ModeSelectorNodeKey.Cards);
            card.Icon = Resources.Icon_Cards;

			card.Nodes.AddRange(
				CreateCardsAVRNodes()
				, CreateCardsPICNodes()
				);

			return card;
		}

		/// <summary>
		/// Chip nodes are built without a key and with a fixed chip name, so they are skipped by
		/// the key press handler and by the upward walks; only the card leaves below them are
		/// keyed. Each chip's child list is drawn inside a gray gradient box by CustomCollectionVC.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node CreateCardsAVRNodes()
		{
			Crownwood.DotNetMagic.Controls.Node cardAvr = CreateNode(ModeSelectorNodeKey.Cards_AVR);
			cardAvr.Image = Resources.Image_Atmel;

			Crownwood.DotNetMagic.Controls.Node mega163 = new Crownwood.DotNetMagic.Controls.Node("AT90Mega163");
			mega163.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			// The label in parentheses is shown only in the tree; ModeKeyToUIText returns the card
			// name without it.
			mega163.Nodes.Add(CreateNode(ModeSelectorNodeKey.Cards_AVR_ATmega163_ATMegaCard, "ATMega Card (+24C256)"));

			Crownwood.DotNetMagic.Controls.Node s2323 = new Crownwood.DotNetMagic.Controls.Node("AT90S2323");
			s2323.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			s2323.Nodes.Add(CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S2323_JupiterCard, "Jupiter Card (+24C16)"));

			Crownwood.DotNetMagic.Controls.Node s2343 = new Crownwood.DotNetMagic.Controls.Node("AT90S2343");
			s2343.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			s2343.Nodes.Add(CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S2343_JupiterCard, "Jupiter Card (+24C16)"));

			Crownwood.DotNetMagic.Controls.Node s8515 = new Crownwood.DotNetMagic.Controls.Node("AT90S8515");
			s8515.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			// The AT90S8515 chip is the only AVR chip with several card leaves, five in this
			// order.
			s8515.Nodes.AddRange(
				CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard2, "Fun Card 2 (+24C64)")
				, CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard3, "Fun Card 3 (+24C128)")
				, CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard4, "Fun Card 4 (+24C256)")
				, CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard5, "Fun Card 5 (+24C512)")
				, CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard6, "Fun Card 6 (+24C1024)")
				);

			Crownwood.DotNetMagic.Controls.Node s8535 = new Crownwood.DotNetMagic.Controls.Node("AT90S8535");
			s8535.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			s8535.Nodes.Add(CreateNode(ModeSelectorNodeKey.Cards_AVR_AT90S8535_JupiterCard2, "Jupiter Card 2 (+24C64)"));

			cardAvr.Nodes.AddRange(
				 mega163
				, s2323
				, s2343
				, s8515
				, s8535
				);

			return cardAvr;
		}

		/// <summary>
		/// Same layout as the AVR group: keyless chip nodes under the keyed Cards_PIC node, keyed
		/// card leaves below them.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node CreateCardsPICNodes()
		{
			Crownwood.DotNetMagic.Controls.Node cardPic = CreateNode(ModeSelectorNodeKey.Cards_PIC);
			cardPic.Image = Resources.Image_Microchip;

			Crownwood.DotNetMagic.Controls.Node pic16f84a = new Crownwood.DotNetMagic.Controls.Node("PIC16F84A");
			pic16f84a.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			pic16f84a.Nodes.Add(CreateNode(ModeSelectorNodeKey.Cards_PIC_PIC16F84A_GoldCard, "Gold Card (+24C16)"));
			pic16f84a.Nodes.Add(CreateNode(ModeSelectorNodeKey.Cards_PIC_PIC16F84A_BlueCard, "Blue Card (+24C64)"));

			Crownwood.DotNetMagic.Controls.Node pic16f628 = new Crownwood.DotNetMagic.Controls.Node("PIC16F628");
			pic16f628.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			pic16f628.Nodes.Add(CreateNode(ModeSelectorNodeKey.Cards_PIC_PIC16F628_PicCard2, "Pic Card 2 (+24C64)"));

			Crownwood.DotNetMagic.Controls.Node pic16f877 = new Crownwood.DotNetMagic.Controls.Node("PIC16F877");
			pic16f877.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);
			pic16f877.Nodes.AddRange(
				CreateNode(ModeSelectorNodeKey.Cards_PIC_PIC16F877_SilverCard, "Silver Card (+24C64)")
				, CreateNode(ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard, "Green Card (+24C128)")
				, CreateNode(ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard2, "Green Card 2 (+24C256)")
				);

			cardPic.Nodes.AddRange(
				pic16f84a
				, pic16f628
				, pic16f877
				);

			return cardPic;
		}

        /// <summary>
        /// Clock picked for the SIM transparent mode; set while the SIM nodes are built and again
        /// whenever a frequency radio becomes checked. If the stored config matches no entry it
        /// keeps its default value until the user picks one.
        /// </summary>
        public Brivovo.TiProg.Transport.Interop.AVRStatus.Clock Transparent_SIM_Clock
        {
            get
            {
                return m_transparent_SIM_Clock; 
            }            
        }

        private Brivovo.TiProg.Transport.Interop.AVRStatus.Clock m_transparent_SIM_Clock;

		/// <summary>
		/// Only the Transparent root gets a tooltip; null leaves the children's tooltips untouched.
		/// </summary>
		private void UpdateTransparentTexts()
		{
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Transparent, Resources.ModeSelector_Transparent, Resources.ModeSelector_Transparent_tooltip);
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Transparent_FBUS, Resources.ModeSelector_TransparentFBUS, null);
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Transparent_MBUS, Resources.ModeSelector_TransparentMBUS, null);
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Transparent_SIM, Resources.ModeSelector_TransparentSIM, null);
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Transparent_SIM_HighReset, Resources.ModeSelector_TransparentSIMHighReset, null);
			UpdateTreeNodeTexts(ModeSelectorNodeKey.Transparent_SIM_Frequency, Resources.ModeSelector_TransparentSIMFrequency, null);
		}

		/// <summary>
		/// FBUS and MBUS are plain leaves, while SIM carries its own option subtree.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node CreateTransparentNodes()
		{
			Crownwood.DotNetMagic.Controls.Node transp = CreateNode(ModeSelectorNodeKey.Transparent);
			transp.Icon = Resources.Icon_Transparent48;

			Crownwood.DotNetMagic.Controls.Node nodeFbus = CreateNode(ModeSelectorNodeKey.Transparent_FBUS);

			Crownwood.DotNetMagic.Controls.Node nodeMbus = CreateNode(ModeSelectorNodeKey.Transparent_MBUS);

			Crownwood.DotNetMagic.Controls.Node nodeSim = CreateTransparentSIMNodes();

			transp.Nodes.AddRange(
				nodeFbus
				, nodeMbus
				, nodeSim
				);

			return transp;
		}

		/// <summary>
		/// Builds the SIM node with a high-reset check box and a Frequency group of five radio
		/// options, both initialized from Program.Config.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node CreateTransparentSIMNodes()
		{
			Crownwood.DotNetMagic.Controls.Node nodeSim = CreateNode(ModeSelectorNodeKey.Transparent_SIM);
			nodeSim.Nodes.VC = new CustomCollectionVC(Color.LightGray, 0.0f);

			Crownwood.DotNetMagic.Controls.Node nodeHighReset = CreateNode(ModeSelectorNodeKey.Transparent_SIM_HighReset);
			nodeHighReset.CheckStates = Crownwood.DotNetMagic.Controls.NodeCheckStates.TwoStateCheck;
			nodeHighReset.Checked = Program.Config.TranspMode_SIM_HighReset;
			// The handler is attached after Checked is set from the config, so the initial value
			// does not trigger a write back to the config.
			nodeHighReset.CheckStateChanged += new EventHandler(nodeSIMHighReset_CheckStateChanged);
			nodeSim.Nodes.Add(nodeHighReset);

			Crownwood.DotNetMagic.Controls.Node nodeSimFrequency = CreateNode(ModeSelectorNodeKey.Transparent_SIM_Frequency);
			nodeSim.Nodes.Add(nodeSimFrequency);

			// Flat list of key and label pairs; the loop below reads two entries per option.
			object[] freqData = new object[]{
				ModeSelectorNodeKey.Transparent_SIM_Frequency_3579, "  3.579 MHz"
				, ModeSelectorNodeKey.Transparent_SIM_Frequency_6000, "  6.000 MHz"
				, ModeSelectorNodeKey.Transparent_SIM_Frequency_7159, "  7.159 MHz"
				, ModeSelectorNodeKey.Transparent_SIM_Frequency_12000, "12.000 MHz"
				, ModeSelectorNodeKey.Transparent_SIM_Frequency_14318, "14.318 MHz"
			};

			// i advances by two inside the body while clock grows by one per pair, so the five
			// pairs get clock numbers 1 to 5 in list order: 3.579 MHz is 1 and 14.318 MHz is 5.
			for (int i = 0, clock = 1; i < freqData.Length; clock++)
			{
				Crownwood.DotNetMagic.Controls.Node nodeFrequency;
				nodeFrequency = CreateNode((ModeSelectorNodeKey)freqData[i++]);
				nodeFrequency.Text = freqData[i++] as string;

				nodeFrequency.CheckStates = Crownwood.DotNetMagic.Controls.NodeCheckStates.Radio;
				// Example: a stored value of 3 checks the 7.159 MHz radio and caches clock 3 cast
				// straight to AVRStatus.Clock. As with high reset, the handler is attached only
				// afterwards, so this initial check does not write the config.
				if (clock == Program.Config.TranspMode_SIM_Clock)
				{
					nodeFrequency.Checked = true;
					m_transparent_SIM_Clock = (AVRStatus.Clock)clock;
				}
				nodeFrequency.CheckStateChanged += new EventHandler(nodeSIMFreq_CheckStateChanged);

				nodeSimFrequency.Nodes.Add(nodeFrequency);
			}
			// The Frequency group starts expanded so the radio options are visible without a
			// click.
			nodeSimFrequency.Expand();

			return nodeSim;
		}

		/// <summary>
		/// Copies the check box state into Program.Config whenever it changes; the key test ignores
		/// any other node that might share the handler.
		/// </summary>
		void nodeSIMHighReset_CheckStateChanged(object sender, EventArgs e)
		{
			Crownwood.DotNetMagic.Controls.Node node = sender as Crownwood.DotNetMagic.Controls.Node;
			if (node != null && node.Key != null
				&& (ModeSelectorNodeKey)node.Key == ModeSelectorNodeKey.Transparent_SIM_HighReset)
			{
				Program.Config.TranspMode_SIM_HighReset = node.Checked;
			}
		}

		/// <summary>
		/// Acts only when a radio becomes checked, so events from options being unchecked are
		/// ignored.
		/// </summary>
		void nodeSIMFreq_CheckStateChanged(object sender, EventArgs e)
		{
			Crownwood.DotNetMagic.Controls.Node node = sender as Crownwood.DotNetMagic.Controls.Node;
			if (node != null && node.Key != null && node.CheckState == Crownwood.DotNetMagic.Controls.CheckState.Checked)
			{
				switch ((ModeSelectorNodeKey)node.Key)
				{
					case ModeSelectorNodeKey.Transparent_SIM_Frequency_3579:
						m_transparent_SIM_Clock = AVRStatus.Clock.Frequency3579KHz;
						break;
					case ModeSelectorNodeKey.Transparent_SIM_Frequency_6000:
						m_transparent_SIM_Clock = AVRStatus.Clock.Frequency6000KHz;
						break;
					case ModeSelectorNodeKey.Transparent_SIM_Frequency_7159:
						m_transparent_SIM_Clock = AVRStatus.Clock.Frequency7159KHz;
						break;
					case ModeSelectorNodeKey.Transparent_SIM_Frequency_12000:
						m_transparent_SIM_Clock = AVRStatus.Clock.Frequency12000KHz;
						break;
					case ModeSelectorNodeKey.Transparent_SIM_Frequency_14318:
						m_transparent_SIM_Clock = AVRStatus.Clock.Frequency14318KHz;
						break;
					// An unknown key leaves the cached clock as it was, and that value is still
					// written back below.
					default:
						break;
				}
                // Stored as an int, which CreateTransparentSIMNodes compares against the positions
                // 1 to 5 on the next start.
                Program.Config.TranspMode_SIM_Clock = (int)m_transparent_SIM_Clock;
			}
		}

		private void UpdateTestFixtureTexts()
		{
			UpdateTreeNodeTexts(ModeSelectorNodeKey.TestFixture, Resources.ModeSelector_TestFixture, Resources.ModeSelector_TestFixture_tooltip);
		}

		private Crownwood.DotNetMagic.Controls.Node CreateTestFixtureNodes()
		{
			Crownwood.DotNetMagic.Controls.Node testFixture = CreateNode(ModeSelectorNodeKey.TestFixture);
			testFixture.Image = Resources.Image_TestFixture48;
			return testFixture;
		}

		/// <summary>
		/// Used both as node keys in the tree and as mode identifiers sent to the main form; None
		/// means no keyed node is selected.
		/// </summary>
		public enum ModeSelectorNodeKey
		{
			None,
			Cards,
			Cards_AVR,
			Cards_AVR_ATmega163_ATMegaCard,
			Cards_AVR_AT90S2323_JupiterCard,
			Cards_AVR_AT90S2343_JupiterCard,
			Cards_AVR_AT90S8515_FunCard2,
			Cards_AVR_AT90S8515_FunCard3,
			Cards_AVR_AT90S8515_FunCard4,
			Cards_AVR_AT90S8515_FunCard5,
			Cards_AVR_AT90S8515_FunCard6,
			Cards_AVR_AT90S8535_JupiterCard2,
			Cards_PIC,
			Cards_PIC_PIC16F84_WaferCard,
			Cards_PIC_PIC16F84A_GoldCard,
			Cards_PIC_PIC16F84A_BlueCard,
			Cards_PIC_PIC16F628_PicCard2,
			Cards_PIC_PIC16F877_SilverCard,
			Cards_PIC_PIC16F877_GreenCard,
			Cards_PIC_PIC16F877_GreenCard2,
			Transparent,
			Transparent_FBUS,
			Transparent_MBUS,
			Transparent_SIM,
			Transparent_SIM_HighReset,
			Transparent_SIM_Frequency,
			Transparent_SIM_Frequency_3579,
			Transparent_SIM_Frequency_6000,
			Transparent_SIM_Frequency_7159,
			Transparent_SIM_Frequency_12000,
			Transparent_SIM_Frequency_14318,
			TestFixture,
		}

		public Crownwood.DotNetMagic.Docking.Content Content
		{
			get
			{
				return m_modeSelectorContent;
			}
		}

		/// <summary>
		/// Tells whether a mode key belongs to a family. Example: (Cards_AVR_AT90S8515_FunCard3,
		/// Cards_AVR) gives true, but (Transparent_SIM_HighReset, Transparent) gives false because
		/// only the three bus keys count. A family key not listed here, such as Cards, always gives
		/// false, and TestFixture forms a family of one.
		/// </summary>
		public static bool IsModeKeyOfFamily(ModeSelectorNodeKey modeKey, ModeSelectorNodeKey familyKey)
		{
			switch (familyKey)
			{
				case ModeSelectorNodeKey.Transparent:
					switch (modeKey)
					{
						case ModeSelectorNodeKey.Transparent_FBUS:
						case ModeSelectorNodeKey.Transparent_MBUS:
						case ModeSelectorNodeKey.Transparent_SIM:
							return true;
					}
					break;

				case ModeSelectorNodeKey.Cards_AVR:
					switch (modeKey)
					{
						case ModeSelectorNodeKey.Cards_AVR_ATmega163_ATMegaCard:
						case ModeSelectorNodeKey.Cards_AVR_AT90S2323_JupiterCard:
						case ModeSelectorNodeKey.Cards_AVR_AT90S2343_JupiterCard:
						case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard2:
						case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard3:
						case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard4:
						case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard5:
						case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard6:
						case ModeSelectorNodeKey.Cards_AVR_AT90S8535_JupiterCard2:
							return true;
					}
					break;
				case ModeSelectorNodeKey.Cards_PIC:
					switch (modeKey)
					{
						case ModeSelectorNodeKey.Cards_PIC_PIC16F84_WaferCard:
						case ModeSelectorNodeKey.Cards_PIC_PIC16F84A_GoldCard:
						case ModeSelectorNodeKey.Cards_PIC_PIC16F84A_BlueCard:
						case ModeSelectorNodeKey.Cards_PIC_PIC16F628_PicCard2:
						case ModeSelectorNodeKey.Cards_PIC_PIC16F877_SilverCard:
						case ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard:
						case ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard2:
							return true;
					}
					break;
				case ModeSelectorNodeKey.TestFixture:
					switch (modeKey)
					{
						case ModeSelectorNodeKey.TestFixture:
							return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Transparent modes get localized titles, card leaves get fixed English names without the
		/// chip or memory suffix used in the tree, and every other key, including group and option
		/// keys, yields an empty string.
		/// </summary>
		public static string ModeKeyToUIText(ModeSelectorNodeKey modeKey)
		{
			switch (modeKey)
			{
                case ModeSelectorNodeKey.Transparent_FBUS:
                    return Resources.text_TranspForm_TitleFBUS;
                case ModeSelectorNodeKey.Transparent_MBUS:
                    return Resources.text_TranspForm_TitleMBUS;
                case ModeSelectorNodeKey.Transparent_SIM:
                    return Resources.text_TranspForm_TitleSIM;

				case ModeSelectorNodeKey.Cards_AVR_ATmega163_ATMegaCard:
					return "ATMega Card";
				case ModeSelectorNodeKey.Cards_AVR_AT90S2323_JupiterCard:
				case ModeSelectorNodeKey.Cards_AVR_AT90S2343_JupiterCard:
					return "Jupiter Card";
				case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard2:
					return "Fun Card 2";
				case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard3:
					return "Fun Card 3";
				case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard4:
					return "Fun Card 4";
				case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard5:
					return "Fun Card 5";
				case ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard6:
					return "Fun Card 6";
				case ModeSelectorNodeKey.Cards_AVR_AT90S8535_JupiterCard2:
					return "Jupiter Card 2";

				case ModeSelectorNodeKey.Cards_PIC_PIC16F84_WaferCard:
					return "Wafer Card";
				case ModeSelectorNodeKey.Cards_PIC_PIC16F84A_GoldCard:
					return "Gold Card";
				case ModeSelectorNodeKey.Cards_PIC_PIC16F84A_BlueCard:
					return "Blue Card";
				case ModeSelectorNodeKey.Cards_PIC_PIC16F628_PicCard2:
					return "Pic Card 2";
				case ModeSelectorNodeKey.Cards_PIC_PIC16F877_SilverCard:
					return "Silver Card";
				case ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard:
					return "Green Card";
				case ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard2:
					return "Green Card 2";

				case ModeSelectorNodeKey.TestFixture:
					return "Test Fixture";
			}
			return "";
		}

		/// <summary>
		/// Returns the key of whatever node is selected, group and option nodes included; None when
		/// nothing is selected or a keyless chip node is selected.
		/// </summary>
		internal ModeSelectorNodeKey KeyOfModeSelected
		{
			get
			{
				ModeSelectorNodeKey modeKey = ModeSelectorNodeKey.None;
				Crownwood.DotNetMagic.Controls.Node currNode = m_treeControl.SelectedNode;
				if (currNode != null && currNode.Key != null)
					modeKey = (ModeSelectorNodeKey)currNode.Key;
				return modeKey;
			}
		}

		/// <summary>
		/// Reads the live check box rather than the config; it expects the transparent nodes to
		/// exist, which is not the case in test mode.
		/// </summary>
		public bool Transparent_SIM_HighReset
		{
			get
			{
				Crownwood.DotNetMagic.Controls.Node node = GetModeSelectorNode(ModeSelectorNodeKey.Transparent_SIM_HighReset);
				return node.Checked;
			}
		}

		/// <summary>
		/// Callers such as UpdateTreeNodeTexts treat a null result as a node that is not in the
		/// tree.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.Node GetModeSelectorNode(ModeSelectorNodeKey nodeKey)
		{
			return m_treeControl.GetNodeFromKey(nodeKey);
		}

		/// <summary>
		/// Draws a nested child list inside an inset box filled with a gradient from the given
		/// color to white; the root collection keeps the default look.
		/// </summary>
		private class CustomCollectionVC : Crownwood.DotNetMagic.Controls.DefaultCollectionVC
		{
			Color m_backColor;
			float m_degree;

			public CustomCollectionVC(Color backColor, float degree)
			{
				m_backColor = backColor;
				m_degree = degree;
			}

			/// <summary>
			/// Adds 5 pixels on every side of each nested collection so the box has room around its
			/// nodes.
			/// </summary>
			public override Crownwood.DotNetMagic.Common.Edges MeasureEdges(Crownwood.DotNetMagic.Controls.TreeControl tc, Crownwood.DotNetMagic.Controls.NodeCollection nc, Graphics g)
			{
				Crownwood.DotNetMagic.Common.Edges e = base.MeasureEdges(tc, nc, g);
				if (nc != tc.Nodes)
				{
					e.Left += 5;
					e.Right += 5;
					e.Top += 5;
					e.Bottom += 5;
				}
				return e;
			}

			/// <summary>
			/// Shrinks the drawing area of nested collections by 5 pixels on each side, matching
			/// the horizontal padding from MeasureEdges; the root collection keeps the base
			/// adjustment.
			/// </summary>
			public override void AdjustBeforeDrawing(Crownwood.DotNetMagic.Controls.TreeControl tc, Crownwood.DotNetMagic.Controls.NodeCollection nc, ref Rectangle ncBounds)
			{
				if (nc != tc.Nodes)
				{
					ncBounds.X += 5;
					ncBounds.Width -= 10;
				}
				else
					base.AdjustBeforeDrawing(tc, nc, ref ncBounds);
			}

			/// <summary>
			/// During the pre-draw pass the box is painted before the base class draws the nodes,
			/// so the nodes appear on top of it.
			/// </summary>
			public override void Draw(Crownwood.DotNetMagic.Controls.TreeControl tc, Crownwood.DotNetMagic.Controls.NodeCollection nc, Graphics g, Rectangle clipRectangle, bool preDraw)
			{
				if (preDraw)
				{
					if (nc != tc.Nodes)
					{
						Rectangle ncBounds = nc.Bounds;
						// Starts 2 pixels below the top and is 5 pixels shorter than the
						// collection, keeping the frame inside the padding. With a degree of 0 the
						// gradient runs left to right.
						Rectangle rect = new Rectangle(ncBounds.Left, ncBounds.Top + 2, ncBounds.Width, ncBounds.Height - 5);
						using (Brush b = new System.Drawing.Drawing2D.LinearGradientBrush(rect, m_backColor, Color.White, m_degree))
						{
							g.FillRectangle(b, rect);
							g.DrawRectangle(Pens.Gray, rect);
						}
					}
				}
				base.Draw(tc, nc, g, clipRectangle, preDraw);
			}
		}

		/// <summary>
		/// Works on the selected node rather than on the key event's target, and ignores keyless
		/// chip nodes entirely: Enter activates a mode, Space toggles a SIM option.
		/// </summary>
		void m_treeControl_KeyPress(object sender, KeyPressEventArgs e)
		{
			Crownwood.DotNetMagic.Controls.Node clickedNode = m_treeControl.SelectedNode;
			if (clickedNode != null && clickedNode.Key != null)
			{
				ModeSelectorNodeKey originalNodeKey = (ModeSelectorNodeKey)clickedNode.Key;
				switch (e.KeyChar)
				{
					case (char)Keys.Enter:
						Program.Tracer.Info("'Enter' key.");
						SelectModeNode(originalNodeKey);
						break;

					case (char)Keys.Space:
						Program.Tracer.Info("'Space' key.");
						SpaceKeyClickOnModeNode(originalNodeKey);
						break;
				}
			}
		}

		/// <summary>
		/// Only left double clicks on a keyed node activate a mode; other buttons fall through the
		/// switch.
		/// </summary>
		void m_treeControl_DoubleClick(object sender, EventArgs e)
		{
			Crownwood.DotNetMagic.Controls.Node clickedNode = m_treeControl.SelectedNode;
			if (clickedNode != null && clickedNode.Key != null)
			{
				MouseEventArgs mouse = e as MouseEventArgs;
				switch (mouse.Button)
				{
					case MouseButtons.Left:
						Program.Tracer.Info("Left double click.");
						SelectModeNode((ModeSelectorNodeKey)clickedNode.Key);
						break;
				}
			}
		}

		/// <summary>
		/// Climbs from the node to the root, and the first match decides. A node at or below high
		/// reset has its check inverted; a node at or below the Frequency group is checked, which
		/// reaches nodeSIMFreq_CheckStateChanged. Example: Space on 12.000 MHz matches nothing
		/// itself, then its parent Transparent_SIM_Frequency checks it. Anything else reaches the
		/// root and nothing happens.
		/// </summary>
		private void SpaceKeyClickOnModeNode(ModeSelectorNodeKey originalNodeKey)
		{
			using (SscContextTracer ct = new SscContextTracer(Program.Tracer))
			{
				Crownwood.DotNetMagic.Controls.Node originalNode = GetModeSelectorNode(originalNodeKey);
				for (Crownwood.DotNetMagic.Controls.Node node = originalNode; node != null; node = node.Parent)
				{
					if (node.Key != null)
					{
						ModeSelectorNodeKey nodeKey = (ModeSelectorNodeKey)node.Key;
						switch (nodeKey)
						{
							case ModeSelectorNodeKey.Transparent_SIM_HighReset:
								originalNode.Checked = !originalNode.Checked;
								return;
							case ModeSelectorNodeKey.Transparent_SIM_Frequency:
								originalNode.Checked = true;
								return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Climbs from the chosen node to the first node whose key names a mode and passes both
		/// that mode and the original key to the main form. Example: Fun Card 3 passes the keyless
		/// AT90S8515 node and stops at Cards_AVR, giving (Cards_AVR, Cards_AVR_AT90S8515_FunCard3);
		/// 7.159 MHz stops at Transparent_SIM. The Cards and Transparent roots match nothing.
		/// </summary>
		private void SelectModeNode(ModeSelectorNodeKey originalNodeKey)
		{
			using (SscContextTracer ct = new SscContextTracer(Program.Tracer))
			{
				Crownwood.DotNetMagic.Controls.Node originalNode = GetModeSelectorNode(originalNodeKey);
				for (Crownwood.DotNetMagic.Controls.Node node = originalNode; node != null; node = node.Parent)
				{
					if (node.Key != null)
					{
						ModeSelectorNodeKey nodeKey = (ModeSelectorNodeKey)node.Key;
						switch (nodeKey)
						{
							case ModeSelectorNodeKey.Cards_AVR:
							case ModeSelectorNodeKey.Cards_PIC:
							case ModeSelectorNodeKey.Transparent_FBUS:
							case ModeSelectorNodeKey.Transparent_MBUS:
							case ModeSelectorNodeKey.Transparent_SIM:
							case ModeSelectorNodeKey.TestFixture:
								m_mainFormInterface.ActivateModeBySelector(nodeKey, originalNodeKey);
								return;
						}
					}
				}
			}
		}
	}
}
