/*
 * Turns one distributor input file, either fixed-width text or delimited CSV, into verified output
 * files under VERIFIEDFOLDERPATH, each renamed to carry the MD5 of its written lines.
 * splitFileDaywiseNewNaming detects the input encoding, has txtToDt parse it into a DataTable, and
 * then branches on the selection code. The transaction codes IN, DN, OT, RT and CP get one file
 * for each day that EachDay yields between the earliest and latest voucher date. Every other code
 * gets a single file named with today's date. getMd5Hash supplies the hex digest used in the final
 * file names.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Security.Cryptography;
using System.IO;
using System.Net.Sockets;
using System.Globalization;

#endregion

namespace FileInspection
{
    public partial class MainForm : Form
    {
        #region Defined Special user define function

        /// <summary>
        /// The dtCommon rows describe the output columns by position: row n gives the width of
        /// column n of each data row. The method uses class members FILETYPE, DISTDATEFORMAT,
        /// POSTDATECHECK, VERIFIEDFOLDERPATH, FILEEXTENSION and the separators, and assigns the
        /// class members r, _Detected and streamWriter.
        /// </summary>
        private void splitFileDaywiseNewNaming(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {
            try
            {
                // The file type is compared case-insensitively. Any type other than TXT or CSV
                // writes nothing, but the finally block still runs.
                if (FILETYPE.ToUpper() == "TXT")
                {
                    string workText = "";
                    string md5 = "";
                    string md5Text = "";
                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", " called ");
                    DataTable dt = new DataTable();
                    string encodingName = "";
                    // The whole file is read only to learn the encoding. This StreamReader
                    // constructor detects a byte order mark, so CurrentEncoding after ReadToEnd
                    // reflects any BOM and otherwise stays Encoding.Default. The content is then
                    // thrown away.
                    string content; using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.Default)) { content = r.ReadToEnd(); _Detected = r.CurrentEncoding; encodingName = _Detected.WebName; }
                    r.Close();
                    r.Dispose();
                    content = "";
                    // Only a detected web name of exactly windows-1252 uses the ANSI parser. A
                    // BOM-marked file, or a machine whose default code page is something else,
                    // goes to the Unicode parser.
                    if (encodingName == "windows-1252")
                    {
                        dt = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);
                    }
                    else
                    {
                        dt = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);
                    }
                    // These five codes are the voucher-based kinds that are split by day. Any
                    // other code falls to the else branch, which keys its header check on CODE and
                    // NAME.
                    if (selection == "IN" || selection == "DN" || selection == "OT" || selection == "RT" || selection == "CP")
                    {
                        //Remove leading header
                        if (dt.Rows.Count > 2)
                        {
                            // Each of the three passes looks again at whatever row is now first,
                            // so at most three leading rows lacking a voucher number or date are
                            // dropped. The first row that has both stops any further removal. This
                            // only runs when there are more than two rows.
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dt.Rows.Count > 0)
                                    if (dt.Rows[0]["Vouchernumber"].ToString() == "" || dt.Rows[0]["VoucherDate"].ToString() == "")
                                        dt.Rows.Remove(dt.Rows[0]);
                            }
                        }
                        //Remove trailing header
                        if (dt.Rows.Count > 0)
                        {
                            // Same as the leading pass but from the end, and it runs with any row
                            // count. A table of only blank-voucher rows can be emptied completely
                            // here, which then skips all writing below.
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dt.Rows.Count > 0)
                                    if (dt.Rows[dt.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dt.Rows[dt.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                        dt.Rows.Remove(dt.Rows[dt.Rows.Count - 1]);
                            }
                        }
                        //Modify file name to old file name without .txt extenstion
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        //Veifies whether verified folder path exist or not
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            // A name with no '.' makes the Substring above throw (IndexOf returns
                            // -1), so control goes straight to the catch and no output is made.
                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                        }
                        //Checks whether any row exist inside resultant file if not dont write anything
                        if (dt.Rows.Count > 0)
                        {
                            //  Add Column For Sorting Purpose.........
                            dt.Columns.Add("DateStr", typeof(System.DateTime));
                            // The temporary DateStr column is typed DateTime, so MIN and MAX below
                            // compare dates by time. Comparing the text would order them by their
                            // characters.
                            foreach (DataRow dr in dt.Rows)
                            {
                                // ParseExact demands that every voucherdate match DISTDATEFORMAT.
                                // One row that does not match throws and aborts the whole file
                                // through the catch.
                                dr["DateStr"] = DateTime.ParseExact(dr["voucherdate"].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                // Each apostrophe becomes two backtick characters. This edit stays
                                // in the row, so it shows up in the written output and in the
                                // hash.
                                if (dr["vendorcode"].ToString().Contains("'"))
                                {
                                    dr["vendorcode"] = dr["vendorcode"].ToString().Replace("'", "``");
                                }
                                if (dr["productcode"].ToString().Contains("'"))
                                {
                                    dr["productcode"] = dr["productcode"].ToString().Replace("'", "``");
                                }
                            }

                            //  Date Formatted as distributor date format
                            string minDate = Convert.ToDateTime(dt.Compute("MIN(DateStr)", "").ToString()).ToString(DISTDATEFORMAT);
                            // The Compute results go through object.ToString and
                            // Convert.ToDateTime under the current culture, then are formatted
                            // back into DISTDATEFORMAT. The helper column is dropped right after,
                            // so its values never reach the output columns.
                            string mxDate = Convert.ToDateTime(dt.Compute("MAX(DateStr)", "").ToString()).ToString(DISTDATEFORMAT);

                            dt.Columns.Remove("DateStr");

                            // Both strings are parsed back with the format they were written in,
                            // giving midnight dates that bound the day loop.
                            DateTime fromDate = DateTime.MinValue, toDate = DateTime.MinValue;
                            if (minDate != "")
                            {
                                fromDate = DateTime.ParseExact(minDate, DISTDATEFORMAT, CultureInfo.InvariantCulture);
                            }
                            if (mxDate != "")
                            {
                                toDate = DateTime.ParseExact(mxDate, DISTDATEFORMAT, CultureInfo.InvariantCulture);

                                // With POSTDATECHECK set to YES in any letter case, future-dated
                                // vouchers keep their days. Otherwise a latest date on or after
                                // today is clamped to today. For example, if the latest voucher is
                                // two days ahead, toDate becomes today and rows for those two
                                // later days are never written.
                                if (POSTDATECHECK.ToUpper().Equals("YES"))
                                {
                                    toDate = DateTime.ParseExact(mxDate, DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    // Formatting today and parsing it back gives the same midnight
                                    // date as DateTime.Today, in DISTDATEFORMAT precision.
                                    if (toDate >= DateTime.Today.Date)
                                    {
                                        toDate = DateTime.ParseExact(DateTime.Today.Date.ToString(DISTDATEFORMAT), DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                    }
                                }
                            }


                            // A file is made for every day EachDay yields, even a day with no
                            // vouchers. Such a day gets an empty file whose name carries the MD5
                            // of the empty string.
                            foreach (DateTime singleDay in EachDay(fromDate, toDate))
                            {
                                DirectoryInfo subFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                                // int.Parse(DIST_ID).ToString() drops leading zeros, so "007"
                                // names files with "7". A non-numeric id throws. The pattern finds
                                // the day's earlier output by its hash suffix.
                                FileInfo[] allExistingFiles = subFolder.GetFiles(selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION);
                                FileStream fileStream;
                                // File.Create opens a new file under the plain name without the
                                // hash. An existing file of that plain name is overwritten.
                                if (allExistingFiles.Length == 0)
                                {
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    // Only the first match is deleted. If more than one hashed
                                    // file exists for the day, the rest stay in the folder.
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + allExistingFiles[0].Name);
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fileStream);

                                // Rows are matched to the day by comparing the voucherdate text
                                // with the day written in DISTDATEFORMAT. This works because every
                                // voucherdate already passed ParseExact with that format. The sort
                                // keys fix a stable line order, so the same data gives the same
                                // hash.
                                DataRow[] drRowsOrdered = dt.Select(" voucherdate = '" + singleDay.Date.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");

                                foreach (DataRow dr in drRowsOrdered)
                                {
                                    for (int index = 0; index < dtCommon.Rows.Count; index++)
                                    {
                                        // PadRight widens but never shortens. With WIDTH 5, "AB"
                                        // becomes "AB   ", while a seven-character value is
                                        // written whole and shifts the later columns. Data columns
                                        // past dtCommon.Rows.Count are not written.
                                        workText += dr[index].ToString().PadRight(int.Parse(dtCommon.Rows[index]["WIDTH"].ToString()));
                                    }
                                    streamWriter.WriteLine(workText);
                                    // The hashed text is the lines joined with no line breaks, so
                                    // the digest is not the MD5 of the file's bytes.
                                    md5Text += workText;
                                    workText = "";
                                }

                                streamWriter.Close();
                                fileStream.Close();
                                // The writer and stream are closed before the rename, because
                                // File.Move needs the file released.
                                md5 = getMd5Hash(md5Text);
                                string oldFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                string newFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "_" + md5 + "." + FILEEXTENSION;
                                // The final name is the plain name plus an underscore and the
                                // 32-character hex digest, for example IN_7_yyyyMMdd_<md5>.ext.
                                // The next run's wildcard search finds this name.
                                File.Move(oldFile, newFile);
                                md5Text = "";
                            }
                        }
                    }
                    else
                    {
                        //Remove leading header
                        if (dt.Rows.Count > 2)
                        {
                            // Master-data files are trimmed like the voucher files above, but a
                            // row counts as a header when CODE or NAME is empty.
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dt.Rows.Count > 0)
                                    if (dt.Rows[0]["CODE"].ToString() == "" || dt.Rows[0]["NAME"].ToString() == "")
                                        dt.Rows.Remove(dt.Rows[0]);
                            }
                        }
                        //Remove trailing header
                        if (dt.Rows.Count > 0)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dt.Rows.Count > 0)
                                    if (dt.Rows[dt.Rows.Count - 1]["CODE"].ToString() == "" || dt.Rows[dt.Rows.Count - 1]["NAME"].ToString() == "")
                                        dt.Rows.Remove(dt.Rows[dt.Rows.Count - 1]);
                            }
                        }
                        //Modify file name to old file name without .txt extenstion
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        //Veifies whether verified folder path exist or not
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                        }
                        //Checks whether any row exist inside resultant file if not dont write anything
                        if (dt.Rows.Count > 0)
                        {
                            DirectoryInfo subFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                            // This pattern has no date part, so a file from any earlier day for
                            // this code and distributor matches. Only the first match is deleted
                            // before today's file is made.
                            FileInfo[] allExistingFiles = subFolder.GetFiles(selection + "_" + int.Parse(DIST_ID).ToString() + "_*." + FILEEXTENSION);
                            FileStream fileStream;
                            if (allExistingFiles.Length == 0)
                            {
                                // There is one output per run, named with today's date whatever
                                // dates the data holds.
                                fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                            }
                            else
                            {
                                File.Delete(VERIFIEDFOLDERPATH + "\\" + allExistingFiles[0].Name);
                                fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                            }
                            streamWriter = new StreamWriter(fileStream);
                            // Rows are written in table order. Unlike the day split, no sort or
                            // filter is applied.
                            foreach (DataRow dr in dt.Rows)
                            {
                                for (int index = 0; index < dtCommon.Rows.Count; index++)
                                {
                                    workText += dr[index].ToString().PadRight(int.Parse(dtCommon.Rows[index]["WIDTH"].ToString()));
                                }
                                // This cuts one trailing padding space off the line when the last
                                // column was padded; a last value that fills its width is kept
                                // whole. The transaction text branch does not do this.
                                if (workText.EndsWith(" "))
                                    workText = workText.Substring(0, workText.Length - 1);
                                streamWriter.WriteLine(workText);
                                md5Text += workText;
                                workText = "";
                            }
                            streamWriter.Close();
                            fileStream.Close();
                            // The trimmed lines, not the padded ones, feed the hash here, joined
                            // with no line breaks.
                            md5 = getMd5Hash(md5Text);
                            string oldFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                            string newFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "_" + md5 + "." + FILEEXTENSION;
                            File.Move(oldFile, newFile);
                            md5Text = "";
                        }
                    }
                }
                else if (FILETYPE.ToUpper() == "CSV" )
                {
                    string workText = "";
                    string md5 = "";
                    string md5Text = "";
                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", " called ");

                    // Each code gets its own preparation call on the input before it is read. IN
                    // and OT share one call, and any code not listed gets none.
                    if (selection == "AD")
                        txtToDt.iniFileCreationADCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "PR")
                        txtToDt.iniFileCreationPRCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "IN" || selection == "OT")
                        txtToDt.iniFileCreationINCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "DN")
                        txtToDt.iniFileCreationDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "OS")
                        txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "CL")
                        txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "RT")
                        txtToDt.iniFileCreationRTCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if(selection == "CP")
                        txtToDt.iniFileCreationCOMDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);


                    DataTable dt = new DataTable();
                    string encodingName = "";
                    // The encoding is detected the same way as in the text branch and picks
                    // between the ANSI and Unicode CSV readers.
                    string content; using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.Default)) { content = r.ReadToEnd(); _Detected = r.CurrentEncoding; encodingName = _Detected.WebName; }
                    r.Close();
                    r.Dispose();
                    content = "";
                    if (encodingName == "windows-1252")
                    {
                         dt = txtToDt.ReadCSVToTable(FOLDERPATH, filename, selection , DISTDATEFORMAT);
                    }
                    else
                    {
                         dt = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, selection, DISTDATEFORMAT);
                    }
                    
                    // The CSV voucher branch has no header trimming. Every parsed row must carry a
                    // voucherdate in DISTDATEFORMAT, or the ParseExact below throws.
                    if (selection == "IN" || selection == "DN" || selection == "OT" || selection == "RT" || selection == "CP")
                    {
                        //Modify file name to old file name without .csv extenstion
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        //Veifies whether verified folder path exist or not
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                        }
                        //Checks whether any row exist inside resultant file if not dont write anything
                        if (dt.Rows.Count > 0)
                        {
                            //  Add Column For Sorting Purpose.........
                            dt.Columns.Add("DateStr", typeof(System.DateTime));
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Only vendorcode has its apostrophes replaced here. productcode
                                // is left as it is, unlike in the text branch.
                                dr["DateStr"] = DateTime.ParseExact(dr["voucherdate"].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                if (dr["vendorcode"].ToString().Contains("'"))
                                {
                                    dr["vendorcode"] = dr["vendorcode"].ToString().Replace("'", "``");
                                }
                            }

                            //  Date Formatted as distributor date format
                            string minDate = Convert.ToDateTime(dt.Compute("MIN(DateStr)", "").ToString()).ToString(DISTDATEFORMAT);
                            string mxDate = Convert.ToDateTime(dt.Compute("MAX(DateStr)", "").ToString()).ToString(DISTDATEFORMAT);

                            dt.Columns.Remove("DateStr");

                            DateTime fromDate = DateTime.MinValue, toDate = DateTime.MinValue;
                            if (minDate != "")
                            {
                                // The min and max strings are parsed back with the
                                // DISTDATEFORMAT they were formatted with.
                                fromDate = DateTime.ParseExact(minDate, DISTDATEFORMAT, CultureInfo.InvariantCulture);
                            }
                            if (mxDate != "")
                            {
                                // The clamping rules match the text branch: YES keeps future days,
                                // otherwise the range stops at today.
                                toDate = DateTime.ParseExact(mxDate, DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                if (POSTDATECHECK.ToUpper().Equals("YES"))
                                {
                                    toDate = DateTime.ParseExact(mxDate, DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    if (toDate >= DateTime.Today.Date)
                                    {
                                        toDate = DateTime.ParseExact(DateTime.Today.Date.ToString(DISTDATEFORMAT), DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                    }
                                }
                            }

                            // The day loop works the same way as the text branch. The one
                            // difference is how each line is built.
                            foreach (DateTime singleDay in EachDay(fromDate, toDate))
                            {
                                DirectoryInfo subFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                                FileInfo[] allExistingFiles = subFolder.GetFiles(selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION);
                                FileStream fileStream;
                                if (allExistingFiles.Length == 0)
                                {
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + allExistingFiles[0].Name);
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }

                                streamWriter = new StreamWriter(fileStream);
                                // The same date filter and five-key sort give a repeatable line
                                // order for the hash.
                                DataRow[] drRowsOrdered = dt.Select(" voucherdate = '" + singleDay.Date.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow dr in drRowsOrdered)
                                {
                                    for (int index = 0; index < dtCommon.Rows.Count; index++)
                                    {
                                        // Each value is wrapped in COLUMNSEPARATOR on both sides
                                        // and then followed by FIELDSEPARATOR. With a quote and a
                                        // comma, columns A and B build "A","B", with the trailing
                                        // comma still on.
                                        workText += COLUMNSEPARATOR + dr[index].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    // Cutting one character removes the trailing separator only
                                    // when FIELDSEPARATOR is a single character. If dtCommon has
                                    // no rows, workText is empty and Substring throws.
                                    workText = workText.Substring(0, workText.Length - 1);
                                    streamWriter.WriteLine(workText);
                                    md5Text += workText;
                                    workText = "";
                                }

                                streamWriter.Close();
                                fileStream.Close();
                                md5 = getMd5Hash(md5Text);
                                string oldFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                string newFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + singleDay.Date.ToString("yyyyMMdd") + "_" + md5 + "." + FILEEXTENSION;
                                File.Move(oldFile, newFile);
                                md5Text = "";
                            }
                        }
                    }
                    else
                    {
                        //Modify file name to old file name without .csv extenstion
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        //Veifies whether verified folder path exist or not
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                        }
                        //Checks whether any row exist inside resultant file if not dont write anything
                        if (dt.Rows.Count > 0)
                        {
                            DirectoryInfo subFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                            // As in the text branch, any earlier file for this code and
                            // distributor matches, whatever its date, and only the first match is
                            // deleted.
                            FileInfo[] allExistingFiles = subFolder.GetFiles(selection + "_" + int.Parse(DIST_ID).ToString() + "_*." + FILEEXTENSION);
                            FileStream fileStream;
                            if (allExistingFiles.Length == 0)
                            {
                                fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                            }
                            else
                            {
                                File.Delete(VERIFIEDFOLDERPATH + "\\" + allExistingFiles[0].Name);
                                fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                            }
                            streamWriter = new StreamWriter(fileStream);
                            foreach (DataRow dr in dt.Rows)
                            {
                                for (int index = 0; index < dtCommon.Rows.Count; index++)
                                {
                                    // Same quoting as the daily CSV lines. The last character is
                                    // cut off below, and rows are written in table order.
                                    workText += COLUMNSEPARATOR + dr[index].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                }
                                workText = workText.Substring(0, workText.Length - 1);
                                streamWriter.WriteLine(workText);
                                md5Text += workText;
                                workText = "";
                            }
                            streamWriter.Close();
                            fileStream.Close();
                            md5 = getMd5Hash(md5Text);
                            string oldFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                            string newFile = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "_" + md5 + "." + FILEEXTENSION;
                            File.Move(oldFile, newFile);
                            md5Text = "";
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Only the exception message is logged. Any files already written and renamed for
                // earlier days stay in place.
                txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", x.Message);
            }
            finally
            {
                // This runs on every exit path, whether the method succeeds, throws, or hits an
                // unknown file type.
                OnApplicationExit(null, null);
            }
        }
        #region MD5 generation
        /// <summary>
        /// Text becomes bytes through Encoding.Default, so for non-ASCII text the digest depends on
        /// the machine's code page. Input of any length, empty included, gives a fixed-size hash.
        /// </summary>
        static string getMd5Hash(string input)
        {
            // Create a new instance of the MD5 object.
            MD5 md5Hasher = MD5.Create();
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();
            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // The format "x2" writes each byte as two lowercase hex digits with a leading
                // zero, so the 16 MD5 bytes always give 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        #endregion
        #endregion
    }
}
