/*
 * Checks distributor data files against per-column rules and keeps the loaded table in a form
 * field when the file passes. Each validator turns the rows of dtCommon into per-type lists of
 * column indexes held in shared fields. It then has txtToDt write an ini description of the file,
 * checks the file's byte-order mark to pick an ANSI or Unicode table reader, and loads the rows
 * into a DataTable. Blank leading and trailing rows are trimmed, and the column checks run. Each
 * failure goes to the txtToDt log, and most are also added to MailErrorBody with a distName
 * prefix. Settings such as FOLDERPATH, DISTDATEFORMAT, strArrValidDates, POSTDATECHECK and
 * FILETYPE come from form fields.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Validates one delimited file of type DN, RT, CP or anything else (the else branch)
        /// against the column rules in dtCommon, where row i of dtCommon describes column i of the
        /// loaded table. It returns true only if no check set isValid to false, and only then is the
        /// loaded table kept in dtSALES.
        /// </summary>
        public bool validateINOTDNFileCSV(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            // Starts as true; any failed check sets it to false, and nothing sets it back to true.
            bool isValid = true;
            DateTime minDt = new DateTime(1900, 1, 1);
            try
            {

                int width = 0;
                // These index lists are form-level fields, so they are cleared before each call
                // rebuilds them from dtCommon. Without the reset, indexes from an earlier file's
                // rules would remain.
                VERIFYNUMERIC = "";
                DATEFORMATVERIFY = "";
                VERIFYINTEGER = "";
                DATEVERIFY = "";
                VERIFYDECIMAL = "";
                // Each dtCommon row adds its own index to the list for its DATATYPE. For example,
                // DATATYPE values TEXT, DATE, NUMERIC, NUMERIC give VERIFYNUMERIC "2,3," and
                // DATEVERIFY "1,". A DATATYPE that matches none of the five names adds nothing. A
                // non-integer WIDTH makes int.Parse throw, which the catch turns into false.
                for (int i = 0; i < dtCommon.Rows.Count; i++)
                {
                    width += int.Parse(dtCommon.Rows[i]["WIDTH"].ToString());
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "NUMERIC")
                        VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATE")
                        DATEVERIFY = DATEVERIFY + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATEPERIOD")
                        DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DECIMAL")
                        VERIFYDECIMAL = VERIFYDECIMAL + Convert.ToString(i) + ",";
                }

                // Each list ends with a comma, so Split leaves a trailing empty element. For
                // example, "2,3," becomes ["2","3",""], and the check loops below stop at Length -
                // 1 to skip it. An empty list becomes [""] with Length 1, so its check loop does
                // not run at all.
                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
                strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
                strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
                strArrDATEVERIFY = DATEVERIFY.Split(',');
                strArrVERIFYDECIMAL = VERIFYDECIMAL.Split(',');

                DataTable dtAll = new DataTable();
                DataView dv = new DataView();
                if (isValid)
                {
                    // The file type decides which txtToDt ini routine runs. Types other than DN,
                    // RT and CP all go to the IN routine. The ini routines and table readers get
                    // the FOLDERPATH field, but the encoding probe below opens the folderpath
                    // parameter, so both must name the same folder.
                    if (strFileType == "DN")
                        txtToDt.iniFileCreationDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    else if (strFileType == "RT")
                        txtToDt.iniFileCreationRTCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    else if (strFileType == "CP")
                        txtToDt.iniFileCreationCOMDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    else
                        txtToDt.iniFileCreationINCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                    string encodingName = "";
                    String s = "";
                    // This StreamReader constructor checks for a byte-order mark by default.
                    // CurrentEncoding shows the result only after the reader has read, which is
                    // why ReadToEnd runs first. If no byte-order mark is found, the encoding stays
                    // Encoding.Default.
                    using (r = new StreamReader(folderpath + "/" + filename, Encoding.Default))
                    {
                        s = r.ReadToEnd();
                        _Detected = r.CurrentEncoding;
                        encodingName = _Detected.WebName;
                    }
                    r.Close();
                    r.Dispose();
                    s = "";
                    // The WebName is "windows-1252" only when no byte-order mark replaced
                    // Encoding.Default and the default is that code page. Any other result, such
                    // as a UTF-8 or UTF-16 byte-order mark, goes to the Unicode reader.
                    if (encodingName == "windows-1252")
                    {
                        dtAll = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
                    }
                    else
                    {
                        dtAll = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
                    }
                }

                // The loop always looks at row 0. It removes up to three consecutive leading rows,
                // and only rows where both Vouchernumber and VoucherDate are empty. For example,
                // with rows blank, blank, data, the two blank rows are removed and the third pass
                // finds data and stops removing. Tables with two rows or fewer are not trimmed at
                // the top.
                if (dtAll.Rows.Count > 2)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtAll.Rows.Count > 0)
                            if (dtAll.Rows[0]["Vouchernumber"].ToString() == "" && dtAll.Rows[0]["VoucherDate"].ToString() == "")
                                dtAll.Rows.Remove(dtAll.Rows[0]);
                    }
                }
                // The loop removes up to three rows from the end. Unlike the top trim, a row is
                // removed here when either Vouchernumber or VoucherDate is empty.
                if (dtAll.Rows.Count > 0)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtAll.Rows.Count > 0)
                            if (dtAll.Rows[dtAll.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtAll.Rows[dtAll.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                dtAll.Rows.Remove(dtAll.Rows[dtAll.Rows.Count - 1]);
                    }
                }

                // Columns form the outer loop and rows the inner one, so each rule is checked down
                // a whole column before the next column. Every break inside the inner check loops
                // leaves only that loop. The !isValid test at the end of the row body is what then
                // leaves the row loop.
                for (int iCommonCol = 0; iCommonCol < dtCommon.Rows.Count; iCommonCol++)
                {
                    for (int iFileRow = 0; iFileRow < dtAll.Rows.Count; iFileRow++)
                    {
                        bool checkRow = true;
                        string required = dtCommon.Rows[iCommonCol]["REQUIRED"].ToString();

                        // Column iCommonCol of the loaded table is checked against row iCommonCol
                        // of dtCommon. The loaded table therefore needs at least as many columns
                        // as dtCommon has rows, or the indexer throws and the catch returns false.
                        string fileval = dtAll.Rows[iFileRow][iCommonCol].ToString().Trim();
                        // This check applies to a row with no voucher number when the current
                        // column is empty or equals test_string. It fails only if the column's
                        // REQUIRED value, upper-cased, is YES. This failure is logged but not
                        // added to MailErrorBody. When the column is not required, the row goes on
                        // to the checks below.
                        if (dtAll.Rows[iFileRow]["VOUCHERNUMBER"].ToString() == "" && (fileval == "" || fileval == test_string))
                        {
                            if (required.ToUpper() == "YES")
                            {
                                checkRow = false;
                                isValid = false;
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(iFileRow + 1));
                                break;
                            }

                        }


                        if (checkRow == true)
                        {
                            // Here REQUIRED must be exactly "YES"; the check above upper-cases it
                            // first. The break leaves the row loop, so no later row is checked in
                            // this column.
                            if (dtAll.Rows[iFileRow][iCommonCol].ToString().Trim() == "" && dtCommon.Rows[iCommonCol]["REQUIRED"].ToString() == "YES")
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                isValid = false;
                                break;
                            }
                            // This check runs once per row, on the pass for the column named
                            // salequantity, and it reads the freequantity column by name as well.
                            // For example, sale 0 and free 0 give a sum of 0, which fails. Sale 5
                            // and free 0 give 5, which passes. An empty freequantity fails
                            // TryParse and so reaches the not-numeric branch.
                            if (dtAll.Columns[iCommonCol].ColumnName == "salequantity")
                            {
                                double d=0;
                                if (Double.TryParse(dtAll.Rows[iFileRow]["salequantity"].ToString(), out d) && Double.TryParse(dtAll.Rows[iFileRow]["freequantity"].ToString(), out d))
                                {
                                    double sumsalefree = Double.Parse(dtAll.Rows[iFileRow]["salequantity"].ToString()) + (string.IsNullOrEmpty(dtAll.Rows[iFileRow]["freequantity"].ToString()) ? 0 : Double.Parse(dtAll.Rows[iFileRow]["freequantity"].ToString()));
                                    if (sumsalefree == 0)
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale & Free is 0 at row= " + Convert.ToString(iFileRow + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Sale & Free is 0 at row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                        isValid = false;
                                        break;
                                    }

                                }
                                else
                                {
                                    // This branch logs and mails the problem but leaves isValid
                                    // unchanged, so the file can still pass.
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale or Free is not Numeric at row= " + Convert.ToString(iFileRow + 1));
                                    MailErrorBody = MailErrorBody + distName + ": Sale or Free is not Numeric at row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                }

                            }

                            // Column indexes are matched as strings against the index list. An
                            // empty value fails Double.TryParse, so a numeric column rejects
                            // blanks even when it is not required. Parsing uses the current
                            // culture, with float and thousands-separator styles allowed.
                            for (int i = 0; i < strArrVERIFYNUMERIC.Length - 1; i++)
                            {
                                double number=0;
                                if (strArrVERIFYNUMERIC[i] == iCommonCol.ToString())
                                {
                                    if (!Double.TryParse(dtAll.Rows[iFileRow][iCommonCol].ToString(), out number))
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtAll.Columns[int.Parse(strArrVERIFYNUMERIC[i])].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtAll.Columns[int.Parse(strArrVERIFYNUMERIC[i])].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                        isValid = false;
                                        break;
                                    }
                                }
                            }

                            // int.TryParse accepts "12" but rejects "12.5" and an empty value. A
                            // value outside the Int32 range also fails.
                            for (int i = 0; i < strArrVERIFYINTEGER.Length - 1; i++)
                            {
                                if (strArrVERIFYINTEGER[i] == iCommonCol.ToString())
                                {
                                    int number = 0;
                                    if (!int.TryParse(dtAll.Rows[iFileRow][iCommonCol].ToString(), out number))
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtAll.Columns[int.Parse(strArrVERIFYINTEGER[i])].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtAll.Columns[int.Parse(strArrVERIFYINTEGER[i])].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                            // float.TryParse uses the same current-culture rules as the numeric
                            // check, so "12.5" passes and an empty value fails.
                            for (int i = 0; i < strArrVERIFYDECIMAL.Length - 1; i++)
                            {
                                if (strArrVERIFYDECIMAL[i] == iCommonCol.ToString())
                                {
                                    float number = 0;
                                    if (!float.TryParse(dtAll.Rows[iFileRow][iCommonCol].ToString(), out number))
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Decimal Number in " + filename + " is at column=" + dtAll.Columns[int.Parse(strArrVERIFYDECIMAL[i])].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Invalid Decimal Number in " + filename + " is at column=" + dtAll.Columns[int.Parse(strArrVERIFYDECIMAL[i])].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                            // For a DATEPERIOD column, the value's length must equal the length of
                            // DISTDATEFORMAT before an exact parse is tried. With "dd/MM/yyyy" (10
                            // characters), a date written with single-digit day and month is 8
                            // characters long and goes straight to Invalid Date 3.
                            for (int i = 0; i < strArrDATEFORMATVERIFY.Length - 1; i++)
                            {
                                if (strArrDATEFORMATVERIFY[i] == iCommonCol.ToString())
                                {
                                    DateTime date;
                                    // The lower bound is parsed from strArrValidDates[0] on every
                                    // match. If that text is not a date, DateTime.Parse throws and
                                    // the catch returns false.
                                    DateTime dtminIn = DateTime.Parse(strArrValidDates[0]);
                                    if (dtAll.Rows[iFileRow][iCommonCol].ToString().Length == DISTDATEFORMAT.Length)
                                    {
                                        if (!DateTime.TryParseExact(dtAll.Rows[iFileRow][iCommonCol].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 1 in " + filename + " is at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                            MailErrorBody = MailErrorBody + distName + ": Invalid Date 1 in " + filename + " is at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                            isValid = false;
                                            break;
                                        }
                                        else
                                        {
                                            // When POSTDATECHECK is YES, a date after today fails
                                            // the file. Otherwise the date is only flagged. In
                                            // both cases IsPostDatedData becomes true, and nothing
                                            // in this method clears it.
                                            if (POSTDATECHECK.ToUpper().Equals("YES"))
                                            {
                                                if (date > DateTime.Today)
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invoice Date 2 in " + filename + " can not be greater than today at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 2 in " + filename + " can not be greater than today at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                                    IsPostDatedData = true;
                                                    isValid = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                if (date > DateTime.Today)
                                                {
                                                    IsPostDatedData = true;
                                                }
                                            }
                                        }



                                    }
                                    else
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 3, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 3, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                        isValid = false;
                                        break;
                                    }

                                    // Only a successfully parsed date reaches this point, because
                                    // every failed branch above has already broken out. Only the
                                    // date parts are compared, so a value on the lower-bound day
                                    // itself passes.
                                    if (date.Date < dtminIn.Date)
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 4, Not allowed date Less than " + dtminIn.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 4, Not allowed date Less than " + dtminIn.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                            // A DATE column accepts an empty value and the literal "01/01/1900"
                            // without further checks. Any other value must match the length of
                            // DISTDATEFORMAT and parse exactly. Unlike DATEPERIOD, there is no
                            // future or lower-bound test.
                            for (int i = 0; i < strArrDATEVERIFY.Length - 1; i++)
                            {
                                if (strArrDATEVERIFY[i] == iCommonCol.ToString())
                                {
                                    if (dtAll.Rows[iFileRow][iCommonCol].ToString().Trim() != "")
                                    {
                                        if (dtAll.Rows[iFileRow][iCommonCol].ToString() != "01/01/1900")
                                        {
                                            if (dtAll.Rows[iFileRow][iCommonCol].ToString().Length == DISTDATEFORMAT.Length)
                                            {
                                                DateTime date;
                                                if (!DateTime.TryParseExact(dtAll.Rows[iFileRow][iCommonCol].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5 in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 5 in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                                    isValid = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                                isValid = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The column loop has no matching test. After a failure, each remaining
                        // column still checks its first row before this break fires again, which
                        // can add more log and mail lines.
                        if (!isValid)
                        {
                            break;
                        }
                    }
                }
                // dtSALES is replaced only on success. A failed or throwing call leaves its
                // earlier contents as they were.
                if (isValid)
                {
                    dtSALES = dtAll;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends validation as a failure. Examples are a non-integer WIDTH, a
                // missing column, an unreadable file or an unparseable lower-bound date. The
                // exception message is logged but not added to MailErrorBody.
                txtToDt.WriteToLogFile("validateINDNOTFileCSV Error ", ex.Message);
                isValid = false;
            }
            finally
            {

            }

            return isValid;
        }

        /// <summary>
        /// Validates a bill file. TXT files are checked here as fixed width and then loaded; CSV
        /// files are passed to validateBILLFileCSV. For any other FILETYPE no check runs and isValid
        /// stays true.
        /// </summary>
        public bool validateBILLFile(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            // This method has no try/catch. A non-integer WIDTH, a missing file or a missing
            // column throws to the caller instead of returning false.
            bool isValid = true;
            int width = 0;
            DataTable dtAll = new DataTable();
            DataView dv = new DataView();

            // FILETYPE is a form field compared without regard to case, not a parameter of this
            // call.
            if (FILETYPE.ToUpper() == "TXT")
            {
                // Only four lists are rebuilt here. This path runs no decimal check, so
                // VERIFYDECIMAL keeps whatever an earlier call left in it.
                VERIFYNUMERIC = "";
                DATEFORMATVERIFY = "";
                VERIFYINTEGER = "";
                DATEVERIFY = "";
                for (int i = 0; i < dtCommon.Rows.Count; i++)
                {
                    // The summed WIDTH values give the exact line length expected. For example,
                    // widths 10, 8 and 12 require every checked line to be 30 characters long.
                    width += int.Parse(dtCommon.Rows[i]["WIDTH"].ToString());
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "NUMERIC")
                        VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATE")
                        DATEVERIFY = DATEVERIFY + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATEPERIOD")
                        DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(i) + ",";
                }

                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
                strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
                strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
                strArrDATEVERIFY = DATEVERIFY.Split(',');
                string line;
                // File.OpenText reads as UTF-8. The width scan below runs before any ini file or
                // table is created.
                StreamReader file = System.IO.File.OpenText(folderpath + "/" + filename);
                while ((line = file.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        // Blank lines, whitespace-only lines and lines of two or fewer trimmed
                        // characters are skipped. Length is measured on the untrimmed line, so
                        // trailing spaces count toward the width.
                        if (line.Trim() != "" && line.Trim().Length > 2)
                        {
                            if (line.Length != width)
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", filename + " file format not valid, check width at " + line.ToString());
                                MailErrorBody = MailErrorBody + distName + ": " + filename + " file format not valid, check width at <br/> " + line.ToString() + " <br/>";
                                isValid = false;
                                // The first line with the wrong width stops the scan and fails the
                                // file. The mail text includes the whole offending line.
                                break;
                            }
                        }
                    }
                }
                file.Close();


                // When the width check fails, dtAll stays an empty table. The trim and column
                // loops then do nothing, and false is returned.
                if (isValid)
                {
                    txtToDt.iniFileCreationBILL(FOLDERPATH, filename);




                    string encodingName = "";
                    String s = "";
                    // The encoding probe works as in the CSV validator. Without a byte-order mark
                    // that changes the encoding, the windows-1252 branch is taken when that is the
                    // system default.
                    using (r = new StreamReader(folderpath + "/" + filename, Encoding.Default))
                    {
                        s = r.ReadToEnd();
                        _Detected = r.CurrentEncoding;
                        encodingName = _Detected.WebName;
                    }
                    r.Close();
                    r.Dispose();
                    s = "";
                    if (encodingName == "windows-1252")
                    {
                        // Both fixed-width readers also get DIST_ID, and they read from FOLDERPATH
                        // rather than the folderpath parameter.
                        dtAll = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                    }
                    else
                    {
                        dtAll = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, strFileType, DISTDATEFORMAT);
                    }
                }
                // Unlike the CSV validator's top trim, a leading row is removed here when either
                // Vouchernumber or VoucherDate is empty. At most three rows are removed, and only
                // when the table has more than two rows.
                if (dtAll.Rows.Count > 2)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtAll.Rows.Count > 0)
                            if (dtAll.Rows[0]["Vouchernumber"].ToString() == "" || dtAll.Rows[0]["VoucherDate"].ToString() == "")
                                dtAll.Rows.Remove(dtAll.Rows[0]);
                    }
                }
                if (dtAll.Rows.Count > 0)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        if (dtAll.Rows.Count > 0)
                            if (dtAll.Rows[dtAll.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtAll.Rows[dtAll.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                dtAll.Rows.Remove(dtAll.Rows[dtAll.Rows.Count - 1]);
                    }
                }
                for (int iCommonCol = 0; iCommonCol < dtCommon.Rows.Count; iCommonCol++)
                {
                    for (int iFileRow = 0; iFileRow < dtAll.Rows.Count; iFileRow++)
                    {
                        bool checkRow = true;
                        string required = dtCommon.Rows[iCommonCol]["REQUIRED"].ToString();


                        string fileval = dtAll.Rows[iFileRow][iCommonCol].ToString().Trim();
                        // For a bill row with no voucher number and an empty or test_string value,
                        // the file fails whatever REQUIRED says. The failure is logged but not
                        // added to MailErrorBody.
                        if (dtAll.Rows[iFileRow]["VOUCHERNUMBER"].ToString() == "" && (fileval == "" || fileval == test_string))
                        {
                            checkRow = false;
                            isValid = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(iFileRow + 1));
                            break;
                        }
                        if (checkRow == true)
                        {
                            // REQUIRED must be exactly "YES"; no type checks follow on this path,
                            // so blank required values are the only column rule enforced.
                            if (dtAll.Rows[iFileRow][iCommonCol].ToString().Trim() == "" && dtCommon.Rows[iCommonCol]["REQUIRED"].ToString() == "YES")
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1));
                                MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=" + dtAll.Columns[iCommonCol].ColumnName + " : row= " + Convert.ToString(iFileRow + 1) + " <br/> ";
                                isValid = false;
                                break;
                            }
                        }
                        // As in the CSV validator, this leaves only the row loop. Each remaining
                        // column then checks its first row before breaking again.
                        if (!isValid)
                        {
                            break;
                        }
                    }
                }
            }
            else if (FILETYPE.ToUpper() == "CSV")
            {
                // The CSV bill check and its effect on dtBILL are left to validateBILLFileCSV, and
                // its result is returned as is.
                isValid = validateBILLFileCSV(folderpath, sales, filename, dtCommon, strFileType);
            }
            // dtBILL is set from dtAll only on success. On the CSV path validateBILLFileCSV has
            // already set it, and dtAll is never loaded here.
            if (isValid && FILETYPE.ToUpper() == "TXT")
            {
                // A failed TXT check leaves dtBILL as it was before the call.
                dtBILL = dtAll;
            }
            return isValid;
        }
    }
}
