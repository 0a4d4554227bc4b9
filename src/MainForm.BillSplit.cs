/*
 * Splits a distributor's input file into output files in VERIFIEDFOLDERPATH, each named by
 * selection, distributor number, date and a hash of its content. The file is opened once to learn
 * which encoding the reader settles on. It is then loaded into a DataTable by the matching txtToDt
 * reader: plain or Unicode, and TXT or CSV according to FILETYPE. For selection "BL" the method
 * trims blank head and tail rows, groups rows by voucher date and writes one fixed-width file per
 * day using the WIDTH values in dtCommon. Any other selection copies the whole source file under
 * today's date. The form fields r, _Detected and streamWriter are shared state.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using System.Net.Mail;
namespace FileInspection
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// filename must include its extension, and DIST_ID must parse as an int because every
        /// output name uses int.Parse(DIST_ID). A FILETYPE other than TXT or CSV (in any letter
        /// case) makes the method do nothing.
        /// </summary>
        private void splitFileDaywiseNewNamingBILL(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {
            if (FILETYPE.ToUpper() == "TXT")
            {
                String data = "";
                String dataMD5 = "";
                String dataMD5ALL = "";
                txtToDt.WriteToLogFile("splitFileDaywiseNewNamingBILL ", " called ");
                DataTable dtInput = new DataTable();
                string encodingName = "";
                string contents = "";
                // The whole file is read and then discarded because CurrentEncoding reflects
                // byte-order-mark detection only after a read. Without the read, the reported
                // encoding would stay at the one passed in.
                using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.Default))
                {
                    contents = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    encodingName = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                contents = "";

                // The check compares the exact WebName. Any other encoding the reader reports,
                // such as one found from a byte-order mark, takes the Unicode loader.
                if (encodingName == "windows-1252")
                {
                    dtInput = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);
                }
                else
                {
                    dtInput = txtToDt.returnTableUnicode(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);
                }
                if (selection == "BL")
                {
                    #region Remove Blank Records
                    // The head loop runs only when more than two rows exist and checks row 0 three
                    // times. It drops up to three consecutive leading rows whose voucher number or
                    // date is empty, and stops removing at the first complete row. The tail loop
                    // below runs for any non-empty table, so a two-row table of blanks is emptied
                    // there.
                    if (dtInput.Rows.Count > 2)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[0]["Vouchernumber"].ToString() == "" || dtInput.Rows[0]["VoucherDate"].ToString() == "")// Removing heads of each date in new format
                                    dtInput.Rows.Remove(dtInput.Rows[0]);
                        }
                    }
                    if (dtInput.Rows.Count > 0)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[dtInput.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtInput.Rows[dtInput.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                    dtInput.Rows.Remove(dtInput.Rows[dtInput.Rows.Count - 1]);
                        }
                    }
                    #endregion
                    // This keeps the text before the first dot. A name without a dot makes IndexOf
                    // return -1, and Substring then throws.
                    filename = filename.Substring(0, filename.IndexOf('.'));
                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                    {
                        Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                    }
                    if (dtInput.Rows.Count > 0)
                    {
                        // DateStr is a helper DateTime column that exists only to compute the
                        // range. It is removed again before rows are written.
                        dtInput.Columns.Add("DateStr", typeof(DateTime));
                        foreach (DataRow rw in dtInput.Rows)
                        {
                            // voucherdate is read by position: day from characters 0–1, month from
                            // 3–4, year from 6–9. The separators are not checked, and text shorter
                            // than ten characters throws.
                            DateTime voucherDate = new DateTime(Convert.ToInt32(rw["voucherdate"].ToString().Substring(6, 4), 10), Convert.ToInt32(rw["voucherdate"].ToString().Substring(3, 2), 10), Convert.ToInt32(rw["voucherdate"].ToString().Substring(0, 2), 10));
                            rw["DateStr"] = voucherDate;
                        }
                        // The MIN and MAX results go through the current culture twice: once in
                        // Convert.ToDateTime and once in DateTime.Parse below. The result is the
                        // first and last voucher day at midnight.
                        string mindate = Convert.ToDateTime(dtInput.Compute("MIN(DateStr)", "").ToString()).Date.ToString("dd/MMM/yyyy");
                        string maxdate = Convert.ToDateTime(dtInput.Compute("MAX(DateStr)", "").ToString()).Date.ToString("dd/MMM/yyyy");
                        dtInput.Columns.Remove("DateStr");
                        DateTime dateTimeMinDate = new DateTime();
                        DateTime dateTimeMaxDate = new DateTime();
                        if (mindate != "")
                        {
                            dateTimeMinDate = DateTime.Parse(mindate);
                        }
                        if (maxdate != "")
                        {
                            dateTimeMaxDate = DateTime.Parse(maxdate);
                        }

                        // Each date from EachDay gets a file even when no row matches it. That
                        // file is empty and is named with the hash of an empty string.
                        foreach (DateTime day in EachDay(dateTimeMinDate, dateTimeMaxDate))
                        {
                            System.IO.FileStream fsNew;
                            DirectoryInfo subFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                            // The search pattern finds any earlier hashed output for this day.
                            // int.Parse drops leading zeros, so DIST_ID "0042" gives "BL_42_…".
                            string fileName = selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*.txt";
                            System.IO.FileInfo[] allExistingFiles = subFolder.GetFiles(fileName);
                            // Only the first match is deleted. If several hashed files exist for
                            // the same day, the others stay.
                            if (allExistingFiles.Length == 0)
                            {
                                // The file is created without a hash first, because the hash is
                                // known only after all of the day's lines are written.
                                fsNew = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt");
                            }
                            else
                            {
                                File.Delete(VERIFIEDFOLDERPATH + "\\" + allExistingFiles[0].Name);
                                fsNew = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt");
                            }
                            streamWriter = new System.IO.StreamWriter(fsNew);
                            // The filter matches voucherdate text exactly against dd/MM/yyyy. A
                            // row whose date uses other separators still parses above but is
                            // written to no day's file.
                            DataRow[] drRowsOrdered = dtInput.Select(" voucherdate = '" + day.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC");
                            foreach (DataRow row in drRowsOrdered)
                            {
                                // Row i of dtCommon describes column i of the input by position.
                                // The input table therefore needs at least as many columns as
                                // dtCommon has rows.
                                for (int i = 0; i < dtCommon.Rows.Count; i++)
                                {
                                    // PadRight only adds spaces and never cuts. With WIDTH 10,
                                    // "AB" becomes "AB" plus eight spaces, but a 12-character
                                    // value stays 12 characters and shifts later fields.
                                    data += row[i].ToString().PadRight(int.Parse(dtCommon.Rows[i]["WIDTH"].ToString()));
                                }
                                streamWriter.WriteLine(data);
                                // The hash input joins the lines without line breaks, so it is not
                                // a hash of the file's bytes.
                                dataMD5ALL = dataMD5ALL + data;
                                data = "";
                            }
                            // The writer and stream are closed before the rename so the file is no
                            // longer held open.
                            streamWriter.Close();
                            fsNew.Close();
                            dataMD5 = getMd5Hash(dataMD5ALL);
                            // The temporary name becomes selection_DIST_yyyyMMdd_hash.txt. Move
                            // throws if a file with that name already exists.
                            File.Move(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt", VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + dataMD5 + ".txt");
                            // Clearing the buffer makes the next day's hash cover only that day's
                            // lines.
                            dataMD5ALL = "";
                        }
                    }
                }
                else
                {
                    #region Remove Blank Records
                    // Non-BL tables use CODE as the blank marker, with the same three-row head and
                    // tail trimming as the BL path.
                    if (dtInput.Rows.Count > 2)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[0]["CODE"].ToString() == "")// Removing heads of each date in new format
                                    dtInput.Rows.Remove(dtInput.Rows[0]);
                        }
                    }
                    if (dtInput.Rows.Count > 0)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[dtInput.Rows.Count - 1]["CODE"].ToString() == "")
                                    dtInput.Rows.Remove(dtInput.Rows[dtInput.Rows.Count - 1]);
                        }
                    }
                    #endregion
                    filename = filename.Substring(0, filename.IndexOf('.'));
                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                    {
                        Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                    }
                    // The trimming only decides whether a copy is made at all. The copy is the
                    // untouched source file, so it still contains any blank rows.
                    if (dtInput.Rows.Count > 0)
                    {
                        // The path is rebuilt with ".txt" whatever the original extension was.
                        // File.OpenText decodes as UTF-8, so the hash is taken over that decoded
                        // text.
                        StreamReader sr = File.OpenText(FOLDERPATH + @"\" + filename + ".txt");
                        data = sr.ReadToEnd();
                        sr.Close();
                        dataMD5 = getMd5Hash(data);
                        string destinationFile = @FOLDERPATH + @"\" + filename + ".txt";
                        // The copy is dated today rather than by its data, and it overwrites an
                        // earlier copy that has the same hash.
                        File.Copy(destinationFile, VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + System.DateTime.Today.Date.ToString("yyyyMMdd") + "_" + dataMD5 + ".txt", true);
                        dataMD5ALL = "";
                    }
                }
            }
            else if (FILETYPE.ToUpper() == "CSV")
            {
                String data = "";
                String dataMD5 = "";
                String dataMD5ALL = "";
                txtToDt.WriteToLogFile("splitFileDaywiseNewNamingBILL ", " called ");
                // Only OS and CL get this FIELDSEPARATOR-based preparation, and it runs before the
                // CSV is read.
                if (selection == "OS")
                    txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                if (selection == "CL")
                    txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                DataTable dtInput = new DataTable();
                string encodingName = "";
                string contents = "";
                // This is the same encoding probe as in the TXT branch: the read is needed so that
                // CurrentEncoding is filled in.
                using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.Default))
                {
                    contents = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    encodingName = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                contents = "";
                // A name other than "windows-1252" sends the file to the Unicode reader.
                if (encodingName == "windows-1252")
                {
                    // Unlike the TXT readers, the CSV readers are not given DIST_ID.
                    dtInput = txtToDt.ReadCSVToTable(FOLDERPATH, filename, selection, DISTDATEFORMAT);
                }
                else
                {
                    dtInput = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, selection, DISTDATEFORMAT);
                }
                // This BL path repeats the TXT one line for line. A change to either one should be
                // made to both.
                if (selection == "BL")
                {
                    #region Remove Blank Records
                    if (dtInput.Rows.Count > 2)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[0]["Vouchernumber"].ToString() == "" || dtInput.Rows[0]["VoucherDate"].ToString() == "")// Removing heads of each date in new format
                                    dtInput.Rows.Remove(dtInput.Rows[0]);
                        }
                    }
                    if (dtInput.Rows.Count > 0)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[dtInput.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtInput.Rows[dtInput.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                    dtInput.Rows.Remove(dtInput.Rows[dtInput.Rows.Count - 1]);
                        }
                    }
                    #endregion
                    filename = filename.Substring(0, filename.IndexOf('.'));
                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                    {
                        Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                    }
                    if (dtInput.Rows.Count > 0)
                    {
                        // DateStr is again a temporary column, used only for the MIN and MAX
                        // computation.
                        dtInput.Columns.Add("DateStr", typeof(DateTime));
                        foreach (DataRow rw in dtInput.Rows)
                        {
                            DateTime voucherDate = new DateTime(Convert.ToInt32(rw["voucherdate"].ToString().Substring(6, 4), 10), Convert.ToInt32(rw["voucherdate"].ToString().Substring(3, 2), 10), Convert.ToInt32(rw["voucherdate"].ToString().Substring(0, 2), 10));
                            rw["DateStr"] = voucherDate;
                        }
                        string mindate = Convert.ToDateTime(dtInput.Compute("MIN(DateStr)", "").ToString()).Date.ToString("dd/MMM/yyyy");
                        string maxdate = Convert.ToDateTime(dtInput.Compute("MAX(DateStr)", "").ToString()).Date.ToString("dd/MMM/yyyy");
                        dtInput.Columns.Remove("DateStr");
                        DateTime dateTimeMinDate = new DateTime();
                        DateTime dateTimeMaxDate = new DateTime();
                        if (mindate != "")
                        {
                            dateTimeMinDate = DateTime.Parse(mindate);
                        }
                        if (maxdate != "")
                        {
                            dateTimeMaxDate = DateTime.Parse(maxdate);
                        }

                        // Each day in the range gets its own file, and days with no matching
                        // voucher produce an empty hashed file.
                        foreach (DateTime day in EachDay(dateTimeMinDate, dateTimeMaxDate))
                        {
                            System.IO.FileStream fsNew;
                            DirectoryInfo subFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                            // The pattern finds an earlier output for the same selection,
                            // distributor and day, whatever its hash.
                            string fileName = selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*.txt";
                            System.IO.FileInfo[] allExistingFiles = subFolder.GetFiles(fileName);
                            if (allExistingFiles.Length == 0)
                            {
                                fsNew = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt");
                            }
                            else
                            {
                                File.Delete(VERIFIEDFOLDERPATH + "\\" + allExistingFiles[0].Name);
                                fsNew = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt");
                            }
                            streamWriter = new System.IO.StreamWriter(fsNew);
                            // Rows are sorted by vouchernumber, and only exact dd/MM/yyyy text
                            // matches the day.
                            DataRow[] drRowsOrdered = dtInput.Select(" voucherdate = '" + day.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC");
                            foreach (DataRow row in drRowsOrdered)
                            {
                                // Each field is padded to its dtCommon WIDTH. Longer values are
                                // kept whole and are not cut.
                                for (int i = 0; i < dtCommon.Rows.Count; i++)
                                {
                                    data += row[i].ToString().PadRight(int.Parse(dtCommon.Rows[i]["WIDTH"].ToString()));
                                }
                                streamWriter.WriteLine(data);
                                dataMD5ALL = dataMD5ALL + data;
                                data = "";
                            }
                            streamWriter.Close();
                            fsNew.Close();
                            // The day's file is closed at this point, so it can be renamed under
                            // the hash of its concatenated lines.
                            dataMD5 = getMd5Hash(dataMD5ALL);
                            File.Move(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt", VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + dataMD5 + ".txt");
                            dataMD5ALL = "";
                        }
                    }
                }
                else
                {
                    #region Remove Blank Records
                    // The CODE-based trimming here only decides whether the source file is copied.
                    if (dtInput.Rows.Count > 2)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[0]["CODE"].ToString() == "")// Removing heads of each date in new format
                                    dtInput.Rows.Remove(dtInput.Rows[0]);
                        }
                    }
                    if (dtInput.Rows.Count > 0)
                    {
                        for (int i = 0; i <= 2; i++)
                        {
                            if (dtInput.Rows.Count > 0)
                                if (dtInput.Rows[dtInput.Rows.Count - 1]["CODE"].ToString() == "")
                                    dtInput.Rows.Remove(dtInput.Rows[dtInput.Rows.Count - 1]);
                        }
                    }
                    #endregion
                    filename = filename.Substring(0, filename.IndexOf('.'));
                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                    {
                        Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                    }
                    if (dtInput.Rows.Count > 0)
                    {
                        // The copy reads the base name plus FILEEXTENSION, the extension the file
                        // was found under.
                        StreamReader sr = File.OpenText(FOLDERPATH + @"\" + filename + "." + FILEEXTENSION);
                        // The whole source text is read so that its hash can name the copy.
                        data = sr.ReadToEnd();
                        sr.Close();
                        dataMD5 = getMd5Hash(data);
                        string destinationFile = @FOLDERPATH + @"\" + filename + "." + FILEEXTENSION;
                        // The copy always gets a .txt name, whatever FILEEXTENSION is, and
                        // replaces a same-day copy that has the same hash.
                        File.Copy(destinationFile, VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + System.DateTime.Today.Date.ToString("yyyyMMdd") + "_" + dataMD5 + ".txt", true);
                        dataMD5ALL = "";
                    }
                }
            }
        }
    }
}
