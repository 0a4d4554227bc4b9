/*
 * Cross-checks the sales, bill, retailer and product tables held on the form before an import,
 * logging each problem through txtToDt and appending a message for it to MailErrorBody.
 * validateADPRFile parses and checks a retailer ("AD") or product ("PR") file and stores it in
 * dtRETAILER or dtPRODUCT only when every check passes. validateAndCreateCSV then looks up each
 * sales row's codes in those tables, so those tables must already be loaded and flagAD, flagPR and
 * flagIN must all be set. validateForUniqueInvoice and validateForUniqueBILL count repeated rows
 * in dtSALES and dtBILL. Each method returns false when a check fails.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Looks up every dtSALES row in the loaded product and retailer tables and writes the
        /// unmatched rows to CSV files under UNKNOWNCODES. It then decides, by limits and a
        /// duplicate voucher check, whether the sales file passes. It returns false when distinct
        /// missing retailer codes exceed intADUNKLimit, when distinct missing item codes exceed
        /// intPRUNKLimit, or when a voucher repeats with another vendor in the same period.
        /// Otherwise it returns true and notes that the missing codes will be created on import.
        /// </summary>
        public bool validateAndCreateCSV()
        {

            FileStream tFile, eFile;
            StreamWriter tWriter;

            String invoice;
            String duplicateVouchers = "";

            // These count sales rows with an unknown item code and with an unknown retailer code.
            // A code used on many rows counts once per row here, but only once in missedProduct
            // and missedRetailer.
            int noOfErrorInvoice = 0;
            int noOfMissingAD = 0;
            int missedProduct = 0;
            int missedRetailer = 0;
            int noOfDuplicateVoucher = 0;

            // An empty ImportPath falls back to the folder of the running assembly, so the report
            // files land beside the executable.
            if (ImportPath == "")
                ImportPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!Directory.Exists(ImportPath + "\\UNKNOWNCODES"))
            {
                Directory.CreateDirectory(ImportPath + "\\UNKNOWNCODES");
            }

            // Old reports for this distributor are deleted first. Report files are only written
            // when something is missing, so a clean run leaves no stale file behind.
            if (File.Exists(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName +"_MissingItemCode.csv"))
            {
                File.Delete(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_MissingItemCode.csv");
            }

            if (File.Exists(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_MissingRetailerCode.csv"))
            {
                File.Delete(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_MissingRetailerCode.csv");
            }

            // Each row holds the sales row text in Missing and the unmatched code. The distinct
            // counts below are taken over the code column.
            DataTable dtRetailer = new DataTable();
            dtRetailer.Columns.Add("Missing");
            dtRetailer.Columns.Add("vendorcode");

            DataTable dtProduct = new DataTable();
            dtProduct.Columns.Add("Missing");
            dtProduct.Columns.Add("productcode");

            // The lookups run only when all three flags are set. Otherwise both missed counts stay
            // zero, and only the duplicate voucher check can fail the file.
            if (flagAD && flagPR && flagIN)
            {
                // Sales rows are read by position: column 3 is taken as the item code and column 2
                // as the retailer code. Single quotes are doubled so that a code like O'NEIL stays
                // one string literal in the Select filter expression.
                for (int i = 0; i < dtSALES.Rows.Count; i++)
                {
                    //fetching rows from Sales file and checking the item code present in Product file or not
                    string sFilter1 = "code = '" + dtSALES.Rows[i][3].ToString().Replace("'", "''") + "'";
                    DataRow[] foundRows1 = (dtPRODUCT.Select(sFilter1));

                    if (foundRows1.Length == 0)
                    {
                        noOfErrorInvoice++;

                        invoice = "";
                        // The row text takes every column except the last two, each followed by a
                        // comma, so it lines up with the header built in strCol.
                        for (int j = 0; j < dtSALES.Columns.Count - 2; j++)
                        {
                            invoice = invoice + dtSALES.Rows[i][j].ToString() + ",";
                        }

                        dtProduct.Rows.Add(invoice, dtSALES.Rows[i][3].ToString());
                    }

                    //fetching rows from Sales file and checking the retailer code present in Retailer file or not
                    string sFilter = "code = '" + dtSALES.Rows[i][2].ToString().Replace("'", "''") + "'";
                    DataRow[] foundRows = (dtRETAILER.Select(sFilter));

                    if (foundRows.Length == 0)
                    {
                        noOfMissingAD++;

                        invoice = "";
                        for (int j = 0; j < dtSALES.Columns.Count - 2; j++)
                        {
                            invoice = invoice + dtSALES.Rows[i][j].ToString() + ",";
                        }

                        dtRetailer.Rows.Add(invoice, dtSALES.Rows[i][2].ToString());
                    }
                }

                // Distinct code tables turn row counts into code counts. Five sales rows that use
                // two unknown item codes give noOfErrorInvoice 5 but missedProduct 2.
                DataTable dtRE = dtRetailer.DefaultView.ToTable(true, "vendorcode");
                DataTable dtRE2 = dtProduct.DefaultView.ToTable(true, "productcode");

                missedProduct = dtRE2.Rows.Count;
                missedRetailer = dtRE.Rows.Count;

                string strCol = "";
                for (int i = 0; i < dtSALES.Columns.Count - 2; i++)
                {
                    strCol = strCol + dtSALES.Columns[i].ToString() + ",";
                }

                // The item report is written through the form's streamWriter field and the
                // retailer report through a local writer. Each file gets the header line, then one
                // line per unmatched sales row.
                if (noOfErrorInvoice > 0)
                {
                    eFile = File.Create(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_MissingItemCode.csv");
                    streamWriter = new StreamWriter(eFile);
                    streamWriter.WriteLine(strCol);

                    for (int i = 0; i < dtProduct.Rows.Count; i++)
                    {
                        streamWriter.WriteLine(dtProduct.Rows[i]["Missing"].ToString());
                    }

                    streamWriter.Close();
                    eFile.Close();
                }

                if (noOfMissingAD > 0)
                {
                    tFile = File.Create(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_MissingRetailerCode.csv");
                    tWriter = new StreamWriter(tFile);
                    tWriter.WriteLine(strCol);

                    for (int i = 0; i < dtRetailer.Rows.Count; i++)
                    {
                        tWriter.WriteLine(dtRetailer.Rows[i]["Missing"].ToString());
                    }

                    tWriter.Close();
                    tFile.Close();
                }
            }

            // Either limit alone fails the file, and each message is still logged when its count
            // is above zero. For example, with a limit of 10, eleven missing retailers fail the
            // file even if no item code is missing.
            if (missedRetailer > intADUNKLimit || missedProduct > intPRUNKLimit)
            {
                if (missedProduct > 0)
                {
                    txtToDt.WriteToLogFile("SALE file validation ", noOfErrorInvoice + " Invoices with missing " + missedProduct + " ItemCode in Product file");
                    MailErrorBody = MailErrorBody + distName + ": " + noOfErrorInvoice + " Invoices with missing " + missedProduct + " ItemCode in Product file <br/>";
                }

                if (missedRetailer > 0)
                {
                    txtToDt.WriteToLogFile("SALE file validation ", noOfMissingAD + " Invoices with missing " + missedRetailer + " CustomerCode in Retailer file");
                    MailErrorBody = MailErrorBody + distName + ": " + noOfMissingAD + " Invoices with missing " + missedRetailer + " CustomerCode in Retailer file <br/>";
                }
                return false;
            }
            else
            {
                // The comparison is exact and case-sensitive, so only "YES" turns the check on.
                if (DUPLICATEVOUCHERCHECK.Equals("YES"))
                {
                    // The distinct step on voucher number, date and vendor collapses the repeated
                    // lines of one invoice into one row. Only different vendors remain as separate
                    // rows.
                    DataTable dtNew = dtSALES.DefaultView.ToTable(true, "vouchernumber","voucherdate","vendorcode");

                    for (int i = 0; i <= dtNew.Rows.Count - 1; i++)
                    {
                        // Substring(3) drops the first three characters of the date, so a value
                        // such as 05/03/2024 becomes 03/2024 and vouchers are compared per month.
                        // A date shorter than three characters throws here.
                        dtNew.Rows[i]["voucherdate"] = (dtNew.Rows[i]["voucherdate"].ToString()).Substring(3);
                    }

                    // After the distinct step, more than one match on number and period means the
                    // same voucher with different vendors. Each such row is counted and listed, so
                    // a pair adds 2 to noOfDuplicateVoucher.
                    for (int i = 0; i < dtNew.Rows.Count; i++)
                    {
                        string ssqltable = "vouchernumber = '" + dtNew.Rows[i][0].ToString().Replace("'", "''") + "' and voucherdate = '" + dtNew.Rows[i][1].ToString().Replace("'", "''") + "'";

                        DataRow[] foundRows = (dtNew.Select(ssqltable));

                        if (foundRows.Length > 1)
                        {
                            noOfDuplicateVoucher++;
                            duplicateVouchers = duplicateVouchers + "vouchernumber = '" + dtNew.Rows[i][0] + "' and MonthYear = '" + dtNew.Rows[i][1] + "' and vendorcode = '" + dtNew.Rows[i][2] + "'" + System.Environment.NewLine;
                        }
                    }
                }

                // With no duplicates, the missing codes are reported as to be created during
                // import and the file passes. With duplicates, the same counts are reported as
                // missing and the file fails.
                if (noOfDuplicateVoucher == 0)
                {
                    if (missedProduct > 0)
                    {
                        txtToDt.WriteToLogFile("SALE file validation ", missedProduct + " ItemCode will internally get created while importing");
                        MailErrorBody = MailErrorBody + distName + ": " + missedProduct + " ItemCode will internally get created  while importing <br/>";
                    }

                    if (missedRetailer > 0)
                    {
                        txtToDt.WriteToLogFile("SALE file validation ", missedRetailer + " CustomerCode will internally get created while importing");
                        MailErrorBody = MailErrorBody + distName + ": " + missedRetailer + " CustomerCode will internally get created while importing <br/>";
                    }

                    return true;
                }
                else
                {
                    if (missedProduct > 0)
                    {
                        txtToDt.WriteToLogFile("SALE file validation ", missedProduct + " ItemCode from Sales File are missing in Product file");
                        MailErrorBody = MailErrorBody + distName + ": " + missedProduct + " ItemCode from Sales File are missing in Product file <br/>";
                    }

                    if (missedRetailer > 0)
                    {
                        txtToDt.WriteToLogFile("SALE file validation ", missedRetailer + " CustomerCode from Sales File are missing in Retailer file");
                        MailErrorBody = MailErrorBody + distName + ": " + missedRetailer + " CustomerCode from Sales File are missing in Retailer file <br/>";
                    }

                    txtToDt.WriteToLogFile("SALE file validation ", " Same Invoice Number with different Party in a month, " + System.Environment.NewLine + duplicateVouchers);
                    MailErrorBody = MailErrorBody + distName + " SALE file validation: Same Invoice Number with different Party in a month, " + System.Environment.NewLine + duplicateVouchers;

                    return false;
                }
            }
        }

        /// <summary>
        /// Finds rows of dtSALES that repeat exactly in their first ten columns; those columns must
        /// exist or indexing throws. The hashtable records first sightings. A second sighting adds
        /// a row with Count 2 and each later one increments it, so three identical rows end with
        /// Count 3. filename is used only in the log text. Returns true when nothing repeats;
        /// otherwise it logs each repeated key with its count, lists it in MailErrorBody and
        /// returns false.
        /// </summary>
        public bool validateForUniqueInvoice(string filename)
        {
            Hashtable ht = new Hashtable();

            DataTable dt = new DataTable();
            dt.Columns.Add("Invoice");
            dt.Columns.Add("Count", typeof(int));

            for (int j = 0; j < dtSALES.Rows.Count; j++)
            {
                // The key wraps each value in double quotes and joins them with commas, so the ten
                // values are compared as one string.
                string s = "\"" + dtSALES.Rows[j][0] + "\",\"" + dtSALES.Rows[j][1] + "\",\"" + dtSALES.Rows[j][2] + "\",\"" + dtSALES.Rows[j][3] + "\",\"" + dtSALES.Rows[j][4] + "\",\"" + dtSALES.Rows[j][5] + "\",\"" + dtSALES.Rows[j][6] + "\",\"" + dtSALES.Rows[j][7] + "\",\"" + dtSALES.Rows[j][8] + "\",\"" + dtSALES.Rows[j][9] + "\"";
                if (ht.Contains(s))
                {
                    string ssqltable = "Invoice = '" + s.Replace("'", "''") + "'";
                    DataRow[] foundRows = (dt.Select(ssqltable));
                    if (foundRows.Length == 0)
                    {
                        dt.Rows.Add(s, 2);
                    }

                    else
                    {
                        foundRows[0]["Count"] = Convert.ToInt32(foundRows[0]["Count"]) + 1;

                    }
                }
                else
                {
                    ht.Add(s, string.Empty); // Add unique values into hashtable
                }
            }

            if (dt.Rows.Count == 0)
                return true;

            txtToDt.WriteToLogFile("SALE file validation ", "Duplicate Item Entry in Invoice in file " + filename);
            MailErrorBody = MailErrorBody + distName + ": " + "Duplicate Item Entry in Invoice :-  <br/> ";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                txtToDt.WriteToLogFile(" ", dt.Rows[i]["Invoice"].ToString() + " - Count " + dt.Rows[i]["Count"].ToString());
                MailErrorBody = MailErrorBody + dt.Rows[i]["Invoice"].ToString() + " <br/> ";
            }

            return false;
        }

        /// <summary>
        /// Uses the same counting as validateForUniqueInvoice, but over dtBILL with a key built
        /// from its first two columns. The distinct table on vouchernumber and voucherdate is a
        /// shortcut: when it has as many rows as dtBILL, no pair repeats, the scan is skipped and
        /// the method returns true.
        /// </summary>
        public bool validateForUniqueBILL(string filename)
        {
            DataTable dt1 = dtBILL.DefaultView.ToTable(true, "vouchernumber", "voucherdate");

            Hashtable ht = new Hashtable();
            DataTable dt = new DataTable();
            dt.Columns.Add("Invoice");
            dt.Columns.Add("Count", typeof(int));

            if (dt1.Rows.Count != dtBILL.Rows.Count)
            {
                for (int j = 0; j < dtBILL.Rows.Count; j++)
                {
                    string s = "\"" + dtBILL.Rows[j][0] + "\",\"" + dtBILL.Rows[j][1] + "\"";
                    if (ht.Contains(s))
                    {
                        string ssqltable = "Invoice = '" + s.Replace("'", "''") + "'";
                        DataRow[] foundRows = (dt.Select(ssqltable));
                        if (foundRows.Length == 0)
                        {
                            dt.Rows.Add(s, 2);
                        }

                        else
                        {
                            foundRows[0]["Count"] = Convert.ToInt32(foundRows[0]["Count"]) + 1;
                        }
                    }
                    else
                    {
                        ht.Add(s, string.Empty); // Add unique values into hashtable
                    }
                }
            }

            if (dt.Rows.Count == 0)
                return true;

            txtToDt.WriteToLogFile("BILL file validation ", "Duplicate Item Entry in Invoice in file " + filename);
            MailErrorBody = MailErrorBody + distName + ": " + "Duplicate Item Entry in Invoice :-  <br/> ";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                txtToDt.WriteToLogFile(" ", dt.Rows[i]["Invoice"].ToString() + " - Count " + dt.Rows[i]["Count"].ToString());
                MailErrorBody = MailErrorBody + dt.Rows[i]["Invoice"].ToString() + " <br/> ";
            }

            return false;
        }

        /// <summary>
        /// Validates an AD or PR master file described by dtCommon, where each dtCommon row gives
        /// WIDTH, DATATYPE and REQUIRED for the result column at the same index. For TXT files it
        /// checks line widths, parses the file into a table, trims blank edge rows, checks codes,
        /// required values and integers, and rejects duplicate codes. CSV files go to
        /// validateADPRFileCSV. Any exception is logged and returns false; any other FILETYPE
        /// returns true without loading anything.
        /// </summary>
        public bool validateADPRFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            try
            {
                int ip = 0;
                DataTable resultDT = new DataTable();

                if (FILETYPE.ToUpper() == "TXT")
                {

                    VERIFYINTEGER = "";
                    for (int i = 0; i < dtCommon.Rows.Count; i++)
                    {
                        // The expected line length is the sum of all field widths. Indexes of
                        // INTEGER fields are kept as a comma list with a trailing comma: fields 0
                        // and 3 give "0,3,", which splits into "0", "3" and a trailing empty entry
                        // that the check loop below skips.
                        ip += int.Parse(dtCommon.Rows[i]["WIDTH"].ToString());
                        if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER")
                            VERIFYINTEGER = VERIFYINTEGER + System.Convert.ToString(i) + ",";
                    }

                    strArrVERIFYINTEGER = this.VERIFYINTEGER.Split(',');

                    //read all data from text file
                    String line;
                    StreamReader sReader = System.IO.File.OpenText(folderpath + "/" + filename);
                    int lineNo = 0;
                    while ((line = sReader.ReadLine()) != null)
                    {
                        if (line.Length > 0)
                        {
                            // Blank lines, and lines of two characters or fewer after trimming,
                            // are skipped; every other line must be exactly ip characters long.
                            // The reported row is zero-based and also counts skipped lines.
                            if (!(line.Trim() == "" || line.Trim().Length <= 2))
                            {
                                if (!(line.Length == ip))
                                {
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", filename + " file format not valid, check width at row: " + lineNo.ToString() + " with line <br/> " + line);
                                    MailErrorBody = MailErrorBody + distName + ": " + filename + " file format not valid, check width at row: " + lineNo.ToString() + " with line <br/> " + line.ToString() + " <br/>";
                                    sReader.Close();
                                    return false;
                                }


                            }
                        }
                        lineNo++;
                    }

                    sReader.Close();
                    sReader.Dispose();
                    

                    if (strFileType == "AD")
                        txtToDt.iniFileCreationAD(FOLDERPATH, filename);
                    if (strFileType == "PR")
                        txtToDt.iniFileCreationPR(FOLDERPATH, filename);

                    String output = "";
                    String encodingName = "";

                    // StreamReader starts with Encoding.Default and changes CurrentEncoding only
                    // when it finds a byte order mark. The text read here is discarded; only the
                    // detected encoding name is used, to pick the ANSI or the Unicode parser.
                    using (r = new StreamReader(folderpath + "/" + filename, System.Text.Encoding.Default))
                    {
                        output = r.ReadToEnd();
                        //Retrieve the encoding that was auto detected.
                        _Detected = r.CurrentEncoding;
                        encodingName = _Detected.WebName;
                    }

                    r.Close();
                    r.Dispose();

                    output = "";
                    if (encodingName == "windows-1252")
                    {
                        resultDT = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                    }
                    else
                    {
                        resultDT = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                    }

                    // When the table has more than two rows, up to three leading rows with both
                    // CODE and NAME blank are dropped. Then up to three trailing rows with a blank
                    // CODE are dropped.
                    if (resultDT.Rows.Count > 2)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (resultDT.Rows.Count > 0)
                                if (resultDT.Rows[0]["CODE"].ToString() == "" && resultDT.Rows[0]["NAME"].ToString() == "")
                                    resultDT.Rows.Remove(resultDT.Rows[0]);
                        }
                    }

                    if (resultDT.Rows.Count > 0)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (resultDT.Rows.Count > 0)
                                if (resultDT.Rows[resultDT.Rows.Count - 1]["CODE"].ToString() == "")
                                    resultDT.Rows.Remove(resultDT.Rows[resultDT.Rows.Count - 1]);
                        }
                    }

                    // The outer loop runs over fields and the inner loop over data rows, so column
                    // i1 of resultDT is checked against rule row i1 of dtCommon.
                    for (int i1 = 0; i1 < dtCommon.Rows.Count; i1++)
                    {
                        for (int j = 0; j < resultDT.Rows.Count; j++)
                        {
                            bool valueCheck = true;
                            
                            String required = dtCommon.Rows[i1]["REQUIRED"].ToString();
                            String checkvalue = resultDT.Rows[j][i1].ToString().Trim();
                            
                            // A row with no CODE and either no NAME or NAME equal to test_string
                            // fails the file and ends this column's row loop. This log uses j + 1,
                            // while the other messages use j + 2.
                            if (resultDT.Rows[j]["CODE"].ToString() == "" && 
                                (resultDT.Rows[j]["NAME"].ToString() == "" || resultDT.Rows[j]["NAME"].ToString() == test_string))
                                {
                                    valueCheck = false;
                                    flag = false;
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + System.Convert.ToString(j + 1));
                                    break;
                                }

                            if (valueCheck)
                            {
                                // A field with REQUIRED "YES" that is blank after trimming fails
                                // the file, and the first such row ends this column's loop.
                                if (resultDT.Rows[j][i1].ToString().Trim() == "" && dtCommon.Rows[i1]["REQUIRED"].ToString() == "YES")
                                {
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + resultDT.Columns[i1].ColumnName + " : row= " + System.Convert.ToString(j + 2));
                                    MailErrorBody = MailErrorBody + distName + ": " + "Required data in " + filename + " is blank at column=" + resultDT.Columns[i1].ColumnName + " : row= " + System.Convert.ToString(j + 2) + " <br/> ";
                                    flag = false;
                                    break;
                                }

                                // The loop bound leaves out the trailing empty entry of
                                // strArrVERIFYINTEGER. Spaces are removed before parsing, so "1
                                // 200" passes as 1200, while "12.5" or a value beyond the int
                                // range fails. Blank values are left to the required check.
                                for (int i = 0; i < strArrVERIFYINTEGER.Length - 1; i++)
                                {
                                    if (strArrVERIFYINTEGER[i] == i1.ToString())
                                    {
                                        int n = 0;
                                        string ss = resultDT.Rows[j][i1].ToString();
                                        if (ss.Contains(" "))
                                            ss = ss.Replace(" ", string.Empty);

                                        if (valueCheck)
                                        {
                                            if (ss != "")
                                            {
                                                if (!int.TryParse(ss, out n))
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + resultDT.Columns[i1].ColumnName + " : row= " + System.Convert.ToString(j + 2));
                                                    MailErrorBody = MailErrorBody + distName + ": " + "Invalid Number in " + filename + " is at column=" + resultDT.Columns[i1].ColumnName + " : row= " + System.Convert.ToString(j + 2) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Once any check has failed, the row loop for the current column
                            // stops.
                            if (!flag)
                            {
                                break;
                            }
                        }
                    }

                    // ReturnDuplicateRows yields one row per repeated CODE, with its Count. Every
                    // such row is logged, and any of them fails the file.
                    DataTable dtDistinctRecords = ReturnDuplicateRows(resultDT, "CODE");
                    if (dtDistinctRecords.Rows.Count > 0)
                    {
                        flag = false;

                        for (int i1 = 0; i1 < dtDistinctRecords.Rows.Count; i1++)
                        {
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Duplicate code " + dtDistinctRecords.Rows[i1]["CODE"].ToString() + " in " + filename + " - Count " + dtDistinctRecords.Rows[i1]["Count"].ToString());
                            MailErrorBody = MailErrorBody + distName + ": " + "Duplicate code " + dtDistinctRecords.Rows[i1]["CODE"].ToString() + " in " + filename + " <br/> ";

                        }
                    }
                    
                    // Only a fully valid table replaces dtRETAILER or dtPRODUCT, which
                    // validateAndCreateCSV later searches by code.
                    if (flag)
                    {
                        if (strFileType == "AD")
                            dtRETAILER = resultDT;
                        if (strFileType == "PR")
                            dtPRODUCT = resultDT;
                    }
                }
                else if (FILETYPE.ToUpper() == "CSV")
                {
                    flag = validateADPRFileCSV(folderpath, customer, filename, dtCommon, strFileType);
                }
            }
            catch (Exception e)
            {
                txtToDt.WriteToLogFile("validateADPRFile Error ", e.Message);
                flag = false;
            }
            
            return flag;
        }
    }
}
