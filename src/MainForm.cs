/*
 * Defines a Windows Forms window that starts its work as soon as it loads. The constructor builds
 * the form, and InitializeComponent wires the Load event to MainForm_Load, which calls
 * startProcess. It also subscribes OnApplicationExit to the process-wide
 * Application.ApplicationExit event. Working state lives in instance fields: string settings such
 * as paths, separators and mail values, DataTables and DataSets, boolean flags and ODBC
 * connections, plus one static FileStream shared by every instance.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Net.Mail;

using System.Windows.Forms;
using System.Drawing;

namespace FileInspection
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// InitializeComponent as shown never assigns this container, so Dispose skips it while it
		/// stays null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private FolderBrowserDialog folderBrowserDialog1;
		/// <summary>
		/// Being static, this stream is shared by every MainForm instance and is not released by
		/// the instance Dispose method.
		/// </summary>
		private static FileStream writer;


		/// <summary>
		/// The disposing argument is true when called through Dispose() and false from a finalizer,
		/// so managed components are released only in the first case, while the base call runs in
		/// both.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		private System.Text.Encoding _Detected = null;

		StreamWriter streamWriter = null;
		StreamReader r;
		/// <summary>
		/// A new TripleDES provider is created with each form instance, at construction, before
		/// InitializeComponent runs.
		/// </summary>
		System.Security.Cryptography.TripleDES tdes = new TripleDESCryptoServiceProvider();
		EncryptDecryptSettings enden = new EncryptDecryptSettings();
		string[] strArrVERIFYNUMERIC;
		string[] strArrDATEFORMATVERIFY;
		string[] strArrValidDates;
		string[] strArrFileSequenceDist;
		string[] strArrFileSequence;
		string[] strArrVERIFYINTEGER;
		string[] strArrDATEVERIFY;
		string[] strArrVERIFYDECIMAL;
		string ConString ="";
		DirectoryInfo di;
		
		DataTable dtXML = new DataTable();
		DataTable dtXMLRetailer;
		DataTable dtXMLProduct;
		DataTable dtXMLSales;
		DataTable dtXMLPurchase;
		DataTable dtXMLOtherTrans;
		DataTable dtXMLOutstanding;
		DataTable dtXMLBill;
		DataTable dtXMLClosingStock;
		DataTable dtXMLReturn;
		DataTable dtXMLCompanyPurcahse;
		DataTable dtDistXML = new DataTable();
		
		DataSet dsXML = new DataSet();
		DataSet dsDistXML = new DataSet();

		string IMPORTAT = "";
		string COMPANYALIAS = "";
		string DIST_ERPCODE = "";
		string DIST_ID = "";
		string CUSTOMER = "";
		string FOLDERPATH = "";
		string IFIToolEXEPath = "";
		string ImportPath = "";
		string InspectedFilePath = "";
		string RejectedFilePath = "";
		string ReceiveFinalPath = "";
		string COLUMNSEPARATOR = "";
		string FIELDSEPARATOR = "";
		string ITEM = "";
		string PURCHASE = "";
		string SALES = "";
		string OTHERTRNS = "";
		string DATEFORMATVERIFY = "";
		string DATEVERIFY = "";
		string FINYEARMONTH = "";
		string WHOLEFILEFOLDERPATH = "";
		string VERIFYNUMERIC = "";
		string FILENAMING = "";
		string TOTALFILES = "";
		string VERIFYINTEGER = "";
		string SPLITFILEPERIOD = "";
		string FILETYPE = "";
		string FILEEXTENSION = "";
		string DISTDATEFORMAT = "";
		string VERIFYDECIMAL = "";
		string VERIFIEDFOLDERPATH = "";
		string CHECKFILESEQUENCE = "";
		string CHECKFILESEQUENCEDIST = "";
		string DATEPERIOD = "";
		string MailErrorBody = "";
		string SENDMAILFLAG = "";
		string CHECKBYPRODUCT = "";
		string YEAREXTENSION = "";
		string SMTPSERVER = "";
		string SMTPSERVERPORT = "";
		string SMTPUSERID = "";
		string SMTPPWD = "";
		string TOEMAILID = "";
		string DUPLICATEVOUCHERCHECK = "";
		string POSTDATECHECK = "";
		string emailIdFromSettings ="";
		string distName="";

		bool flagAD = false;
		bool flagPR = false;
		bool flagDN = false;
		bool flagIN = false;
		bool flagOT = false;
		bool flagBL = false;
		bool flagOS = false;
		bool flagCL = false;		
		bool flagINReturn = false;
		bool flag = false;
		bool DataflagIN = false;
		bool DataFlagOT = false;
		bool flagAllFiles = true;
		bool flagCOMDN = false;
		bool flagAllFoldersExist = true;
		bool flagAllSettings = true;
		bool firstSplitImport = false;
		bool IsApprovalRequired = false;
		bool IsDifferentialImport = false;
		bool IsPostDatedData = false;
		string validName = "";
		string strMissingFolders = "";
		string strMissingSettings = "";
		int noOfFiles = 0;

		string strCMP_PRIMARYFILE = "";
				
		private System.Data.Odbc.OdbcConnection conn;
		private System.Data.Odbc.OdbcConnection conn1;		
		TextToDataTable txtToDt = new TextToDataTable();
		DataTable dtPRODUCT;
		DataTable dtRETAILER;
		
		DataTable dtSALES;		
		DataTable dtBILL;		
		DataTable dtOUTSTANDING;		
		DataTable dtRETURN;		
		DataTable dtCLOSINGS;
		string test_string = "\u001BW";
		int intADUNKLimit = 0;
		int intPRUNKLimit = 0;
        string workingDirectory = "";

        string settingsFilePath = "";
        string distFilePath = "";
        string strServerdateFormat ="";

		/// <summary>
		/// Property changes sit between SuspendLayout and ResumeLayout(false), so layout is not
		/// recalculated for each change or forced at the end. The ApplicationExit subscription is
		/// on a static event, so the process keeps a reference to this form until exit, and each
		/// call adds another handler.
		/// </summary>
		void InitializeComponent()
		{
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(540, 234);
			this.Name = "MainForm";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
			System.Windows.Forms.Application.ApplicationExit += new System.EventHandler(this.OnApplicationExit);
		}

		/// <summary>
		/// This static event shares one handler list across every MainForm instance.
		/// </summary>
		public static event System.EventHandler ApplicationExit;
        
        /// <summary>
        /// The constructor only builds the form, so startProcess runs later on Load, not during
        /// construction.
        /// </summary>
        public MainForm()
		{
			InitializeComponent();
        }

        /// <summary>
        /// Load fires once before the form is first shown, and startProcess runs on the UI thread,
        /// so the window cannot respond until it returns.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            startProcess();
        }
    }
}
