/*
 * Checks a delimited AD or PR data file against a column spec table and, if the file passes, keeps
 * its rows for later use. validateADPRFileCSV takes each INTEGER column's index from the spec,
 * sniffs the file's encoding to pick an ANSI or Unicode reader, and trims blank rows from both
 * ends. It then checks required cells, integer cells and duplicate codes, writing each fault to
 * the log and to MailErrorBody. ReturnDuplicateRows does the duplicate count. Only a fully valid
 * table is stored in dtRETAILER or dtPRODUCT.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web.UI.WebControls;

namespace FileInspection
{
	public partial class MainForm : Form
	{
        public bool validateADPRFileCSV(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {            
           
            bool IsValid = true;
            try
            {
                int width = 0;
                VERIFYINTEGER = "";
                // Builds a comma-terminated list of the spec rows whose DATATYPE is INTEGER. For
                // example, INTEGER at spec rows 1 and 3 gives "1,3,", which splits into "1", "3"
                // and a trailing empty entry.
                for (int x = 0; x < dtCommon.Rows.Count; x++)
                {
                    width = width + int.Parse(dtCommon.Rows[x]["WIDTH"].ToString());

                    if (dtCommon.Rows[x]["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(x) + ",";
                }

                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');

                
                // Any strFileType other than AD or PR matches neither call.
                if (strFileType == "AD")
                    txtToDt.iniFileCreationADCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                if (strFileType == "PR")
                    txtToDt.iniFileCreationPRCSV(FOLDERPATH, filename, FIELDSEPARATOR);
               
                DataTable dtMain = new DataTable();
                string htmlCode = "";
                string encodingName = "";
                // The file is read once only to learn its encoding. This StreamReader constructor
                // looks for a byte order mark, so CurrentEncoding reports the encoding from the
                // mark if there is one, and otherwise the default encoding passed in. The text
                // itself is thrown away.
                using (r = new StreamReader(folderpath + "/" + filename, Encoding.Default))
                {
                    htmlCode = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    encodingName = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                htmlCode = "";
                if (encodingName == "windows-1252")
                {
                    dtMain = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
                }
                else
                {
                    dtMain = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
                }
              
                // Leading rows are trimmed only when there are more than two rows. Up to three
                // rows are removed, and each only if both CODE and NAME are empty. Row 0 is tested
                // each time because a removal moves the next row up.
                if (dtMain.Rows.Count > 2)
                {
                    //Check first 3 rows only
                    for (int x = 0; x <= 2; x++)
                    {
                        if (dtMain.Rows.Count > 0)
                            if (dtMain.Rows[0]["CODE"].ToString() == "" && dtMain.Rows[0]["NAME"].ToString() == "")
                                dtMain.Rows.Remove(dtMain.Rows[0]);
                    }
                }
                // Up to three trailing rows with an empty CODE are removed, again testing
                // whichever row is last after each removal.
                if (dtMain.Rows.Count > 0)
                {
                    //Check last 3 rows only
                    for (int x = 0; x <= 2; x++)
                    {
                        if (dtMain.Rows.Count > 0)
                            if (dtMain.Rows[dtMain.Rows.Count - 1]["CODE"].ToString() == "")
                                dtMain.Rows.Remove(dtMain.Rows[dtMain.Rows.Count - 1]);
                    }
                }

                // Spec row y is matched to data column y by position, so the spec must list the
                // columns in file order. Checking runs column by column, down all rows. After a
                // column has failed, each later column checks only its first row, because of the
                // break at the end of the row loop.
                for (int y = 0; y < dtCommon.Rows.Count; y++)
                {
                    for (int x = 0; x < dtMain.Rows.Count; x++)
                    {
                        bool IsValidRow = true;
                        String required = dtCommon.Rows[y]["REQUIRED"].ToString();
                        // Reported row numbers are x+1, the 1-based position after trimming. This
                        // need not be the line number in the file.
                        String valueInColumn = dtMain.Rows[x][y].ToString().Trim();

                        // A row with no CODE and a NAME that is empty or equal to test_string
                        // fails. The break leaves only this column, so the same message is logged
                        // again for each remaining column.
                        if (dtMain.Rows[x]["CODE"].ToString() == "" && (dtMain.Rows[x]["NAME"].ToString() == "" || dtMain.Rows[x]["NAME"].ToString() == test_string))
                        {
                            IsValidRow = false;
                            IsValid = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString((x + 1)));
                            break;
                        }
                        if (IsValidRow)
                        {
                            // A blank required cell stops this column at the first such row. Later
                            // columns are still checked.
                            if (dtMain.Rows[x][y].ToString().Trim() == "" && dtCommon.Rows[y]["REQUIRED"].ToString() == "YES")
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dtMain.Columns[y].ColumnName + " : row= " + Convert.ToString((x + 1)));
                                MailErrorBody = MailErrorBody + distName + ": Required data in " + filename + " is blank at column=" + dtMain.Columns[y].ColumnName + " : row= " + Convert.ToString((x + 1)) + " <br/> ";                               
                                IsValid = false;
                                break;
                            }
                          
                            int number; string stVal;
                            // Length - 1 skips the empty entry after the final comma.
                            for (int z = 0; z < strArrVERIFYINTEGER.Length - 1; z++)
                            {                                
                                if (strArrVERIFYINTEGER[z] == y.ToString())
                                {
                                    number = 0;
                                    stVal = dtMain.Rows[x][y].ToString();
                                    // Spaces are removed before parsing, so "1 000" is accepted as
                                    // 1000. A value such as "1,000" or "2.5" still fails
                                    // int.TryParse.
                                    if (stVal.Contains(" "))
                                        stVal = stVal.Replace(" ", string.Empty);
                                    if (IsValidRow)
                                    {
                                        if (stVal != "")
                                        {
                                            if (!(int.TryParse(stVal, out number)))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtMain.Columns[y].ColumnName + " : row= " + Convert.ToString((x + 1)));
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtMain.Columns[y].ColumnName + " : row= " + Convert.ToString((x + 1)) + " <br/> ";
                                                IsValid = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (!IsValid)
                        {
                            break;
                        }
                    }
                }
                //Duplicate check
                DataTable dt = ReturnDuplicateRows(dtMain, "CODE");
                if (dt.Rows.Count > 0)
                {
                    IsValid = false;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {                        
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Duplicate code "+ dt.Rows[i]["CODE"].ToString() + " in " + filename + " - Count " + dt.Rows[i]["Count"].ToString());
                        MailErrorBody = MailErrorBody + distName + ": Duplicate code " + dt.Rows[i]["CODE"].ToString() + " in " + filename + " <br/> ";
                    }
                }

                // A table that fails validation is never stored. The previous dtRETAILER or
                // dtPRODUCT is left as it was.
                if (IsValid)
                {
                    if (strFileType == "AD")
                        dtRETAILER = dtMain;
                    if (strFileType == "PR")
                        dtPRODUCT = dtMain;
                }
            }
            catch (Exception e)
            {               
                // Any exception, such as a WIDTH that is not a number or a missing CODE column, is
                // logged and makes the file invalid.
                txtToDt.WriteToLogFile("validateADPRFileCSV Error ", e.Message);
                IsValid = false;
            }
            finally
            {
            }
            return IsValid;
        }

        /// <summary>
        /// Returns one row for each repeated value in colName, with the number of times it occurs.
        /// The Hashtable holds every value seen so far. For example, codes A, B, A, A give a single
        /// row A with Count 3.
        /// </summary>
        public DataTable ReturnDuplicateRows(DataTable dTable, string colName)
        {
            Hashtable hTable = new Hashtable();
            DataTable dupTable = new DataTable();            
            dupTable.Columns.Add("Code");
            dupTable.Columns.Add("Count", typeof(int));
            try
            {
                //Add list of all the unique item value to hashtable, which stores combination of key, value pair. 
                //And add duplicate item value in dupTable (DataTable)
                foreach (DataRow drow in dTable.Rows)
                {
                    // Keys are the cell objects, so all DBNull cells count as one repeated value.
                    if (hTable.Contains(drow[colName]))

                    {
                        // Single quotes are doubled so that the value stays a valid string literal
                        // in the Select filter expression.
                        string strExp = "code = '" + drow[colName].ToString().Replace("'", "''") + "'";
                        DataRow[] foundRows;
                        foundRows = dupTable.Select(strExp);
                        if (foundRows.Length == 0)
                        {
                            // The first repeat starts the count at 2, covering the earlier
                            // sighting and this one. Each later repeat adds 1.
                            dupTable.Rows.Add(new object[] { drow[colName], 2 });
                        }
                        else
                        {
                            foundRows[0]["Count"] = Convert.ToInt32(foundRows[0]["Count"]) + 1;
                        }
                    }

                    else
                        hTable.Add(drow[colName], string.Empty);
                }
            }
            catch (Exception ex)
            {
                // After an exception, the rows collected up to that point are still returned.
                txtToDt.WriteToLogFile("Error in ReturnDuplicateRow ", ex.Message);
            }
            return dupTable;
        }
    }
}
