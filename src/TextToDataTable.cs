/*
 * Loads distributor text files, fixed-width or delimited, into DataTables through the Jet OLE DB
 * text driver, and logs failures to text files. A caller first writes schema.ini into the file's
 * folder with one of the iniFileCreation methods, which names the columns and gives their types or
 * widths. It then reads the file with returnTable, returnTableUnicode, ReadCSVToTable or
 * ReadCSVToTableUNICODE, passing a Selection code that must pick the query matching that schema.
 * Every schema writer truncates schema.ini and writes a single section, so the read has to follow
 * the write for the same folder and file before another schema is written there. The readers trim
 * text, put a 1900-01-01 date in place of blank expiry values and turn apostrophes into double
 * backticks. EncryptXML and DecryptXML separately encrypt and restore a settings XML file in the
 * current directory with a caller-supplied Triple DES key.
 */
using System;
using System.Data;
using System.IO;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Data.Odbc;
using System.Globalization;
using System.Configuration;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace FileInspection
{
    /// <summary>
    /// Holds the log file names and the log writers used by the logging methods. The readers and
    /// schema writers pass nothing to each other in memory; they meet only through schema.ini on
    /// disk.
    /// </summary>
    class TextToDataTable
    {
        /// <summary>
        /// Built once when the instance is created, as "\InspectionLog_" plus the current day in
        /// yyyyMMdd digits plus ".txt", so an instance kept alive past midnight keeps writing to
        /// the file named for the day it was created. The leading backslash lets the name be
        /// appended straight to the Log folder path.
        /// </summary>
        string logFile = "\\InspectionLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
        /// <summary>
        /// Unlike logFile, this name carries no date, so the application log grows in one file
        /// across days.
        /// </summary>
        string strAppLogFile = "\\AppErrorLog.txt";
        /// <summary>
        /// Static, so every instance shares this handle; each log call assigns a fresh stream to it
        /// and closes it again in its finally block.
        /// </summary>
        private static FileStream writer;
        /// <summary>
        /// Left pointing at a closed writer after each log call; closing it a second time in a
        /// later finally block has no further effect.
        /// </summary>
        StreamWriter streamWriter;
        /// <summary>
        /// Recomputed from the executing assembly's folder on each log call, so logs land beside
        /// the program file rather than in the process's current directory.
        /// </summary>
        string workingDirectory = "";
        string logFilePath = "";

        /// <summary>
        /// Reads one fixed-width text file whose schema.ini section was written by a non-CSV
        /// iniFileCreation method, choosing the query by Selection. dirName is the folder the
        /// driver opens as its database, and fileName is the file inside it, used as the table
        /// name. The result is null when the connection cannot be opened, an empty or partly filled
        /// table when the query fails, and the filled table when a later step fails, because the
        /// table is assigned before Fill runs.
        /// </summary>
        public DataTable returnTable(string dirName, string fileName,string distid, string Selection, string DISTDATEFORMAT)
        {
            DataTable resultDt = null;
            string sqlStr;
            // mindate is 1 January 1900 written in the distributor's date format with invariant
            // culture: with DISTDATEFORMAT "dd/MM/yyyy" it is "01/01/1900", and with "yyyy-MM-dd"
            // it is "1900-01-01". The final transaction query puts it in place of blank expiry
            // values.
            DateTime mindatetime = new DateTime(1900, 1, 1);
            string mindate = mindatetime.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);
            
            try
            {
                // Jet treats the folder in Data Source as the database and reads schema.ini from
                // that same folder, so the section written for fileName decides the column names
                // the queries below can use. MaxScanRows=0 makes the driver scan the whole file
                // when it has to guess a column type.
                using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + dirName + ";Extended Properties=\"Text;MaxScanRows=0;\""))
                {
                    con.Open();
                    // The tests run in this order and the first match wins: an "AD" prefix or
                    // "RETAILER" anywhere, then "PR" or "PRODUCT", then the prefixes SU, BL, OS,
                    // CL and RT; anything else, such as IN, DN or OT, takes the transaction query.
                    // A value like "PRODUCT_RETAILER" therefore gets the retailer query. SU keeps
                    // a row only when code + name is not null, which under Jet's + fails when
                    // either field is null, and OS and CL drop rows without a code.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber, ltrim(rtrim(pincode)) as pincode, ltrim(rtrim(address)) as address  FROM [" + fileName + "]  ";
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(bpc)) as bpc,'1' as status FROM [" + fileName + "] ";
                    else if (Selection.StartsWith("SU"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber FROM [" + fileName + "] where code + name is not null ";
                    else if (Selection.StartsWith("BL"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(invoiceAmount)) as invoiceAmount,ltrim(rtrim(paymentmode)) as paymentmode,paymentrefno,FORMAT(paymentdate,'dd/MM/yyyy') as paymentdate,paymentamount,bankname,discountamount FROM [" + fileName + "]  ";
                    else if (Selection.StartsWith("OS"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code, Outstanding, OutstandingAsOnDate FROM [" + fileName + "] where code is not null ";
                    else if (Selection.StartsWith("CL"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code, ClosingStock, ClosingAsOnDate FROM [" + fileName + "] where code is not null ";
                    else if (Selection.StartsWith("RT"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '01/01/1900',  iif(expirydate='0         ', '01/01/1900', iif(expirydate='', '01/01/1900', iif(expirydate='  /  /    ', '01/01/1900', iif(expirydate='12:00:00 A', '01/01/1900', expirydate))))) as chalandate,packing,prst,remarks,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";
                    else
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '" + mindate + "',  iif(expirydate='0         ', '" + mindate + "', iif(expirydate='', '" + mindate + "', iif(expirydate='  /  /    ', '" + mindate + "', iif(expirydate='12:00:00 A', '" + mindate + "', expirydate))))) as chalandate,packing,prst,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";
                    // In the final query chalandate is expirydate unless expirydate is null, '0
                    // ', empty, '  /  /    ' or '12:00:00 A', in which case it becomes mindate.
                    // The three non-empty patterns are ten characters long, the width given to
                    // expirydate in the fixed-length schemas. For example, a field written as "  /
                    // /    " yields "01/01/1900" when DISTDATEFORMAT is dd/MM/yyyy. The RT query
                    // does the same with a literal '01/01/1900', so it ignores DISTDATEFORMAT, and
                    // lasteditdate is today's date from Jet's date().
                    using (OleDbDataAdapter da = new OleDbDataAdapter(sqlStr, con))
                    {
                        // Every Selection yields a table named "Customer", whatever kind of file
                        // was read.
                        resultDt = new DataTable("Customer");
                        // Fill uses the connection already opened above and leaves it open, since
                        // it was open when Fill began.
                        da.Fill(resultDt);
                    }
                    // The rows are held in memory, so the edits below need no connection.
                    con.Close();
                     
                    // Apostrophes are replaced only for retailer, product and transaction
                    // selections, chosen with the same tests that picked the query. The loops name
                    // columns of particular queries, so a change to a query's column list must be
                    // matched here, or the column lookups throw after resultDt is already
                    // assigned.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                    {
                        foreach (DataRow drretailer in resultDt.Rows)
                        {
                            // Each apostrophe becomes two backticks, so "A'B" reads "A``B".
                            // ToString turns a DBNull field into an empty string, so a null code
                            // comes back as empty text rather than null.
                            drretailer["code"] = drretailer["code"].ToString().Replace("'", "``");
                            drretailer["name"] = drretailer["name"].ToString().Replace("'", "``");
                            drretailer["address"] = drretailer["address"].ToString().Replace("'", "``");
                        }
                    }
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                    {
                        foreach (DataRow drproduct in resultDt.Rows)
                        {
                            drproduct["code"] = drproduct["code"].ToString().Replace("'", "``");
                            drproduct["name"] = drproduct["name"].ToString().Replace("'", "``");
                        }
                    }
                    else if (Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") || Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT"))
                    {
                        // Used for transaction selections: those with the prefixes IN, DN or OT,
                        // or with SALE, PURCHASE or ADJUSTMENT anywhere in Selection. The four
                        // columns edited here exist in both the RT and final queries.
                        foreach (DataRow drsale in resultDt.Rows)
                        {
                            drsale["vendorcode"] = drsale["vendorcode"].ToString().Replace("'", "``");
                            drsale["productcode"] = drsale["productcode"].ToString().Replace("'", "``");
                            drsale["Vouchernumber"] = drsale["Vouchernumber"].ToString().Replace("'", "``");
                            drsale["chalannumber"] = drsale["chalannumber"].ToString().Replace("'", "``");
                        }
                    }
                    // Marks the edited rows Unchanged again, so GetChanges or an adapter Update on
                    // this table sees no pending changes from the replacements.
                    resultDt.AcceptChanges();
                }
            }
            catch (Exception E)
            {
                // Only the exception message is logged, not its type or stack trace, and the
                // method goes on to return whatever resultDt holds.
                WriteToLogFile("inside  returnTable exception ", E.Message);
            }
           

            return resultDt;
        }

        /// <summary>
        /// This works like returnTable, but the connection reads the file as UNICODE and the BL
        /// branch drops rows with no voucher number and returns paymentdate as yyyy-mm-dd, keeping
        /// Voucherdate as written, as the bill split reads it. In Jet's FORMAT, "mm" is the month.
        /// Note that there is no MaxScanRows setting, so type guessing uses the driver's default
        /// row scan.
        /// </summary>
        public DataTable returnTableUnicode(string dirName, string fileName, string distid, string Selection, string DISTDATEFORMAT)
        {
            // The same 1900-01-01 value as in returnTable, used by the final transaction query.
            DataTable resultDt = null;
            string sqlStr;
            DateTime mindatetime = new DateTime(1900, 1, 1);
            string mindate = mindatetime.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);

            try
            {
                // Apart from CharacterSet, the driver finds the columns through the same
                // schema.ini section that returnTable would use.
                using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + dirName + ";Extended Properties=\"Text;CharacterSet=UNICODE;\""))
                {
                con.Open();
                // Apart from BL, every query here has the same text as in returnTable. A column
                // change made in one reader has to be copied into the other for both to return the
                // same shape, and the loops below depend on the same column names.
                if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                    sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber, ltrim(rtrim(pincode)) as pincode, ltrim(rtrim(address)) as address  FROM [" + fileName + "]  ";
                else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                    sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(bpc)) as bpc,'1' as status FROM [" + fileName + "] ";
                else if (Selection.StartsWith("SU"))
                    sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber FROM [" + fileName + "] where code + name is not null ";
                else if (Selection.StartsWith("BL"))
                    sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(invoiceAmount)) as invoiceAmount,ltrim(rtrim(paymentmode)) as paymentmode,paymentrefno,FORMAT(paymentdate,'yyyy-mm-dd') as paymentdate,paymentamount,bankname,discountamount FROM [" + fileName + "] where vouchernumber is not null ";
                else if (Selection.StartsWith("OS"))
                    sqlStr = "SELECT ltrim(rtrim(code)) as code, Outstanding, OutstandingAsOnDate FROM [" + fileName + "] where code is not null ";
                else if (Selection.StartsWith("CL"))
                    sqlStr = "SELECT ltrim(rtrim(code)) as code, ClosingStock, ClosingAsOnDate FROM [" + fileName + "] where code is not null ";
                else if (Selection.StartsWith("RT"))
                    sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '01/01/1900',  iif(expirydate='0         ', '01/01/1900', iif(expirydate='', '01/01/1900', iif(expirydate='  /  /    ', '01/01/1900', iif(expirydate='12:00:00 A', '01/01/1900', expirydate))))) as chalandate,packing,prst,remarks,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";
                else
                    sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '" + mindate + "',  iif(expirydate='0         ', '" + mindate + "', iif(expirydate='', '" + mindate + "', iif(expirydate='  /  /    ', '" + mindate + "', iif(expirydate='12:00:00 A','" + mindate + "', expirydate))))) as chalandate,packing,prst,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";
                using (OleDbDataAdapter da = new OleDbDataAdapter(sqlStr, con))
                {
                    // Named "Customer" like returnTable's result.
                    resultDt = new DataTable("Customer");
                    da.Fill(resultDt);
                }
                con.Close();

                // Same replacement rules as returnTable, chosen by the same Selection tests.
                if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                {
                    foreach (DataRow drretailer in resultDt.Rows)
                    {
                        drretailer["code"] = drretailer["code"].ToString().Replace("'", "``");
                        drretailer["name"] = drretailer["name"].ToString().Replace("'", "``");
                        drretailer["address"] = drretailer["address"].ToString().Replace("'", "``");
                    }
                }
                else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                {
                    foreach (DataRow drproduct in resultDt.Rows)
                    {
                        drproduct["code"] = drproduct["code"].ToString().Replace("'", "``");
                        drproduct["name"] = drproduct["name"].ToString().Replace("'", "``");
                    }
                }
                else if (Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") || Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT"))
                {
                    foreach (DataRow drsale in resultDt.Rows)
                    {
                        drsale["vendorcode"] = drsale["vendorcode"].ToString().Replace("'", "``");
                        drsale["productcode"] = drsale["productcode"].ToString().Replace("'", "``");
                        drsale["Vouchernumber"] = drsale["Vouchernumber"].ToString().Replace("'", "``");
                        drsale["chalannumber"] = drsale["chalannumber"].ToString().Replace("'", "``");
                    }
                }
                // Same reset of row states as in returnTable.
                resultDt.AcceptChanges();
                }
            }
            catch (Exception E)
            {
                // The entry carries the label "inside  iniFileCreationAD exception", the label the
                // AD and SU schema writers also use, so a log search for this reader's failures
                // has to use that text.
                WriteToLogFile("inside  iniFileCreationAD exception ", E.Message);
            }
             
            return resultDt;
        }


       
        /// <summary>
        /// Writes a fixed-length product layout of code 10, name 100, bpc 3 and status 10
        /// characters, so each record is 123 characters. The readers select '1' as status, so
        /// whatever the file holds in the status field does not reach the result.
        /// </summary>
        public void iniFileCreationPR(string dirName, string filenm)
        {
            // FileMode.Create truncates an existing schema.ini, so only this one section remains
            // afterwards. There is no catch here, so an I/O failure such as an unwritable folder
            // propagates to the caller.
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    // The section name must equal the file name the reader later passes, since the
                    // driver applies a section only to the file it names.
                    Sw.WriteLine("[" + filenm + "]");
                    // The first line of the file is data, not column names.
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=FixedLength ");
                    // Tells the driver to parse text in DateTime columns day first; this layout
                    // declares no DateTime column.
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=code Text Width 10");
                    Sw.WriteLine("Col2=name Text Width 100");
                    Sw.WriteLine("Col3=bpc Double Width 3");
                    Sw.WriteLine("Col4=status Double Width 10");
                    // Closing the writer flushes the section to disk before a reader opens
                    // schema.ini. The using blocks would dispose both objects anyway, and repeat
                    // Close or Dispose calls have no further effect.
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }
        /// <summary>
        /// Delimited version of the product layout: the same four columns, split on delimiter
        /// instead of by width. With delimiter "|" the format line reads Format=Delimited(|). The
        /// status column is declared, but as in the fixed layout the readers replace it with '1'.
        /// </summary>
        public void iniFileCreationPRCSV(string dirName, string filenm,string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited("+delimiter+")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=code Text");
                    Sw.WriteLine("Col2=name Text");
                    Sw.WriteLine("Col3=bpc Double");
                    Sw.WriteLine("Col4=status Double");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }
        /// <summary>
        /// Fixed-length outstanding layout of code 10, outstanding 20 and outstandingasondate 10
        /// characters, 40 per record. The date stays Text, so the readers return it as written
        /// instead of parsing it with DateTimeFormat. Jet matches column names without regard to
        /// case, so the readers' Outstanding and OutstandingAsOnDate find these columns.
        /// </summary>
        public void iniFileCreationOS(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=FixedLength ");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=code Text Width 10");
                    Sw.WriteLine("Col2=outstanding Double Width 20");

                    Sw.WriteLine("Col3=outstandingasondate Text Width 10");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }

        /// <summary>
        /// Fixed-length closing stock layout of code, ClosingStock and ClosingAsOnDate at ten
        /// characters each, 30 per record. The as-on date is kept as text, like the outstanding
        /// date.
        /// </summary>
        public void iniFileCreationCL(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=FixedLength ");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=code Text Width 10");
                    Sw.WriteLine("Col2=ClosingStock Double Width 10");

                    Sw.WriteLine("Col3=ClosingAsOnDate Text Width 10");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }
        /// <summary>
        /// Delimited closing stock layout with the same three columns and types as the fixed one,
        /// without the widths.
        /// </summary>
        public void iniFileCreationCLCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=code Text");
                    Sw.WriteLine("Col2=ClosingStock Double");

                    Sw.WriteLine("Col3=ClosingAsOnDate Text");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }
        /// <summary>
        /// Delimited outstanding layout; as in the fixed one, outstanding is numeric and the as-on
        /// date is text.
        /// </summary>
        public void iniFileCreationOSCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=code Text");
                    Sw.WriteLine("Col2=outstanding Double");
                    Sw.WriteLine("Col3=outstandingasondate Text");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }
        /// <summary>
        /// Fixed-length layout for IN-style transaction files: eight ten-character fields, then
        /// packing 3 and prst 10, giving 93 characters per record. salequantity and freequantity
        /// are Text here but Double in the delimited and RT layouts, so a fixed-length IN read
        /// returns the quantities as written. expirydate is the column the readers turn into
        /// chalandate.
        /// </summary>
        public void iniFileCreationIN(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=FixedLength ");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    Sw.WriteLine("Col2=Voucherdate Text Width 10");
                    Sw.WriteLine("Col3=vendorcode Text Width 10");
                    Sw.WriteLine("Col4=productcode Text Width 10");
                    Sw.WriteLine("Col5=salequantity Text Width 10");
                    Sw.WriteLine("Col6=freequantity Text Width 10");
                   
                      Sw.WriteLine("Col7=chalannumber Text Width 10");
                     Sw.WriteLine("Col8=expirydate Text Width 10");
                     Sw.WriteLine("Col9=packing Double Width 3");
                     Sw.WriteLine("col10=prst Double width 10");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }
        /// <summary>
        /// Delimited transaction layout. Because quantities are Double here, the ReadCSVToTable
        /// transaction query can format them, so 12.5 comes back as "12.5000" and a prst of 7 as
        /// "7.00".
        /// </summary>
        public void iniFileCreationINCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text");
                    Sw.WriteLine("Col2=Voucherdate Text");
                    Sw.WriteLine("Col3=vendorcode Text");
                    Sw.WriteLine("Col4=productcode Text");
                    Sw.WriteLine("Col5=salequantity Double");
                    Sw.WriteLine("Col6=freequantity Double");
                    Sw.WriteLine("Col7=chalannumber Text");
                    Sw.WriteLine("Col8=expirydate Text");
                    Sw.WriteLine("Col9=packing Double");
                    Sw.WriteLine("col10=prst Double");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }


        }
        /// <summary>
        /// Fixed-length RT layout: the IN columns with Double quantities plus remarks at 150,
        /// giving 243 characters per record. The RT queries select remarks, so this layout has to
        /// be the one written before a fixed-length RT read.
        /// </summary>
        public void iniFileCreationRT(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=FixedLength ");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    Sw.WriteLine("Col2=Voucherdate Text Width 10");
                    Sw.WriteLine("Col3=vendorcode Text Width 10");
                    Sw.WriteLine("Col4=productcode Text Width 10");
                    Sw.WriteLine("Col5=salequantity Double Width 10");
                    Sw.WriteLine("Col6=freequantity Double Width 10");
                     Sw.WriteLine("Col7=chalannumber Text Width 10");
                     Sw.WriteLine("Col8=expirydate Text Width 10");
                     Sw.WriteLine("Col9=packing Double Width 3");
                     Sw.WriteLine("col10=prst Double width 10");
                    Sw.WriteLine("col11=remarks Text width 150");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Delimited RT layout with the same eleven columns and types as the fixed one, without the
        /// widths.
        /// </summary>
        public void iniFileCreationRTCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text");
                    Sw.WriteLine("Col2=Voucherdate Text");
                    Sw.WriteLine("Col3=vendorcode Text");
                    Sw.WriteLine("Col4=productcode Text");
                    Sw.WriteLine("Col5=salequantity Double");
                    Sw.WriteLine("Col6=freequantity Double");
                    Sw.WriteLine("Col7=chalannumber Text");
                    Sw.WriteLine("Col8=expirydate Text");
                    Sw.WriteLine("Col9=packing Double");
                    Sw.WriteLine("col10=prst Double");
                    Sw.WriteLine("col11=remarks Text");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Fixed-length bill layout: nine fields of ten characters except bankname at 100, giving
        /// 180 characters per record. paymentdate is the one DateTime column and is parsed day
        /// first through DateTimeFormat, which is what lets the BL queries call FORMAT on it. The
        /// amounts stay text.
        /// </summary>
        public void iniFileCreationBILL(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=FixedLength ");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    Sw.WriteLine("Col2=Voucherdate Text Width 10");
                    Sw.WriteLine("Col3=invoiceAmount Text Width 10");
                    Sw.WriteLine("Col4=paymentmode Text Width 10");
                    Sw.WriteLine("Col5=paymentrefno Text Width 10");
                    Sw.WriteLine("Col6=paymentdate DateTime Width 10");
                    Sw.WriteLine("Col7=paymentamount Text Width 10");
                    Sw.WriteLine("Col8=bankname Text Width 100");
                    Sw.WriteLine("Col9=discountamount Text Width 10");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Delimited bill layout. Unlike the fixed one, Voucherdate is DateTime as well as
        /// paymentdate, so both are parsed day first and Voucherdate comes back as a date value
        /// rather than text.
        /// </summary>
        public void iniFileCreationBILLCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text");
                    Sw.WriteLine("Col2=Voucherdate DateTime");
                    Sw.WriteLine("Col3=invoiceAmount Text");
                    Sw.WriteLine("Col4=paymentmode Text");
                    Sw.WriteLine("Col5=paymentrefno Text");
                    Sw.WriteLine("Col6=paymentdate DateTime");
                    Sw.WriteLine("Col7=paymentamount Text");
                    Sw.WriteLine("Col8=bankname Text");
                    Sw.WriteLine("Col9=discountamount Text");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Fixed-length DN layout: the IN layout with chalannumber widened to 15, giving 98
        /// characters per record, and every field after chalannumber starts five characters later
        /// than in an IN file.
        /// </summary>
        public void iniFileCreationDN(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=FixedLength ");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    Sw.WriteLine("Col2=Voucherdate Text Width 10");
                    Sw.WriteLine("Col3=vendorcode Text Width 10");
                    Sw.WriteLine("Col4=productcode Text Width 10");
                    Sw.WriteLine("Col5=salequantity Text Width 10");
                    Sw.WriteLine("Col6=freequantity Text Width 10");
                    Sw.WriteLine("Col7=chalannumber Text Width 15");
                    Sw.WriteLine("Col8=expirydate Text Width 10");
                    Sw.WriteLine("Col9=packing Double Width 3");
                    Sw.WriteLine("col10=prst Double width 10");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Delimited DN layout; its columns and types match the delimited IN layout.
        /// </summary>
        public void iniFileCreationDNCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text");
                    Sw.WriteLine("Col2=Voucherdate Text");
                    Sw.WriteLine("Col3=vendorcode Text");
                    Sw.WriteLine("Col4=productcode Text");
                    Sw.WriteLine("Col5=salequantity Double");
                    Sw.WriteLine("Col6=freequantity Double");
                    Sw.WriteLine("Col7=chalannumber Text");
                    Sw.WriteLine("Col8=expirydate Text");
                    Sw.WriteLine("Col9=packing Double");
                    Sw.WriteLine("col10=prst Double");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Delimited layout for CP reads: the DN columns plus itemname and erpcode, the two extra
        /// fields the CP queries select. Only the two CSV readers have a CP query, so this layout
        /// pairs with ReadCSVToTable or ReadCSVToTableUNICODE.
        /// </summary>
        public void iniFileCreationCOMDNCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter Sw = new StreamWriter(fs))
                {
                    Sw.WriteLine("[" + filenm + "]");
                    Sw.WriteLine("ColNameHeader=False");
                    Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    Sw.WriteLine("Col1=Vouchernumber Text");
                    Sw.WriteLine("Col2=Voucherdate Text");
                    Sw.WriteLine("Col3=vendorcode Text");
                    Sw.WriteLine("Col4=productcode Text");
                    Sw.WriteLine("Col5=salequantity Double");
                    Sw.WriteLine("Col6=freequantity Double");
                    Sw.WriteLine("Col7=chalannumber Text");
                    Sw.WriteLine("Col8=expirydate Text");
                    Sw.WriteLine("Col9=packing Double");
                    Sw.WriteLine("col10=prst Double");
                    Sw.WriteLine("Col11=itemname Text");
                    Sw.WriteLine("col12=erpcode Text");
                    Sw.Close();
                    Sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Fixed-length retailer layout of code 10, name 115, licencetype 10, licncenumber 10,
        /// pincode 7 and address 150, giving 302 characters per record. Unlike the product, stock,
        /// bill and transaction writers, this one catches and logs exceptions. A failed write
        /// therefore returns normally, and the following read runs against whatever schema.ini is
        /// left there.
        /// </summary>
        public void iniFileCreationAD(string dirName, string filenm)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter Sw = new StreamWriter(fs))
                    {
                        Sw.WriteLine("[" + filenm + "]");
                        Sw.WriteLine("ColNameHeader=False");
                        Sw.WriteLine("Format=FixedLength ");
                        Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        Sw.WriteLine("Col1=code Text Width 10");
                        Sw.WriteLine("Col2=name Text Width 115");
                        Sw.WriteLine("Col3=licencetype Text Width 10");
                        Sw.WriteLine("Col4=licncenumber Text Width 10");
                        Sw.WriteLine("Col5=pincode Text Width 7");
                        Sw.WriteLine("Col6=address Text Width 150");
                       
                        Sw.Close();
                        Sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception E)
            {
                WriteToLogFile("inside  iniFileCreationAD exception ", E.Message);
            }


        }
        /// <summary>
        /// Delimited retailer layout with an extra location field third, between name and
        /// licencetype, which the fixed layout lacks. ReadCSVToTable appends location to name, and
        /// ReadCSVToTableUNICODE returns it as its own column. The returnTable retailer query does
        /// not select it.
        /// </summary>
        public void iniFileCreationADCSV(string dirName, string filenm, string delimiter)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter Sw = new StreamWriter(fs))
                    {
                        Sw.WriteLine("[" + filenm + "]");
                        Sw.WriteLine("ColNameHeader=False");
                        Sw.WriteLine("Format=Delimited(" + delimiter + ")");
                        Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        Sw.WriteLine("Col1=code Text");
                        Sw.WriteLine("Col2=name Text");
                        Sw.WriteLine("Col3=location Text");
                        Sw.WriteLine("Col4=licencetype Text");
                        Sw.WriteLine("Col5=licncenumber Text");
                        Sw.WriteLine("Col6=pincode Text");
                        Sw.WriteLine("Col7=address Text");
                        Sw.Close();
                        Sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception E)
            {
                WriteToLogFile("inside  iniFileCreationAD exception ", E.Message);
            }


        }

        /// <summary>
        /// Fixed-length layout used by SU reads: code 10, name 40, licencetype 10 and licncenumber
        /// 10, giving 70 characters per record. Errors are caught and logged under the AD label.
        /// </summary>
        public void iniFileCreationSU(string dirName, string filenm)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter Sw = new StreamWriter(fs))
                    {
                        Sw.WriteLine("[" + filenm + "]");
                        Sw.WriteLine("ColNameHeader=False");
                        Sw.WriteLine("Format=FixedLength ");
                        Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        Sw.WriteLine("Col1=code Text Width 10");
                        Sw.WriteLine("Col2=name Text Width 40");
                        Sw.WriteLine("Col3=licencetype Text Width 10");
                        Sw.WriteLine("Col4=licncenumber Text Width 10");
                        Sw.Close();
                        Sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception E)
            {
                WriteToLogFile("inside  iniFileCreationAD exception ", E.Message);
            }


        }
        /// <summary>
        /// Delimited counterpart of the SU layout, with the same four text columns and errors
        /// logged the same way.
        /// </summary>
        public void iniFileCreationSUCSV(string dirName, string filenm, string delimiter)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter Sw = new StreamWriter(fs))
                    {
                        Sw.WriteLine("[" + filenm + "]");
                        Sw.WriteLine("ColNameHeader=False");
                        Sw.WriteLine("Format=Delimited("+delimiter+")");
                        Sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        Sw.WriteLine("Col1=code Text");
                        Sw.WriteLine("Col2=name Text");
                        Sw.WriteLine("Col3=licencetype Text");
                        Sw.WriteLine("Col4=licncenumber Text");
                        Sw.Close();
                        Sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception E)
            {
                WriteToLogFile("inside  iniFileCreationAD exception ", E.Message);
            }


        }


        /// <summary>
        /// Appends one line to the daily log in a Log folder beside the program, after a database
        /// lookup. The line reads "&lt;DateTime.Now&gt; : &lt;FunctionName&gt; ###
        /// &lt;message&gt;", with the time in the current culture's default format; for example,
        /// ("ReadCSVToTable Error ", "File not found") gives "... : ReadCSVToTable Error  ### File
        /// not found". Any failure, from the settings lookup to the write, is caught and discarded,
        /// so the caller never sees an exception from here and the line is then not written.
        /// </summary>
        public void WriteToLogFile(string FunctionName, string message)
        {

            OdbcConnection mscon, con;
            try
            {
                    workingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);




                string SecondaryConnection, exepath;
                SecondaryConnection = "";
                exepath = "";
                // AppSettings returns null for an absent key, so ToString throws here, the catch
                // takes over and nothing is logged. The ConnectionString key therefore has to
                // exist for any log line to be written.
                SecondaryConnection = ConfigurationSettings.AppSettings["ConnectionString"].ToString();
                // An empty setting skips the database and goes straight to the file.
                if (SecondaryConnection != "")
                {
                    // This ODBC connection is opened on every log call before the file is touched.
                    // If it cannot open or the SETTINGS query fails, control jumps to the catch
                    // and the log line is not written.
                    using (con = new OdbcConnection(SecondaryConnection))
                    {
                        con.Open();
                        OdbcCommand cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IFIToolEXEPath'", con);
                        object res = cmd.ExecuteScalar();
                        // ExecuteScalar returns null when the query finds no row and DBNull for a
                        // null NAME; in either case exepath stays empty.
                        if (res != null && res != DBNull.Value)
                        {
                            exepath = res.ToString();

                        }
                        con.Close();
                    }
                }
                string traceMail = "";
                // Both branches create the Log folder if needed and write the same line to the
                // same path.
                if (workingDirectory != "")
                { 
                    // The Exists check avoids calling CreateDirectory when Log is already there;
                    // CreateDirectory would also create absent parent folders.
                    if (!Directory.Exists(workingDirectory + "\\Log"))
                    {
                        Directory.CreateDirectory(workingDirectory + "\\Log");
                    }

                    // A new file is created; an existing one is opened for appending with
                    // FileShare.ReadWrite, so other handles can read or write it while this line
                    // is written.
                    if (!System.IO.File.Exists(workingDirectory + "\\Log" + logFile))
                    {
                        writer = System.IO.File.Create(workingDirectory + "\\Log" + logFile);
                    }
                    else
                    {
                        writer = System.IO.File.Open(workingDirectory + "\\Log" + logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                    // StreamWriter writes UTF-8 by default.
                    streamWriter = new StreamWriter(writer);
                    streamWriter.WriteLine(DateTime.Now + " : " + FunctionName + " ### " + message);

                }
                else
                {
                    if (!Directory.Exists(workingDirectory + "\\Log"))
                    {
                        Directory.CreateDirectory(workingDirectory + "\\Log");
                    }
                    if (!System.IO.File.Exists(workingDirectory + "\\Log" + logFile))
                    {
                        writer = System.IO.File.Create(workingDirectory + "\\Log" + logFile);
                    }
                    else
                    {
                        writer = System.IO.File.Open(workingDirectory + "\\Log" + logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                
                streamWriter = new StreamWriter(writer);
                streamWriter.WriteLine(DateTime.Now + " : " + FunctionName + " ### " + message);
                }
                
            }
            catch (Exception E)
            {
                // The exception is discarded here, so logging never throws back into the caller's
                // own catch block.
                string exc;
                exc = E.Message;
            }
            finally
            {


                // StreamWriter.Close also closes the FileStream under it, so writer.Close
                // afterwards has no further effect. If this call failed early, both fields may
                // still hold a previous call's closed objects, and closing those again is
                // harmless.
                if (streamWriter != null)
                    streamWriter.Close();
                if (writer != null)
                    writer.Close();




            }
        }


        /// <summary>
        /// Same steps as WriteToLogFile without the database lookup, writing to Log\AppErrorLog.txt
        /// with the same "time : name ### message" shape. It does not depend on the
        /// ConnectionString setting.
        /// </summary>
        public void WriteToAppLogFile(string FunctionName, string message)
        {


            try
            {
               
                    workingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);




                string SecondaryConnection;
                SecondaryConnection = "";
            


                if (!Directory.Exists(workingDirectory + "\\Log"))
                {
                    Directory.CreateDirectory(workingDirectory + "\\Log");
                }
                // Same create-or-append choice as the daily log, with the file shared for reading
                // and writing when appending.
                if (!System.IO.File.Exists(workingDirectory + "\\Log" + strAppLogFile))
                {
                    writer = System.IO.File.Create(workingDirectory + "\\Log" + strAppLogFile);
                }
                else
                {
                    writer = System.IO.File.Open(workingDirectory + "\\Log" + strAppLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }
                streamWriter = new StreamWriter(writer);
                streamWriter.WriteLine(DateTime.Now + " : " + FunctionName + " ### " + message);
          
            }
            catch (Exception E)
            {
                // Failures are swallowed here too, so the caller never sees an exception from this
                // method.
                string exc;
                exc = E.Message;
            }
            finally
            {
                
                // Closing the StreamWriter also closes the stream under it; a second Close on
                // either has no effect.
                if (streamWriter != null)
                    streamWriter.Close();
                if (writer != null)
                    writer.Close();
            }
                
        }

        // Encrypted the XML document using the
        // EncryptedXML class and replace the
        // the document element with the encrypted
        // data.
        public void EncryptXML(TripleDES tdes)
        {
            // Reads DistSettings.xml from the process's current directory, which can differ from
            // the program folder the logs use, and writes the encrypted copy there as encxml.xml,
            // leaving the source untouched. The root element must be DistSettings; the whole
            // element, tags included, is encrypted and replaced. No key name or KeyInfo is
            // written, so DecryptXML needs a TripleDES object holding the same key.
            try
            {
                // Create a new XML document from the file content.
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // refers to.
                xmldoc.XmlResolver = null;

                // Load an XML file into the XmlDocument object.
                xmldoc.Load(".\\DistSettings.xml");

                // Create an EncryptedXml object using the XmlDocument object.
                EncryptedXml eXml = new EncryptedXml(xmldoc);

                // Create an EncryptedData using the whole DistSettings element, which the
                // EncryptedData below replaces and decryption puts back.
                Byte[] encryptedData = eXml.EncryptData(xmldoc.SelectSingleNode("/DistSettings") as XmlElement, tdes, false);

                // Create an EncryptedData object.
                EncryptedData encData = new EncryptedData();

                // Set the EncryptionMethod property of the EncryptedData 
                // object to Triple DES.
                encData.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#tripledes-cbc");

                // Set the type of the encrypted content
                encData.Type = "http://www.w3.org/2001/04/xmlenc#Element";


                // Set the CipherValue property to encrypted Data
                encData.CipherData = new CipherData();
                // EncryptData puts the IV in front of the cipher text, so these bytes carry both
                // and DecryptData can recover the IV from them.
                encData.CipherData.CipherValue = encryptedData;

                // Replace the root element of the XmlDocument object
                // with the encrypted data.
                EncryptedXml.ReplaceElement(xmldoc.SelectSingleNode("/DistSettings") as XmlElement, encData, false);

                // An existing encxml.xml is overwritten.
                xmldoc.Save(".\\encxml.xml");

            }
            catch (CryptographicException e)
            {
                // Only CryptographicException is caught and printed to standard output; file,
                // parse and null-element errors propagate to the caller.
                Console.WriteLine(e.ToString());
            }

        }

        // Replace the  
        // encrypted data with the plain text data.
        public void DecryptXML(TripleDES tdes)
        {
            // Reads encxml.xml from the current directory, so EncryptXML must have run there
            // first, and writes the restored document to decxml.xml, leaving encxml.xml unchanged.
            // Only the first EncryptedData element is decrypted. If there is none, the indexer
            // yields null and LoadXml throws an exception that is not caught here.
            try
            {
                // Create a new XML document.
                XmlDocument encryptedXmlDocument = new XmlDocument();
                // As in EncryptXML, no external resources are fetched during Load.
                encryptedXmlDocument.XmlResolver = null;

                // Load an XML file into the XmlDocument object.
                encryptedXmlDocument.Load(".\\encxml.xml");

                // Find the EncryptedData element in the XmlDocument.
                XmlElement encryptedElement = (XmlElement)encryptedXmlDocument.GetElementsByTagName("EncryptedData")[0];

                // Create an EncryptedData object and populate it.
                EncryptedData edElement = new EncryptedData();
                // LoadXml reads EncryptionMethod and CipherValue; the cipher value still carries
                // the IV that EncryptData put in front of it.
                edElement.LoadXml(encryptedElement);

                // Create an EncryptedXml object.
                EncryptedXml exml = new EncryptedXml();

                // Decrypt the element using the symmetric key.
                Byte[] rgbOutput = exml.DecryptData(edElement, tdes);

                // Replace the encryptedData element with the plaintext XML element.
                exml.ReplaceData(encryptedElement, rgbOutput);

                // ReplaceData above swapped the EncryptedData element for the decrypted
                // DistSettings element, so this file has the original structure again.
                encryptedXmlDocument.Save(".\\decxml.xml");

            }
            catch (CryptographicException e)
            {
                // Decryption errors raised as CryptographicException are printed and not rethrown,
                // so the caller cannot tell from the return that decxml.xml was not written.
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Reads a delimited file with no header through the schema.ini written by the *CSV
        /// methods. It returns null on any failure, after logging the error.
        /// </summary>
        public DataTable ReadCSVToTable(string path, string fileName, string Selection, string DISTDATEFORMAT)
        {

            // Assigned only after every step below succeeds.
            DataTable resultDt = null;
            try
            {

                string sqlStr;
                string strConnString = string.Empty;
                // Same 1900-01-01 value in DISTDATEFORMAT as in returnTable, used by the CP and
                // final queries.
                DateTime mindatetime = new DateTime(1900, 1, 1);
                string mindate = mindatetime.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);
                // The schema.ini section written for fileName supplies the column names the
                // queries use; HDR=NO agrees with its ColNameHeader=False.
                strConnString = 
                      "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Extended Properties='text;HDR=NO;FMT=Delimited';";



                using (OleDbConnection CON = new OleDbConnection(strConnString))
                {
                    if (CON.State == ConnectionState.Open)
                        CON.Close();
                    // Opening fails here when path is not a reachable folder, and control goes to
                    // the catch with resultDt still null.
                    CON.Open();
                     
                    // Branch order as in returnTable, plus a CP branch that needs the itemname and
                    // erpcode columns of the CP layout. The retailer query joins location onto
                    // name with a space when location is not blank: "Shop A" with location "North"
                    // becomes "Shop A North", and with a blank or null location stays "Shop A".
                    // The CP and final queries also map '12:00:00 AM' and '0' to mindate. The
                    // final query formats quantities to four decimals and expirydate as
                    // yyyy-MM-dd.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) + iif(ltrim(rtrim(location)) is null, '', iif(ltrim(rtrim(location))='', '', ' '+ ltrim(rtrim(location)))) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber, ltrim(rtrim(pincode)) as pincode, ltrim(rtrim(address)) as address  FROM [{0}]  ";
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(bpc)) as bpc,'1' as status FROM [{0}] ";
                    else if (Selection.StartsWith("SU"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber FROM [{0}] where code + name is not null ";
                    else if (Selection.StartsWith("BL"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(invoiceAmount)) as invoiceAmount,ltrim(rtrim(paymentmode)) as paymentmode,paymentrefno,FORMAT(paymentdate,'dd/MM/yyyy') as paymentdate,paymentamount,bankname,discountamount FROM [{0}]  ";
                    else if (Selection.StartsWith("OS"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code, Outstanding, OutstandingAsOnDate FROM [{0}] where code is not null ";
                    else if (Selection.StartsWith("CL"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code, ClosingStock, ClosingAsOnDate FROM [{0}] where code is not null ";
                    else if (Selection.StartsWith("RT"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '01/01/1900',  iif(expirydate='0         ', '01/01/1900', iif(expirydate='', '01/01/1900', iif(expirydate='  /  /    ', '01/01/1900', iif(expirydate='12:00:00 A', '01/01/1900', expirydate))))) as chalandate,packing,prst,remarks,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [{0}]  ";
                    else if (Selection.StartsWith("CP"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '" + mindate + "',  iif(expirydate='0         ', '" + mindate + "', iif(expirydate='', '" + mindate + "', iif(expirydate='  /  /    ', '" + mindate + "', iif(expirydate='12:00:00 A', '" + mindate + "', iif(expirydate='12:00:00 AM', '" + mindate + "', iif(expirydate='0', '" + mindate + "', expirydate))))))) as chalandate,packing,prst,itemname,erpcode,format(expirydate,'dd/MM/yyyy') as expirydate,date() as lasteditdate FROM [{0}]  ";

                    else
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,format(salequantity,'0.0000') as salequantity,format(freequantity,'0.0000') as freequantity,chalannumber,iif(expirydate is null , '" + mindate + "',  iif(expirydate='0         ', '" + mindate + "', iif(expirydate='', '" + mindate + "', iif(expirydate='  /  /    ', '" + mindate + "', iif(expirydate='12:00:00 A', '" + mindate + "', iif(expirydate='12:00:00 AM', '" + mindate + "', iif(expirydate='0', '" + mindate + "', expirydate))))))) as chalandate,packing,format(prst,'0.00') as prst,format(expirydate,'yyyy-MM-dd') as expirydate,format(date(),'yyyy-MM-dd') as lasteditdate FROM [{0}]  ";


                    // string.Format puts fileName into {0}; any literal brace added to a query
                    // must be doubled, or Format throws.
                    string createQuery = string.Format(sqlStr, fileName);
                    // Built from the connection string rather than CON, so the adapter opens and
                    // closes a separate connection of its own for Fill; CON stays open until the
                    // using block ends.
                    OleDbDataAdapter dbAdapter = new OleDbDataAdapter(createQuery, strConnString);
                    // A timeout of 0 removes the command time limit, so Fill waits however long a
                    // large file takes.
                    dbAdapter.SelectCommand.CommandTimeout = 0;
                    DataSet dataSet = new DataSet();
                    // Fill creates a single table in the DataSet, named "Table", unlike the
                    // "Customer" name returnTable uses.
                    dbAdapter.Fill(dataSet);
                    // Same replacement rules as returnTable. A CP selection gets no replacement
                    // unless its Selection also contains SALE, PURCHASE or ADJUSTMENT.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                    {
                        foreach (DataRow drretailer in dataSet.Tables[0].Rows)
                        {
                            drretailer["code"] = drretailer["code"].ToString().Replace("'", "``");
                            // The name replaced here already includes the location text joined on
                            // by the query.
                            drretailer["name"] = drretailer["name"].ToString().Replace("'", "``");
                            drretailer["address"] = drretailer["address"].ToString().Replace("'", "``");
                        }
                    }
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                    {
                        foreach (DataRow drproduct in dataSet.Tables[0].Rows)
                        {
                            drproduct["code"] = drproduct["code"].ToString().Replace("'", "``");
                            drproduct["name"] = drproduct["name"].ToString().Replace("'", "``");
                        }
                    }
                    else if (Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") || Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT"))
                    {
                        foreach (DataRow drsale in dataSet.Tables[0].Rows)
                        {
                            drsale["vendorcode"] = drsale["vendorcode"].ToString().Replace("'", "``");
                            drsale["productcode"] = drsale["productcode"].ToString().Replace("'", "``");
                            drsale["Vouchernumber"] = drsale["Vouchernumber"].ToString().Replace("'", "``");
                            drsale["chalannumber"] = drsale["chalannumber"].ToString().Replace("'", "``");
                        }
                    }
                    // Resets row states as in returnTable, so the replacements do not show as
                    // pending changes.
                    dataSet.Tables[0].AcceptChanges();
                    // The returned table is the DataSet's table and still belongs to that DataSet.
                    resultDt = dataSet.Tables[0];

                }


            }
            catch (Exception e) { WriteToLogFile("ReadCSVToTable Error ", e.Message); }

            return resultDt;
        }

        /// <summary>
        /// Delimited reader for Unicode files, with the same branches as ReadCSVToTable but several
        /// different results. The retailer query returns location as its own column, and the CP
        /// query uses a literal '01/01/1900' and does not treat '0' as blank. The final query
        /// formats expirydate and lasteditdate as dd/MM/yyyy, where ReadCSVToTable uses yyyy-MM-dd.
        /// No HDR or CommandTimeout is set, so Fill uses the adapter's default timeout of 30
        /// seconds. Failures are logged and give null.
        /// </summary>
        public DataTable ReadCSVToTableUNICODE(string path, string fileName, string Selection, string DISTDATEFORMAT)
        {

            DataTable resultDt = null;
            try
            {

                string sqlStr;
                DateTime mindatetime = new DateTime(1900, 1, 1);
                // In this reader only the final transaction query uses mindate; the RT and CP
                // queries use a literal '01/01/1900'.
                string mindate = mindatetime.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);
                string strConnString = string.Empty;
                // CharacterSet=UNICODE makes the driver read the file as Unicode text; the
                // schema.ini section still supplies the layout and delimiter.
                strConnString =
                      "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Extended Properties='Text;CharacterSet=UNICODE;FMT=Delimited';";
                 


                using (OleDbConnection CON = new OleDbConnection(strConnString))
                {
                    if (CON.State == ConnectionState.Open)
                        CON.Close();
                    CON.Open();

                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(location)) as location,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber, ltrim(rtrim(pincode)) as pincode, ltrim(rtrim(address)) as address  FROM [{0}]  ";
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(bpc)) as bpc,'1' as status FROM [{0}] ";
                    else if (Selection.StartsWith("SU"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber FROM [{0}] where code + name is not null ";
                    else if (Selection.StartsWith("BL"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(invoiceAmount)) as invoiceAmount,ltrim(rtrim(paymentmode)) as paymentmode,paymentrefno,FORMAT(paymentdate,'dd/MM/yyyy') as paymentdate,paymentamount,bankname,discountamount FROM [{0}]  ";
                    else if (Selection.StartsWith("OS"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code, Outstanding, OutstandingAsOnDate FROM [{0}] where code is not null ";
                    else if (Selection.StartsWith("CL"))
                        sqlStr = "SELECT ltrim(rtrim(code)) as code, ClosingStock, ClosingAsOnDate FROM [{0}] where code is not null ";
                    else if (Selection.StartsWith("RT"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '01/01/1900',  iif(expirydate='0         ', '01/01/1900', iif(expirydate='', '01/01/1900', iif(expirydate='  /  /    ', '01/01/1900', iif(expirydate='12:00:00 A', '01/01/1900', expirydate))))) as chalandate,packing,prst,remarks,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [{0}]  ";
                    else if (Selection.StartsWith("CP"))
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(expirydate is null , '01/01/1900',  iif(expirydate='0         ', '01/01/1900', iif(expirydate='', '01/01/1900', iif(expirydate='  /  /    ', '01/01/1900', iif(expirydate='12:00:00 A', '01/01/1900', iif(expirydate='12:00:00 AM', '01/01/1900', expirydate)))))) as chalandate,packing,prst,itemname,erpcode,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [{0}]  ";
                    else
                        sqlStr = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,format(salequantity,'0.0000') as salequantity,format(freequantity,'0.0000') as freequantity,chalannumber,iif(expirydate is null , '" + mindate + "',  iif(expirydate='0         ', '" + mindate + "', iif(expirydate='', '" + mindate + "', iif(expirydate='  /  /    ', '" + mindate + "', iif(expirydate='12:00:00 A', '" + mindate + "', iif(expirydate='12:00:00 AM', '" + mindate + "', iif(expirydate='0', '" + mindate + "', expirydate))))))) as chalandate,packing,format(prst,'0.00') as prst,format(expirydate,'dd/MM/yyyy') as expirydate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [{0}]  ";

                     
                    // As in ReadCSVToTable, fileName fills {0}, and any literal brace in a query
                    // would need doubling.
                    string createQuery = string.Format(sqlStr, fileName);
                    // The adapter again opens its own connection from the string rather than using
                    // CON.
                    OleDbDataAdapter dbAdapter = new OleDbDataAdapter(createQuery, strConnString);
                    DataSet dataSet = new DataSet();
                    dbAdapter.Fill(dataSet);
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                    {
                        foreach (DataRow drretailer in dataSet.Tables[0].Rows)
                        {
                            drretailer["code"] = drretailer["code"].ToString().Replace("'", "``");
                            drretailer["name"] = drretailer["name"].ToString().Replace("'", "``");
                            // Unlike ReadCSVToTable, location is its own column here, so it gets
                            // its own replacement.
                            drretailer["location"] = drretailer["location"].ToString().Replace("'", "``");
                            drretailer["address"] = drretailer["address"].ToString().Replace("'", "``");
                        }
                    }
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                    {
                        foreach (DataRow drproduct in dataSet.Tables[0].Rows)
                        {
                            drproduct["code"] = drproduct["code"].ToString().Replace("'", "``");
                            drproduct["name"] = drproduct["name"].ToString().Replace("'", "``");
                        }
                    }
                    else if (Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") || Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT"))
                    {
                        foreach (DataRow drsale in dataSet.Tables[0].Rows)
                        {
                            drsale["vendorcode"] = drsale["vendorcode"].ToString().Replace("'", "``");
                            drsale["productcode"] = drsale["productcode"].ToString().Replace("'", "``");
                            drsale["Vouchernumber"] = drsale["Vouchernumber"].ToString().Replace("'", "``");
                            drsale["chalannumber"] = drsale["chalannumber"].ToString().Replace("'", "``");
                        }
                    }
                    // Resets row states so the replacements above do not count as pending changes.
                    dataSet.Tables[0].AcceptChanges();
                     
                    // Assigned only at the end, so any earlier failure leaves the result null.
                    resultDt = dataSet.Tables[0];

                }


            }
            catch (Exception e) { WriteToLogFile("ReadCSVToTableUNICODE Error ", e.Message); }

            return resultDt;
        }


    }
}
