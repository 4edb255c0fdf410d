/*
 * Exposes the application's settings as typed properties over a .NET ConfigurationSection. Each
 * property reads and writes one named attribute through the section indexer. The attribute's
 * declared default is returned when the stored configuration lacks it. The PIC operation thread
 * reads the Programming_VerifyBlocks setting through Program.Config.
 */
using System;
using System.Configuration;

namespace TiProgApp
{
	public sealed class AppConfigSection : ConfigurationSection
	{
		/// <summary>
		/// Falls back to "en" when no language attribute is stored.
		/// </summary>
		[ConfigurationProperty("language", DefaultValue="en")]
		public String Language
		{
			get { return (String) this["language"]; }
			set { this["language"] = value; }
		}

        /// <summary>
        /// Empty until a port has been chosen and saved.
        /// </summary>
        [ConfigurationProperty("comPortName", DefaultValue = "")]
        public string COMPortName
        {
            get { return (string) this["comPortName"]; }
            set { this["comPortName"] = value; }
        }

		/// <summary>
		/// All recent projects are kept in this one string attribute, not as a collection.
		/// </summary>
		[ConfigurationProperty("recentProjects", DefaultValue="")]
		public String RecentProjects
		{
			get { return (String) this["recentProjects"]; }
			set { this["recentProjects"] = value; }
		}

		[ConfigurationProperty("transpModeMinimizeOnStart", DefaultValue = true)]
		public bool TranspMode_MinimizeOnStart
		{
			get { return (bool)this["transpModeMinimizeOnStart"]; }
			set { this["transpModeMinimizeOnStart"] = value; }
		}
        
        [ConfigurationProperty("transpModeSIMHighReset", DefaultValue = false)]
        public bool TranspMode_SIM_HighReset
        {
            get { return (bool)this["transpModeSIMHighReset"]; }
            set { this["transpModeSIMHighReset"] = value; }
        }

        /// <summary>
        /// The int cast relies on the declared default and stored value being typed as int by the
        /// property's type; the default is 1.
        /// </summary>
        [ConfigurationProperty("transpModeSIMClock", DefaultValue = 1)]
        public int TranspMode_SIM_Clock
        {
            get { return (int)this["transpModeSIMClock"]; }
            set { this["transpModeSIMClock"] = value; }
        }

        // programming

        [ConfigurationProperty("programmingSkipInvalidBlocks",DefaultValue = false)]
        public bool Programming_SkipInvalidBlocks
        {
            // Defaults to false, so invalid blocks are not skipped unless configured.
            get { return (bool)this["programmingSkipInvalidBlocks"]; }
            set { this["programmingSkipInvalidBlocks"] = value; }
        }

        /// <summary>
        /// Defaults to true; the PIC thread then doubles the operation count of every flash, EEPROM
        /// and signature write action.
        /// </summary>
        [ConfigurationProperty("programmingVerifyBlocks", DefaultValue = true)]
        public bool Programming_VerifyBlocks
        {
            get { return (bool)this["programmingVerifyBlocks"]; }
            set { this["programmingVerifyBlocks"] = value; }
        }
	}
}
