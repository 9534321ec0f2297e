/*
 * Updates an installation's XML configuration at startup. It reads the install directory and
 * platform code from the registry, fills in missing language names or ISO culture names in the car
 * and truck ConfigurationWizard.xml files and in common\CommonConfig.xml, and writes the platform
 * name into CommonConfig. It also moves customer contact details from one wizard file into
 * CommonConfig, blanking them and the operation titles in that wizard. All work runs inside the
 * Form1 constructor in a fixed order, sharing the XmlDocument fields, the path fields and a log
 * writer, and the form closes itself as soon as it loads.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Globalization;
using Microsoft.Win32;
using System.Security.Principal;
using System.IO;


namespace CommonConfigUpdate
{
	/// <summary>
	/// Descrizione di riepilogo per Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Car wizard document, filled by configurationWizard_Update_ISOname and reused with its
		/// unsaved language edits by copyFromCarToCommonConfig. Stays null when the car file is
		/// missing, and is an empty document with a null DocumentElement when loading fails.
		/// </summary>
		private XmlDocument oldCarSettingXML;
		/// <summary>
		/// Truck wizard document, loaded by copy_custumerinfo_from_wiz_to_common_delete_title and
		/// loaded again from disk by configurationWizard_truck_Update_ISOname, so the second load
		/// sees what the first one saved.
		/// </summary>
		private XmlDocument oldTruckSettingXML;
		/// <summary>
		/// CommonConfig document, loaded and saved by commmonConfigXML_Update_ISOname_Platform and
		/// saved again by the customer-info copy methods; null when the file does not exist.
		/// </summary>
		private XmlDocument commmonConfigXML;

		/// <summary>
		/// Prefix of the backup folder name; backup appends the category, giving bkpnetCar or
		/// bkpnetTruck directly under the drive root.
		/// </summary>
		private string BKPNET = "bkpnet";
		/// <summary>
		/// Install directory from the registry default value, lowercased. If the read fails it
		/// stays null, and since null concatenates as empty, the built paths start with a backslash
		/// and resolve against the current drive root.
		/// </summary>
		private string INSTALLDIR;
		private string xmlDocName_ConfigurationWizard = "";
		private string xmlDocName_ConfigurationWizardTRUCK = "";
		/// <summary>
		/// Set only in commmonConfigXML_Update_ISOname_Platform and empty before that, so every
		/// step that uses it must run after that method.
		/// </summary>
		private string xmlDocName_CommonConfig = "";
		private string CAR   = "Car";
		private string TRUCK = "Truck";
		private string BIKE  = "Bike";
		/// <summary>
		/// Per-category save flags, set after each wizard save so that backup copies a file only
		/// before its first overwrite in this run, keeping the pre-update contents.
		/// </summary>
		private bool CARsaved = false;
		private bool TRUCKsaved = false;
		private bool BIKEsaved = false;
		/// <summary>
		/// Passed as the LCType argument of GetLocaleInfo in getLangName.
		/// </summary>
		public int LOCALE_SLANGUAGE = 2; 

		/// <summary>
		/// Variabile di progettazione necessaria.
		/// </summary>
		

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Log writer opened at the start of the constructor and closed at its end; every method
		/// that writes to it must run within that span.
		/// </summary>
		private System.IO.StreamWriter swlog = null;
		/// <summary>
		/// Win32 locale query used by getLangName: called once with a null buffer and zero size to
		/// learn the needed length, then again to fill a buffer of that length.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int GetLocaleInfo(
			int Locale,
			int LCType,
			[System.Runtime.InteropServices.In]
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
			string lpLCData, 
			int cchData);

		/// <summary>
		/// Performs the whole update before the message loop starts; an exception escaping any step
		/// propagates out of the constructor, leaving the log unclosed and the form never shown.
		/// </summary>
		public Form1()
		{
            //
            // Richiesto per il supporto di Progettazione Windows Form
            //
            InitializeComponent();
			// The false argument overwrites the log on each run instead of appending to it.
			swlog = new System.IO.StreamWriter(Application.StartupPath+"\\commonconfig.log",false);
			swlog.AutoFlush = true;
			swlog.Flush();
			swlog.WriteLine("main entry point");
			//Aggiornamento Common Config
			loadXMLfiles();
			// Order matters here. This step loads oldCarSettingXML but never saves it; its
			// language edits reach disk only when copyFromCarToCommonConfig saves the same
			// in-memory document.
			configurationWizard_Update_ISOname();
			// Must precede the customer-info copy, which needs xmlDocName_CommonConfig set here
			// and commmonConfigXML loaded here.
			commmonConfigXML_Update_ISOname_Platform();
			copy_custumerinfo_from_wiz_to_common_delete_title();
			// Runs last and reloads the truck file from disk, so it builds on any customer-info
			// changes saved to the truck wizard just before.
			configurationWizard_truck_Update_ISOname();
			swlog.Close();
		}

		/// <summary>
		/// Ripulire le risorse in uso.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Codice generato da Progettazione Windows Form
		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(204, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Common Config Update";
            this.Load += new System.EventHandler(this.Form1_Load);
        }
		#endregion
		/// <summary>
		/// Punto di ingresso principale dell'applicazione.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The constructor has done all the work before Run starts; Form1_Load then closes the
			// form, so Run returns and the process ends.
			Application.Run(new Form1());
		}

		/// <summary>
		/// Closing during Load ends the message loop started in Main.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Maps a culture name such as "en-US" to its language display name via GetLocaleInfo.
		/// Returns "" when no culture name matches; if several cultures match, the last one
		/// enumerated wins.
		/// </summary>
		private string getLangName(string ISOname)
		{
			string langName = "";
			CultureInfo[] allcultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
			// Loop through each CultureInfo type returned from the GetCultures class
			// and display the requested information.
			foreach (CultureInfo culture in allcultures)
			{
				// CultureInfo.ToString returns the culture name, so this compares names and needs
				// an exact spelling such as "it-IT".
				if(culture.ToString().CompareTo(ISOname) == 0)
				{
					// The first call passes no buffer and returns the required length in
					// characters, including the terminating null.
					int cchData = GetLocaleInfo(culture.LCID, LOCALE_SLANGUAGE, null, 0);
					String data = new String(' ', cchData);
					GetLocaleInfo(culture.LCID, LOCALE_SLANGUAGE, data, cchData);
					// new Char[1] holds a single '\0', so this strips the null terminator and any
					// other leading or trailing null characters.
					data = data.Trim(new Char[1]);
					langName = data;
				}
			}
			return langName;
		}

		/// <summary>
		/// Turns a decimal LCID string into a culture name; for example, "1033" gives "en-US".
		/// Convert.ToInt32 throws FormatException on "" or non-numeric text, and the exception
		/// propagates to the caller. No match returns "", and when several cultures share the LCID
		/// the last one enumerated wins.
		/// </summary>
		private string getLangNameFromCode(string code)
		{
			string langName = "";
			int ucode = Convert.ToInt32(code);
			CultureInfo[] allcultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
			// Loop through each CultureInfo type returned from the GetCultures class
			// and display the requested information.
			foreach (CultureInfo culture in allcultures)
			{

				if(culture.LCID.CompareTo(ucode) == 0)
				{
					langName = culture.ToString();
				}
			}
			return langName;
		}

		/// <summary>
		/// True when the Platform value under the install key, lowercased and trimmed, equals "0".
		/// A missing key or value throws NullReferenceException inside the try, so every failure
		/// gives false.
		/// </summary>
		private bool isAxone3()
		{
            RegistryKey RegKey = null;
			// Registry.LocalMachine is the local machine's HKEY_LOCAL_MACHINE.
			RegistryKey rk = Registry.LocalMachine;
			string viaSettingsEntry=@"Software\TEXAIDC3\PathInstallIDC3";	
            
			try
			{	
				RegKey = rk.OpenSubKey(viaSettingsEntry);
				string pegasoPlatform = RegKey.GetValue("Platform").ToString().ToLower(CultureInfo.InvariantCulture);
				RegKey.Close();

				if (pegasoPlatform.Trim()=="0")
				{
					return true;
				}
				else 
				{
					return false;
				}

			}
			catch
			{
				return false;
			}

		}
		/// <summary>
		/// Same registry read as isAxone3, matching "1".
		/// </summary>
		private bool isPegasoMobile()
		{
            RegistryKey RegKey = null;
			RegistryKey rk = Registry.LocalMachine;
			string viaSettingsEntry=@"Software\TEXAIDC3\PathInstallIDC3";	
            
			try
			{	
				RegKey = rk.OpenSubKey(viaSettingsEntry);
				string pegasoPlatform = RegKey.GetValue("Platform").ToString().ToLower(CultureInfo.InvariantCulture);
				RegKey.Close();

				if (pegasoPlatform.Trim()=="1")
				{
					return true;
				}
				else 
				{
					return false;
				}

			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Same registry read as isAxone3, matching "3".
		/// </summary>
		private bool isPegasoExpander()
		{
            RegistryKey RegKey = null;
			RegistryKey rk = Registry.LocalMachine;
			string viaSettingsEntry=@"Software\TEXAIDC3\PathInstallIDC3";	
            
			try
			{	
				RegKey = rk.OpenSubKey(viaSettingsEntry);
				string pegasoPlatform = RegKey.GetValue("Platform").ToString().ToLower(CultureInfo.InvariantCulture);
				RegKey.Close();

				if (pegasoPlatform.Trim()=="3")
				{
					return true;
				}
				else 
				{
					return false;
				}

			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Same registry read as isAxone3, matching "2".
		/// </summary>
		private bool isPC()
		{
            RegistryKey RegKey = null;
			RegistryKey rk = Registry.LocalMachine;
			string viaSettingsEntry=@"Software\TEXAIDC3\PathInstallIDC3";	
            
			try
			{	
				RegKey = rk.OpenSubKey(viaSettingsEntry);
				string pegasoPlatform = RegKey.GetValue("Platform").ToString().ToLower(CultureInfo.InvariantCulture);
				RegKey.Close();

				if (pegasoPlatform.Trim()=="2")
				{
					return true;
				}
				else 
				{
					return false;
				}

			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Each check reopens the registry key; the values are tested in the order 0, 1, 2, 3, and
		/// any other or unreadable value gives "undefined". The result becomes the platform name
		/// attribute in CommonConfig.
		/// </summary>
		public string getPlatform() 
		{
			if (isAxone3()) 
			{
				return "Axone3Mobile";
			}
			else if (isPegasoMobile()) 
			{
				return "PegasoMobile";
			}
			else if(isPC())
			{
				return "PC";
			}
			else if (isPegasoExpander())
			{
				return "PegasoExpander";
			}
			else 
			{
				return "undefined";
			}
		}


		/// <summary>
		/// Moves each non-empty customerInfo field from the car wizard into CommonConfig and blanks
		/// it in the wizard; empty wizard fields leave CommonConfig unchanged. Every customerInfo
		/// node must exist in both documents, or a NullReferenceException escapes before anything
		/// is saved.
		/// </summary>
		private void copyFromCarToCommonConfig()
		{
			//carica le informazioni clienti in commonconfig 
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//indirizzo").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//indirizzo").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//indirizzo").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//indirizzo").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//civico").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//civico").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//civico").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//civico").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//cap").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//cap").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//cap").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//cap").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//citta").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//citta").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//citta").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//citta").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//provincia").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//provincia").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//provincia").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//provincia").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//stato").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//stato").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//stato").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//stato").InnerText = "";
					// The country code attribute is copied only when the country text was
					// non-empty, and it is left in the wizard rather than cleared. Clearing the
					// text just above does not affect this check, which reads the attribute.
					if(oldCarSettingXML.SelectSingleNode("//customerInfo//stato").Attributes["code"].InnerText != "")
					{
						commmonConfigXML.SelectSingleNode("//customerInfo//stato").Attributes["code"].InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//stato").Attributes["code"].InnerText;
					}
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//telefono").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//telefono").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//telefono").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//telefono").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//cellulare").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//cellulare").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//cellulare").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//cellulare").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//fax").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//fax").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//fax").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//fax").InnerText = "";
				}
				if(oldCarSettingXML.SelectSingleNode("//customerInfo//email").InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//email").InnerText = oldCarSettingXML.SelectSingleNode("//customerInfo//email").InnerText;
					oldCarSettingXML.SelectSingleNode("//customerInfo//email").InnerText = "";
				}
				// CommonConfig is saved before the titles are touched, so its new customer data is
				// kept even if the title step fails.
				commmonConfigXML.Save(xmlDocName_CommonConfig);
				swlog.WriteLine("custumer info copied");
		
				// cancella i titoli delle operazioni 
				System.Xml.XmlNode node;
				// A missing title node throws NullReferenceException; the catch still saves both
				// files, keeping any titles already blanked and the cleared customer fields.
				try
				{  
					node = oldCarSettingXML.SelectSingleNode("//titolo-autodiagnosis");
					node.InnerText = "";

					node = oldCarSettingXML.SelectSingleNode("//titolo-measures");
					node.InnerText = "";

					node = oldCarSettingXML.SelectSingleNode("//titolo-smokeAnalysis");
					node.InnerText = "";

					// Backup runs before Save so that the copy holds the wizard as it was on disk;
					// the in-memory document also carries the language fix from
					// configurationWizard_Update_ISOname.
					backup(xmlDocName_ConfigurationWizard, CAR);
					oldCarSettingXML.Save(xmlDocName_ConfigurationWizard);
					CARsaved = true;
					swlog.WriteLine("Delete title terminated");
				}
				catch(Exception)
				{
					commmonConfigXML.Save(xmlDocName_CommonConfig);
					backup(xmlDocName_ConfigurationWizard, CAR);
					oldCarSettingXML.Save(xmlDocName_ConfigurationWizard);
					CARsaved = true;
				}

	
		}


		/// <summary>
		/// Copies a wizard file to the same relative path under the drive root's bkpnet folder for
		/// its category, but only while that category has not been saved in this run. The
		/// destination folders must already exist; otherwise File.Copy throws
		/// DirectoryNotFoundException, an IOException, which is only logged. Categories other than
		/// car and truck never copy.
		/// </summary>
		private void backup(string filename, string categoria)
		{
			if((categoria == CAR && !CARsaved) || (categoria == TRUCK && !TRUCKsaved))
			{
				string bkpnetCategoria = BKPNET + categoria+ "\\" ;
				FileInfo fi = new FileInfo(filename);
				string fileDir = fi.DirectoryName;
				DirectoryInfo di = new DirectoryInfo(fileDir);
				string driveRoot = di.Root.FullName;
				string newPath = driveRoot+bkpnetCategoria;

				// With a filename of
				// C:\idc\car\wizard\ConfigurationWizard.xml, the root is "C:\", newPath is
				// "C:\bkpnetCar\" and the copy goes to
				// C:\bkpnetCar\idc\car\wizard\ConfigurationWizard.xml.
				string destFileName = fi.FullName.Replace(driveRoot,newPath);
				try
				{
					// Overwrite is allowed, so a backup left by an earlier run is replaced.
					File.Copy(filename,destFileName,true);
				}
				catch(IOException exc)
				{
					swlog.WriteLine("PATH_INTERNETUPGRADE_DIR NOT FOUND");
					swlog.WriteLine(exc.Message);
				}
			}
		}

		/// <summary>
		/// Truck counterpart of copyFromCarToCommonConfig with the same field rules, used only when
		/// the car wizard is absent or failed to load; it writes no success line to the log.
		/// </summary>
		private void copyFromTruckToCommonConfig()
		{
			//carica le informazioni clienti in commonconfig 
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//ragioneSociale").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//indirizzo").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//indirizzo").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//indirizzo").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//indirizzo").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//civico").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//civico").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//civico").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//civico").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//cap").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//cap").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//cap").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//cap").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//citta").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//citta").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//citta").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//citta").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//provincia").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//provincia").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//provincia").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//provincia").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//stato").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//stato").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//stato").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//stato").InnerText = "";
				if(oldTruckSettingXML.SelectSingleNode("//customerInfo//stato").Attributes["code"].InnerText != "")
				{
					commmonConfigXML.SelectSingleNode("//customerInfo//stato").Attributes["code"].InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//stato").Attributes["code"].InnerText;
				}
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//telefono").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//telefono").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//telefono").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//telefono").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//cellulare").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//cellulare").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//cellulare").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//cellulare").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//fax").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//fax").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//fax").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//fax").InnerText = "";
			}
			if(oldTruckSettingXML.SelectSingleNode("//customerInfo//email").InnerText != "")
			{
				commmonConfigXML.SelectSingleNode("//customerInfo//email").InnerText = oldTruckSettingXML.SelectSingleNode("//customerInfo//email").InnerText;
				oldTruckSettingXML.SelectSingleNode("//customerInfo//email").InnerText = "";
			}
			commmonConfigXML.Save(xmlDocName_CommonConfig);
		
			// cancella i titoli delle operazioni 
			System.Xml.XmlNode node;
			try
			{  
				node = oldTruckSettingXML.SelectSingleNode("//titolo-autodiagnosis");
				node.InnerText = "";

				node = oldTruckSettingXML.SelectSingleNode("//titolo-measures");
				node.InnerText = "";

				node = oldTruckSettingXML.SelectSingleNode("//titolo-smokeAnalysis");
				node.InnerText = "";

				// Backup before the first truck save; a later save in
				// configurationWizard_truck_Update_ISOname skips the backup because TRUCKsaved is
				// then true.
				backup(xmlDocName_ConfigurationWizardTRUCK, TRUCK);
				oldTruckSettingXML.Save(xmlDocName_ConfigurationWizardTRUCK);
				TRUCKsaved = true;
			}
			catch(Exception)
			{
				commmonConfigXML.Save(xmlDocName_CommonConfig);
				backup(xmlDocName_ConfigurationWizardTRUCK, TRUCK);
				oldTruckSettingXML.Save(xmlDocName_ConfigurationWizardTRUCK);
				TRUCKsaved = true;
			}
				
		}
		
		/// <summary>
		/// Reads the default (unnamed) value of the install key into INSTALLDIR; any failure is
		/// swallowed and leaves INSTALLDIR unset.
		/// </summary>
		private void getInstallDir()
		{	
			swlog.WriteLine("getInstallDir()");
			try
			{
				RegistryKey RegKey = null;
				RegistryKey rk = Registry.LocalMachine;
				string viaSettingsEntry=@"Software\TEXAIDC3\PathInstallIDC3";	
			
			
				RegKey = rk.OpenSubKey(viaSettingsEntry);
				INSTALLDIR = RegKey.GetValue("").ToString().ToLower(CultureInfo.InvariantCulture);
				RegKey.Close();
				swlog.WriteLine("INSTALLDIR: "+INSTALLDIR);
				return;
			}
			catch
			{
				return;
			}
		}
		

		/// <summary>
		/// Reads INSTALLDIR and builds the car and truck wizard paths from it; the documents
		/// themselves are loaded by the later steps.
		/// </summary>
		private void loadXMLfiles()
		{
			swlog.WriteLine();
			swlog.WriteLine("//////////////////////////////////////////////////");
			swlog.WriteLine("// loadXMLfiles()");
			swlog.WriteLine("//////////////////////////////////////////////////");
			
			getInstallDir();

			xmlDocName_ConfigurationWizardTRUCK = INSTALLDIR + "\\truck\\wizard\\ConfigurationWizard.xml";
			swlog.WriteLine("xmlDocName_ConfigurationWizardTRUCK: "+xmlDocName_ConfigurationWizardTRUCK);
			xmlDocName_ConfigurationWizard = INSTALLDIR + "\\car\\wizard\\ConfigurationWizard.xml";
			swlog.WriteLine("xmlDocName_ConfigurationWizard: "+xmlDocName_ConfigurationWizard);


		}
		
		/// <summary>
		/// Loads the car wizard and repairs its language element. An ISOname with an empty name
		/// gets the name from getLangName; an empty ISOname with a non-empty code gets the ISOname
		/// from getLangNameFromCode.
		/// </summary>
		private void configurationWizard_Update_ISOname()
		{
			swlog.WriteLine();
			swlog.WriteLine("//////////////////////////////////////////////////");
			swlog.WriteLine("// Aggiorna wizard CAR - ISOname");
			swlog.WriteLine("//////////////////////////////////////////////////");
			string codelanguage = "";
			if(File.Exists(xmlDocName_ConfigurationWizard))
			{
				//document non caricato
				bool oldCarSettingsLoaded = false;
				// Replaced before loading, so a failed load leaves an empty document whose null
				// DocumentElement makes the customer-info step fall back to the truck file.
				oldCarSettingXML = new XmlDocument();
			
				try
				{ 
					oldCarSettingXML.Load(xmlDocName_ConfigurationWizard);
					oldCarSettingsLoaded = true;
					swlog.WriteLine("FILE LOADED: "+xmlDocName_ConfigurationWizard);
				}
				catch
				{
					swlog.WriteLine("ERROR LOADING: "+xmlDocName_ConfigurationWizard);
				}
				if(oldCarSettingsLoaded)
				{
					try
					{
						codelanguage = oldCarSettingXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText;
						bool nameEmpty = (oldCarSettingXML.SelectSingleNode("//language").Attributes["name"].InnerText == "");
						if((codelanguage != "") && nameEmpty)
						{
							string langname = getLangName(codelanguage);
							oldCarSettingXML.SelectSingleNode("//language").Attributes["name"].InnerText = langname;
						}
						else
						{
							bool ISOnameAlreadyCoded = (oldCarSettingXML.SelectSingleNode("//language").Attributes["code"].InnerText != "");
							if(codelanguage == "")
							{
								if(ISOnameAlreadyCoded)
								{
									// The assignment inside the argument also stores the code in
									// codelanguage.
									oldCarSettingXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText = getLangNameFromCode(codelanguage=oldCarSettingXML.SelectSingleNode("//language").Attributes["code"].InnerText);
								}
							}
						}
						swlog.WriteLine("set ISOname CAR completed");
					
					}
					catch
					{
						// Reached when an attribute is missing. SetAttribute creates ISOname
						// holding codelanguage, which is "" if ISOname was the missing one, and
						// the next line overwrites it with the culture name for the code
						// attribute. An exception thrown here is not caught in this method.
						XmlElement language = (XmlElement) oldCarSettingXML.SelectSingleNode("//language");
						language.SetAttribute("ISOname", codelanguage);
						oldCarSettingXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText = getLangNameFromCode(codelanguage=oldCarSettingXML.SelectSingleNode("//language").Attributes["code"].InnerText);
						swlog.WriteLine("set ISOname CAR completed");
					
					}
				}
			}
			else
			{
				swlog.WriteLine("Aggiornamento NON NECESSARIO wizard CAR - ISOname");
			}
		}
		
		/// <summary>
		/// Builds the CommonConfig path, loads the file, repairs its language element as the wizard
		/// steps do, writes the platform name and saves.
		/// </summary>
		private void commmonConfigXML_Update_ISOname_Platform()
		{
			swlog.WriteLine();
			swlog.WriteLine("//////////////////////////////////////////////////");
			swlog.WriteLine("// Aggiorna commmonConfig ISOname & platform");
			swlog.WriteLine("//////////////////////////////////////////////////");

			string codelanguage = "";
			xmlDocName_CommonConfig = INSTALLDIR + "\\common\\CommonConfig.xml";
			swlog.WriteLine("xmlDocName_CommonConfig: "+xmlDocName_CommonConfig);
			//document non caricato
			
			if(File.Exists(xmlDocName_CommonConfig))
			{
				commmonConfigXML = new XmlDocument();
			
				try
				{ 
					commmonConfigXML.Load(xmlDocName_CommonConfig);
				
					try
					{
						codelanguage = commmonConfigXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText;
						if((codelanguage != "")  && (commmonConfigXML.SelectSingleNode("//language").Attributes["name"].InnerText == ""))
						{
							commmonConfigXML.SelectSingleNode("//language").Attributes["name"].InnerText = getLangName(codelanguage);
						}
						else if(codelanguage == "")
						{
							// An empty code makes getLangNameFromCode throw, sending control to
							// the inner catch. There the same call fails again and reaches the
							// outer catch, so neither the platform write nor the save happens.
							commmonConfigXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText = getLangNameFromCode(codelanguage=commmonConfigXML.SelectSingleNode("//language").Attributes["code"].InnerText);
						}
					}
					catch(System.Exception)
					{
						XmlElement language = (XmlElement) commmonConfigXML.SelectSingleNode("//language");
						language.SetAttribute("ISOname", codelanguage);
						commmonConfigXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText = getLangNameFromCode(codelanguage=commmonConfigXML.SelectSingleNode("//language").Attributes["code"].InnerText);
					}
					swlog.WriteLine("set ISOname CommonConfig completed");
					commmonConfigXML.SelectSingleNode("//platform").Attributes["name"].InnerText = getPlatform();
					// This is the only save in this step. Any exception from the inner catch, the
					// platform node or the save itself lands in the outer catch, which logs it as
					// a load error.
					commmonConfigXML.Save(xmlDocName_CommonConfig);
					swlog.WriteLine("set PLATFORM CommonConfig completed");
				}
				catch
				{//piattaforma non definita 
					swlog.WriteLine("ERROR LOADING: "+xmlDocName_CommonConfig);
				}

			}	
			else
			{
				swlog.WriteLine("WARNING: FILE NOT FOUND CommonConfig: "+xmlDocName_CommonConfig);
			}
		}
		
		/// <summary>
		/// Both copy methods write to commmonConfigXML, so CommonConfig must have been loaded by
		/// the previous step.
		/// </summary>
		private void copy_custumerinfo_from_wiz_to_common_delete_title()
		{
			swlog.WriteLine();
			swlog.WriteLine("//////////////////////////////////////////////////");
			swlog.WriteLine("// copy custumerinfo from ConfigurationWizard to");
			swlog.WriteLine("// CommonConfig & delete title from ConfigurationWizard");
			swlog.WriteLine("//////////////////////////////////////////////////");
			// The car wizard takes precedence. The truck wizard supplies customer data only when
			// the car file is absent or could not be loaded.
			if(File.Exists(xmlDocName_ConfigurationWizard)  &&  File.Exists(xmlDocName_CommonConfig)  &&  oldCarSettingXML.DocumentElement != null)
			{
			    copyFromCarToCommonConfig();
			}
			else if(File.Exists(xmlDocName_ConfigurationWizardTRUCK)  &&  File.Exists(xmlDocName_CommonConfig))
			{
				// A malformed truck file is logged and the copy is skipped; only XmlException is
				// caught here.
				oldTruckSettingXML = new XmlDocument();
				try
				{
					oldTruckSettingXML.Load(xmlDocName_ConfigurationWizardTRUCK);
				}
				catch(XmlException)
				{
					swlog.WriteLine("ERROR LOADING: "+xmlDocName_ConfigurationWizardTRUCK);
					return;
				}
				copyFromTruckToCommonConfig();
			}

		}

		
		/// <summary>
		/// Reloads the truck wizard from disk and repairs its language element as the car step
		/// does, but saves the file itself, with a backup, whenever it changes something.
		/// </summary>
		private void configurationWizard_truck_Update_ISOname()
		{
			swlog.WriteLine();
			swlog.WriteLine("//////////////////////////////////////////////////");
			swlog.WriteLine("// Aggiorna wizard TRUCK - ISOname");
			swlog.WriteLine("//////////////////////////////////////////////////");
			string codelanguage = "";
			if(File.Exists(xmlDocName_ConfigurationWizardTRUCK))
			{
				//document non caricato
				bool oldTruckSettingsLoaded = false;
				oldTruckSettingXML = new XmlDocument();
				try
				{ 
					oldTruckSettingXML.Load(xmlDocName_ConfigurationWizardTRUCK);
					oldTruckSettingsLoaded = true;
					swlog.WriteLine("FILE LOADED: "+xmlDocName_ConfigurationWizardTRUCK);
				}
				catch
				{
					swlog.WriteLine("ERROR LOADING: "+xmlDocName_ConfigurationWizardTRUCK);
				}

				
				if(oldTruckSettingsLoaded)
				{
					try
					{
						string codelanguageOldTRUCK = oldTruckSettingXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText;
						bool nameEmptyOldTRUCK = (oldTruckSettingXML.SelectSingleNode("//language").Attributes["name"].InnerText == "");
						if((codelanguageOldTRUCK != "")  && nameEmptyOldTRUCK)
						{
							string langname = getLangName(codelanguageOldTRUCK);
							oldTruckSettingXML.SelectSingleNode("//language").Attributes["name"].InnerText = langname;
							backup(xmlDocName_ConfigurationWizardTRUCK, TRUCK);
							oldTruckSettingXML.Save(xmlDocName_ConfigurationWizardTRUCK);
							TRUCKsaved = true;
						}
						else
						{
							bool oldTRUCKSettingsAlreadyCoded = (oldTruckSettingXML.SelectSingleNode("//language").Attributes["code"].InnerText != "");
							if(codelanguageOldTRUCK == "")
							{
								if(oldTRUCKSettingsAlreadyCoded)
								{
									oldTruckSettingXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText = getLangNameFromCode(codelanguageOldTRUCK = oldTruckSettingXML.SelectSingleNode("//language").Attributes["code"].InnerText);
									backup(xmlDocName_ConfigurationWizardTRUCK, TRUCK);
									oldTruckSettingXML.Save(xmlDocName_ConfigurationWizardTRUCK);
									TRUCKsaved = true;
								}
							}


						}
						swlog.WriteLine("set ISOname TRUCK completed");
					}
					catch
					{
						XmlElement language = (XmlElement) oldTruckSettingXML.SelectSingleNode("//language");
						// codelanguage is never assigned in this method, so ISOname is first set
						// to "" and then overwritten from the code attribute.
						language.SetAttribute("ISOname", codelanguage);
						oldTruckSettingXML.SelectSingleNode("//language").Attributes["ISOname"].InnerText = getLangNameFromCode(oldTruckSettingXML.SelectSingleNode("//language").Attributes["code"].InnerText);
						// Saved even when the repair ran through the catch; the backup is skipped
						// if the truck file was already saved in this run.
						backup(xmlDocName_ConfigurationWizardTRUCK, TRUCK);
						oldTruckSettingXML.Save(xmlDocName_ConfigurationWizardTRUCK);
						TRUCKsaved = true;
					}
				}
			}
			else
			{
				swlog.WriteLine("Aggiornamento NON NECESSARIO wizard TRUCK - ISOname");
			}

		}


	}
}
