/*
 * Validates a fixed-width TXT sales-type file (RT, DN or IN) against a table of column
 * definitions, and passes CSV files to validateINOTDNFileCSV. The TXT path runs in order: it sorts
 * column indexes by data type into shared form fields, checks every line's width, creates the
 * per-type ini file, detects the file's encoding to pick a loader, and loads the rows into a
 * DataTable. It then trims blank leading and trailing rows and checks each cell by column rule.
 * Failures are written to the log and added to the shared MailErrorBody HTML text; only a table
 * that passes every check is stored in the form's dtSALES field.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Net.Mail;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Security;
namespace FileInspection
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region InitialValidation
        #region INOTDN TXT or CSV file validation
        /// <summary>
        ///  Intial Columns and Width Validatation for RT/DN/IN TXT or CSV file
        /// </summary>
        /// <param name="sales">File full Name</param>
        /// <param name="dtCommon">Table Rows representing Coulumn Definitation</param>
        /// <returns>returns true if Sale file is validate</returns>
        public bool validateINOTDNFile(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            // Starts as true and any failed check sets it to false; the method never sets it back
            // to true, so one failure decides the result.
            Boolean blnRetVal = true;
            try
            {
                // Running total of the WIDTH values; each TXT line must be exactly this long.
                int columnWidth = 0;
                DataTable dtSALES = new DataTable();


                // Uses the form's FILETYPE field, not a parameter, so it must be set before the
                // call. A value other than TXT or CSV (case-insensitive) runs neither branch and
                // returns true.
                if (FILETYPE.ToUpper() == "TXT")
                {
                    // Clears the index lists so that lists built for an earlier file do not carry
                    // over into this call.
                    VERIFYNUMERIC = "";
                    VERIFYDECIMAL = "";
                    DATEFORMATVERIFY = "";
                    VERIFYINTEGER = "";
                    DATEVERIFY = "";
                    // Builds comma-terminated lists of column positions per data type. For
                    // example, DATATYPE values NUMERIC, DATE, NUMERIC give VERIFYNUMERIC "0,2,"
                    // and DATEVERIFY "1,".
                    for (int j = 0; j < dtCommon.Rows.Count; j++)
                    {
                        // Int32.Parse throws on a non-numeric WIDTH; the catch below then reports
                        // the file as not valid.
                        columnWidth += Int32.Parse(dtCommon.Rows[j]["WIDTH"].ToString());
                        if (dtCommon.Rows[j]["DATATYPE"].ToString() == "NUMERIC")
                            VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(j) + ",";
                        if (dtCommon.Rows[j]["DATATYPE"].ToString() == "DATE")
                            DATEVERIFY = DATEVERIFY + Convert.ToString(j) + ",";
                        if (dtCommon.Rows[j]["DATATYPE"].ToString() == "DATEPERIOD")
                            DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(j) + ",";
                        if (dtCommon.Rows[j]["DATATYPE"].ToString() == "INTEGER")
                            VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(j) + ",";
                        if (dtCommon.Rows[j]["DATATYPE"].ToString() == "DECIMAL")
                            VERIFYDECIMAL = VERIFYDECIMAL + Convert.ToString(j) + ",";

                    }
                    // Splitting a comma-terminated list leaves an empty last element ("0,2,"
                    // becomes "0","2",""). This is why the check loops below stop at Length - 1.
                    // An empty list splits to a single "" and gives zero iterations.
                    strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
                    strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
                    strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
                    strArrDATEVERIFY = DATEVERIFY.Split(',');
                    strArrVERIFYDECIMAL = VERIFYDECIMAL.Split(',');
                    string s = "";
                    // This first pass reads the file only to check line widths. The reader is
                    // closed after the loop and before the file is opened again.
                    StreamReader sr = File.OpenText(folderpath + "/" + filename);
                    while ((s = sr.ReadLine()) != null)
                    {
                        // Empty lines, lines made only of whitespace, and lines of two or fewer
                        // characters after trimming skip the width check.
                        if (s.Length > 0)
                        {
                            if (s.Trim() != "" && s.Trim().Length > 2)
                            {
                                // Compares the untrimmed length. With widths 10, 8 and 12, every
                                // checked line must be 30 characters, so trailing spaces count.
                                if (s.Length != columnWidth)
                                {
                                    // The log message and the mail text both include the offending
                                    // line. Breaking here stops at the first bad line, so only
                                    // that one is reported.
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", filename+ " file format not valid, check width at " + s.ToString());
                                    MailErrorBody = MailErrorBody + distName+": "+ filename + " file format not valid, check width at <br/> "+s.ToString()+" <br/>";
                                    blnRetVal = false;
                                    break;
                                }
                            }
                        }
                    }
                    sr.Close();

                    // Loading happens only if the width check passed; otherwise dtSALES stays an
                    // empty table and the later loops do nothing.
                    DataView dataview = new DataView();
                    if (blnRetVal)
                    {
                        // Creates the ini file for the file type before loading. Any strFileType
                        // other than DN or RT falls to the IN version.
                        if(strFileType=="DN")
                            txtToDt.iniFileCreationDN(FOLDERPATH, filename);
                        else if(strFileType=="RT")
                            txtToDt.iniFileCreationRT(FOLDERPATH, filename);
                        else
                            txtToDt.iniFileCreationIN(FOLDERPATH, filename);

                        string encodingName = "";
                        string strLine = "";
                        // This constructor also detects a byte order mark, so CurrentEncoding
                        // after ReadToEnd is the detected encoding, not always Encoding.Default.
                        // Only an exact "windows-1252" WebName uses returnTable; anything else
                        // goes to returnTableUnicode.
                        using (r = new StreamReader(folderpath + "/" + filename, Encoding.Default))
                        {
                            // ReadToEnd is needed because CurrentEncoding only reflects a detected
                            // byte order mark after the reader has read data.
                            strLine = r.ReadToEnd();
                            _Detected = r.CurrentEncoding;
                            encodingName = _Detected.WebName;
                        }
                        r.Close();
                        r.Dispose();
                        // Drops the reference to the whole file text, which was read only to
                        // detect the encoding.
                        strLine = "";
                        if (encodingName == "windows-1252")
                        {
                            dtSALES = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                        }
                        else
                        {
                            dtSALES = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                        }
                    }

                    // Runs only for tables of more than two rows. It removes up to three leading
                    // rows whose Vouchernumber and VoucherDate are both blank.
                    if (dtSALES.Rows.Count > 2)
                    {
                        for (int k = 0; k <= 2; k++)
                        {
                            if (dtSALES.Rows.Count > 0)
                            {
                                // Always tests row 0, so consecutive blank rows at the top are
                                // removed one per pass. For example, two blank header rows are
                                // removed in the first two passes, and the third pass keeps the
                                // first data row.
                                if (dtSALES.Rows[0]["Vouchernumber"].ToString() == "" && dtSALES.Rows[0]["VoucherDate"].ToString() == "")
                                    dtSALES.Rows.Remove(dtSALES.Rows[0]);
                            }
                        }
                    }

                    if (dtSALES.Rows.Count > 0)
                    {
                        for (int k = 0; k <= 2; k++)
                        {
                            if (dtSALES.Rows.Count > 0)
                            {
                                // Unlike the leading check, a trailing row is removed when either
                                // field is blank. Up to three such rows are removed from the end.
                                if (dtSALES.Rows[dtSALES.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtSALES.Rows[dtSALES.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                    dtSALES.Rows.Remove(dtSALES.Rows[dtSALES.Rows.Count - 1]);
                            }
                        }
                    }
                    // Columns are the outer loop and rows the inner one. Definition row j is
                    // matched by position to table column j, so both must be in the same order.
                    for (int j = 0; j < dtCommon.Rows.Count; j++)
                    {

                        for (int i = 0; i < dtSALES.Rows.Count; i++)
                        {
                            Boolean validate = true;
                            string strIsRequired = dtCommon.Rows[j]["REQUIRED"].ToString();
                            // The trimmed value is used only for the blank-voucher test. The
                            // checks below read the cell again from the table.
                            string data = dtSALES.Rows[i][j].ToString().Trim();
                            // A row with a blank VOUCHERNUMBER whose cell is empty or equals
                            // test_string fails when the column is required. This case is logged
                            // but not added to MailErrorBody.
                            if (dtSALES.Rows[i]["VOUCHERNUMBER"].ToString() == "" && (data == "" || data == test_string))
                            {
                                if (strIsRequired.ToUpper() == "YES")
                                {
                                    validate = false;
                                    blnRetVal = false;
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(i + 1));
                                    // This break leaves the row loop directly.
                                    break;
                                }
                            }

                            if (validate)
                            {
                                // The comparison is case-sensitive, so a REQUIRED value of "yes"
                                // is not treated as required here, though the check above treats
                                // it as required.
                                if (dtSALES.Rows[i][j].ToString().Trim() == "" && dtCommon.Rows[j]["REQUIRED"].ToString() == "YES")
                                {
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                    MailErrorBody = MailErrorBody + distName+": Required data blank in " + filename + " is at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                    blnRetVal = false;
                                    break;
                                }

                                // The quantity check runs once per row, when the loop reaches the
                                // salequantity column. It reads both salequantity and freequantity
                                // by name.
                                if (dtSALES.Columns[j].ColumnName == "salequantity")
                                {
                                    double dblTestValue = 0d;
                                    // dblTestValue only receives the parse results; the sum below
                                    // is parsed again from the strings.
                                    if (Double.TryParse(dtSALES.Rows[i]["salequantity"].ToString(), out dblTestValue) && Double.TryParse(dtSALES.Rows[i]["freequantity"].ToString(), out dblTestValue))
                                    {
                                        double dblSalesFreeQuantity = Double.Parse(dtSALES.Rows[i]["salequantity"].ToString()) + (string.IsNullOrEmpty(dtSALES.Rows[i]["freequantity"].ToString()) ? 0.0 : Double.Parse(dtSALES.Rows[i]["freequantity"].ToString()));
                                        // Rejects a row with nothing sold and nothing free. For
                                        // example, 0 and 0 fail, while 5 and 0 give 5 and pass.
                                        if (dblSalesFreeQuantity == 0)
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale & Free is 0 at row= " + Convert.ToString(i + 1));
                                            MailErrorBody = MailErrorBody + distName + ": Sale & Free is 0 in " + filename + " at row= " + Convert.ToString(i + 1) + " <br/> ";
                                            blnRetVal = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A non-numeric sale or free quantity is logged and added
                                        // to the mail text. The result is left unchanged and
                                        // checking goes on with the next rule.
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale or Free is not Numeric at row= " + Convert.ToString(i + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Sale or Free is not Numeric  in " + filename + " at row= " + Convert.ToString(i + 1) + " <br/> ";
                                    }
                                }


                                // Scans the NUMERIC index list for the current column. The break
                                // below leaves only this k loop, and the row loop then ends
                                // through the blnRetVal check further down.
                                for (int k = 0; k < strArrVERIFYNUMERIC.Length - 1; k++)
                                {
                                    double temp = 0;
                                    if (strArrVERIFYNUMERIC[k] == j.ToString())
                                    {
                                        // Double.TryParse uses the current culture, so the
                                        // accepted decimal separator depends on the machine's
                                        // settings.
                                        if (!Double.TryParse(dtSALES.Rows[i][j].ToString(), out temp))
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtSALES.Columns[Int32.Parse(strArrVERIFYNUMERIC[k])].ColumnName + " : row= " + Convert.ToString(i + 1));
                                            MailErrorBody = MailErrorBody + distName+": Invalid Number in " + filename + " is at column=" + dtSALES.Columns[Int32.Parse(strArrVERIFYNUMERIC[k])].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                            blnRetVal = false;
                                            break;
                                        }
                                    }
                                }

                                // INTEGER columns must fit Int32. A value such as "12.5" or one
                                // beyond the Int32 range fails.
                                for (int k = 0; k < strArrVERIFYINTEGER.Length - 1; k++)
                                {
                                    if (strArrVERIFYINTEGER[k] == j.ToString())
                                    {
                                        int temp = 0;
                                        if (!Int32.TryParse(dtSALES.Rows[i][j].ToString(), out temp))
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtSALES.Columns[Int32.Parse(strArrVERIFYINTEGER[k])].ColumnName + " : row= " + Convert.ToString(i + 1));
                                            MailErrorBody = MailErrorBody + distName+": Invalid Number in " + filename + " is at column=" + dtSALES.Columns[Int32.Parse(strArrVERIFYINTEGER[k])].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                            blnRetVal = false;
                                            break;
                                        }

                                    }
                                }

                                // DECIMAL columns are parsed as System.Decimal with the current
                                // culture, as with NUMERIC.
                                for (int k = 0; k < strArrVERIFYDECIMAL.Length - 1; k++)
                                {
                                    if (strArrVERIFYDECIMAL[k] == j.ToString())
                                    {
                                        decimal temp = new decimal(0);
                                        if (!Decimal.TryParse(dtSALES.Rows[i][j].ToString(), out temp))
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Decimal Number in " + filename + " is at column=" + dtSALES.Columns[Int32.Parse(strArrVERIFYDECIMAL[k])].ColumnName + " : row= " + Convert.ToString(i + 1));
                                            MailErrorBody = MailErrorBody + distName+": Invalid Decimal Number in " + filename + " is at column=" + dtSALES.Columns[Int32.Parse(strArrVERIFYDECIMAL[k])].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                            blnRetVal = false;
                                            break;
                                        }

                                    }
                                }

                                // DATEPERIOD columns must be present, match DISTDATEFORMAT
                                // exactly, fall within the allowed year range, and pass the
                                // future-date rule.
                                for (int k = 0; k < strArrDATEFORMATVERIFY.Length - 1; k++)
                                {
                                    if (strArrDATEFORMATVERIFY[k] == j.ToString())
                                    {
                                        DateTime testdate;
                                        // strArrValidDates holds the first and last allowed years
                                        // as strings. A non-numeric entry throws and is handled by
                                        // the catch below.
                                        DateTime firstAllowedDate = new DateTime(Int32.Parse(strArrValidDates[0]), 1, 1);
                                        DateTime lastAllowedDate = new DateTime(Int32.Parse(strArrValidDates[1]), 12, 31);
                                        // A length mismatch is reported as a wrong format without
                                        // trying to parse. For example, "1/2/2024" against
                                        // dd/MM/yyyy is 8 characters, not 10.
                                        if (dtSALES.Rows[i][j].ToString().Length == DISTDATEFORMAT.Length)
                                        {
                                            // With InvariantCulture and no styles, the value must
                                            // match the pattern exactly, with no surrounding
                                            // spaces.
                                            if (!DateTime.TryParseExact(dtSALES.Rows[i][j].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out testdate))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date format in " + filename + " is at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                                MailErrorBody = MailErrorBody + distName+": Invalid Date format in " + filename + " is at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                                blnRetVal = false;
                                                break;
                                            }
                                            //Invoice Date cannot be a future date when POSTDATECHECK is YES
                                            if(POSTDATECHECK.ToUpper().Equals("YES"))
                                            {
                                                if(testdate > DateTime.Today)
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invoice Date in " + filename + " can not be greater than today at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                                    MailErrorBody = MailErrorBody + distName+": Invalid Date in " + filename + " can not be greater than today at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                                    IsPostDatedData = true;
                                                    blnRetVal = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // If Invoice Date is future delta should consider it as POST DATED DATA
                                                if (testdate > DateTime.Today)
                                                {
                                                    // Without POSTDATECHECK, a future date only sets the
                                                    // shared IsPostDatedData flag and the cell still
                                                    // passes. The flag is not cleared in this method, so
                                                    // it carries over between calls.
                                                    IsPostDatedData = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                            MailErrorBody = MailErrorBody + distName+": Invalid Date, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                            blnRetVal = false;
                                            break;
                                        }
                                        // The range check runs only after a successful parse, so
                                        // testdate is set here. Both bounds are included, e.g.
                                        // years 2020 and 2024 accept 1 January 2020 through 31
                                        // December 2024.
                                        if (testdate.Date < firstAllowedDate.Date || testdate.Date > lastAllowedDate.Date)
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date, not in valid Date Range in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                            MailErrorBody = MailErrorBody + distName+": Invalid Date, not in valid Date Range in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                            blnRetVal = false;
                                            break;
                                        }
                                    }
                                }

                                // DATE columns are lighter than DATEPERIOD: a blank value passes,
                                // and only the format and length are checked.
                                for (int k = 0; k < strArrDATEVERIFY.Length - 1; k++)
                                {
                                    if (strArrDATEVERIFY[k] == j.ToString())
                                    {
                                        DateTime firstAllowedDate = new DateTime(Int32.Parse(strArrValidDates[0]), 1, 1);
                                        DateTime lastAllowedDate = new DateTime(Int32.Parse(strArrValidDates[1]), 12, 31);
                                        if (dtSALES.Rows[i][j].ToString().Trim() != "")
                                        {
                                            DateTime testdate;

                                            // The exact text 01/01/1900 is accepted without a
                                            // format or length check.
                                            if (dtSALES.Rows[i][j].ToString() != "01/01/1900")
                                            {
                                                if (dtSALES.Rows[i][j].ToString().Length == DISTDATEFORMAT.Length)
                                                {
                                                    if (!DateTime.TryParseExact(dtSALES.Rows[i][j].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out testdate))
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date format in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                                        MailErrorBody = MailErrorBody + distName+": Invalid Date format in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                                        blnRetVal = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                                    MailErrorBody = MailErrorBody + distName+": Invalid Date, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSALES.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1) + " <br/> ";
                                                    blnRetVal = false;
                                                    break;
                                                }
                                            }


                                        }

                                    }
                                }
                            }
                            // Ends the row loop after a failure raised by a column check that only
                            // broke its own k loop. The column loop is not broken, so each
                            // remaining column still checks its first row once.
                            if (!blnRetVal)
                            {
                                break;
                            }

                        }
                    }
                    if (blnRetVal)
                    {
                        // Publishes the loaded table to the form's dtSALES field only on success.
                        // A failed file leaves the field's earlier value in place.
                        this.dtSALES = dtSALES;
                    }
                }
                else if (FILETYPE.ToUpper() == "CSV")
                {
                    // The CSV path uses its own validator, whose result is returned as it is.
                    blnRetVal = validateINOTDNFileCSV(folderpath,sales, filename, dtCommon, strFileType);
                }


            }
            catch (Exception ex)
            {
                // The exception is logged and the file is reported as not valid.
                txtToDt.WriteToLogFile("validateINDNOTFile Error ", ex.Message);
                // Any exception, such as a missing file, a bad WIDTH or a missing column, makes
                // the method return false.
                blnRetVal = false;
            }
            finally
            {
                // Runs on every path, including success and caught exceptions, before the result
                // is returned. It is called with null sender and event arguments.
                OnApplicationExit(null, null);
            }
            return blnRetVal;
        }
        #endregion
        #endregion
    }
}
