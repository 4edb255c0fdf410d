/*
 * Holds a card-programming project's choices of whether to write and read flash and external
 * EEPROM, plus one file path for each, and stores them in an XML project file. The constructor
 * that takes an XML node parses the stored specification through the public setters and then
 * clears the change flag. Setters call OnDataChange only when a value really differs, and
 * OnDataChange raises Change. SaveToFile writes a Mode element and a Specification element whose
 * Write and Read sections come from the two virtual save helpers, storing each path both absolute
 * and relative to the project folder. FilePathOfLoaderOfExtEE maps the mode key to a loader file
 * under the startup folder.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using Brivovo.HW.Shared.CommonLib;


namespace TiProgApp.ModeForms.Cards
{
	public class CardsSpecificationData
	{
		/// <summary>
		/// Selects the loader file and is saved as both its integer value and its name; the
		/// parameterless constructor leaves it at the enum's default value.
		/// </summary>
		ModeSelector.ModeSelectorNodeKey _ModeKey;

		string _ProjectFilePath = "";

		// write
		string _WriteFilePath_Flash = "";
		string _WriteFilePath_ExtEE = "";

		// read
		string _ReadFilePath_Flash = "";
		string _ReadFilePath_ExtEE = "";

		#region Properties

		public event EventHandler Change;

		public string ProjectFilePath	// absolute
		{
			get
			{
				return _ProjectFilePath;
			}

			set
			{
				_ProjectFilePath = value;
			}
		} // ProjectFilePath


		/// <summary>
		/// Relative paths are computed from this folder on save and resolved against it on load.
		/// </summary>
		public string ProjectFolderPath
		{
			get
			{
				try
				{
					// Path.GetFullPath throws on an empty or invalid path, as left by the
					// parameterless constructor, and the catch then falls back to the current
					// working directory.
					return Path.GetDirectoryName(Path.GetFullPath(this.ProjectFilePath));
				}
				catch // if some error occurs, return current working directory:
				{
					return Directory.GetCurrentDirectory();
				}
			}
		}


		bool _OnceSaved = false;

		/// <summary>
		/// The constructor sets this from whether a specification node was supplied; nothing else
		/// in this class changes it.
		/// </summary>
		public bool OnceSaved
		{
			get
			{
				return _OnceSaved;
			}
			set
			{
				_OnceSaved = value;
			}
		} // OnceSaved
		#endregion // Properties


		#region Constructors

		public CardsSpecificationData()
		{
		}


		public CardsSpecificationData(ModeSelector.ModeSelectorNodeKey modeKey,
									  string projectFilePath,
									  XmlNode specificationNode)
		{
			this._ModeKey = modeKey;
			this.ProjectFilePath = projectFilePath;

			// A project built without a specification node counts as never saved, and all flags
			// and paths keep their defaults.
			this.OnceSaved = specificationNode != null;

			if (specificationNode != null)
			{
				// This call is virtual, so a derived class's override runs here, before that
				// derived class's constructor body.
				this.ParseXMLSpecification(specificationNode);

				this.DataChanged = false;	// because it may have been set to true during parsing
			}
		} // CardsSpecificationData()

		#endregion // Constructors


		bool _DataChanged = false;

		/// <summary>
		/// Unlike the other setters, this one raises Change on every assignment, even when the
		/// value is unchanged, and always with a null sender; load and save use it to reset the
		/// flag.
		/// </summary>
		public bool DataChanged
		{
			get
			{
				return _DataChanged;
			}
			set
			{
				_DataChanged = value;

				if (Change != null) Change(null, EventArgs.Empty);
			}
		} // DataChanged


		/// <summary>
		/// Writes the field directly so that only one Change event fires; setters call this only
		/// after their equality check, so assigning the same value twice marks the data changed
		/// once.
		/// </summary>
		protected void OnDataChange()
		{
			_DataChanged = true;

			if (Change != null) Change(null, EventArgs.Empty);
		}


		#region Properties


		bool _WriteFlash = false;

		public bool WriteFlash
		{
			get
			{
				return _WriteFlash;
			}
			set
			{
				// The equality guard keeps repeated assignments of an equal value from flagging
				// the project as modified.
				if (_WriteFlash != value)
				{
					_WriteFlash = value;
					this.OnDataChange();
				}
			}
		} // WriteFlash


		bool _WriteExtEE = false;

		public bool WriteExtEE
		{
			get
			{
				return _WriteExtEE;
			}
			set
			{
				if (_WriteExtEE != value)
				{
					_WriteExtEE = value;
					this.OnDataChange();
				}
			}
		} // WriteExtEE
		


		bool _ReadFlash = false;

		public bool ReadFlash
		{
			get
			{
				return _ReadFlash;
			}
			set
			{
				if (_ReadFlash != value)
				{
					_ReadFlash = value;
					this.OnDataChange();
				}
			}
		} // ReadFlash


		bool _ReadExtEE = false;

		public bool ReadExtEE
		{
			get
			{
				return _ReadExtEE;
			}
			set
			{
				if (_ReadExtEE != value)
				{
					_ReadExtEE = value;
					this.OnDataChange();
				}
			}
		} // ReadExtEE		
		


		/// <summary>
		/// Kept as given; only SaveToFile converts it to absolute and project-relative forms.
		/// </summary>
		public string WriteFilePath_Flash
		{
			get
			{
				return _WriteFilePath_Flash;
			}
			set
			{
				if (_WriteFilePath_Flash != value)
				{
					_WriteFilePath_Flash = value;
					this.OnDataChange();
				}
			}
		} // WriteFile_Flash


		public string WriteFilePath_ExtEE
		{
			get
			{
				return _WriteFilePath_ExtEE;
			}
			set
			{
				if (_WriteFilePath_ExtEE != value)
				{
					_WriteFilePath_ExtEE = value;
					this.OnDataChange();
				}
			}
		} // _WriteFilePath_ExtEE
		


		public string ReadFilePath_Flash
		{
			get
			{
				return _ReadFilePath_Flash;
			}
			set
			{
				if (_ReadFilePath_Flash != value)
				{
					_ReadFilePath_Flash = value;
					this.OnDataChange();
				}
			}
		} // ReadFilePath_Flash


		public string ReadFilePath_ExtEE
		{
			get
			{
				return _ReadFilePath_ExtEE;
			}
			set
			{
				if (_ReadFilePath_ExtEE != value)
				{
					_ReadFilePath_ExtEE = value;
					this.OnDataChange();
				}
			}
		} // ReadFilePath_ExtEE

		#endregion // Properties


		#region Operations with files of EE loaders

		/// <summary>
		/// Two Jupiter card modes share one file. For FunCard3 the result is StartupPath followed
		/// by \Firmware\24CX_Loaders\eeloader_funcard3.xml.
		/// </summary>
		public virtual string FilePathOfLoaderOfExtEE
		{
			get
			{
				// set default path
				string filePath = Program.StartupPath + "\\Firmware\\24CX_Loaders\\";

				switch (_ModeKey)
				{
					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S2323_JupiterCard:
					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S2343_JupiterCard:
						return filePath + "eeloader_jupitercard.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8535_JupiterCard2:
						return filePath + "eeloader_jupitercard2.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard2:
						return filePath + "eeloader_funcard2.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard3:
						return filePath + "eeloader_funcard3.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard4:
						return filePath + "eeloader_funcard4.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard5:
						return filePath + "eeloader_funcard5.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard6:
						return filePath + "eeloader_funcard6.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_AVR_ATmega163_ATMegaCard:
						return filePath + "eeloader_atmegacard.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84_WaferCard:
						return filePath + "eeloader_wafercard.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84A_GoldCard:
						return filePath + "eeloader_gold.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84A_BlueCard:
						return filePath + "eeloader_blue.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F628_PicCard2:
						return filePath + "eeloader_piccard2.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_SilverCard:
						return filePath + "eeloader_silver.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard:
						return filePath + "eeloader_green.xml";

					case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard2:
						return filePath + "eeloader_green2.xml";

					default:
						// An empty string means this mode has no loader, so callers must test for
						// it before opening the file.
						return "";
				}
			}
		} // FilePathOfLoaderOfExtEE

		#endregion // Operations with files of EE loaders


		#region XML save/read

		/// <summary>
		/// Any exception is passed on to the caller, so a failed save leaves DataChanged set; on
		/// success the flag is cleared.
		/// </summary>
		public void SaveToFile()
		{
			try
			{
				// creates a writer
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;	// indenting (different levels by 2 spaces)
				// XmlWriter.Create throws if ProjectFilePath is empty or invalid; the using block
				// disposes the writer even when an exception leaves this method.
				using (System.Xml.XmlWriter writer = XmlWriter.Create(ProjectFilePath, settings))
				{
					// document element
					writer.WriteStartElement("TiProgProject");
					writer.WriteAttributeString("version", "1");	// file format version

					writer.WriteStartElement("Mode");
					// The numeric key and the readable name are both written, and
					// ParseXMLSpecification reads neither of them.
					writer.WriteAttributeString("key", String.Format("{0}", (int)_ModeKey));
					writer.WriteString(_ModeKey.ToString());
					writer.WriteEndElement();	// Mode

					writer.WriteStartElement("Specification");

					writer.WriteStartElement("Write");	// "write" node
					// Write comes before Read, and each helper emits only the children of the
					// element opened just above it.
					this.SaveXmlSection_Write(writer);
					writer.WriteEndElement();			// "write" node
					
					writer.WriteStartElement("Read");		// "read" node
					this.SaveXmlSection_Read(writer);
					writer.WriteEndElement();		// "read" node
					
					writer.WriteEndElement();	// Specification
					
					writer.WriteEndElement();		// document element

					// Flush() forces the writer to write its buffer to storage
					writer.Flush();
				}

				// clear data changed flag
				this.DataChanged = false;
			}
			catch (Exception)
			{
				// The caller tells the user; the data changed flag stays set.
				throw;
			}
		} // SaveToFile()


		/// <summary>
		/// Each Flash or ExtEE element gets an enabled attribute, which bool.ToString writes as
		/// True or False and Convert.ToBoolean reads back. It also gets AbsFilePath and RelFilePath
		/// children, so a moved project folder can still find files stored beside it.
		/// </summary>
		protected virtual void SaveXmlSection_Write(XmlWriter writer)
		{
			// FLASH file
			writer.WriteStartElement("Flash");
			writer.WriteAttributeString("enabled", this.WriteFlash.ToString());
			// absolute path
			writer.WriteStartElement("AbsFilePath");
			// GetAbsolutePath returns an empty string for an unset path, so an unset path is saved
			// as empty text.
			writer.WriteString( GetAbsolutePath(WriteFilePath_Flash) );
			writer.WriteEndElement();
			// relative path
			writer.WriteStartElement("RelFilePath");
			writer.WriteString( PathUtilz.GetRelativeFilePath(this.ProjectFolderPath, WriteFilePath_Flash) );
			writer.WriteEndElement();
			writer.WriteEndElement();

			// external EEPROM file
			writer.WriteStartElement("ExtEE");
			writer.WriteAttributeString("enabled", this.WriteExtEE.ToString());
			// absolute path
			writer.WriteStartElement("AbsFilePath");
			writer.WriteString( GetAbsolutePath(WriteFilePath_ExtEE) );
			writer.WriteEndElement();
			// relative path
			writer.WriteStartElement("RelFilePath");
			writer.WriteString( PathUtilz.GetRelativeFilePath(this.ProjectFolderPath, WriteFilePath_ExtEE) );
			writer.WriteEndElement();
			writer.WriteEndElement();
		} // SaveXmlSection_Write()


		/// <summary>
		/// Same layout as the write section, using the read flags and paths; on load these paths
		/// are not required to exist.
		/// </summary>
		protected virtual void SaveXmlSection_Read(XmlWriter writer)
		{
			// FLASH file
			writer.WriteStartElement("Flash");
			writer.WriteAttributeString("enabled", this.ReadFlash.ToString());
			// absolute path
			writer.WriteStartElement("AbsFilePath");
			writer.WriteString( GetAbsolutePath(ReadFilePath_Flash) );
			writer.WriteEndElement();
			// relative path
			writer.WriteStartElement("RelFilePath");
			writer.WriteString( PathUtilz.GetRelativeFilePath(this.ProjectFolderPath, ReadFilePath_Flash) );
			writer.WriteEndElement();
			writer.WriteEndElement();

			// external EEPROM file
			writer.WriteStartElement("ExtEE");
			writer.WriteAttributeString("enabled", this.ReadExtEE.ToString());
			// absolute path
			writer.WriteStartElement("AbsFilePath");
			writer.WriteString( GetAbsolutePath(ReadFilePath_ExtEE) );
			writer.WriteEndElement();
			// relative path
			writer.WriteStartElement("RelFilePath");
			writer.WriteString( PathUtilz.GetRelativeFilePath(this.ProjectFolderPath, ReadFilePath_ExtEE) );
			writer.WriteEndElement();
			writer.WriteEndElement();
		} // SaveXmlSection_Read()


		protected virtual void ParseXMLSpecification(XmlNode specificationNode)
		{
			// Shared across all four ParseFilePath calls; each call first resets it to false, so
			// no value carries over between sections.
			bool isEnabled = false;


			// "write" section:
			XmlNode writeNode = specificationNode.SelectSingleNode("Write");

			// A missing Write or Read section leaves those paths and flags at their current
			// values.
			if (writeNode != null)
			{
				// Passing true means a path rebuilt from RelFilePath replaces the absolute one
				// only if that file exists.
				WriteFilePath_Flash = ParseFilePath(writeNode.SelectSingleNode("Flash"), true, ref isEnabled);
				WriteFlash = isEnabled;

				WriteFilePath_ExtEE = ParseFilePath(writeNode.SelectSingleNode("ExtEE"), true, ref isEnabled);
				WriteExtEE = isEnabled;
			}

			// "read" section:
			XmlNode readNode = specificationNode.SelectSingleNode("Read");

			if (readNode != null)
			{
				// Passing false means a resolvable relative path always wins, whether or not the
				// file exists.
				ReadFilePath_Flash = ParseFilePath(readNode.SelectSingleNode("Flash"), false, ref isEnabled);
				ReadFlash = isEnabled;

				ReadFilePath_ExtEE = ParseFilePath(readNode.SelectSingleNode("ExtEE"), false, ref isEnabled);
				ReadExtEE = isEnabled;
			}
		} // ParseXMLSpecification()


		/// <summary>
		/// This function should be used to parse both FLASH and ExtEE sections.
		/// Function tries to parse absolute path.
		/// If a relative path is present, then it tries to build the path from it.
		/// If everything failed, then it sets file path to empty string "".
		/// </summary>
		protected string ParseFilePath(XmlNode nodeOfFilePath, bool checkExistance, ref bool isEnabled)
		{
			// The absolute text is taken first and then replaced by the relative form whenever
			// that form resolves. Example: for a project in C:\P with RelFilePath fw\a.hex, the
			// result becomes C:\P\fw\a.hex. A null node returns an empty string with isEnabled
			// false.
			string newFilePath = "";
			isEnabled = false;

			if (nodeOfFilePath != null)
			{
				// get '=enabled' attribute:
				XmlAttribute enabledAttribute = nodeOfFilePath.Attributes["enabled"];
				// Convert.ToBoolean accepts True or False in any letter case; any other text
				// throws FormatException, which is not caught here and reaches the constructor's
				// caller.
				isEnabled = (enabledAttribute != null)
							&& Convert.ToBoolean(enabledAttribute.Value);

				// absolute file path
				XmlNode nodeOfAbsoluteFilePath = nodeOfFilePath.SelectSingleNode("AbsFilePath");
				if (nodeOfAbsoluteFilePath != null)
				{
					// The absolute path is not checked for existence, so a stale value survives
					// whenever the relative path cannot be used.
					newFilePath = nodeOfAbsoluteFilePath.InnerText;
				}

				// relative file path
				XmlNode nodeOfRelativeFilePath = nodeOfFilePath.SelectSingleNode("RelFilePath");
				if ( (nodeOfRelativeFilePath != null) &&
					 (nodeOfRelativeFilePath.InnerText.Length > 0) )
				{
					// Invalid path characters make Path.Combine or Path.GetFullPath throw; the
					// empty catch then keeps the absolute path already chosen.
					try
					{
						// Path.Combine returns the second argument unchanged if it is rooted, so a
						// rooted RelFilePath is used as is.
						string absPath =
							Path.GetFullPath( Path.Combine(this.ProjectFolderPath, nodeOfRelativeFilePath.InnerText) );

						if ( (checkExistance==false) || File.Exists(absPath) )
						{
							newFilePath = absPath;
						}
					}
					catch
					{
					}
				}
			} // if not null

			return newFilePath;
		} // ParseFilePath()


		/// <summary>
		/// Relative input resolves against the current working directory, not the project folder;
		/// empty or invalid input yields an empty string instead of an exception.
		/// </summary>
		protected string GetAbsolutePath(string path)
		{
			try
			{
				return Path.GetFullPath(path);
			}
			catch
			{
				return "";
			}
		} // GetAbsolutePath()

		#endregion // XML save/read

	} // class CardsSpecificationData


} // namespace TiProgApp.ModeForms.Cards
