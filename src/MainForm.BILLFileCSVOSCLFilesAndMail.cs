/*
 * Checks incoming data files against a schema table whose rows give each column's WIDTH, DATATYPE
 * and REQUIRED flag, and writes verified copies of voucher files. Each validator probes the file's
 * encoding, has txtToDt set up and load a DataTable, and checks required fields. A passing table
 * is stored in the shared member dtBILL, dtCLOSINGS or dtOUTSTANDING. Failures go to the txtToDt
 * log, and some are also appended as HTML lines to MailErrorBody, which sendMail can send. The
 * FILETYPE member chooses between the fixed-width TXT path and the delimited CSV path.
 * splitFileDaywise reloads a file and writes per-day fixed-width files, or one copy, whose names
 * carry a hash of their content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Web.Mail;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        #region common methods
        /// <summary>
        /// Checks a delimited bill file. The schema row index is also used as the data column
        /// index, so the loaded table's columns must come in dtCommon row order. The method returns
        /// false on the first blank-voucher or blank-required failure. Only a true result replaces
        /// dtBILL.
        /// </summary>
        public bool validateBILLFileCSV(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            bool blnvalidateHeader = true;

            int pos = 0;
            foreach (DataRow Drow in dtCommon.Rows)
            {
                pos += int.Parse(Drow["WIDTH"].ToString());
            }
            // These four index lists are class members and are rebuilt on every call. Each holds
            // zero-based schema row positions, each followed by a comma. For example, NUMERIC at
            // schema rows 1 and 3 gives "1,3,".
            VERIFYNUMERIC = "";
            DATEFORMATVERIFY = "";
            VERIFYINTEGER = "";
            DATEVERIFY = "";
            for (int iColumn = 0; iColumn < dtCommon.Rows.Count; iColumn++)
            {
                if (dtCommon.Rows[iColumn]["DATATYPE"].ToString() == "NUMERIC")
                    VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(iColumn) + ",";
                if (dtCommon.Rows[iColumn]["DATATYPE"].ToString() == "DATE")
                    DATEVERIFY = DATEVERIFY + Convert.ToString(iColumn) + ",";
                if (dtCommon.Rows[iColumn]["DATATYPE"].ToString() == "DATEPERIOD")
                    DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(iColumn) + ",";
                if (dtCommon.Rows[iColumn]["DATATYPE"].ToString() == "INTEGER")
                    VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(iColumn) + ",";
            }
            // Split keeps the empty piece after the trailing comma. So "1,3," becomes
            // {"1","3",""}, and an empty list becomes {""}. Code reading these arrays sees that
            // final empty entry.
            strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
            strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
            strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
            strArrDATEVERIFY = DATEVERIFY.Split(',');

            DataTable dtint = new DataTable();
            DataView dvint = new DataView();
            // blnvalidateHeader is still true at this point, so the setup and load always run.
            if (blnvalidateHeader)
            {
                // Setup and loading use the FOLDERPATH member, while the encoding probe below
                // opens the folderpath argument, so both must name the same folder.
                txtToDt.iniFileCreationBILLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                String encodingName;
                String a = "";
                // The whole file is read only so that CurrentEncoding reports any byte order mark
                // the reader found; the text itself is discarded straight away. With no mark,
                // CurrentEncoding stays Encoding.Default.
                using (r = new StreamReader((folderpath + "/" + filename), System.Text.Encoding.Default))
                {
                    a = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    encodingName = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                a = "";
                // Only the exact WebName "windows-1252" selects the plain reader. Anything else
                // goes to the Unicode reader, including a file with a Unicode byte order mark or a
                // system default code page other than 1252.
                if (encodingName == "windows-1252")
                {
                    dtint = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
                }
                else
                {
                    dtint = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
                }
            }

            // The outer loop is over schema columns and the inner loop over data rows, so every
            // row of column 0 is checked before column 1.
            for (int iColumnCommon = 0; iColumnCommon < dtCommon.Rows.Count; iColumnCommon++)
            {
                for (int ipro = 0; ipro < dtint.Rows.Count; ipro++)
                {
                    bool canproceedField = true;
                    string strREQUIRED = dtCommon.Rows[iColumnCommon]["REQUIRED"].ToString();
                    string strField = dtint.Rows[ipro][iColumnCommon].ToString().Trim();
                    // A blank VOUCHERNUMBER fails the row only when the current field is also
                    // blank or equals test_string. This failure is written to the log only and is
                    // not added to MailErrorBody.
                    if (dtint.Rows[ipro]["VOUCHERNUMBER"].ToString() == "" && (strField == "" || strField == test_string))
                    {
                        canproceedField = false;
                        blnvalidateHeader = false;
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(ipro + 1));
                        // break leaves only the row loop. Later columns still run, but each stops
                        // after row 0 because the flag is already false. Row 0 can therefore add
                        // further messages.
                        break;
                    }
                    if (canproceedField)
                    {
                        // Whitespace-only values trim to "" and count as blank. REQUIRED is
                        // compared exactly, so only "YES" makes a column mandatory; "yes" does
                        // not.
                        if (dtint.Rows[ipro][iColumnCommon].ToString().Trim() == "" && dtCommon.Rows[iColumnCommon]["REQUIRED"].ToString() == "YES")
                        {

                            // Rows are reported as ipro + 1, so the first data row is 1. Mail
                            // lines end in "<br/>" because sendMail sends HTML.
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtint.Columns[iColumnCommon].ColumnName + " : row= " + Convert.ToString(ipro + 1));
                            MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=" + dtint.Columns[iColumnCommon].ColumnName + " : row= " + Convert.ToString(ipro + 1) + " <br/> ";
                            blnvalidateHeader = false;
                            break;
                        }

                    }
                    if (!blnvalidateHeader)
                    {
                        break;
                    }
                }
            }

            // A failing call leaves dtBILL holding whatever table an earlier call stored.
            if (blnvalidateHeader)
            {
                dtBILL = dtint;
            }
            return blnvalidateHeader;
        }

        /// <summary>
        /// FILETYPE picks the path. "TXT" (any case) runs the fixed-width check here, and "CSV"
        /// hands off to validateOSFileCSV. Any other value returns true with no table loaded and
        /// dtCLOSINGS unchanged.
        /// </summary>
        public bool validateCLFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            int pos = 0;

            bool blnvalidateHeader = true;

            if (FILETYPE.ToUpper() == "TXT")
            {
                // pos becomes the exact length every record line must have. For example, widths
                // 10, 8 and 12 give 30.
                foreach (DataRow Drow in dtCommon.Rows)
                {
                    pos += int.Parse(Drow["WIDTH"].ToString());
                }

                VERIFYINTEGER = "";
                foreach (DataRow Drow in dtCommon.Rows)
                {
                    // IndexOf over the list of the table's rows gives the row's index within
                    // dtCommon.
                    if (Drow["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(dtCommon.Select().ToList<DataRow>().IndexOf(Drow)) + ",";
                }

                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');


                string line;

                // Lines are checked for width before anything is loaded. A line whose trimmed text
                // has two or fewer characters is skipped. Every other line must have an untrimmed
                // length of exactly pos, trailing spaces included. With pos 30, a 29-character
                // line fails.
                System.IO.StreamReader filechk = System.IO.File.OpenText(folderpath + "/" + filename);
                while ((line = filechk.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        if (line.Trim() != "" && line.Trim().Length > 2)
                        {
                            if (!(line.Length == pos))
                            {

                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", filename + " file format not valid, check width at <br/> " + line);
                                MailErrorBody = MailErrorBody + distName + ": " + filename + " file format not valid, check width at  <br/> " + line.ToString() + " <br/>";
                                // The reader is closed before the early return. The failing line
                                // goes raw into both the log and the mail text.
                                filechk.Close();
                                return false;
                            }
                        }
                    }
                }

                filechk.Close();

                // Reader setup is made only when strFileType is "CL".
                if (strFileType == "CL") txtToDt.iniFileCreationCL(FOLDERPATH, filename);

                DataTable dtint = new DataTable();
                String encodingName;
                String a = "";
                // This is the same encoding probe as in validateBILLFileCSV; only "windows-1252"
                // selects returnTable.
                using (r = new StreamReader((folderpath + "/" + filename), System.Text.Encoding.Default))
                {
                    a = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    encodingName = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                a = "";
                if (encodingName == "windows-1252")
                {
                    dtint = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                }
                else
                {
                    dtint = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                }


                // Up to three rows with a blank CODE are dropped from the top, but only when the
                // table has more than two rows. Row 0 is rechecked after each removal. For
                // example, blank, blank, data loses two rows, and the third pass keeps the data
                // row.
                if (dtint.Rows.Count > 2)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtint.Rows.Count > 0) if (dtint.Rows[0]["CODE"].ToString() == "") dtint.Rows.Remove(dtint.Rows[0]);

                    }
                }
                // Trailing blank-CODE rows are dropped the same way whenever any row is left. A
                // table holding one blank-CODE row ends up empty, so the check below passes with
                // zero rows.
                if (dtint.Rows.Count > 0)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtint.Rows.Count > 0) if (dtint.Rows[dtint.Rows.Count - 1]["CODE"].ToString() == "") dtint.Rows.Remove(dtint.Rows[dtint.Rows.Count - 1]);
                    }
                }

                for (int icolDctCommon = 0; icolDctCommon < dtCommon.Rows.Count; icolDctCommon++)
                {
                    for (int irowdtint = 0; irowdtint < dtint.Rows.Count; irowdtint++)
                    {
                        bool canproceedField = true;
                        string strREQUIRED = dtCommon.Rows[icolDctCommon]["REQUIRED"].ToString();
                        string strField = dtint.Rows[irowdtint][icolDctCommon].ToString().Trim();

                        // After trimming, a blank CODE can only be inside the data. This failure
                        // is logged but not added to MailErrorBody.
                        if (dtint.Rows[irowdtint]["CODE"].ToString() == "")
                        {
                            canproceedField = false;
                            blnvalidateHeader = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString(irowdtint + 1));
                            break;
                        }
                        if (canproceedField)
                        {
                            if (dtint.Rows[irowdtint][icolDctCommon].ToString().Trim() == "" && dtCommon.Rows[icolDctCommon]["REQUIRED"].ToString() == "YES")
                            {

                                // This message reports the row as irowdtint + 2, while the
                                // blank-CODE message uses irowdtint + 1.
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dtint.Columns[icolDctCommon].ColumnName + " : row= " + Convert.ToString(irowdtint + 2));
                                MailErrorBody = MailErrorBody + distName + ": Required data in " + filename + " is blank at column=" + dtint.Columns[icolDctCommon].ColumnName + " : row= " + Convert.ToString(irowdtint + 2) + " <br/> ";
                                blnvalidateHeader = false;
                                break;
                            }

                        }
                        if (!blnvalidateHeader)
                        {
                            break;
                        }
                    }
                }
                if (blnvalidateHeader)
                {
                    // This runs only on success; a failed check keeps the earlier dtCLOSINGS.
                    dtCLOSINGS = dtint;
                }
            }
            else if (FILETYPE.ToUpper() == "CSV")
            {
                blnvalidateHeader = validateOSFileCSV(folderpath, customer, filename, dtCommon, strFileType);

            }
            return blnvalidateHeader;
        }

        /// <summary>
        /// Follows the same steps as validateCLFile, except that it makes the "OS" reader setup and
        /// stores a passing table in dtOUTSTANDING. Any FILETYPE other than TXT or CSV returns true
        /// with no table loaded.
        /// </summary>
        public bool validateOSFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            int pos = 0;
            bool blnvalidateHeader = true;
            if (FILETYPE.ToUpper() == "TXT")
            {
                foreach (DataRow Drow in dtCommon.Rows)
                {
                    // pos is the exact record length; for example, widths 4, 6 and 10 give 20.
                    pos += int.Parse(Drow["WIDTH"].ToString());
                }
                VERIFYINTEGER = "";
                foreach (DataRow Drow in dtCommon.Rows)
                {
                    if (Drow["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(dtCommon.Select().ToList<DataRow>().IndexOf(Drow)) + ",";
                }


                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');


                string line;

                // Lines with more than two trimmed characters must be exactly pos long. The first
                // mismatch returns false before anything is loaded.
                System.IO.StreamReader filechk = System.IO.File.OpenText(folderpath + "/" + filename);
                while ((line = filechk.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        if (line.Trim() != "" && line.Trim().Length > 2)
                        {
                            if (!(line.Length == pos))
                            {

                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", filename + " file format not valid, check width at <br/> " + line);
                                MailErrorBody = MailErrorBody + distName + ": " + filename + " file format not valid, check width at  <br/> " + line.ToString() + " <br/>";
                                filechk.Close();
                                return false;
                            }
                        }
                    }

                }

                filechk.Close();


                // Reader setup is made only when strFileType is "OS".
                if (strFileType == "OS") txtToDt.iniFileCreationOS(FOLDERPATH, filename);
                DataTable dtint = new DataTable();
                String encodingName;
                String a = "";
                using (r = new StreamReader((folderpath + "/" + filename), System.Text.Encoding.Default))
                {
                    a = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    encodingName = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                a = "";
                if (encodingName == "windows-1252")
                {
                    dtint = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                }
                else
                {
                    dtint = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                }


                // Up to three leading and three trailing blank-CODE rows are removed. Leading rows
                // are removed only when more than two rows exist.
                if (dtint.Rows.Count > 2)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtint.Rows.Count > 0) if (dtint.Rows[0]["CODE"].ToString() == "") dtint.Rows.Remove(dtint.Rows[0]);

                    }
                }
                if (dtint.Rows.Count > 0)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtint.Rows.Count > 0) if (dtint.Rows[dtint.Rows.Count - 1]["CODE"].ToString() == "") dtint.Rows.Remove(dtint.Rows[dtint.Rows.Count - 1]);
                    }
                }

                for (int icolDctCommon = 0; icolDctCommon < dtCommon.Rows.Count; icolDctCommon++)
                {
                    for (int irowdtint = 0; irowdtint < dtint.Rows.Count; irowdtint++)
                    {
                        bool canproceedField = true;
                        string strREQUIRED = dtCommon.Rows[icolDctCommon]["REQUIRED"].ToString();
                        string strField = dtint.Rows[irowdtint][icolDctCommon].ToString().Trim();

                        // A blank CODE left after trimming fails the file and is written to the
                        // log only.
                        if (dtint.Rows[irowdtint]["CODE"].ToString() == "")
                        {
                            canproceedField = false;
                            blnvalidateHeader = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString(irowdtint + 1));
                            break;
                        }
                        if (canproceedField)
                        {
                            if (dtint.Rows[irowdtint][icolDctCommon].ToString().Trim() == "" && dtCommon.Rows[icolDctCommon]["REQUIRED"].ToString() == "YES")
                            {

                                // This message reports the row as irowdtint + 2.
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dtint.Columns[icolDctCommon].ColumnName + " : row= " + Convert.ToString(irowdtint + 2));
                                MailErrorBody = MailErrorBody + distName + ": Required data in " + filename + " is blank at column=" + dtint.Columns[icolDctCommon].ColumnName + " : row= " + Convert.ToString(irowdtint + 2) + " <br/> ";
                                blnvalidateHeader = false;
                                break;
                            }

                        }
                        if (!blnvalidateHeader)
                        {
                            break;
                        }
                    }
                }
                if (blnvalidateHeader)
                {
                    // This runs only on success; a failed check keeps the earlier dtOUTSTANDING.
                    dtOUTSTANDING = dtint;
                }
            }
            else if (FILETYPE.ToUpper() == "CSV")
            {
                // The delimited path stores its table itself, choosing dtCLOSINGS or dtOUTSTANDING
                // by strFileType.
                blnvalidateHeader = validateOSFileCSV(folderpath, customer, filename, dtCommon, strFileType);
            }
            return blnvalidateHeader;
        }

        /// <summary>
        /// Checks a delimited OS or CL file and makes the reader setup for the file type first.
        /// There is no width check, because CSV fields have no fixed width. A passing table is
        /// stored in dtCLOSINGS for CL and in dtOUTSTANDING otherwise.
        /// </summary>
        public bool validateOSFileCSV(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {

            int pos = 0;
            bool blnvalidateHeader = true;
            // Only VERIFYINTEGER is rebuilt here. The NUMERIC, DATE and DATEPERIOD lists keep
            // whatever the last validateBILLFileCSV call left in them.
            VERIFYINTEGER = "";
            foreach (DataRow Drow in dtCommon.Rows)
            {
                pos += int.Parse(Drow["WIDTH"].ToString());
                if (Drow["DATATYPE"].ToString() == "INTEGER")
                    VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(dtCommon.Select().ToList<DataRow>().IndexOf(Drow)) + ",";
            }


            strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
            // Any strFileType other than "OS" or "CL" is read without a setup call.
            if (strFileType == "OS") txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
            else if (strFileType == "CL") txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
            DataTable dtint = new DataTable();
            String encodingName;
            String a = "";
            using (r = new StreamReader((folderpath + "/" + filename), System.Text.Encoding.Default))
            {
                a = r.ReadToEnd();
                _Detected = r.CurrentEncoding;
                encodingName = _Detected.WebName;
            }
            r.Close();
            r.Dispose();
            a = "";
            // Only the exact WebName "windows-1252" selects ReadCSVToTable; any other detected
            // encoding uses ReadCSVToTableUNICODE.
            if (encodingName == "windows-1252")
            {
                dtint = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
            }
            else
            {
                dtint = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
            }

            // Unlike the fixed-width path, no leading or trailing blank-CODE rows are dropped
            // first, so any row with a blank CODE fails.
            for (int icolDctCommon = 0; icolDctCommon < dtCommon.Rows.Count; icolDctCommon++)
            {
                for (int irowdtint = 0; irowdtint < dtint.Rows.Count; irowdtint++)
                {
                    bool canproceedField = true;
                    string strREQUIRED = dtCommon.Rows[icolDctCommon]["REQUIRED"].ToString();
                    string strField = dtint.Rows[irowdtint][icolDctCommon].ToString().Trim();

                    if (dtint.Rows[irowdtint]["CODE"].ToString() == "")
                    {
                        canproceedField = false;
                        blnvalidateHeader = false;
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString(irowdtint + 1));
                        break;
                    }
                    if (canproceedField)
                    {
                        if (dtint.Rows[irowdtint][icolDctCommon].ToString().Trim() == "" && dtCommon.Rows[icolDctCommon]["REQUIRED"].ToString() == "YES")
                        {

                            // This message reports the row as irowdtint + 2, while the blank-CODE
                            // message uses irowdtint + 1.
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dtint.Columns[icolDctCommon].ColumnName + " : row= " + Convert.ToString(irowdtint + 2));
                            MailErrorBody = MailErrorBody + distName + ": Required data in " + filename + " is blank at column=" + dtint.Columns[icolDctCommon].ColumnName + " : row= " + Convert.ToString(irowdtint + 2) + " <br/> ";
                            blnvalidateHeader = false;
                            break;
                        }

                    }
                    if (!blnvalidateHeader)
                    {
                        break;
                    }
                }
            }
            if (blnvalidateHeader)
            {
                if (strFileType == "CL")
                    dtCLOSINGS = dtint;
                else
                    dtOUTSTANDING = dtint;
            }
            return blnvalidateHeader;
        }
        #region validate
        /// <summary>
        /// Returns true only when no character falls in the Unicode Control category. null returns
        /// false and an empty string returns true. Tab, CR, LF and NUL are all in that category.
        /// Every hit is counted and logged with a snippet that starts up to five characters before
        /// it and is at most 20 long.
        /// </summary>
        public bool isAlpha(string str, string filename)
        {
            int invalidCharCount = 0;
            if (str == null)
            {
                return false;
            }
            int length = str.Length;
            for (int count = 0; count < length; count++)
            {
                System.Globalization.UnicodeCategory cat = System.Globalization.UnicodeCategory.UppercaseLetter;
                cat = char.GetUnicodeCategory(str, count);
                // Comparing the enum's name has the same effect as testing against
                // UnicodeCategory.Control.
                if (cat.ToString() == "Control")
                {
                    invalidCharCount++;
                    int start = Math.Max(0, count - 5);
                    // For example, a hit at index 12 of a 40-character string logs characters 7 to
                    // 26. A hit at index 3 of a 10-character string logs all ten, because Math.Min
                    // keeps the length in range.
                    txtToDt.WriteToLogFile("Invalid Character in " + filename, " " + str.Substring(start, Math.Min(20, length - start)));
                }
            }
            if (invalidCharCount > 0) return false;
            else return true;
        }
        /// <summary>
        /// Joins the trimmed values of each row with no separator, then adds one comma after the
        /// row. For example, rows ("A ","B") and ("C","D") give "AB,CD,". A null or empty table
        /// gives "".
        /// </summary>
        public static string ConvertDataTableToString(DataTable dt)
        {
            StringBuilder strcOutput = new StringBuilder();
            if (dt != null && dt.Rows.Count > 0)
            {

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        if (j < dt.Columns.Count - 1)
                        {
                            // Trim strips tabs and line breaks from the ends of a field. isAlpha
                            // then sees only control characters inside a field, or ones that are
                            // not white space, such as NUL.
                            strcOutput.Append(dt.Rows[i][j].ToString().Trim());
                        }
                        else if (j == dt.Columns.Count - 1)
                        {
                            strcOutput.Append(dt.Rows[i][j].ToString().Trim());
                        }
                    }
                    strcOutput.Append(",");

                }
                return strcOutput.ToString();
            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// Returns true when the body is empty, even though nothing is sent. It returns false only
        /// when building or sending the message throws.
        /// </summary>
        public bool sendMail(string emailId, string fullFilePath, string reportTitle, string body)
        {
            string username = "";
            string password = "";
            try
            {
                if (body != "")
                {
                    // A blank reportTitle is replaced with "Error Report".
                    if (reportTitle == "") reportTitle = "Error Report";

                    MailMessage mailMsg = new MailMessage();

                    mailMsg.From = SMTPUSERID;
                    mailMsg.To = emailId;
                    mailMsg.Subject = reportTitle;
                    mailMsg.Body = body;
                    // ASCII encoding turns every non-ASCII character in the body into '?'. HTML
                    // format lets the "<br/>" markers in MailErrorBody break lines.
                    mailMsg.BodyEncoding = System.Text.Encoding.ASCII;
                    mailMsg.BodyFormat = MailFormat.Html;
                    mailMsg.Priority = MailPriority.Normal;

                    username = SMTPUSERID;
                    password = SMTPPWD;

                    // The authentication and port fields are added only when both SMTPUSERID and
                    // SMTPPWD are non-empty. Without credentials, SMTPSERVERPORT is not applied.
                    if (username != "" && password != "")
                    {
                        mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
                        mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", username);
                        mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", password);
                        mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", SMTPSERVERPORT);
                    }

                    // SmtpServer is static on SmtpMail, so this setting applies to every later
                    // send in the process.
                    SmtpMail.SmtpServer = SMTPSERVER;
                    SmtpMail.Send(mailMsg);

                    txtToDt.WriteToLogFile("LOG File Mail Sent Succesufully to ", emailId + " at " + DateTime.Now);
                }
                return true;
            }
            catch (Exception ex)
            {
                // This loop reaches the innermost exception, but its text is never logged. Only
                // the address and time are written to both logs.
                Exception innerEx = ex;
                while (innerEx.InnerException != null)
                {
                    string exType1 = innerEx.InnerException.ToString();
                    innerEx = innerEx.InnerException;
                }
                txtToDt.WriteToLogFile("Error Mail Not Sent to ", emailId + " at " + DateTime.Now);
                txtToDt.WriteToAppLogFile("Error  Mail Not Sent to ", emailId + " at " + DateTime.Now);
                return false;
            }
        }


        /// <summary>
        /// Lazily yields each date from from to thru inclusive, with the time of day dropped. For
        /// example, three consecutive dates give three items. If from is later than thru, nothing
        /// is yielded.
        /// </summary>
        public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        /// <summary>
        /// For IN, DN and OT it writes one fixed-width file per day of the year starting at
        /// FINYEARMONTH, each renamed with a content hash. When firstSplitImport is true, these
        /// types write nothing. Other selections copy the source .txt once under today's date and
        /// its hash. The FOLDERPATH and DIST_ID parameters hide the members of the same name.
        /// </summary>
        private void splitFileDaywise(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {
            FileStream fs;
            string FileContent = "";
            String strOutputValue = "";
            txtToDt.WriteToLogFile("splitFileDaywise ", " called ");
            DataTable dta = new DataTable();
            dta = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);

            if (selection == "IN" || selection == "DN" || selection == "OT")
            {

                if (!firstSplitImport)
                {
                    // Rows are dropped when either Vouchernumber or VoucherDate is blank, up to
                    // three from each end. The top is trimmed only when more than two rows exist.
                    if (dta.Rows.Count > 2)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dta.Rows.Count > 0) if (dta.Rows[0]["Vouchernumber"].ToString() == "" || dta.Rows[0]["VoucherDate"].ToString() == "") dta.Rows.Remove(dta.Rows[0]);

                        }
                    }
                    if (dta.Rows.Count > 0)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dta.Rows.Count > 0) if (dta.Rows[dta.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dta.Rows[dta.Rows.Count - 1]["VoucherDate"].ToString() == "") dta.Rows.Remove(dta.Rows[dta.Rows.Count - 1]);
                        }
                    }
                    // The control-character test on the flattened table decides whether to reload
                    // through returnTableUnicode. The reloaded table is trimmed the same way but
                    // is not tested again.
                    string fileTestString = ConvertDataTableToString(dta);
                    bool isValid = isAlpha(fileTestString, filename);
                    if (!isValid)
                    {
                        dta = new DataTable();
                        dta = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);
                        if (dta.Rows.Count > 2)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dta.Rows.Count > 0) if (dta.Rows[0]["Vouchernumber"].ToString() == "" || dta.Rows[0]["VoucherDate"].ToString() == "") dta.Rows.Remove(dta.Rows[0]);

                            }
                        }
                        if (dta.Rows.Count > 0)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dta.Rows.Count > 0) if (dta.Rows[dta.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dta.Rows[dta.Rows.Count - 1]["VoucherDate"].ToString() == "") dta.Rows.Remove(dta.Rows[dta.Rows.Count - 1]);
                            }
                        }
                    }

                    DateTime fromDate = new DateTime();
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it cannot read. toDate is one day short of twelve months later, so the range
                    // covers 365 or 366 days.
                    fromDate = DateTime.Parse(FINYEARMONTH);
                    DateTime toDate = new DateTime();
                    toDate = fromDate.AddMonths(12).AddDays(-1);
                    // Everything from the first dot onward is removed, so "a.b.txt" gives "a". A
                    // name with no dot makes Substring throw.
                    filename = filename.Substring(0, filename.IndexOf("."));
                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                    }
                    // With no rows, no daily files are written. With any rows, every day in the
                    // range gets a file, even days with no vouchers.
                    if (dta.Rows.Count > 0)
                    {
                        foreach (DateTime day in EachDay(fromDate, toDate))
                        {
                            // Both branches leave an empty new file under the plain daily name.
                            // "dd-MMM-yyyy" takes its month abbreviation from the current culture.
                            if (!System.IO.File.Exists(VERIFIEDFOLDERPATH + "\\" + filename + "_" + day.Date.ToString("dd-MMM-yyyy") + ".txt"))
                            {
                                fs = System.IO.File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" + day.Date.ToString("dd-MMM-yyyy") + ".txt");
                            }
                            else
                            {
                                System.IO.File.Delete(VERIFIEDFOLDERPATH + "\\" + filename + "_" + day.Date.ToString("dd-MMM-yyyy") + ".txt");
                                fs = System.IO.File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" + day.Date.ToString("dd-MMM-yyyy") + ".txt");
                            }

                            streamWriter = new StreamWriter(fs);
                            // Rows are matched against the day written as dd/MM/yyyy in invariant
                            // culture. They are sorted so each day's lines come out in voucher,
                            // date, vendor and product order.
                            var rowSaleDateWise = dta.Select(" voucherdate = '" + day.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC");
                            foreach (var row in rowSaleDateWise)
                            {
                                for (int icolumn = 0; icolumn < (dtCommon.Rows.Count); icolumn++)
                                {
                                    // Only the first dtCommon.Rows.Count columns are written, each
                                    // padded on the right to its WIDTH; longer values are not cut.
                                    // For example, widths 5 and 3 with "AB" and "C" give "AB   C
                                    // ".
                                    strOutputValue += ((row[icolumn].ToString())).PadRight(int.Parse(dtCommon.Rows[icolumn]["WIDTH"].ToString()));
                                }
                                streamWriter.WriteLine(strOutputValue);
                                // FileContent collects the lines without line breaks, so the hash
                                // covers the field text rather than the bytes on disk. A day with
                                // no rows hashes the empty string.
                                FileContent += strOutputValue;
                                strOutputValue = "";
                            }
                            streamWriter.Close();
                            fs.Close();
                            string md5 = getMd5Hash(FileContent);

                            string newfoldername = VERIFIEDFOLDERPATH + "\\" + filename + "_" + day.Date.ToString("dd-MMM-yyyy") + ".txt";
                            // The daily file is written first under its plain name and is renamed
                            // only after it is closed, once its hash is known.
                            // The same day's content from an earlier run already has the hashed name.
                            System.IO.File.Delete(VERIFIEDFOLDERPATH + "\\" + filename + "_" + day.Date.ToString("dd-MMM-yyyy") + "_" + md5 + ".txt");
                            // File.Move throws when the target already exists, which the delete
                            // just before prevents. File.Delete does nothing when the file is
                            // missing.
                            System.IO.File.Move(newfoldername, VERIFIEDFOLDERPATH + "\\" + filename + "_" + day.Date.ToString("dd-MMM-yyyy") + "_" + md5 + ".txt");
                            // FileContent is cleared so the next day's hash starts from its own
                            // lines.
                            FileContent = "";
                        }
                    }
                }
            }
            else
            {
                // For other selections no rows are trimmed. The loaded table only decides, through
                // its row count, whether a copy is made.
                string fileTestString = ConvertDataTableToString(dta);
                bool isValid = isAlpha(fileTestString, filename);
                if (!isValid)
                {
                    dta = new DataTable();
                    dta = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);
                }
                filename = filename.Substring(0, filename.IndexOf("."));
                if (!Directory.Exists(VERIFIEDFOLDERPATH))
                {
                    DirectoryInfo di = Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                }
                if (dta.Rows.Count > 0)
                {


                    // The source is opened as FOLDERPATH plus the stripped name plus ".txt",
                    // whatever extension filename had. Its full raw text is hashed.
                    using (System.IO.StreamReader sr1 = System.IO.File.OpenText(FOLDERPATH + "\\" + filename + ".txt"))
                    {
                        FileContent = sr1.ReadToEnd();
                    }
                    string md5 = getMd5Hash(FileContent);
                    // The name carries today's date, not any voucher date. An existing copy with
                    // the same name is overwritten.
                    System.IO.File.Copy(FOLDERPATH + "\\" + filename + ".txt", VERIFIEDFOLDERPATH + "\\" + filename + "_" + DateTime.Today.Date.ToString("dd-MMM-yyyy") + "_" + md5 + ".txt", true);
                    FileContent = "";

                }
            }
        }
        #endregion
        #endregion
    }
}
