using System;
using System.IO;
using System.Xml;
using MySql.Data.MySqlClient;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace AddOpenDentalPlugin {
  class Program {
    static void Main(string[] args) {
      //Get the app path from the installer key in the registry
      string strInstallRegistryKey = (Environment.Is64BitOperatingSystem ? @"Software\Wow6432Node" : "Software") + @"\MakeMSI\PersistingProperties\OpenDental";
      RegistryKey OpenDentalInstallerKey = Registry.LocalMachine.OpenSubKey(strInstallRegistryKey);
      string strAppPath = "";
      if(OpenDentalInstallerKey!=null) {
        Object o = OpenDentalInstallerKey.GetValue("INSTALLDIR");
        if(o!=null) {
          strAppPath = o.ToString();
        }
      }
      //Fill infomation for access to the database, depending on whether you need to use encryption or not
      if(File.Exists(strAppPath+"FreeDentalConfig.xml")) {//This means that there is a database connection setting
        XmlDocument document = new XmlDocument();
        // With no resolver, the XML parser does not fetch external DTDs or entities while loading
        // the config.
        document.XmlResolver = null;
        document.Load(strAppPath+"FreeDentalConfig.xml");
        XmlNode nodeComputer = document.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/ComputerName");
        // When ComputerName is absent, nothing is registered in the database, but the files are
        // still copied below.
        if(nodeComputer!=null) {//this means the old setup is in use.
          string strServer = nodeComputer.InnerText;
          string strDatabase = document.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Database").InnerText;
          string strUser = document.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/User").InnerText;
          string strPassword = document.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Password").InnerText;
          XmlNode nodeHashHex = document.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/MySQLPassHash");
          if(nodeHashHex==null) {
            //if there is no password encryption, a connection is created using regular databade, login, password and insert
            string strConnectionString = string.Format("server={0};userid={1};password={2};database={3}", strServer, strUser, strPassword, strDatabase);
            MySqlConnection connection = null;
            try {
              connection = new MySqlConnection(strConnectionString);
              connection.Open();
              MySqlCommand command = new MySqlCommand("INSERT INTO program (ProgName,ProgDesc,Enabled,Path,CommandLine,Note,PluginDllName,ButtonImage,FileTemplate,FilePath) VALUES('','MineMex',1,'','','','MineMex.dll','','','');", connection);
              // Only MySqlException is swallowed. A failed connect or insert is silently ignored,
              // and any other exception ends the program.
              command.ExecuteReader();
            }
            catch(MySqlException) {
            }
            finally {
              if(connection!=null) {
                connection.Close();
              }
            }
          }
          else {
            //Proceed to decrypt the password before setting up the login, password, and insert for the database connection.
            string strPassHashHex = nodeHashHex.InnerText;
            string s = "";
            Assembly assembly = Assembly.LoadFile(strAppPath+"CDT.dll");
            Type[] types = assembly.GetExportedTypes();
            // Every exported type is created and has Decrypt called on it. Each type therefore
            // needs a public parameterless constructor, and the insert runs once per type.
            foreach(Type type in types) {
              Object objAuth = Activator.CreateInstance(type);//this creates an instance of the public API class.
              object[] args2 = new Object[2];
              args2[0] = strPassHashHex;
              // InvokeMember writes out and ref arguments back into args2, so args2[1] holds the
              // decrypted password after the call.
              args2[1] = s;
              type.InvokeMember("Decrypt", BindingFlags.InvokeMethod, null, objAuth, args2);
              string strConnectionString = string.Format("server={0};userid={1};password={2};database={3}", strServer, strUser, args2[1], strDatabase);
              MySqlConnection connection = null;
              try {
                connection = new MySqlConnection(strConnectionString);
                connection.Open();
                MySqlCommand command = new MySqlCommand("INSERT INTO program (ProgName,ProgDesc,Enabled,Path,CommandLine,Note,PluginDllName,ButtonImage,FileTemplate,FilePath) VALUES('','MineMex',1,'','','','MineMex.dll','','','');", connection);
                command.ExecuteReader();
              }
              catch(MySqlException) {
              }
              finally {
                if(connection!=null) {
                  connection.Close();
                }
              }
            }
          }
        }
      }
      // Directory.Exists("") is false, so nothing is copied when the install path was not found.
      if(Directory.Exists(strAppPath)) {//allow checking for OpenDental.exe version
        // The plugin files are overwritten in the program folder, so Open Dental must not be
        // running. The prompt repeats until no process named OpenDental is left.
        while(true) {
          if(Process.GetProcessesByName("OpenDental").Length>0) {
            MessageBox.Show("Please close Open Dental and press OK");
          }
          else {
            break;
          }
        }
        Version v = new Version(FileVersionInfo.GetVersionInfo(strAppPath+"OpenDental.exe").FileVersion);
        //Compatible with version 16.4
        //DirectShowLib-2010.dll
        //SharpDX.dll
        //SharpDX.DirectInput.dll
        //MineMex.dll
        string strProgFiles;
        if(Environment.Is64BitOperatingSystem) {
          // The source files live under the 32-bit Program Files folder, which is "Program Files
          // (x86)" on a 64-bit system.
          strProgFiles="Program Files (x86)";
        }
        else {
          strProgFiles="Program Files";
        }
        // The four range checks are not exclusive, and each copy of MineMex.dll
        // overwrites the one before it, so the last matching block decides which build stays. For
        // 16.4, only this block matches and the 17.3 build is used. For 17.4, this block and the
        // 17.4 block match, so the 17.4 build stays. For 18.5, three blocks match and the 17.4
        // build stays.
        if(v.Major>=16 && v.Minor>=4) {
          // DirectShowLib and SharpDX are only copied when missing, so an existing copy in the
          // program folder is kept. SharpDX.DirectInput and the camera plugin are always
          // overwritten.
          if(!File.Exists(strAppPath+"DirectShowLib-2010.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\DirectShowLib-2010.dll", strAppPath+"DirectShowLib-2010.dll", true);
          }
          if(!File.Exists(strAppPath+"SharpDX.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.dll", strAppPath+"SharpDX.dll", true);
          }
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.DirectInput.dll", strAppPath+"SharpDX.DirectInput.dll", true);
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\17.3\MineMex.dll", strAppPath+"MineMex.dll", true);
        }
        // For example, 17.3 and 16.2 match here.
        if(v.Major<=17 && v.Minor<=3) {
          //Compatible with 17.3 and earlier
          //DirectShowLib-2010.dll
          //SharpDX.dll
          //SharpDX.DirectInput.dll
          //MineMex.dll
          if(!File.Exists(strAppPath+"DirectShowLib-2010.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\DirectShowLib-2010.dll", strAppPath+"DirectShowLib-2010.dll", true);
          }
          if(!File.Exists(strAppPath+"SharpDX.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.dll", strAppPath+"SharpDX.dll", true);
          }
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.DirectInput.dll", strAppPath+"SharpDX.DirectInput.dll", true);
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\17.3\MineMex.dll", strAppPath+"MineMex.dll", true);
        }
        if(v.Major>=17 && v.Minor>=4) {
          //Compatible with 17.4 and forward:
          //DirectShowLib-2010.dll
          //SharpDX.dll
          //SharpDX.DirectInput.dll
          //MineMex.dll //note: Version 17.4 of the camera is in a different folder.
          if(!File.Exists(strAppPath+"DirectShowLib-2010.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\DirectShowLib-2010.dll", strAppPath+"DirectShowLib-2010.dll", true);
          }
          if(!File.Exists(strAppPath+"SharpDX.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.dll", strAppPath+"SharpDX.dll", true);
          }
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.DirectInput.dll", strAppPath+"SharpDX.DirectInput.dll", true);
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\17.4\MineMex.dll", strAppPath+"MineMex.dll", true);
        }
        // This check uses the major number only, so 18.0 through 18.3 also reach this block.
        if(v.Major>=18) {
          //Compatible with 18.1 and forward:
          //DirectShowLib-2010.dll
          //SharpDX.dll
          //SharpDX.DirectInput.dll
          //MineMex.dll
          if(!File.Exists(strAppPath+"DirectShowLib-2010.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\DirectShowLib-2010.dll", strAppPath+"DirectShowLib-2010.dll", true);
          }
          if(!File.Exists(strAppPath+"SharpDX.dll")) {
            File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.dll", strAppPath+"SharpDX.dll", true);
          }
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\SharpDX.DirectInput.dll", strAppPath+"SharpDX.DirectInput.dll", true);
          File.Copy(@"C:\"+strProgFiles+@"\IOC Snapshot\Files\Open Dental\17.4\MineMex.dll", strAppPath+"MineMex.dll", true);
        }
      }
    }
  }//class Program
}
