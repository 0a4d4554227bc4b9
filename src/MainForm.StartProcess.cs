/*
 * Runs one unattended file inspection pass and then ends the application. When a connection string
 * is configured, it reads required values from the SETTINGS table and checks that the needed
 * folders, tables and a procedure exist, recording any gaps in flags and strings. If nothing is
 * missing, it either calls splitFileDaywiseFromDBaseFirstTime or loads Settings.xml and inspects
 * files. In SERVER mode it inspects once for each distributor row from the database; in CLIENT
 * mode it inspects once, using the encrypted DistSettings.xml. Matching file counts lead to
 * importFiles, shortfalls are logged, and collected errors may be mailed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.IO;

using System.Net.Mail;
using System.Reflection;
using Microsoft.Win32;
using System.Data.Odbc;
using System.Security.Cryptography.X509Certificates;


namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Reads settings into the form's fields, validates them, and runs the inspection; every
        /// path ends in Application.Exit and then OnApplicationExit, so the method is meant to run
        /// once per process.
        /// </summary>
        public void startProcess()
        {
            // The form is hidden before any work starts, so the whole run happens without visible
            // UI.
            this.Visible = false;
            try
            {
                // Both XML paths are built from the folder of the running assembly, not the
                // current directory, so they resolve the same way however the program is started.
                workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                settingsFilePath = Path.Combine(workingDirectory, "Settings.xml");
                distFilePath = Path.Combine(workingDirectory, "DistSettings.xml");

                // If the ConnectionString key is absent, the indexer returns null and ToString
                // throws; the outer catch then logs the message and exits.
                ConString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"].ToString();
                // An empty connection string skips every database read and check below, so the two
                // flags tested later keep the values they already held.
                if (ConString != "")  // Import at Server
                {

                    // Two connections share the string: conn carries the distributor reader in
                    // SERVER mode, and conn1 runs the per-distributor query while that reader is
                    // still open.
                    conn = new OdbcConnection(ConString);
                    conn1 = new OdbcConnection(ConString);

                    txtToDt.WriteToLogFile("OLEDB startProcess ", " called ");
                    conn.Open();

                    // Every setting below follows one pattern: ExecuteScalar returns NAME from the
                    // first matching row, and no row (null) or a NULL value clears flagAllSettings
                    // and appends the ID to strMissingSettings for the log.
                    OdbcCommand Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'FIRSTSPLITIMP'", conn);
                    object result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        // Boolean.Parse accepts only "True" or "False" in any case; any other text
                        // throws FormatException, which ends the run through the outer catch.
                        firstSplitImport = Boolean.Parse(result.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "FIRSTSPLITIMP, ";
                    }

                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IFIToolEXEPath'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        IFIToolEXEPath = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IFIToolEXEPath, ";
                    }

                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'DateFormat'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        strServerdateFormat = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "DateFormat,";
                    }


                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'LOGFILEMAILID'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        emailIdFromSettings = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "LOGFILEMAILID, ";
                    }
                    // For both limit settings, an empty string leaves the field unchanged and is
                    // not reported as missing, while non-numeric text makes int.Parse throw.
                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ADUNKLimit'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        if (result.ToString() != string.Empty)
                        {
                            intADUNKLimit = int.Parse(result.ToString());
                        }
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "ADUNKLimit, ";
                    }

                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PRUNKLimit'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        if (result.ToString() != string.Empty)
                        {
                            intPRUNKLimit = int.Parse(result.ToString());
                        }
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "PRUNKLimit, ";
                    }

                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTPATH'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        ImportPath = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IMPORTPATH, ";
                    }

                    // The RECEIVE subfolder under ImportPath is checked straight after ImportPath
                    // is read, and its name is added to strMissingFolders with a trailing comma.
                    if (!Directory.Exists(ImportPath + "//RECEIVE"))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders += "RECEIVE, ";
                    }

                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InspectedFilePath'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        InspectedFilePath = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "InspectedFilePath, ";
                    }

                    // The next three folder checks prefix a comma to the full path instead, so a
                    // list can read like "RECEIVE, ,C:\a,C:\b".
                    if (!Directory.Exists(InspectedFilePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders += "," + InspectedFilePath;
                    }


                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RECEIVEPATH'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        ReceiveFinalPath = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "RECEIVEPATH, ";
                    }

                    if (!Directory.Exists(ReceiveFinalPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders += "," + ReceiveFinalPath;
                    }

                    // Like FIRSTSPLITIMP, this value and IsDifferentialImport must parse as
                    // booleans or the whole run stops in the catch.
                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ApprovalRequired'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        IsApprovalRequired = Boolean.Parse(result.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "ApprovalRequired, ";
                    }


                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsDifferentialImport'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        IsDifferentialImport = Boolean.Parse(result.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IsDifferentialImport, ";
                    }


                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RejectedFilePath'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        RejectedFilePath = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "RejectedFilePath, ";
                    }

                    if (!Directory.Exists(RejectedFilePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders += "," + RejectedFilePath;
                    }

                    Cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'CMP_PRIMARYFILE'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        strCMP_PRIMARYFILE = result.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "CMP_PRIMARYFILE, ";
                    }

                    // The object checks only look for existence: COUNT(*) always returns one row,
                    // and a count of 0 marks the table as missing in the settings list.
                    Cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'FileTypeMaster'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        // The count is parsed from its string form, so the result type returned by
                        // the driver does not matter.
                        if (int.Parse(result.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:FileTypeMaster, ";
                        }
                    }

                    Cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'DistributorFileTypeSettings'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        if (int.Parse(result.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:DistributorFileTypeSettings, ";
                        }
                    }

                    Cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'FileWiseHashCode'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        if (int.Parse(result.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:FileWiseHashCode, ";
                        }
                    }

                    Cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'SPLITFILEINFO'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        if (int.Parse(result.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:SPLITFILEINFO, ";
                        }
                    }

                    // sys.procedures is a SQL Server catalog view, so this check assumes the
                    // database behind the ODBC source is SQL Server.
                    Cmd = new OdbcCommand("select COUNT(*) from sys.procedures where NAME='prUpdateFileImportApproval'", conn);
                    result = Cmd.ExecuteScalar();
                    if (result != null && result != System.DBNull.Value)
                    {
                        if (int.Parse(result.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Proceudre:prUpdateFileImportApproval, ";
                        }
                    }

                    // conn is closed once every check is done; SERVER mode opens it again before
                    // reading distributors.
                    conn.Close();
                }

                // Inspection runs only when no folder and no setting was reported missing;
                // otherwise both lists are logged and nothing else happens.
                if (flagAllFoldersExist && flagAllSettings)
                {
                    // With FIRSTSPLITIMP true, only splitFileDaywiseFromDBaseFirstTime runs:
                    // Settings.xml is not read and no file is inspected in this run.
                    if (firstSplitImport)
                    {
                        splitFileDaywiseFromDBaseFirstTime();
                    }
                    else
                    {
                        // The Settings.xml beside IFIToolEXEPath is preferred when that path is
                        // set; otherwise the copy beside this program's assembly is read.
                        if (IFIToolEXEPath != "")
                            dsXML.ReadXml(IFIToolEXEPath + "\\Settings.xml");
                        else
                            dsXML.ReadXml(settingsFilePath);


                        // DataSet.Tables returns null for a table name that is not present, so a
                        // missing section only fails later when that variable is used.
                        dtXML = dsXML.Tables["Settings"];
                        dtXMLRetailer = dsXML.Tables["RETAILER"];
                        dtXMLProduct = dsXML.Tables["PRODUCT"];
                        dtXMLPurchase = dsXML.Tables["PURCHASE"];
                        dtXMLSales = dsXML.Tables["SALES"];
                        dtXMLOtherTrans = dsXML.Tables["OTHERTRANS"];
                        dtXMLOutstanding = dsXML.Tables["OUTSTANDING"];
                        dtXMLBill = dsXML.Tables["BILL"];
                        dtXMLClosingStock = dsXML.Tables["CLOSINGSTOCK"];
                        dtXMLReturn = dsXML.Tables["RETURNS"];
                        dtXMLCompanyPurcahse = dsXML.Tables["COMPANYPURCHASE"];

                        // Only the first row of the Settings table is read; an empty table or a
                        // missing column throws and ends the run through the catch.
                        IMPORTAT = dtXML.Rows[0]["IMPORTAT"].ToString();
                        FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                        VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                        COLUMNSEPARATOR = dtXML.Rows[0]["COLUMNSEPARATOR"].ToString();
                        FIELDSEPARATOR = dtXML.Rows[0]["FIELDSEPARATOR"].ToString();


                        // IMPORTAT must equal "SERVER" or "CLIENT" exactly; any other value skips
                        // inspection, and the method goes straight on to exit.
                        if (IMPORTAT == "SERVER")
                        {
                            if (ConString != "") // Import at Server
                            {
                                txtToDt.WriteToLogFile("MainForm_Load ", "Inspection Started New");
                                // conn1 is opened before the reader on conn exists, so it is ready
                                // for the nested per-distributor query inside the loop.
                                conn1.Open();
                                conn.Open();
                                // The union returns each active distributor that has file type
                                // settings, plus one extra row with the all-zero id when settings
                                // exist for that id; that extra row takes both erpcode and
                                // distributor from the CMP_PRIMARYFILE setting.
                                OdbcCommand cmd = new OdbcCommand("select pdistributor.distributorid,erpcode,distributor from pdistributor,DistributorFileTypeSettings " +
                                                                    " where DistributorFileTypeSettings.distributorid= pdistributor.distributorid and pdistributor.IsActive=1 " +
                                                                     " union " +
                                                                    " select '000000000000000' ,?,? from pdistributor,DistributorFileTypeSettings " +
                                                                    " where DistributorFileTypeSettings.distributorid='000000000000000' " +
                                                                    " order by pdistributor.distributorid", conn);
                                // ODBC binds "?" markers by position, not by name, so these two
                                // values must be added in the same order as the markers in the
                                // second SELECT.
                                cmd.Parameters.AddWithValue("@primaryFileCode", strCMP_PRIMARYFILE);
                                cmd.Parameters.AddWithValue("@primaryFileName", strCMP_PRIMARYFILE);
                                OdbcDataReader DtRdr = cmd.ExecuteReader();

                                while (DtRdr.Read())
                                {
                                    // All per-distributor flags are cleared at the start of each
                                    // row, so the state of one distributor is not carried into the
                                    // next.
                                    flagAD = flagPR = flagDN = flagIN = flagOT = flagBL = flagOS = flagCL = flagINReturn = DataflagIN = DataFlagOT = flagCOMDN = IsPostDatedData = false;
                                    distName = DtRdr["distributor"].ToString();
                                    // COMPANYALIAS and the folder values are read again from the
                                    // Settings row on every pass, so each distributor starts from
                                    // the same defaults.
                                    COMPANYALIAS = dtXML.Rows[0]["COMPANYALIAS"].ToString(); // Get from Settings 
                                    DIST_ERPCODE = DtRdr["erpcode"].ToString();
                                    // Parsing and printing the id strips leading zeros:
                                    // "000000000000042" becomes "42", and the all-zero id becomes
                                    // "0".
                                    DIST_ID = int.Parse(DtRdr["distributorid"].ToString()).ToString();

                                    FOLDERPATH = dtXML.Rows[0]["FOLDERPATH"].ToString();
                                    VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();


                                    // These three values are defaults; the distributor's own
                                    // settings rows below overwrite TOTALFILES and FILENAMING when
                                    // any row exists.
                                    TOTALFILES = dtXML.Rows[0]["TOTALFILES"].ToString();
                                    FILENAMING = dtXML.Rows[0]["FILENAMING"].ToString();
                                    CHECKFILESEQUENCE = dtXML.Rows[0]["CHECKFILESEQUENCE"].ToString();

                                    // FileTypeMaster is joined twice, once for the file type and
                                    // once for the extension, turning both ids into their
                                    // ControlId values.
                                    OdbcCommand cmdFile = new OdbcCommand("select FileSequence,NamingConvension,NoOfFiles, a.controlid as FileType, b.ControlId as FileExtension,DateFormat " +
                                                                        "from DistributorFileTypeSettings, FileTypemaster a, FileTypeMaster b " +
                                                                        "where  a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension" +
                                                                        "  and distributorid =?", conn1);
                                    // The stripped id is padded back to 15 digits to match the
                                    // stored key; "42" becomes "000000000000042", and "0" becomes
                                    // the all-zero id again.
                                    cmdFile.Parameters.AddWithValue("@distributorId", DIST_ID.PadLeft(15, '0'));

                                    OdbcDataReader DtRdrFile = cmdFile.ExecuteReader();
                                    // Each row overwrites the same fields, so when several
                                    // settings rows match, only the last row's values are used.
                                    while (DtRdrFile.Read())
                                    {
                                        TOTALFILES = DtRdrFile["NoOfFiles"].ToString();
                                        FILENAMING = DtRdrFile["NamingConvension"].ToString();
                                        CHECKFILESEQUENCEDIST = DtRdrFile["FileSequence"].ToString();
                                        FILETYPE = DtRdrFile["FileType"].ToString();
                                        FILEEXTENSION = DtRdrFile["FileExtension"].ToString();
                                        DISTDATEFORMAT = DtRdrFile["DateFormat"].ToString();

                                    }
                                    DtRdrFile.Close();

                                    // A distributor without a file type, or with UNKNOWN, is
                                    // logged and skipped, and the loop goes on to the next
                                    // distributor.
                                    if (FILETYPE != "" && FILETYPE != null && FILETYPE != "UNKNOWN")
                                    {

                                        CHECKBYPRODUCT = dtXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                                        DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();





                                        SENDMAILFLAG = dtXML.Rows[0]["SENDMAILFLAG"].ToString();
                                        SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                                        SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                                        SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                                        SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();

                                        // The LOGFILEMAILID setting wins as recipient; when it is
                                        // empty, mail goes to the SMTP user id.
                                        if (emailIdFromSettings != "")
                                            TOEMAILID = emailIdFromSettings;
                                        else
                                            TOEMAILID = SMTPUSERID;

                                        YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString(); // Get from Settings 

                                        SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                                        FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                        WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                        DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                                        POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();



                                        // FINYEARMONTH must be present and parse as a date; if
                                        // not, break leaves the distributor loop, so this and all
                                        // later distributors are not inspected and the readers and
                                        // connections are closed below.
                                        DateTime dtFinStart = new DateTime();
                                        if (FINYEARMONTH != "")
                                        {
                                            //*** Check if Financila Year Start Date is valid or not
                                            if (!DateTime.TryParse(FINYEARMONTH, out dtFinStart))
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ");
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ");
                                            break;
                                        }
                                        // Split keeps empty entries, so an empty sequence string
                                        // still gives one empty entry: "A,B" gives two entries and
                                        // "" gives one.
                                        strArrValidDates = DATEPERIOD.Split('-');
                                        strArrFileSequence = CHECKFILESEQUENCE.Split(','); // Get from Settings
                                        // strArrFileSequence comes from the shared Settings.xml
                                        // list, while strArrFileSequenceDist comes from the
                                        // distributor's FileSequence column; the second count and
                                        // the missing-file report use the distributor's list.
                                        strArrFileSequenceDist = CHECKFILESEQUENCEDIST.Split(',');

                                        di = new DirectoryInfo(FOLDERPATH);
                                        // validName is the id padded to at least two digits: "7"
                                        // becomes "07", while "42" and "123" stay as they are.
                                        validName = DIST_ID.PadLeft(2, '0');
                                        txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " + DIST_ERPCODE + " Inspection Started");
                                        // The verified folder is created when absent, so later
                                        // moves into it do not fail on a missing directory.
                                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                                        {
                                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                        }
                                        if (FILENAMING == "1")
                                        {
                                            validName = int.Parse(DIST_ID).ToString().PadLeft(2, '0');
                                            // Naming 1 counts files with two wildcard characters
                                            // before the padded id and two after the year
                                            // extension; for id "7", extension value "X" and file
                                            // extension "txt" the pattern is "??07X??.txt".
                                            noOfFiles = di.GetFiles("??" + int.Parse(DIST_ID).ToString().PadLeft(2, '0') + YEAREXTENSION + "??." + FILEEXTENSION).Length;
                                        }
                                        else if (FILENAMING == "2")
                                        {
                                            noOfFiles = 0;
                                            // Naming 2 uses exact names, one per sequence entry,
                                            // so each entry adds 0 or 1; alias "C", ERP code "E1",
                                            // entry "S" and extension "csv" look for "C_E1_S.csv".
                                            for (int i = 0; i < strArrFileSequence.Length; i++)
                                            {
                                                noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[i] + "." + FILEEXTENSION).Length;
                                            }
                                        }
                                        else if (FILENAMING == "3")
                                        {
                                            // Naming 3 counts every file starting with alias,
                                            // underscore and ERP code, with anything after it
                                            // before the extension.
                                            noOfFiles = di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "*." + FILEEXTENSION).Length;
                                        }

                                        // Having enough files is not sufficient on its own. The
                                        // count is taken again below using the distributor's own
                                        // sequence list, in the form of the distributor's naming
                                        // (naming 3 names may go on after the sequence word), and
                                        // files are only imported if that count also reaches
                                        // TOTALFILES.
                                        // Convert.ToInt32 throws if TOTALFILES is not numeric.
                                        if (noOfFiles >= Convert.ToInt32(TOTALFILES))// Get from Settings
                                        {
                                            // The count is reset so the second pass counts only
                                            // files named after the distributor's sequence list.
                                            noOfFiles = 0;
                                            for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                            {
                                                if (FILENAMING == "1")
                                                    noOfFiles = noOfFiles + di.GetFiles(strArrFileSequenceDist[i] + validName + YEAREXTENSION + "??." + FILEEXTENSION).Length;
                                                else if (FILENAMING == "3")
                                                    noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "*." + FILEEXTENSION).Length;
                                                else
                                                    noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length;
                                            }

                                            // Both counts must reach TOTALFILES; for example, with
                                            // TOTALFILES "3" and three matching files importFiles
                                            // runs, but with two it does not.
                                            if (noOfFiles >= Convert.ToInt32(TOTALFILES))
                                            {
                                                //Move All the file from the Root Folder.
                                                importFiles();
                                                // If MailErrorBody holds text after importFiles, a
                                                // line break is appended so the next distributor's
                                                // messages start on a new line in the mail.
                                                if (MailErrorBody != "")
                                                    MailErrorBody = MailErrorBody + " <br/> ";
                                            }
                                            else
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files matching but required files missing");

                                                // Each sequence entry is checked for exactly one
                                                // match, so both a missing file and more than one
                                                // match are logged; naming 3 produces no per-file
                                                // messages here.
                                                for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                                {

                                                    if (FILENAMING == "1")
                                                    {
                                                        if (di.GetFileSystemInfos(strArrFileSequenceDist[i] + validName + YEAREXTENSION + "*." + FILEEXTENSION).Length != 1)
                                                        {
                                                            // The logged name leaves out YEAREXTENSION, so it
                                                            // can differ from the pattern that was actually
                                                            // searched.
                                                            txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequenceDist[i] + validName + "*." + FILEEXTENSION + " file not present");
                                                            flagAD = false;
                                                        }

                                                    }
                                                    else if (FILENAMING == "2")
                                                    {
                                                        if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length != 1)
                                                        {
                                                            txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "." + FILEEXTENSION + " file not present");
                                                            flagAD = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When the first count falls short, the report uses
                                            // the shared Settings.xml sequence list, not the
                                            // distributor's own list.
                                            txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files");

                                            for (int i = 0; i < strArrFileSequence.Length; i++)
                                            {


                                                if (FILENAMING == "1")
                                                {
                                                    if (di.GetFileSystemInfos(strArrFileSequence[i] + validName + YEAREXTENSION + "*." + FILEEXTENSION).Length != 1)
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequence[i] + validName + "*." + FILEEXTENSION + " file not present");
                                                        flagAD = false;
                                                    }

                                                }
                                                else if (FILENAMING == "2")
                                                {
                                                    if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[i] + "." + FILEEXTENSION).Length != 1)
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[i] + "." + FILEEXTENSION + " file not present");
                                                        flagAD = false;
                                                    }
                                                }
                                            }
                                        }

                                        txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " + DIST_ERPCODE + " Inspection Ended " + System.Environment.NewLine);

                                    }
                                    else
                                        txtToDt.WriteToLogFile("MainForm_Load SERVER side ", "FILETYPE not specified for " + DIST_ERPCODE + ", Can Not Inspect File" + System.Environment.NewLine);
                                }
                                // The reader and both connections are closed only after every
                                // distributor, or after a break out of the loop.
                                DtRdr.Close();
                                conn.Close();
                                conn1.Close();

                                // Mail is sent once for all distributors, only when SENDMAILFLAG
                                // is exactly "YES" and the collected body is not blank; these
                                // values come from the last distributor that reached the file type
                                // branch.
                                if (SENDMAILFLAG == "YES" && MailErrorBody.Trim() != string.Empty)
                                    sendMail(TOEMAILID, VERIFIEDFOLDERPATH, COMPANYALIAS + " Error Log " + System.DateTime.Now.ToString(), MailErrorBody);
                            }
                            else
                                txtToDt.WriteToAppLogFile("MainForm_Load SERVER side ", "Needs database connection string " + System.Environment.NewLine);
                        }
                        else if (IMPORTAT == "CLIENT")
                        {


                            // SetDecryptSchedular is called on the file before ReadXml and
                            // SetEncryptSchedular straight after it, so the read happens between
                            // the two calls.
                            enden.SetDecryptSchedular(distFilePath);
                            dsDistXML.ReadXml(distFilePath);
                            dtDistXML = dsDistXML.Tables["DistSettings"];
                            enden.SetEncryptSchedular(distFilePath);



                            // Client mode mixes sources: the distributor's identity, naming and
                            // SMTP details come from Settings.xml, while folders, counts, file
                            // type and mail flag come from DistSettings.xml.
                            COMPANYALIAS = dtXML.Rows[0]["COMPANYALIAS"].ToString(); // Get from Settings 
                            DIST_ERPCODE = dtXML.Rows[0]["DIST_ERPCODE"].ToString();
                            DIST_ID = dtXML.Rows[0]["DIST_ID"].ToString();

                            FOLDERPATH = dtDistXML.Rows[0]["FOLDERPATH"].ToString();
                            VERIFIEDFOLDERPATH = dtDistXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();


                            TOTALFILES = dtDistXML.Rows[0]["TOTALFILES"].ToString();
                            FILETYPE = dtDistXML.Rows[0]["FILETYPE"].ToString();
                            FILEEXTENSION = dtDistXML.Rows[0]["FILEEXTENSION"].ToString();
                            DISTDATEFORMAT = dtDistXML.Rows[0]["DATEFORMAT"].ToString();
                            FILENAMING = dtXML.Rows[0]["FILENAMING"].ToString();
                            CHECKFILESEQUENCE = dtXML.Rows[0]["CHECKFILESEQUENCE"].ToString();


                            CHECKBYPRODUCT = dtDistXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                            DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();

                            SENDMAILFLAG = dtDistXML.Rows[0]["SENDMAILFLAG"].ToString();
                            SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                            SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                            SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                            SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();
                            // An ERRORLOGEMAILID in DistSettings.xml wins as recipient; when it is
                            // empty, the SMTP user id is used.
                            if (dtDistXML.Rows[0]["ERRORLOGEMAILID"].ToString() != "")
                                TOEMAILID = dtDistXML.Rows[0]["ERRORLOGEMAILID"].ToString();
                            else
                                TOEMAILID = SMTPUSERID;

                            YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString(); // Get from Settings 

                            SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                            FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                            WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                            DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                            POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();


                            //*** Check if Financila Year Start Date is valid or not
                            DateTime dtFinStart = new DateTime();
                            // Unlike SERVER mode, a bad or empty FINYEARMONTH does not stop the
                            // inspection: it is added to the mail body, logged, and flagAllFiles
                            // is cleared.
                            if (FINYEARMONTH != "")
                            {

                                if (!DateTime.TryParse(FINYEARMONTH, out dtFinStart))
                                {
                                    MailErrorBody = MailErrorBody + "Financial Year Start date not valid <br/> ";
                                    txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ");
                                    flagAllFiles = false;
                                }
                            }
                            else
                            {
                                MailErrorBody = MailErrorBody + "Financial Year Start date not provided <br/> ";
                                txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ");
                                flagAllFiles = false;
                            }
                            strArrValidDates = DATEPERIOD.Split('-');
                            strArrFileSequence = CHECKFILESEQUENCE.Split(','); // Get from Settings 

                            // An empty FOLDERPATH leaves di unchanged, and counting below is
                            // skipped only while di is null.
                            if (FOLDERPATH != "")
                                di = new DirectoryInfo(FOLDERPATH);
                            // The id is used as read from the XML without stripping zeros, so
                            // "007" stays "007" while "7" becomes "07".
                            validName = DIST_ID.PadLeft(2, '0');
                            txtToDt.WriteToLogFile("MainForm_Load ", DIST_ERPCODE + " Inspection Started");

                            if (VERIFIEDFOLDERPATH != "")
                            {
                                if (!Directory.Exists(VERIFIEDFOLDERPATH))
                                {
                                    Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                }
                            }
                            if (di != null)
                            {
                                // Client naming 1 matches the padded id anywhere in the name and
                                // does not use YEAREXTENSION; naming 3 is not counted here.
                                if (FILENAMING == "1")
                                    noOfFiles = di.GetFiles("*" + validName + "*." + FILEEXTENSION).Length;
                                else if (FILENAMING == "2")
                                    for (int i = 0; i < strArrFileSequence.Length; i++)
                                    {
                                        noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[i] + "." + FILEEXTENSION).Length;
                                    }

                                // Client mode needs an exact count, not a minimum: with TOTALFILES
                                // "4", five matching files go to the report branch instead of
                                // importFiles.
                                if (noOfFiles == Convert.ToInt32(TOTALFILES))// Get from Settings
                                {

                                    //Move All the file from the Root Folder.
                                    importFiles();

                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files");

                                    for (int i = 0; i < strArrFileSequence.Length; i++)
                                    {

                                        if (FILENAMING == "1")
                                        {
                                            // As on the server side, each entry must match exactly
                                            // one file; here the pattern has no year extension.
                                            if (di.GetFileSystemInfos(strArrFileSequence[i] + validName + "*." + FILEEXTENSION).Length != 1)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequence[i] + validName + "*." + FILEEXTENSION + " file not present");
                                            }

                                        }
                                        else if (FILENAMING == "2")
                                        {
                                            if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[i] + "." + FILEEXTENSION).Length != 1)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[i] + "." + FILEEXTENSION + " file not present");
                                            }
                                        }
                                    }
                                }
                            }

                            // The mail carries everything collected in MailErrorBody, including
                            // the financial year messages added above.
                            if (SENDMAILFLAG == "YES" && MailErrorBody.Trim() != string.Empty)
                                sendMail(TOEMAILID, VERIFIEDFOLDERPATH, COMPANYALIAS + " Error Log " + System.DateTime.Now.ToString(), MailErrorBody);

                            txtToDt.WriteToLogFile("MainForm_Load ", "Inspection Ended" + System.Environment.NewLine);
                        }
                    }


                }
                else
                {
                    // Both lists are logged whichever check failed, so one of them may be empty in
                    // the log.
                    txtToDt.WriteToLogFile("MainForm_Load ", "Folder does not Exist :" + strMissingFolders);
                    txtToDt.WriteToLogFile("MainForm_Load ", "Settings does not Exist :" + strMissingSettings);
                }

                // Application.Exit is called on the normal path, and the finally block still runs
                // after it.
                Application.Exit();
            }
            catch (Exception f)
            {
                // DIST_ERPCODE holds the last value assigned, so the log names the distributor
                // being processed when the exception occurred.
                txtToDt.WriteToLogFile("MainForm_Load ", DIST_ERPCODE + " Inspection Ended " + System.Environment.NewLine);
                txtToDt.WriteToAppLogFile("startProcess : ", f.Message);
                Application.Exit();
            }
            finally
            {
                // OnApplicationExit is called with null arguments after either path, including
                // after an exception, so it runs on every exit from the try block.
                OnApplicationExit(null, null);
            }
        }

    }
}
