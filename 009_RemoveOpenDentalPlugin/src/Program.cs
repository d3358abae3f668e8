/*
 * Removes plugin rows from the program table of an Open Dental MySQL database, using the
 * connection settings in FreeDentalConfig.xml from either Program Files folder. Main runs six
 * independent passes in a fixed order: first for 'MineMex', then 'IOC Snapshot', then 'IOC
 * SnapShot'. Each description is tried against the x86 config first and then the other one. Every
 * pass reloads its config file and chooses between the stored password and whatever Decrypt leaves
 * in the shared pass variable. It then opens a connection, sends one limited DELETE and closes the
 * connection. Connection failures are swallowed so that the later passes still run.
 */
using System.IO;
using System.Xml;
using MySql.Data.MySqlClient;

namespace RemoveOpenDentalPlugin {
	/// <summary>
	/// Holds only the entry point. There are no fields, and all state lives in locals of Main.
	/// </summary>
	class Program {

		/// <summary>
		/// args is never read, so what happens depends only on which config files exist and what
		/// they contain. pass is the one local shared by all passes: a pass that finds a
		/// MySQLPassHash element hands it to Decrypt by ref and then uses whatever pass holds
		/// afterwards.
		/// </summary>
		static void Main(string[] args) {
			//start with standard Open Dental Folder(MineMex), then snapshot.
			string pass=null;
			
			// If the x86 file is absent, this pass is skipped silently. That does not affect the
			// non-x86 check further down.
			if(File.Exists(@"c:\Program Files (x86)\Open Dental\FreeDentalConfig.xml")) {//x86
				
				XmlDocument doc=new XmlDocument();
				// Load parses the whole file. Malformed XML throws an XmlException outside any try
				// block, which ends Main with every later pass unrun.
				doc.Load(@"C:\Program Files (x86)\Open Dental\FreeDentalConfig.xml");
				// Each XPath is absolute from the document root, so the root element must be
				// ConnectionSettings. If one of these four elements is missing, SelectSingleNode
				// returns null and reading InnerText throws outside the try block, ending Main.
				string server=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/ComputerName").InnerText;
				string database=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Database").InnerText;
				string user=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/User").InnerText;
				string pwd=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Password").InnerText;
				// Whether MySQLPassHash exists, not what it contains, chooses the branch. When it
				// exists, the Password value read above is ignored.
				XmlNode node=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/MySQLPassHash");
				if(node==null) {
					// Builds a key=value connection string. For example, server dbhost, user root,
					// password secret and database opendental give
					// "server=dbhost;userid=root;password=secret;database=opendental".
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pwd,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						// Bad credentials or an unreachable server surface here as a
						// MySqlException. That jumps straight to the catch, so no DELETE is sent
						// for this pass.
						conn.Open();
						// The row is removed from the database that the Database setting names.
						// LIMIT 1 removes at most one matching row per pass. For example, two
						// 'MineMex' rows with one config file present leave one row behind.
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'MineMex' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						// conn stays null only if the MySqlConnection constructor itself threw. So
						// Close runs on every constructed connection, whether or not Open
						// succeeded.
						if(conn!=null) {
							conn.Close();
						}
					}

					
				}
				else{
					// Decrypt receives the element text and pass by reference. Whatever pass holds
					// after the call goes into the connection string, and pwd is not used in this
					// branch.
					CDT.Class1.Decrypt(node.InnerText,ref pass);
					// Same connection string shape as the other branch, with pass in place of pwd.
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pass,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'MineMex' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}
				}
			}
			// This second location is checked independently of the first. When both files exist,
			// both are processed. If they name the same server and database, the description gets
			// two deletions of up to one row each.
			if(File.Exists(@"c:\Program Files\Open Dental\FreeDentalConfig.xml")) {//not x86
				XmlDocument doc=new XmlDocument();
				doc.Load(@"C:\Program Files\Open Dental\FreeDentalConfig.xml");
				string server=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/ComputerName").InnerText;
				string database=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Database").InnerText;
				string user=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/User").InnerText;
				string pwd=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Password").InnerText;
				XmlNode node=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/MySQLPassHash");
				if(node==null) {
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pwd,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'MineMex' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}

					
				}
				else{
					// As in the x86 branch, pass is reused here and again in every later pass that
					// finds a MySQLPassHash element.
					CDT.Class1.Decrypt(node.InnerText,ref pass);
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pass,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'MineMex' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}
				}
			}
			#region Snapshot
			//IOC Snapshot
			if(File.Exists(@"c:\Program Files (x86)\Open Dental\FreeDentalConfig.xml")) {//x86
				
				// The same pattern repeats for 'IOC Snapshot'. The config file is reloaded rather
				// than reusing the settings from the MineMex passes, so each pass sees the file as
				// it is when that pass runs.
				XmlDocument doc=new XmlDocument();
				doc.Load(@"C:\Program Files (x86)\Open Dental\FreeDentalConfig.xml");
				string server=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/ComputerName").InnerText;
				string database=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Database").InnerText;
				string user=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/User").InnerText;
				string pwd=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Password").InnerText;
				XmlNode node=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/MySQLPassHash");
				if(node==null) {
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pwd,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						// The match is on ProgDesc alone against a literal value. The spelling
						// with a capital S is handled by a separate pair of passes further down.
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC Snapshot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}

					
				}
				else{
					CDT.Class1.Decrypt(node.InnerText,ref pass);
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pass,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC Snapshot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}
				}
			}
			// Non-x86 counterpart of the 'IOC Snapshot' pass, with the same null and failure
			// handling as the MineMex passes.
			if(File.Exists(@"c:\Program Files\Open Dental\FreeDentalConfig.xml")) {//not x86
				XmlDocument doc=new XmlDocument();
				doc.Load(@"C:\Program Files\Open Dental\FreeDentalConfig.xml");
				string server=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/ComputerName").InnerText;
				string database=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Database").InnerText;
				string user=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/User").InnerText;
				string pwd=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Password").InnerText;
				XmlNode node=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/MySQLPassHash");
				if(node==null) {
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pwd,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC Snapshot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}

					
				}
				else{
					CDT.Class1.Decrypt(node.InnerText,ref pass);
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pass,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC Snapshot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}
				}
			}
			//IOC SnapShot
			if(File.Exists(@"c:\Program Files (x86)\Open Dental\FreeDentalConfig.xml")) {//x86
				
				// Third description, 'IOC SnapShot', which differs from the previous one only by
				// the capital S. It gets its own two passes, so a row stored under either literal
				// is targeted.
				XmlDocument doc=new XmlDocument();
				doc.Load(@"C:\Program Files (x86)\Open Dental\FreeDentalConfig.xml");
				string server=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/ComputerName").InnerText;
				string database=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Database").InnerText;
				string user=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/User").InnerText;
				string pwd=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Password").InnerText;
				XmlNode node=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/MySQLPassHash");
				if(node==null) {
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pwd,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						// A MySqlException raised by the DELETE itself, not only by Open, also
						// lands in the catch below, so the pass ends quietly either way.
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC SnapShot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}

					
				}
				else{
					// Decrypt is called again even though the same file was read in earlier
					// passes. Nothing from those passes is cached apart from the pass variable,
					// which this call receives again by reference.
					CDT.Class1.Decrypt(node.InnerText,ref pass);
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pass,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC SnapShot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}
				}
			}
			// This is the last pass. After it Main returns, and no pass reports a result or a
			// count of deleted rows.
			if(File.Exists(@"c:\Program Files\Open Dental\FreeDentalConfig.xml")) {//not x86
				XmlDocument doc=new XmlDocument();
				doc.Load(@"C:\Program Files\Open Dental\FreeDentalConfig.xml");
				string server=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/ComputerName").InnerText;
				string database=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Database").InnerText;
				string user=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/User").InnerText;
				string pwd=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/Password").InnerText;
				XmlNode node=doc.DocumentElement.SelectSingleNode("/ConnectionSettings/DatabaseConnection/MySQLPassHash");
				if(node==null) {
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pwd,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						// Only the program table is touched. This is the final statement the tool
						// sends when the non-x86 config lacks MySQLPassHash.
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC SnapShot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}

					
				}
				else{
					// Final branch: same handling as the other MySQLPassHash branches, with the
					// connection closed in finally before Main returns.
					CDT.Class1.Decrypt(node.InnerText,ref pass);
					string connStr=string.Format("server={0};userid={1};password={2};database={3}", server,user,pass,database);
					MySqlConnection conn=null;
					try {
						conn=new MySqlConnection(connStr);
						conn.Open();
						MySqlCommand command=new MySqlCommand("DELETE FROM program WHERE ProgDesc = 'IOC SnapShot' LIMIT 1;",conn);
						command.ExecuteReader();//DELETE statement so nothing to read.
						command.ExecuteReader();
					}
					catch(MySqlException){
						//Do nothing. Failed to connect.
					}
					finally {
						if(conn!=null) {
							conn.Close();
						}
					}
				}
			}
		#endregion
		}
	}
}
