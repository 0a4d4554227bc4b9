/*
 * Records each received file's content hash in the FileWiseHashCode table over ODBC and then moves
 * the file to a follow-up folder. EntryInFileWiseHashCode reads the file as text and hashes it. It
 * compares that hash with the hash stored most recently today for the same file name, then inserts
 * or updates rows depending on whether the file was invalid, changed, previously rejected or
 * already imported. SetOdbcParameters rebinds the positional "?" parameters before each statement.
 * The code relies on shared form state: the open connection conn1, the reader field r, the folder
 * paths and the flags IsApprovalRequired, IsDifferentialImport and IsPostDatedData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using System.Xml.XPath;
namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Binds one positional "?" parameter per value, in the order given, because ODBC binds by
        /// position and not by name. The argument order must match the order of the "?" marks in
        /// CommandText. A null value is bound as an empty string, so no SQL NULL is ever sent from
        /// here.
        /// </summary>
        private static void SetOdbcParameters(System.Data.Odbc.OdbcCommand command, params object[] values)
        {
            // Clearing is needed because odbCommand1 is reused for several statements; without it
            // the old parameters would stay ahead of the new ones.
            command.Parameters.Clear();
            foreach (object value in values)
            {
                command.Parameters.AddWithValue("?", value ?? (object)"");
            }
        }

        /// <summary>
        /// Registers one received file and routes it. A false flagValidFile rejects the file
        /// outright; otherwise the new hash decides between recording changed content and
        /// refreshing or copying existing rows. dtData is used only to compute the date range and
        /// monthly sale quantities. Errors are logged, not rethrown.
        /// </summary>
        private void EntryInFileWiseHashCode(string distId, string filename, string selection, DataTable dtData, bool flagValidFile)
        {
            try
            {
                // Left-pads the distributor id with zeros to 15 characters before any query uses
                // it, so "4711" becomes "000000000004711"; longer ids are left unchanged.
                distId = distId.PadLeft(15, '0');
                string fileContents = "";
                string LastImportHashCode = "";
                string lastimportsize = "";
                double CM_FileSale = 0;
                double LM_FileSale = 0;

                // finfo is only used later, for the file's byte length in the size text.
                FileInfo finfo = new FileInfo(ImportPath + "\\Receive\\" + filename);

                // Reads the whole file as text with the system default encoding through the shared
                // field r and stores the reader's final encoding in _Detected. The hash below is
                // taken over this decoded text, not over the raw bytes.
                using (r = new StreamReader(ImportPath + "\\Receive\\" + filename, System.Text.Encoding.Default))
                {
                    fileContents = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                }
                r.Close();
                r.Dispose();

                string HashCode = getMd5Hash(fileContents);

                // Considers only rows with the same file name whose LastImportDate falls on
                // today's date; style 120 reduces both sides to yyyy-mm-dd, so times are ignored.
                // Distributor and file type are not part of this filter. With no match
                // LastImportHashCode stays empty, so any valid file counts as changed.
                System.Data.Odbc.OdbcCommand odbCommand = new System.Data.Odbc.OdbcCommand("SELECT HASHCODE FROM FileWiseHashCode WHERE FileName = ? and CONVERT(varchar(10),lastimportdate,120) = CONVERT(varchar(10),getdate(),120) order by LastImportDate desc", conn1);
                SetOdbcParameters(odbCommand, filename);

                object lastHashObj = odbCommand.ExecuteScalar();
                if (lastHashObj == null || lastHashObj == DBNull.Value)
                {
                    LastImportHashCode = "";
                }
                else
                {
                    LastImportHashCode = lastHashObj.ToString();
                }

                if (!flagValidFile)
                {
                    // An invalid file is still recorded with its name, hash, distributor, type and
                    // post-dated flag. Its size, sale and date columns are null, and the second
                    // flag after MaxDate is 'true', where the valid-file inserts below put
                    // 'false'.
                    string queryTxt = "insert into FileWiseHashCode values(?,?,?,getdate(),?,null,null,null,null,null,null,null,'false','true',null,null,'false',?)";

                    System.Data.Odbc.OdbcCommand odbCommand1 = new System.Data.Odbc.OdbcCommand();

                    odbCommand1.Connection = conn1;
                    odbCommand1.CommandText = queryTxt;
                    SetOdbcParameters(odbCommand1, filename, HashCode, distId, selection, IsPostDatedData.ToString());
                    odbCommand1.ExecuteNonQuery();

                    // Adds a timestamp to rejected copies so repeated rejections of one name do
                    // not overwrite each other: "sales.csv" becomes "sales_" plus 14 digits plus
                    // "." and FILEEXTENSION. Substring stops at the first dot. A name without a
                    // dot makes IndexOf return -1, so Substring throws and the outer catch logs
                    // it.
                    string fileName = filename.Substring(0, filename.IndexOf('.')) + "_" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + "." + FILEEXTENSION;
                    System.IO.File.Copy(FOLDERPATH + "\\" + filename, RejectedFilePath + "\\" + fileName, true);
                    System.IO.File.Delete(FOLDERPATH + "\\" + filename);
                }
                else
                {

                    System.Data.Odbc.OdbcCommand odbCommand1 = new System.Data.Odbc.OdbcCommand();

                    // Changed content, or no row for this name yet today, starts a new record.
                    // Identical content goes to the else branch, which only refreshes or copies
                    // existing rows.
                    if (LastImportHashCode != HashCode)
                    {
                        // Takes the previous size text from the newest row for this name,
                        // distributor and type, whatever its date, so the size history spans days.
                        odbCommand = new System.Data.Odbc.OdbcCommand("SELECT top 1 FileSize FROM FileWiseHashCode where filename=? and distributorid=? and FileType=? order by LastImportDate desc ", conn1);
                        SetOdbcParameters(odbCommand, filename, distId, selection);

                        object SizeObj = odbCommand.ExecuteScalar();

                        if (SizeObj == null || SizeObj == DBNull.Value)
                        {
                            lastimportsize = "";
                        }
                        else
                        {
                            lastimportsize = SizeObj.ToString();
                            // FileSize holds "current - previous". Only the part before the first
                            // dash, the last import's size, is kept, so "12KB - 10KB" becomes
                            // " - 12KB" after the new size is prepended later; at most one previous
                            // size survives.
                            if (!lastimportsize.Contains("-"))
                                lastimportsize = " - " + lastimportsize;
                            else
                                lastimportsize = " - " + lastimportsize.Substring(0, lastimportsize.IndexOf('-')).Trim();
                        }
                        string queryTxt = "";

                        // Both branches insert the new row and then set Approved to 'false' on
                        // pending rows that still carry today's previous hash. They differ only in
                        // the first flag after MaxDate, 'false' when approval is required and
                        // 'true' otherwise, which matches the Approved filter of the size update
                        // below. With an empty LastImportHashCode, the update matches only rows
                        // whose Hashcode is empty.
                        if (IsApprovalRequired)
                        {
                            // MinDate and MaxDate start as getdate(). The size update below
                            // overwrites them with the file's own range, or with empty text when
                            // no range was computed.
                            queryTxt = "insert into FileWiseHashCode values(?,?,?,getdate(),?,null,null,null,null,null,getdate(),getdate(),'false','false',null,null,'false',?)";
                            odbCommand1.Connection = conn1;
                            odbCommand1.CommandText = queryTxt;
                            SetOdbcParameters(odbCommand1, filename, HashCode, distId, selection, IsPostDatedData.ToString());
                            odbCommand1.ExecuteNonQuery();

                            queryTxt = "update FileWiseHashCode set  Approved='false' where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null";
                            odbCommand1.Connection = conn1;
                            odbCommand1.CommandText = queryTxt;
                            SetOdbcParameters(odbCommand1, distId, selection, filename, LastImportHashCode);
                            odbCommand1.ExecuteNonQuery();
                        }
                        else
                        {
                            queryTxt = "insert into FileWiseHashCode values(?,?,?,getdate(),?,null,null,null,null,null,getdate(),getdate(),'true','false',null,null,'false',?)";
                            odbCommand1.Connection = conn1;
                            odbCommand1.CommandText = queryTxt;
                            SetOdbcParameters(odbCommand1, filename, HashCode, distId, selection, IsPostDatedData.ToString());
                            odbCommand1.ExecuteNonQuery();

                            queryTxt = "update FileWiseHashCode set  Approved='false' where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null";
                            odbCommand1.Connection = conn1;
                            odbCommand1.CommandText = queryTxt;
                            SetOdbcParameters(odbCommand1, distId, selection, filename, LastImportHashCode);
                            odbCommand1.ExecuteNonQuery();
                        }

                        // Runs the stored procedure after the insert, so it sees the new row; its
                        // arguments are distributor, type, hash and file name, in that order.
                        // CommandTimeout 0 removes the client-side time limit.
                        queryTxt = "exec [prUpdateFileImportApproval]  ?,?,?,?";
                        odbCommand1.CommandText = queryTxt;
                        SetOdbcParameters(odbCommand1, distId, selection, HashCode, filename);
                        odbCommand1.CommandTimeout = 0;
                        odbCommand1.ExecuteNonQuery();

                        string strLMDateMin = "0";
                        string strCMDateMin = "0";
                        string minDate = "";
                        string maxDate = "";
                        // Sale figures are computed only for a non-empty file with rows, and only
                        // for types starting with IN, OT or DN or equal to SALE, PURCHASE or
                        // ADJUSTMENT. Otherwise minDate and maxDate stay empty and both sale
                        // totals stay 0.
                        if (fileContents != "")
                        {
                             if (dtData.Rows.Count > 0)
                            {
                                try
                                {
                                    if (selection.StartsWith("IN") || selection.StartsWith("OT") || selection == "SALE" || selection.StartsWith("DN") || selection == "PURCHASE" || selection == "ADJUSTMENT")
                                    {                                       
                                        // Temporary typed columns let DataTable.Compute take MIN
                                        // over real dates and SUM over decimals instead of text.
                                        // They are removed at the end so dtData keeps its shape
                                        // for the caller.
                                        dtData.Columns.Add("DateStr", typeof(DateTime));
                                        dtData.Columns.Add("DateStrMonth", typeof(string));
                                        dtData.Columns.Add("SQty", typeof(decimal));
                                        foreach (DataRow dr in dtData.Rows)
                                        {
                                            // Each voucherdate must match DISTDATEFORMAT exactly,
                                            // and each salequantity must parse as a decimal under
                                            // the current culture. One bad row throws to the inner
                                            // catch, which logs it; the temporary columns then
                                            // stay on dtData and the figures not yet assigned keep
                                            // their defaults.
                                            DateTime dtdate = DateTime.ParseExact(dr["voucherdate"].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);

                                            dr["DateStr"] = dtdate;
                                            dr["DateStrMonth"] = dtdate.ToString("MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                            dr["SQty"] = decimal.Parse(dr["salequantity"].ToString());
                                        }
                                        // Compute returns the extreme as an object; it goes to
                                        // text and back through Convert.ToDateTime and is stored
                                        // as yyyy-MM-dd.
                                        minDate = Convert.ToDateTime(dtData.Compute("MIN(DateStr)", "").ToString()).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                        maxDate = Convert.ToDateTime(dtData.Compute("MAX(DateStr)", "").ToString()).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                        DateTime Startdate = new DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, 1);
                                        DateTime Enddate = Startdate.AddMonths(1).AddDays(-1);
                                        // Month keys use MM/yyyy, so in month 3 the filter reads
                                        // DateStrMonth = '03/<year>'. When a month has no rows,
                                        // SUM returns DBNull, whose text is empty, which gives 0.
                                        string filterClause = "DateStrMonth = '" + System.DateTime.Today.Month.ToString().PadLeft(2, '0') + "/" + System.DateTime.Today.Year + "' ";
                                        strCMDateMin = dtData.Compute("sum(SQty)", filterClause).ToString();
                                        if (strCMDateMin != "")
                                            CM_FileSale = double.Parse(strCMDateMin);
                                        else
                                            CM_FileSale = 0;
                                        // AddMonths(-1) rolls January back to December of the
                                        // previous year, so the last-month filter works across
                                        // year ends. Rows outside these two months count toward
                                        // neither total.
                                        DateTime lastMonth = System.DateTime.Today.AddMonths(-1);
                                        filterClause = "DateStrMonth = '" + lastMonth.Month.ToString().PadLeft(2, '0') + "/" + lastMonth.Year + "'  ";
                                        strLMDateMin = dtData.Compute("sum(SQty)", filterClause).ToString();
                                        if (strLMDateMin != "")
                                            LM_FileSale = double.Parse(strLMDateMin);
                                        else
                                            LM_FileSale = 0;
                                        dtData.Columns.Remove("DateStr");
                                        dtData.Columns.Remove("DateStrMonth");
                                        dtData.Columns.Remove("SQty");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    txtToDt.WriteToLogFile("Exception ", ex.Message);
                                }
                            }
                        }

                        // Divides by 1024 until the value is below 1024 and moves one unit up each
                        // time, truncating at every step. For example, 1,500,000 bytes becomes
                        // 1464 KB and then 1 MB, so the stored text is "1MB" plus the
                        // previous-size suffix, such as "1MB - 900KB".
                        string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
                        int SizeSuffixes_index = 0;
                        long ByteBaseINT = finfo.Length;
                        while (ByteBaseINT >= 1024)
                        {
                            SizeSuffixes_index++;
                            ByteBaseINT /= 1024;
                        }

                        string strTest = "";
                        
                        // Targets rows with the new hash that are not rejected and not yet
                        // imported, using the same Approved value the insert gave them. The
                        // parameters are size text, min and max date, last-month and current-month
                        // sale, then file name, hash, distributor and type.
                        if (IsApprovalRequired)
                        {
                            strTest = "update FileWiseHashCode set fileSize=?, mindate=?, maxdate=?, LM_FileSale= ?, CM_FileSale= ? where filename=? and hashcode=? and distributorid=? and FileType=? and Approved='false' and Rejected='false' and WinAppImportTime is null";
                        }
                        else
                        {
                            strTest = "update FileWiseHashCode set fileSize=?, mindate=?, maxdate=?, LM_FileSale= ?, CM_FileSale= ? where filename=? and hashcode=? and distributorid=? and FileType=? and Approved='true' and Rejected='false' and WinAppImportTime is null";
                        }
                        odbCommand1.Connection = conn1;
                        odbCommand1.CommandText = strTest;
                        SetOdbcParameters(odbCommand1, ByteBaseINT.ToString() + SizeSuffixes[SizeSuffixes_index] + lastimportsize, minDate, maxDate, LM_FileSale, CM_FileSale, filename, HashCode, distId, selection);
                        odbCommand1.ExecuteNonQuery();

                        // Only differential imports that need no approval go to
                        // WHOLEFILEFOLDERPATH; all others go to InspectedFilePath. Copying with
                        // overwrite and then deleting replaces any existing target.
                        if (!IsApprovalRequired && IsDifferentialImport)
                        {
                            System.IO.File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                            System.IO.File.Delete(FOLDERPATH + "\\" + filename);
                        }
                        else
                        {
                            System.IO.File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                            System.IO.File.Delete(FOLDERPATH + "\\" + filename);
                        }
                    }
                    else
                    {
                        // Same content as today's last import: the newest row for that hash
                        // decides what follows, first by whether WinAppImportTime is set.
                        odbCommand = new System.Data.Odbc.OdbcCommand("SELECT WinAppImportTime FROM FileWiseHashCode WHERE distributorid=? and FileType=?  and filename=? and HashCode=? order by LastImportDate desc", conn1);
                        SetOdbcParameters(odbCommand, distId, selection, filename, LastImportHashCode);

                        object DateWinObj = odbCommand.ExecuteScalar();

                        if (DateWinObj == null || DateWinObj == DBNull.Value)
                        {
                            string queryTxt = "";

                            // Not yet imported. If the newest row was rejected, a copy of it with
                            // a fresh LastImportDate and reset flags is inserted so it is offered
                            // again. Otherwise the pending rows get a new LastImportDate, and are
                            // also approved when no approval is required. bool.Parse accepts only
                            // "True" or "False" text, ignoring case; anything else throws to the
                            // outer catch.
                            odbCommand = new System.Data.Odbc.OdbcCommand("SELECT Rejected FROM FileWiseHashCode WHERE distributorid=? and FileType=?  and filename=? and HashCode=? order by LastImportDate desc", conn1);
                            SetOdbcParameters(odbCommand, distId, selection, filename, LastImportHashCode);

                            lastHashObj = odbCommand.ExecuteScalar();

                            if ((lastHashObj != null && lastHashObj != DBNull.Value) && (bool.Parse(lastHashObj.ToString()) == true))
                            {
                                if (IsApprovalRequired)
                                {
                                    queryTxt = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'false', 'false', null,null,'false',? from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and Rejected='true' and WinAppImportTime is null order by LastImportDate desc";
                                }
                                else
                                {
                                    queryTxt = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'false',? from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=?  and Rejected='true' and WinAppImportTime is null order by LastImportDate desc";
                                }
                                // Parameters are bound before CommandText is set, which works
                                // because binding is by position only. HashCode equals
                                // LastImportHashCode in this branch.
                                SetOdbcParameters(odbCommand1, IsPostDatedData.ToString(), filename, HashCode, distId, selection);
                            }
                            else
                            {
                                if (IsApprovalRequired)
                                {
                                    queryTxt = "update FileWiseHashCode set LastImportDate = getdate() where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null";
                                }
                                else
                                {
                                    queryTxt = "update FileWiseHashCode set LastImportDate = getdate(), Approved='true' where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null";
                                }
                                SetOdbcParameters(odbCommand1, distId, selection, filename, LastImportHashCode);
                            }
                            
                            odbCommand1.Connection = conn1;
                            odbCommand1.CommandText = queryTxt;
                            odbCommand1.ExecuteNonQuery();
                        }
                        else 
                        {
                            string queryTxt = "";

                            // Already imported: the newest imported row is copied as a new row
                            // with a fresh LastImportDate. Its HasPostDatedData value sets the
                            // second-to-last inserted value: 'false' when that row was post-dated
                            // and 'true' otherwise. The last value always carries the current
                            // IsPostDatedData.
                            odbCommand = new System.Data.Odbc.OdbcCommand("SELECT HasPostDatedData FROM FileWiseHashCode WHERE distributorid=? and FileType=?  and filename=? and HashCode=? order by LastImportDate desc", conn1);
                            SetOdbcParameters(odbCommand, distId, selection, filename, LastImportHashCode);

                            lastHashObj = odbCommand.ExecuteScalar();

                            if ((lastHashObj != null && lastHashObj != DBNull.Value) && (bool.Parse(lastHashObj.ToString()) == true))
                            {
                                if (IsApprovalRequired)
                                {
                                    queryTxt = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'false', 'false', null,null,'false',? from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";

                                }
                                else
                                {
                                    queryTxt = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'false',? from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";
                                }
                                odbCommand1.Connection = conn1;
                                odbCommand1.CommandText = queryTxt;
                                SetOdbcParameters(odbCommand1, IsPostDatedData.ToString(), filename, HashCode, distId, selection);
                                odbCommand1.ExecuteNonQuery();
                            }
                            else
                            {
                                if (IsApprovalRequired)
                                {
                                    queryTxt = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'true',? from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";
                                }
                                else
                                {
                                    queryTxt = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'true',? from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";
                                }
                                
                                odbCommand1.Connection = conn1;
                                odbCommand1.CommandText = queryTxt;
                                SetOdbcParameters(odbCommand1, IsPostDatedData.ToString(), filename, HashCode, distId, selection);
                                odbCommand1.ExecuteNonQuery();
                            }
                        }

                        // Routes the file the same way as the changed-content branch above.
                        if (!IsApprovalRequired && IsDifferentialImport)
                        {
                            System.IO.File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                            System.IO.File.Delete(FOLDERPATH + "\\" + filename);
                        }
                        else
                        {
                            System.IO.File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                            System.IO.File.Delete(FOLDERPATH + "\\" + filename);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Logs only the message; the exception type and stack trace are dropped, and the
                // caller is not told that registration failed.
                txtToDt.WriteToLogFile("EntryInFileWiseHashCode Error ", ex.Message);
            }
            finally
            {
                // Because this runs in finally, OnApplicationExit is called after every call,
                // whether the file was registered, rejected or an error was logged.
                OnApplicationExit(null, null);
            }
        }
	}
}
