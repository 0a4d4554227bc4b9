/*
 * Rebuilds per-day transaction files for a whole financial year from the database, and passes
 * incoming whole retailer and product files through validation and optional day splitting.
 * Settings.xml fills shared form fields with the year start, folders, separators and per-column
 * layouts. A distributor query on conn then drives the work, one reader row per file setting.
 * Sales, purchase and other-transaction codes each run one year query on conn1, write each day's
 * rows to a file in the verified folder, and rename that file to carry a hash of its text. Any
 * exception stops the remaining rows and is logged, and the finally block closes both connections.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        #region Early Morning
        /// <summary>
        /// Full-year rebuild for every active distributor. conn and conn1 must be closed on entry,
        /// because both are opened here and Open on an open connection throws. It returns nothing
        /// and reports failures only through the application log, so a caller cannot tell how far
        /// the run got.
        /// </summary>
        private void splitFileDaywiseFromDBaseFirstTime()
        {
            // One try covers the whole run. The first failure, such as a missing settings column,
            // an unparsable date, a non-numeric distributor id or a name clash on rename, skips
            // every distributor and block after it.
            try
            {
                // The start and end log lines bracket the run; the end line is written only when
                // the loop finished without an exception.
                txtToDt.WriteToLogFile("splitFileDaywiseFromDBaseFirstTime ", "Create daywise files from database Started");
                // A non-empty IFIToolEXEPath makes Settings.xml load from that folder; an empty
                // one falls back to the full path in settingsFilePath.
                if (IFIToolEXEPath != "")
                    dsXML.ReadXml(IFIToolEXEPath + "\\Settings.xml");
                else
                    dsXML.ReadXml(settingsFilePath);
                // A lookup by table name returns null when Settings.xml has no element of that
                // name. Settings is read at once below. The layout tables are only touched later,
                // for their row counts and WIDTH values, by the blocks that need them.
                dtXML = dsXML.Tables["Settings"];
                dtXMLRetailer = dsXML.Tables["RETAILER"];
                dtXMLProduct = dsXML.Tables["PRODUCT"];
                dtXMLPurchase = dsXML.Tables["PURCHASE"];
                dtXMLSales = dsXML.Tables["SALES"];
                dtXMLOtherTrans = dsXML.Tables["OTHERTRANS"];
                dtXMLOutstanding = dsXML.Tables["OUTSTANDING"];
                dtXMLBill = dsXML.Tables["BILL"];
                dtXMLClosingStock = dsXML.Tables["CLOSINGSTOCK"];
                dtXMLReturn = dsXML.Tables["RETURNS"];
                dtXMLCompanyPurcahse = dsXML.Tables["COMPANYPURCHASE"];
                // Every scalar setting comes from the first Settings row. With no rows, Rows[0]
                // throws and the run ends in the catch. IMPORTAT is logged but not otherwise used
                // here.
                IMPORTAT = dtXML.Rows[0]["IMPORTAT"].ToString();
                txtToDt.WriteToLogFile("IMPORTAT =  ", IMPORTAT);
                // FINYEARMONTH must parse as a date under the current culture, since
                // DateTime.Parse below uses it. It becomes the first day of every range.
                FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                // FOLDERPATH is the incoming folder that holds whole files. VERIFIEDFOLDERPATH
                // receives the generated day files.
                FOLDERPATH = dtXML.Rows[0]["FOLDERPATH"].ToString();
                // YEAREXTENSION is used only in the naming-convention-1 search patterns of the
                // retailer and product blocks.
                YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                // SPLITFILEPERIOD is compared with "DAY" only in the retailer and product blocks.
                // Sales, purchase and other-transaction files are split per day whatever it holds.
                SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                // COLUMNSEPARATOR wraps each CSV value on both sides and FIELDSEPARATOR follows
                // it. The CSV writers below show a worked line.
                COLUMNSEPARATOR = dtXML.Rows[0]["COLUMNSEPARATOR"].ToString();
                FIELDSEPARATOR = dtXML.Rows[0]["FIELDSEPARATOR"].ToString();
                // WHOLEFILEFOLDERPATH receives each whole file taken out of FOLDERPATH once it has
                // been handled.
                WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();

                DateTime dt = new DateTime();
                // Adding twelve months and taking off one day gives the last day of the financial
                // year. For example, a start on 1 April gives an end on 31 March of the next year.
                // Both bounds go into every query and every day loop.
                dt = DateTime.Parse(FINYEARMONTH);
                DateTime lt = new DateTime();
                lt = dt.AddMonths(12).AddDays(-1);

                // di searches the incoming folder for whole files. The day files are looked up
                // through diP instead.
                di = new DirectoryInfo(FOLDERPATH);
                

                // fs and the shared streamWriter field are reassigned for every day file. row
                // collects one output line and strData one day's text; both are reset after use so
                // nothing carries over into the next line or day.
                FileStream fs;
                FileInfo info;
                string row = "", strData = "", strHash = "";
                // FILECODE is the prefix of every day file name. Each writing block sets it before
                // its loops: IN, DN or OT.
                string FILECODE="";
                string strSQLSale = "", strSQLCompetitionSale = "", strQuantity = "";
                // conn stays open for the whole loop because the distributor reader keeps reading
                // from it while the transaction queries use conn1.
                conn.Open();

                #region logic for COMPANYALIAS
                // COMPANYALIAS prefixes the whole file names searched for in the incoming folder.
                OdbcCommand cmdDisWiseLogo = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'COMPANYALIAS'", conn);
                Object objDisWiseLogo = new Object();
                objDisWiseLogo = cmdDisWiseLogo.ExecuteScalar();
                // When the SETTINGS row is absent (null) or its NAME is NULL (DBNull),
                // COMPANYALIAS keeps whatever value the field already held.
                if (objDisWiseLogo!=null && objDisWiseLogo != DBNull.Value)
                {
                    COMPANYALIAS = objDisWiseLogo.ToString();
                }
                #endregion
                #region get control
                // Only active distributors are read. FileTypeMaster is joined twice so that
                // FileType and FileExtension come back as the ControlId of each master row, not
                // the id stored in DistributorFileTypeSettings. Ordering by distributor, then
                // FileSequence, fixes the order in which each distributor's rows are processed.
                OdbcCommand cmdDistributorFileTypeSettings = new OdbcCommand(@"select PDistributor.DistributorId as DistributorId,FileSequence,UPCFromTextFile,UnitFromVolume,ERPCODE,NamingConvension, a.controlid as FileType, b.ControlId as FileExtension, DateFormat from DistributorFileTypeSettings,PDistributor, FileTypemaster a, FileTypeMaster b where PDistributor.DistributorId=DistributorFileTypeSettings.Distributorid and a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and pdistributor.IsActive=1  order by pdistributor.DISTRIBUTORid,FileSequence", conn);
                // Each reader row is one distributor file setting. Its FileSequence decides which
                // of the five blocks below run.
                OdbcDataReader dr = cmdDistributorFileTypeSettings.ExecuteReader();




                // The five blocks test FileSequence separately, not as else-if, so one row can run
                // several. For example, "SALE,PURCHASE" runs both the sales and purchase blocks.
                // All tests except the retailer one are substring checks.
                while (dr.Read())
                {
                    // FILETYPE and FILEEXTENSION are upper-cased. Settings in any case therefore
                    // match the "TXT" and "CSV" tests, and generated file names carry an
                    // upper-case extension.
                    FILETYPE = dr["FileType"].ToString().ToUpper();
                    FILEEXTENSION = dr["FileExtension"].ToString().ToUpper();
                    // DISTDATEFORMAT has two uses that must agree. The text dbo.fnformatdate
                    // returns for a voucher date must equal what DateTime.ToString gives for the
                    // same day with this format; otherwise the day Select finds no rows for that
                    // day.
                    DISTDATEFORMAT = dr["DateFormat"].ToString();
                    #region assumes all file of all distributors in one location (foldrpath)
                    // diP is rebuilt for every reader row but always points at VERIFIEDFOLDERPATH,
                    // where existing day files are looked up.
                    DirectoryInfo diP
                    = new DirectoryInfo(VERIFIEDFOLDERPATH);
                    #endregion
                    // DIST_ID goes into SQL as a quoted literal with single quotes doubled. In
                    // file names it goes through Convert.ToInt32, so a value that is not an
                    // integer throws when the first name is built.
                    DIST_ID = dr["DistributorId"].ToString();
                    #region Sales
                    // Sales block, run when FileSequence contains IN or SALE.
                    if (dr["FileSequence"].ToString().Contains("IN") || dr["FileSequence"].ToString().Contains("SALE"))
                    {
                        FILECODE = "IN";
                        // The log line names the distributor by ERPCODE and the block by FILECODE.
                        txtToDt.WriteToLogFile("Files Creation Started " + dr["ERPCODE"].ToString(), FILECODE);
                        #region new code for getting approved quantity based upon setting
                        strQuantity = "";
                        // The CASE picks the quantity written for each row. With UPCFromTextFile =
                        // 1 it rescales by txtBPC over bpc, so 24 × 12 / 6 gives 48. With 0, the
                        // distributor's UNITFROMVOLUME = 1 multiplies by PItem.Volume; otherwise
                        // QuantityInCase, then the item link's UNITFROMVOLUME, are tried before
                        // the raw SaleQuantity. A NULL or any other value in a tested flag yields
                        // NULL.
                        strQuantity = @"case when UPCFromTextFile = 1 then (SaleQuantity*sales.txtBPC) / bpc 
	                                            when UPCFromTextFile =0 then 
		                                            case when Pdistributor.UNITFROMVOLUME = 1 then SaleQuantity*PItem.Volume 
		                                            when Pdistributor.UNITFROMVOLUME = 0 then 
			                                            case when QuantityInCase=1 then (SaleQuantity*sales.txtBPC) / bpc
		                                            when ItemLink.UNITFROMVOLUME=1 then SaleQuantity*PItem.Volume
		                                            else SaleQuantity end 
		                                            end 
	                                            end 
                                            ";
                        #endregion
                        // conn1 is opened per block and closed at the end of that block. Each
                        // block must reach its Close before the next block opens it again.
                        conn1.Open();
                        // The statements are assembled only for TXT and CSV. The file writers
                        // below also act only for those two types.
                        if (FILETYPE == "TXT")
                        {
                            #region New with Itemlink
                            // TXT year query. The quantity is rounded to a whole number by
                            // numeric(18,0), and the price is a float. Single quotes in voucher,
                            // customer, item and chalan values become two backticks. The range
                            // bounds use dd-MMM-yyyy under the invariant culture, so the month
                            // abbreviation does not depend on the machine's culture. ORDER BY sits
                            // inside this query.
                            strSQLSale = @"SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,(select dbo.fnformatdate(VoucherDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + strQuantity + @" as numeric(18,0)) as varchar) as salequantity,
                        cast(freequantity as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,(select dbo.fnformatdate(chalandate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as float) as prst 
                        FROM sales ,pitem,itemlink,Pdistributor 
                        where voucherdate>='" + dt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' and  voucherdate<='" + lt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + @"' and sales.Distributorid='" + DIST_ID.Replace("'", "''") + @"' and pitem.ItemId=itemlink.TargetId and SALES.ItemId=itemlink.TargetId and sales.DistributorId=itemlink.distributorid 
                              and sales.ItemId= pitem.ItemId and sales.ItemCode=itemlink.Code and PDistributor.DistributorId=sales.DistributorId and itemlink.DistributorId=PDistributor.DistributorId  and itemlink.Status = '1'
                              order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity
                        ";
                            #endregion
                        }
                        else if (FILETYPE == "CSV")
                        {
                            #region with channel
                            // CSV year query. It keeps four decimals for the quantity and two for
                            // the price. It has no ORDER BY yet, because one is appended after the
                            // union.
                            strSQLSale = @"SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,(select dbo.fnformatdate(VoucherDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + strQuantity + @" as numeric(18,4)) as varchar) as salequantity,
                        cast(freequantity as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,(select dbo.fnformatdate(chalandate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as numeric(18,2)) as prst 
                        FROM sales ,pitem,itemlink,Pdistributor 
                        where voucherdate>='" + dt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' and  voucherdate<='" + lt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + @"' and sales.Distributorid='" + DIST_ID.Replace("'", "''") + @"' and pitem.ItemId=itemlink.TargetId and SALES.ItemId=itemlink.TargetId and sales.DistributorId=itemlink.distributorid 
                              and sales.ItemId= pitem.ItemId and sales.ItemCode=itemlink.Code and PDistributor.DistributorId=sales.DistributorId and itemlink.DistributorId=PDistributor.DistributorId  and itemlink.Status = '1'
                              ";
                            // The competition half is the same text lower-cased, with "sales"
                            // swapped for CompetitionSales and "pitem" for PItemCompetition. This
                            // also renames qualified columns such as sales.txtBPC. String.Replace
                            // is ordinal and case-sensitive, which is why the text is lower-cased
                            // first: SALES and sales then both match.
                            strSQLCompetitionSale = strSQLSale.ToLower().Replace("sales", "CompetitionSales").Replace("pitem", "PItemCompetition");


                            // UNION drops duplicate rows within and across the two halves. The
                            // single ORDER BY appended at the end sorts the combined result.
                            // Result column names come from the first SELECT.
                            strSQLSale = strSQLSale + " union " + strSQLCompetitionSale + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                            #endregion
                        }
                        #region Create File
                        // The whole year's rows for this distributor are loaded once and then
                        // split by day in memory.
                        OdbcDataAdapter daSale = new OdbcDataAdapter(strSQLSale, conn1);
                        // A CommandTimeout of 0 lets the year query run without a time limit.
                        daSale.SelectCommand.CommandTimeout = 0;
                        // The table name is not used further. Columns are read by position when
                        // lines are written and by alias when rows are selected.
                        DataTable dtSale = new DataTable("Customer");
                        daSale.Fill(dtSale);
                        // For each day the steps are: delete an old hashed file, create the plain
                        // name, write the rows, close, hash the written text and rename.
                        if (dr["FileType"].ToString().ToUpper() == "TXT")
                        {
                            foreach (DateTime day in EachDay(dt, lt))
                            {
                                // The search pattern is FILECODE_id_yyyyMMdd_*.EXT.
                                // Convert.ToInt32 drops leading zeros, so DIST_ID "007" looks for
                                // IN_7_yyyyMMdd_*.TXT. The * matches the hash part of a file from
                                // an earlier run.
                                string filename = FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] myFile = diP.GetFiles(filename);
                                // Only the first match is deleted. The plain name is then created,
                                // and File.Create truncates a file already there under that name.
                                if (myFile.Length == 0)
                                {
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + myFile[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                // Closing streamWriter before fs flushes the buffered text before
                                // the stream itself is closed.
                                streamWriter = new StreamWriter(fs);
                                // The day's rows are matched on the formatted voucherdate string.
                                // The sort string puts voucher number first, unlike the date-first
                                // order of the query.
                                DataRow[] Rows = dtSale.Select(" voucherdate = '" + day.Date.ToString(DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow Row in Rows)
                                {
                                    // Fixed-width line. Result column i is padded to the WIDTH of
                                    // row i of the SALES layout. Layout rows must therefore follow
                                    // the SELECT's column order, and their count must not exceed
                                    // the number of result columns. PadRight never truncates: "A1"
                                    // at width 5 gives "A1   ", but a longer value widens its
                                    // field.
                                    for (int i = 0; i < dtXMLSales.Rows.Count; i++)
                                    {
                                        row += Row[i].ToString().PadRight(Convert.ToInt32(dtXMLSales.Rows[i]["WIDTH"].ToString()));
                                    }
                                    streamWriter.WriteLine(row);
                                    // strData gets the line without the newline WriteLine adds, so
                                    // the hash covers the concatenated field text only.
                                    strData += row;
                                    row = "";
                                }
                                streamWriter.Close();
                                fs.Close();
                                // A day with no rows still produces an empty file, whose name
                                // carries the hash of an empty string.
                                strHash = getMd5Hash(strData);
                                string source = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                // destination inserts the hash before the extension. The rename
                                // happens only after the writer and stream are closed, so a hashed
                                // name always belongs to a finished file.
                                string destination = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strHash + "." + FILEEXTENSION;
                                // File.Move fails if a file with the target name already exists.
                                File.Move(source, destination);
                                // Resetting strData makes the next day's hash cover that day
                                // alone.
                                strData = "";
                            }
                        }
                        else if (dr["FileType"].ToString().ToUpper() == "CSV")
                        {
                            // The CSV writer follows the same per-day steps. Only the line format
                            // differs.
                            foreach (DateTime day in EachDay(dt, lt))
                            {
                                string filename = FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] myFile = diP.GetFiles(filename);
                                if (myFile.Length == 0)
                                {
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + myFile[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fs);
                                DataRow[] Rows = dtSale.Select(" voucherdate = '" + day.Date.ToString(DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow Row in Rows)
                                {
                                    for (int i = 0; i < dtXMLSales.Rows.Count; i++)
                                    {
                                        // Each value is wrapped in COLUMNSEPARATOR and followed by
                                        // FIELDSEPARATOR. With a double quote and a comma, values
                                        // A and B build "A","B", with a trailing comma.
                                        row = row + COLUMNSEPARATOR + Row[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }

                                    // Dropping exactly one character removes a one-character
                                    // FIELDSEPARATOR, turning the example into "A","B". An empty
                                    // layout leaves row empty, and Substring with a length of -1
                                    // then throws.
                                    row = row.Substring(0, (row.Length - 1));
                                    streamWriter.WriteLine(row);
                                    strData += row;
                                    row = "";
                                }
                                streamWriter.Close();
                                fs.Close();
                                // Hash and rename work as in the TXT branch.
                                strHash = getMd5Hash(strData);
                                string source = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                string destination = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strHash + "." + FILEEXTENSION;
                                File.Move(source, destination);
                                strData = "";
                            }
                        }
                        #endregion
                        #region move whole sales file to whole file folder
                        // After the day files, COMPANYALIAS_ERPCODE_SALE.EXT in the incoming
                        // folder is copied over any same-named file in the whole-file folder and
                        // then deleted. Together this acts as a move that overwrites. No match
                        // means nothing happens.
                        foreach (FileSystemInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_" + dr["ERPCODE"].ToString() + "_SALE." + FILEEXTENSION))
                        {
                            FileInfo f = (FileInfo)file;
                            File.Copy(FOLDERPATH + "/" + f.Name, WHOLEFILEFOLDERPATH + "/" + f.Name, true);
                            File.Delete(FOLDERPATH + "/" + f.Name);
                        }
                        #endregion
                        // Closing conn1 here lets the purchase and other-transaction blocks open
                        // it again for the same reader row.
                        conn1.Close();
                    }
                    #endregion
                    #region Purchases
                    // Purchase block, run when FileSequence contains DN or PURCHASE. The steps
                    // match sales, but over PURCHASES.
                    if (dr["FileSequence"].ToString().Contains("DN") || dr["FileSequence"].ToString().Contains("PURCHASE"))
                    {
                        FILECODE = "DN";
                        txtToDt.WriteToLogFile("Files Creation Started " + dr["ERPCODE"].ToString(), FILECODE);
                        #region new code for getting approved quantity based upon setting
                        strQuantity = "";
                        // Same quantity choice as sales, using PurchaseQuantity and
                        // PURCHASES.txtBPC.
                        strQuantity = @"case when UPCFromTextFile = 1 then (PurchaseQuantity*PURCHASES.txtBPC) / bpc 
	                                            when UPCFromTextFile =0 then 
		                                            case when Pdistributor.UNITFROMVOLUME = 1 then PurchaseQuantity*PItem.Volume 
		                                            when Pdistributor.UNITFROMVOLUME = 0 then 
			                                            case when QuantityInCase=1 then (PurchaseQuantity*PURCHASES.txtBPC) / bpc
		                                            when ItemLink.UNITFROMVOLUME=1 then PurchaseQuantity*PItem.Volume
		                                            else PurchaseQuantity end 
		                                            end 
	                                            end 
                                            ";
                        #endregion
                        conn1.Open();
                        if (FILETYPE == "TXT")
                        {
                            #region New with Item Link
                            // SupplierCode, billnumber and billDate are aliased to vendorcode,
                            // chalannumber and chalandate, and the quantity to salequantity. The
                            // day Select, the sort string and the column positions therefore work
                            // unchanged from the sales block.
                            strSQLSale = @"SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,(select dbo.fnformatdate(VoucherDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as voucherdate,replace(SupplierCode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + strQuantity + @" as numeric(18,0)) as varchar) as salequantity,
                                            cast(freequantity as varchar) as freequantity,replace(billnumber,'''','``') as chalannumber,(select dbo.fnformatdate(billDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as float) as prst 
                                            FROM PURCHASES ,pitem,itemlink,Pdistributor 
                                            where voucherdate>='" + dt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' and  voucherdate<='" + lt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + @"' and PURCHASES.Distributorid='" + DIST_ID.Replace("'", "''") + @"' and pitem.ItemId=itemlink.TargetId and PURCHASES.ItemId=itemlink.TargetId and PURCHASES.DistributorId=itemlink.distributorid 
                                                  and PURCHASES.ItemId= pitem.ItemId and PURCHASES.ItemCode=itemlink.Code and PDistributor.DistributorId=PURCHASES.DistributorId and itemlink.DistributorId=PDistributor.DistributorId  and itemlink.Status = '1'
                                                  order by voucherdate, vouchernumber, vendorcode, productcode,SaleQuantity
                                           ";
                            #endregion
                        }
                        else if (FILETYPE == "CSV")
                        {
                            #region with channel
                            // CSV purchase query, with the same precisions as the CSV sales query.
                            strSQLSale = @"SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,(select dbo.fnformatdate(VoucherDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as voucherdate,replace(SupplierCode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + strQuantity + @" as numeric(18,4)) as varchar) as salequantity,
                                            cast(freequantity as varchar) as freequantity,replace(billnumber,'''','``') as chalannumber,(select dbo.fnformatdate(billDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as numeric(18,2)) as prst 
                                            FROM PURCHASES ,pitem,itemlink,Pdistributor 
                                            where voucherdate>='" + dt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' and  voucherdate<='" + lt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + @"' and PURCHASES.Distributorid='" + DIST_ID.Replace("'", "''") + @"' and pitem.ItemId=itemlink.TargetId and PURCHASES.ItemId=itemlink.TargetId and PURCHASES.DistributorId=itemlink.distributorid 
                                                  and PURCHASES.ItemId= pitem.ItemId and PURCHASES.ItemCode=itemlink.Code and PDistributor.DistributorId=PURCHASES.DistributorId and itemlink.DistributorId=PDistributor.DistributorId  and itemlink.Status = '1'
                                                  ";
                            // After lower-casing, "purchases" becomes CompetitionPURCHASES and
                            // "pitem" becomes PItemCompetition.
                            strSQLCompetitionSale = strSQLSale.ToLower().Replace("purchases", "CompetitionPURCHASES").Replace("pitem", "PItemCompetition"); ;


                            // The union and the final ORDER BY behave as in the sales block.
                            strSQLSale = strSQLSale + " union " + strSQLCompetitionSale + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                            #endregion
                        }
                        #region Create File
                        OdbcDataAdapter daSale = new OdbcDataAdapter(strSQLSale, conn1);
                        daSale.SelectCommand.CommandTimeout = 0;
                        DataTable dtSale = new DataTable("Customer");
                        // One fill per distributor covers the whole year of purchases.
                        daSale.Fill(dtSale);
                        if (dr["FileType"].ToString().ToUpper() == "TXT")
                        {
                            foreach (DateTime day in EachDay(dt, lt))
                            {
                                string filename = FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] myFile = diP.GetFiles(filename);
                                if (myFile.Length == 0)
                                {
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + myFile[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }

                                streamWriter = new StreamWriter(fs);

                                DataRow[] Rows = dtSale.Select(" voucherdate = '" + day.Date.ToString(DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow Row in Rows)
                                {
                                    // Widths come from the PURCHASE layout, whose rows must follow
                                    // this query's column order.
                                    for (int i = 0; i < dtXMLPurchase.Rows.Count; i++)
                                    {
                                        row += Row[i].ToString().PadRight(Convert.ToInt32(dtXMLPurchase.Rows[i]["WIDTH"].ToString()));
                                    }
                                    streamWriter.WriteLine(row);
                                    strData += row;
                                    row = "";
                                }
                                streamWriter.Close();
                                fs.Close();
                                // The hash covers only this day's purchase text, since strData was
                                // emptied after the previous day.
                                strHash = getMd5Hash(strData);
                                string source = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                string destination = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strHash + "." + FILEEXTENSION;
                                File.Move(source, destination);
                                strData = "";
                            }
                        }
                        else if (dr["FileType"].ToString().ToUpper() == "CSV")
                        {
                            foreach (DateTime day in EachDay(dt, lt))
                            {
                                string filename = FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] myFile = diP.GetFiles(filename);
                                if (myFile.Length == 0)
                                {
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + myFile[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }

                                streamWriter = new StreamWriter(fs);

                                DataRow[] Rows = dtSale.Select(" voucherdate = '" + day.Date.ToString(DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow Row in Rows)
                                {
                                    for (int i = 0; i < dtXMLPurchase.Rows.Count; i++)
                                    {
                                        // Same wrapping as the CSV sales writer. The column count
                                        // comes from the PURCHASE layout.
                                        row = row + COLUMNSEPARATOR + Row[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }

                                    // Drops the single trailing FIELDSEPARATOR character.
                                    row = row.Substring(0, (row.Length - 1));
                                    streamWriter.WriteLine(row);
                                    strData += row;
                                    row = "";
                                }
                                streamWriter.Close();
                                fs.Close();
                                strHash = getMd5Hash(strData);
                                string source = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                string destination = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strHash + "." + FILEEXTENSION;
                                File.Move(source, destination);
                                strData = "";
                            }
                        }
                        #endregion
                        #region move whole purchase file to whole file folder
                        // Moves COMPANYALIAS_ERPCODE_PURCHASE.EXT out of the incoming folder,
                        // overwriting any copy in the whole-file folder.
                        foreach (FileSystemInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_" + dr["ERPCODE"].ToString() + "_PURCHASE." + FILEEXTENSION))
                        {
                            FileInfo f = (FileInfo)file;
                            File.Copy(FOLDERPATH + "/" + f.Name, WHOLEFILEFOLDERPATH + "/" + f.Name, true);
                            File.Delete(FOLDERPATH + "/" + f.Name);
                        }
                        #endregion
                        // Released so the next block can open conn1.
                        conn1.Close();
                    }
                    #endregion
                    #region other transactions
                    // Other-transaction block, run when FileSequence contains OT or ADJUSTMENT,
                    // over OTHERTRANSACTION.
                    if (dr["FileSequence"].ToString().Contains("OT") || dr["FileSequence"].ToString().Contains("ADJUSTMENT"))
                    {
                        FILECODE = "OT";
                        txtToDt.WriteToLogFile("Files Creation Started " + dr["ERPCODE"].ToString(), FILECODE);
                        #region new code for getting approved quantity based upon setting
                        strQuantity = "";
                        // Same quantity choice, using SaleQuantity and OTHERTRANSACTION.txtBPC.
                        strQuantity = @"case when UPCFromTextFile = 1 then (SaleQuantity*OTHERTRANSACTION.txtBPC) / bpc 
	                                            when UPCFromTextFile =0 then 
		                                            case when Pdistributor.UNITFROMVOLUME = 1 then SaleQuantity*PItem.Volume 
		                                            when Pdistributor.UNITFROMVOLUME = 0 then 
			                                            case when QuantityInCase=1 then (SaleQuantity*OTHERTRANSACTION.txtBPC) / bpc
		                                            when ItemLink.UNITFROMVOLUME=1 then SaleQuantity*PItem.Volume
		                                            else SaleQuantity end 
		                                            end 
	                                            end 
                                            ";
                        #endregion
                        conn1.Open();
                        if (FILETYPE == "TXT")
                        {
                            #region Itemlink
                            // Column names and aliases match the sales query, so the shared Select
                            // and sort strings apply.
                            strSQLSale = @"SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,(select dbo.fnformatdate(VoucherDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + strQuantity + @" as numeric(18,0)) as varchar) as salequantity,
                                            cast(freequantity as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,(select dbo.fnformatdate(chalandate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as  chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as float) as prst 
                                            FROM OTHERTRANSACTION ,pitem,itemlink,Pdistributor 
                                            where voucherdate>='" + dt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' and  voucherdate<='" + lt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + @"' and OTHERTRANSACTION.Distributorid='" + DIST_ID.Replace("'", "''") + @"' and pitem.ItemId=itemlink.TargetId and OTHERTRANSACTION.ItemId=itemlink.TargetId and OTHERTRANSACTION.DistributorId=itemlink.distributorid 
                                                  and OTHERTRANSACTION.ItemId= pitem.ItemId and OTHERTRANSACTION.ItemCode=itemlink.Code and  PDistributor.DistributorId=OTHERTRANSACTION.DistributorId and itemlink.DistributorId=PDistributor.DistributorId  and itemlink.Status = '1'
                                                  order by voucherdate, vouchernumber, vendorcode, productcode,SaleQuantity
                                           ";
                            #endregion
                        }
                        else if (FILETYPE == "CSV")
                        {
                            #region with channel
                            strSQLSale = @"SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,(select dbo.fnformatdate(VoucherDate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + strQuantity + @" as numeric(18,4)) as varchar) as salequantity,
                                            cast(freequantity as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,(select dbo.fnformatdate(chalandate,'" + DISTDATEFORMAT.Replace("'", "''") + @"')) as  chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as numeric(18,2)) as prst 
                                            FROM OTHERTRANSACTION ,pitem,itemlink,Pdistributor 
                                            where voucherdate>='" + dt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' and  voucherdate<='" + lt.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + @"' and OTHERTRANSACTION.Distributorid='" + DIST_ID.Replace("'", "''") + @"' and pitem.ItemId=itemlink.TargetId and OTHERTRANSACTION.ItemId=itemlink.TargetId and OTHERTRANSACTION.DistributorId=itemlink.distributorid 
                                                  and OTHERTRANSACTION.ItemId= pitem.ItemId and OTHERTRANSACTION.ItemCode=itemlink.Code and PDistributor.DistributorId=OTHERTRANSACTION.DistributorId and itemlink.DistributorId=PDistributor.DistributorId  and itemlink.Status = '1'
                                                  ";
                            // After lower-casing, "othertransaction" becomes
                            // CompetitionOTHERTRANSACTION and "pitem" becomes PItemCompetition.
                            strSQLCompetitionSale = strSQLSale.ToLower().Replace("othertransaction", "CompetitionOTHERTRANSACTION").Replace("pitem", "PItemCompetition"); ;


                            strSQLSale = strSQLSale + " union " + strSQLCompetitionSale + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                            #endregion
                        }
                        #region Create File
                        OdbcDataAdapter daSale = new OdbcDataAdapter(strSQLSale, conn1);
                        daSale.SelectCommand.CommandTimeout = 0;
                        DataTable dtSale = new DataTable("Customer");
                        // One fill per distributor covers the whole year of other transactions.
                        daSale.Fill(dtSale);
                        if (dr["FileType"].ToString().ToUpper() == "TXT")
                        {
                            foreach (DateTime day in EachDay(dt, lt))
                            {
                                string filename = FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] myFile = diP.GetFiles(filename);
                                if (myFile.Length == 0)
                                {
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + myFile[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fs);

                                DataRow[] Rows = dtSale.Select(" voucherdate = '" + day.Date.ToString(DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow Row in Rows)
                                {
                                    // Widths come from the OTHERTRANS layout.
                                    for (int i = 0; i < dtXMLOtherTrans.Rows.Count; i++)
                                    {
                                        row += Row[i].ToString().PadRight(Convert.ToInt32(dtXMLOtherTrans.Rows[i]["WIDTH"].ToString()));
                                    }
                                    streamWriter.WriteLine(row);
                                    strData += row;
                                    row = "";
                                }
                                streamWriter.Close();
                                fs.Close();
                                // Hashed and renamed like the other day files.
                                strHash = getMd5Hash(strData);
                                string source = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                string destination = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strHash + "." + FILEEXTENSION;
                                File.Move(source, destination);
                                strData = "";
                            }
                        }
                        else if (dr["FileType"].ToString().ToUpper() == "CSV")
                        {
                            foreach (DateTime day in EachDay(dt, lt))
                            {
                                string filename = FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] myFile = diP.GetFiles(filename);
                                if (myFile.Length == 0)
                                {
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + myFile[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fs);

                                DataRow[] Rows = dtSale.Select(" voucherdate = '" + day.Date.ToString(DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow Row in Rows)
                                {
                                    for (int i = 0; i < dtXMLOtherTrans.Rows.Count; i++)
                                    {
                                        // The column count for CSV lines comes from the OTHERTRANS
                                        // layout.
                                        row = row + COLUMNSEPARATOR + Row[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }

                                    // Drops the single trailing FIELDSEPARATOR character.
                                    row = row.Substring(0, (row.Length - 1));
                                    streamWriter.WriteLine(row);
                                    strData += row;
                                    row = "";
                                }
                                streamWriter.Close();
                                fs.Close();
                                strHash = getMd5Hash(strData);
                                string source = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;
                                string destination = VERIFIEDFOLDERPATH + "\\" + FILECODE + "_" + Convert.ToInt32(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strHash + "." + FILEEXTENSION;
                                File.Move(source, destination);
                                strData = "";
                            }
                        }
                        #endregion
                        #region move whole adjustment file to whole file folder
                        // The whole file searched for here ends in _ADJUSTMENT.EXT.
                        foreach (FileSystemInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_" + dr["ERPCODE"].ToString() + "_ADJUSTMENT." + FILEEXTENSION))
                        {
                            FileInfo f = (FileInfo)file;
                            File.Copy(FOLDERPATH + "/" + f.Name, WHOLEFILEFOLDERPATH + "/" + f.Name, true);
                            File.Delete(FOLDERPATH + "/" + f.Name);
                        }
                        #endregion
                        // Released so the next reader row can open conn1.
                        conn1.Close();
                    }
                    #endregion

                    #region retailer
                    // This test splits on commas and needs an exact "AD" token. "ADJUSTMENT" alone
                    // does not run it, while "IN,AD" splits to IN and AD and matches at index 1. A
                    // token with surrounding spaces, such as " AD", does not match.
                    if (Array.IndexOf(dr["FileSequence"].ToString().Split(','), "AD") >= 0 || dr["FileSequence"].ToString().Contains("RETAILER"))
                    {
                        // This block and the product block read no transaction rows. They work on
                        // whole files already in the incoming folder.
                        txtToDt.WriteToLogFile("Files Creation Started " + dr["ERPCODE"].ToString(), "AD");
                        // NamingConvension picks the name pattern. Values other than "1" or "2" do
                        // nothing beyond the log line.
                        if (dr["NamingConvension"].ToString() == "1")
                        {
                            // The id is padded to two digits, so DIST_ID "5" gives AD05 followed
                            // by YEAREXTENSION, the two ? wildcards and .txt. PadLeft never
                            // shortens, so ids of 100 or more keep all their digits.
                            foreach (FileSystemInfo file in di.GetFileSystemInfos("AD" + Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0') + YEAREXTENSION + "??.txt"))
                            {
                                info = (FileInfo)file;
                                // Only files that pass validation are split and moved. A failing
                                // file stays in the incoming folder and is matched again on a
                                // later run.
                                bool AD_Flag = validateADPRFile(FOLDERPATH, CUSTOMER, info.Name, dtXMLRetailer, "AD");
                                if (AD_Flag)
                                {
                                    txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                    // Splitting happens only when SPLITFILEPERIOD is DAY. A valid
                                    // file is moved to the whole-file folder either way.
                                    if (SPLITFILEPERIOD == "DAY") splitFileDaywiseNewNaming(FOLDERPATH, info.Name, Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0'), dtXMLRetailer, "AD");

                                    // Copy with overwrite, then delete, acts as a move that
                                    // replaces an older copy.
                                    File.Copy(FOLDERPATH + "/" + info.Name, WHOLEFILEFOLDERPATH + "/" + info.Name, true);
                                    File.Delete(FOLDERPATH + "/" + info.Name);
                                }
                            }
                        }
                        // Convention 2 looks for COMPANYALIAS_ERPCODE_RETAILER. The TXT branch
                        // uses a literal .txt, while the CSV branch uses FILEEXTENSION and the CSV
                        // validator.
                        if (dr["NamingConvension"].ToString() == "2")
                        {
                            if (dr["FileType"].ToString().ToUpper() == "TXT")
                            {
                                foreach (FileSystemInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_" + dr["ERPCODE"].ToString() +"_RETAILER.txt"))
                                {
                                    info = (FileInfo)file;
                                    bool AD_Flag = validateADPRFile(FOLDERPATH, CUSTOMER, info.Name, dtXMLRetailer, "AD");
                                    if (AD_Flag)
                                    {
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                        if (SPLITFILEPERIOD == "DAY") splitFileDaywiseNewNaming(FOLDERPATH, info.Name, Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0'), dtXMLRetailer, "AD");

                                        File.Copy(FOLDERPATH + "/" + info.Name, WHOLEFILEFOLDERPATH + "/" + info.Name, true);
                                        File.Delete(FOLDERPATH + "/" + info.Name);
                                    }
                                }
                            }

                            else if (dr["FileType"].ToString().ToUpper() == "CSV")
                            {
                                foreach (FileSystemInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_" + dr["ERPCODE"].ToString() + "_RETAILER." + FILEEXTENSION))
                                {
                                    info = (FileInfo)file;
                                    // The CSV validator is used here with the same arguments as
                                    // the TXT one.
                                    bool AD_Flag = validateADPRFileCSV(FOLDERPATH, CUSTOMER, info.Name, dtXMLRetailer, "AD");
                                    if (AD_Flag)
                                    {
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                        if (SPLITFILEPERIOD == "DAY") splitFileDaywiseNewNaming(FOLDERPATH, info.Name, Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0'), dtXMLRetailer, "AD");

                                        File.Copy(FOLDERPATH + "/" + info.Name, WHOLEFILEFOLDERPATH + "/" + info.Name, true);
                                        File.Delete(FOLDERPATH + "/" + info.Name);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region product
                    // Product block, run when FileSequence contains PR or PRODUCT. Like the
                    // retailer block, it handles only whole files.
                    if (dr["FileSequence"].ToString().Contains("PR") || dr["FileSequence"].ToString().Contains("PRODUCT"))
                    {
                        txtToDt.WriteToLogFile("Files Creation Started " + dr["ERPCODE"].ToString(), "PR");
                        if (dr["NamingConvension"].ToString() == "1")
                        {
                            // The same pattern as the retailer one, with the PR prefix.
                            foreach (FileSystemInfo file in di.GetFileSystemInfos("PR" + Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0') + YEAREXTENSION + "??.txt"))
                            {
                                info = (FileInfo)file;
                                // Validation uses the PRODUCT layout and the PR code.
                                bool PR_Flag = validateADPRFile(FOLDERPATH, CUSTOMER, info.Name, dtXMLProduct, "PR");
                                if (PR_Flag)
                                {
                                    txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                    // Split only when SPLITFILEPERIOD is DAY, with the id padded
                                    // to two digits.
                                    if (SPLITFILEPERIOD == "DAY") splitFileDaywiseNewNaming(FOLDERPATH, info.Name, Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0'), dtXMLProduct, "PR");

                                    File.Copy(FOLDERPATH + "/" + info.Name, WHOLEFILEFOLDERPATH + "/" + info.Name, true);
                                    File.Delete(FOLDERPATH + "/" + info.Name);
                                }
                            }
                        }
                        if (dr["NamingConvension"].ToString() == "2")
                        {
                            if (dr["FileType"].ToString().ToUpper() == "TXT")
                            {
                                // The TXT branch of convention 2 uses a literal .txt extension.
                                foreach (FileSystemInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_" + dr["ERPCODE"].ToString() +"_PRODUCT.txt"))
                                {
                                    info = (FileInfo)file;
                                    bool PR_Flag = validateADPRFile(FOLDERPATH, CUSTOMER, info.Name, dtXMLProduct, "PR");
                                    if (PR_Flag)
                                    {
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PR file");
                                        if (SPLITFILEPERIOD == "DAY") splitFileDaywiseNewNaming(FOLDERPATH, info.Name, Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0'), dtXMLProduct, "PR");

                                        File.Copy(FOLDERPATH + "/" + info.Name, WHOLEFILEFOLDERPATH + "/" + info.Name, true);
                                        File.Delete(FOLDERPATH + "/" + info.Name);
                                    }
                                }
                            }
                            else if (dr["FileType"].ToString().ToUpper() == "CSV")
                            {
                                foreach (FileSystemInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_" + dr["ERPCODE"].ToString() + "_PRODUCT." + FILEEXTENSION))
                                {
                                    info = (FileInfo)file;
                                    // The CSV branch uses FILEEXTENSION and the CSV validator.
                                    bool PR_Flag = validateADPRFileCSV(FOLDERPATH, CUSTOMER, info.Name, dtXMLProduct, "PR");
                                    if (PR_Flag)
                                    {
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PR file");
                                        if (SPLITFILEPERIOD == "DAY") splitFileDaywiseNewNaming(FOLDERPATH, info.Name, Convert.ToInt32(DIST_ID).ToString().PadLeft(2, '0'), dtXMLProduct, "PR");

                                        // Same overwrite-then-delete move as in the other blocks.
                                        File.Copy(FOLDERPATH + "/" + info.Name, WHOLEFILEFOLDERPATH + "/" + info.Name, true);
                                        File.Delete(FOLDERPATH + "/" + info.Name);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                #endregion
                // Reached only when every reader row was processed without an exception.
                txtToDt.WriteToLogFile("splitFileDaywiseFromDBaseFirstTime ", "Ended");
            }
            catch (Exception im)
            {
                // Only the exception message reaches the log, under the label "importFiles". The
                // method then returns normally.
                txtToDt.WriteToAppLogFile("importFiles ", im.Message);
            }
            finally
            {
                // Both connections are closed after success and failure alike; closing them also
                // closes the reader on conn.
                conn.Close();
                conn1.Close();
                // A day file left open by a failure is closed as well.
                if (streamWriter != null)
                    streamWriter.Close();
            }
        }

        #endregion
    }
}
