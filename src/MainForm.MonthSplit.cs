using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.NetworkInformation;
using System.Web;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        private void splitFileMonthwise(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {
            FileStream fileStream;
            string textFull ="", textPartial="", md5 = "";

            txtToDt.WriteToLogFile("splitFileDaywise ", " called ");
            DataTable distData = new DataTable();
            distData = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);

            DateTime fromDate, toDate, tempDate;


            // FINYEARMONTH is parsed with the current culture; toDate is one day before the same
            // date a year later, e.g. 1 Apr 2023 gives 31 Mar 2024.
            fromDate = DateTime.Parse(FINYEARMONTH);
            toDate = fromDate.AddMonths(12).AddDays(-1);
            // A filename with no '.' makes IndexOf return -1, and Substring then throws.
            filename = filename.Substring(0, filename.IndexOf('.'));

            if (!Directory.Exists(VERIFIEDFOLDERPATH))
            {
                Directory.CreateDirectory(VERIFIEDFOLDERPATH);
            }

            // Because the loop runs while thru < toDate, a first-of-month start gives twelve
            // passes, the last starting one month before the year ends.
            // The months are chosen by date: the text voucherdate is in DISTDATEFORMAT (a bill in
            // dd/MM/yyyy), whose day-first text does not sort by date.
            distData.Columns.Add("DateStr", typeof(DateTime));
            foreach (DataRow dr in distData.Rows)
                dr["DateStr"] = DateTime.ParseExact(dr["voucherdate"].ToString(), new[] { DISTDATEFORMAT, "dd/MM/yyyy" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);

            for (DateTime thru = fromDate; thru < toDate; thru = thru.AddMonths(1))
            {
                // This is the last day of the month starting at thru, e.g. thru 1 Feb 2024 gives
                // 29 Feb 2024.
                tempDate = thru.AddMonths(1).AddDays(-1);
                // The date is written with '-' whatever the culture's date separator, as a '/'
                // would make a folder of the name.
                //check if the file exists
                if (!File.Exists(VERIFIEDFOLDERPATH + "\\" + filename + "_" + tempDate.Date.ToString("dd-MM-yyyy") + ".txt"))
                {
                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" + tempDate.Date.ToString("dd-MM-yyyy") + ".txt");
                }
                else
                {
                    File.Delete(VERIFIEDFOLDERPATH + "\\" + filename + "_" + tempDate.Date.ToString("dd-MM-yyyy") + ".txt");
                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" + tempDate.Date.ToString("dd-MM-yyyy") + ".txt");
                }

                streamWriter = new StreamWriter(fileStream);

                string filter = " DateStr >= #" + thru.Date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# and " +
                                " DateStr <= #" + tempDate.Date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "#";

                var dataView = new DataView(distData, filter, "DateStr", DataViewRowState.CurrentRows);
                DataTable distPartialData = dataView.ToTable();


                DataRow[] result = distPartialData.Select();
                foreach (DataRow row in result)
                {
                    for (int i = 0; i < dtCommon.Rows.Count; i++)
                    {
                        // Column i of the row is padded to the WIDTH in row i of dtCommon, so each
                        // row needs at least as many columns as dtCommon has rows, and WIDTH must
                        // parse as an int. PadRight never shortens a longer value.
                        textPartial += row[i].ToString().PadRight(int.Parse(dtCommon.Rows[i]["WIDTH"].ToString()));
                    }
                    streamWriter.WriteLine(textPartial);
                    // Lines are joined without line breaks so this text matches what ReadLine
                    // gives back below.
                    textFull += textPartial;
                    textPartial = "";
                }
                // Both streams are closed before File.Move so the file is not held open.
                streamWriter.Close();
                fileStream.Close();


                md5 = getMd5Hash(textFull);

                //rename the file with checksum
                string sourcefile = VERIFIEDFOLDERPATH + "\\" + filename + "_" + tempDate.Date.ToString("dd-MM-yyyy") + ".txt";
                string destfile = VERIFIEDFOLDERPATH + "\\" + filename + "_" + tempDate.Date.ToString("dd-MM-yyyy") + "_" + md5 + ".txt";
                // A run over the same data finds this month's file already under its checksum.
                File.Delete(destfile);
                File.Move(sourcefile, destfile);
                textFull = "";
                textPartial = "";

                //calculate the md5 from the file again
                StreamReader sr = File.OpenText(VERIFIEDFOLDERPATH +"\\"+filename + "_" + tempDate.Date.ToString("dd-MM-yyyy") + "_" + md5 + ".txt");

                while ((textPartial = sr.ReadLine()) != null)
                {
                    textFull += textPartial;
                }
                sr.Close();

                md5 = getMd5Hash(textFull);
                textFull = "";
            }
        }
        /// <returns>
        /// An <see cref="IEnumerable{DateTime}"/> that contains dates.
        /// </returns>
        public IEnumerable<DateTime> GetDateRange(DateTime from, DateTime thru)
        {
            // Only the date parts are compared, so times are ignored; nothing is yielded when from
            // is after thru.
            for (DateTime date = from.Date; date.Date <= thru.Date; date = date.AddDays(1))
            {
                yield return date;
            }
        }

        private void OnApplicationExit(Object sender, EventArgs e)
        {
            System.EventHandler handler = ApplicationExit;
            if (handler != null)
                handler(sender, e);
        }
    }
}
