/*
 * Runs one import pass over a data folder, in one of three naming schemes picked by FILENAMING.
 * Schemes 1 and 2 walk strArrFileSequence and list the files for each entry. They validate each
 * file with a type-specific method and, depending on the approval, differential and split-period
 * settings, split it and record a hash entry on server imports. Results pass between file types
 * through form fields such as flagPR, flagIN, DataflagIN and DataFlagOT, so the sequence order
 * changes what is checked and counted. Files are archived to WHOLEFILEFOLDERPATH when the valid
 * count equals TOTALFILES, or always in scheme 3, and OnApplicationExit runs last in every case.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Forms;

namespace FileInspection
{
	public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Reads all input from form fields (di, FOLDERPATH, FILENAMING, strArrFileSequence, the
        /// naming parts and the settings strings) and returns nothing. Its results go to fields,
        /// log files, the folder contents and MailErrorBody, and exceptions from its body are
        /// caught below. The per-type flags it reads are not reset at the start. A flag set before
        /// the call, for example flagPR, therefore counts as a passing result until a case in this
        /// pass overwrites it.
        /// </summary>
        private void importFiles()
        {
            // Position in strArrFileSequence. The outer loop visits every sequence entry once,
            // whatever number of files the folder holds. The catch block also reads it to name the
            // file type that failed.
            int index = 0;
            // Each file that passes every check for its type adds one, so two passing files listed
            // for one code add two. Schemes 1 and 2 compare it as text with TOTALFILES to decide
            // whether the folder is archived.
            int validFileCount = 0;
            // The try covers the whole pass, archive moves included. An exception from any
            // validator, file read, split or copy abandons every remaining file and sequence
            // entry, and files not yet moved stay in FOLDERPATH.
            try
            {
                string passedFileTypes = "";
                // Scheme 1 names are a two-letter type code, validName, YEAREXTENSION, two further
                // characters, a dot and FILEEXTENSION. FILENAMING is matched as a string. A value
                // other than "1", "2" or "3" selects no scheme, so nothing is read or moved and
                // only the finally block runs.
                if (this.FILENAMING == "1")
                {
                    // This loop walks the sequence once; the type-specific lookup below picks
                    // the file.
                    while (index < this.strArrFileSequence.Length)
                    {
                        // Each ? in a .NET search pattern matches zero or one character, so names
                        // one or two characters shorter than the full form are listed too, and the
                        // exact-length test below decides. With, say, a three-character validName,
                        // a one-character YEAREXTENSION and a three-character FILEEXTENSION, a
                        // full name has 2 + 3 + 1 + 2 + 1 + 3 = 12 characters, the one length that
                        // test accepts.
                        System.IO.FileSystemInfo[] list = this.di.GetFileSystemInfos(this.strArrFileSequence[index] + this.validName + YEAREXTENSION + "??." + FILEEXTENSION);
                        // Several files can match one code. They are handled one after another
                        // against the same flag fields, so the last file of a type leaves its
                        // result in that type's flag for the entries that follow.
                        for (int i = 0; i < list.Length; i++)
                        {
                            System.IO.FileInfo file = (System.IO.FileInfo)list[i];
                            // Upper- and lower-case codes are both accepted, for each type the
                            // switch below handles.
                            if (file.Name.Contains("AD" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("PR" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("IN" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("DN" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("OT" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("ad" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("pr" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("in" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("dn" + this.validName + YEAREXTENSION) ||
                                file.Name.Contains("ot" + this.validName + YEAREXTENSION) ||
                                file.Name.ToUpper().Contains("RT" + this.validName + YEAREXTENSION) ||
                                file.Name.ToUpper().Contains("BL" + this.validName + YEAREXTENSION) ||
                                file.Name.ToUpper().Contains("OS" + this.validName + YEAREXTENSION) ||
                                file.Name.ToUpper().Contains("CL" + this.validName + YEAREXTENSION))
                            {
                                // A name of any other length is rejected and reported in the mail
                                // body, and is not validated. Such a file never adds to
                                // validFileCount, so the batch will not be archived.
                                if (file.Name.Length == 12)
                                {
                                    // The switch uses the sequence entry, not the letters read
                                    // from the file name; the search pattern above starts with
                                    // that entry, which ties the two together. Each case writes
                                    // its own flag and reads flags written by earlier cases, so
                                    // the same folder can give different counts under a different
                                    // strArrFileSequence order.
                                    switch (this.strArrFileSequence[index])
                                    {
                                        // The retailer file is handled in two phases. If
                                        // DataflagIN or DataFlagOT is already true, phase one only
                                        // validates and phase two below decides the count.
                                        // Otherwise phase one validates, counts and processes a
                                        // passing file itself, and phase two does nothing more for
                                        // it. Those flags are set by the IN, BL and OT cases, so
                                        // an AD entry placed before them takes the no-data path
                                        // unless the flags were already true when the pass began.
                                        case "AD":
                                            if (this.DataflagIN == true || this.DataFlagOT == true)
                                            {
                                                // On the data path the file is validated against
                                                // CUSTOMER whatever CHECKBYPRODUCT holds, and
                                                // nothing is logged, counted or recorded until phase
                                                // two.
                                                this.flagAD = this.validateADPRFile(this.FOLDERPATH, this.CUSTOMER, file.Name,
                                                    this.dtXMLRetailer, "AD");
                                            }
                                            else
                                            {
                                                // With CHECKBYPRODUCT "YES" and no sales or
                                                // adjustment data, validation is skipped and flagAD
                                                // is not assigned. Phase two then acts on the value
                                                // flagAD already had, for instance false after a
                                                // sales file earlier in this pass failed its
                                                // follow-up checks.
                                                if (this.CHECKBYPRODUCT == "YES")
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "AD file not checked because IN or OT file not valid");
                                                    // MailErrorBody grows by one HTML fragment per
                                                    // problem: distName, a colon, the message and a
                                                    // <br/> break. Fragments from this pass are appended
                                                    // after any text it already held.
                                                    this.MailErrorBody = this.MailErrorBody + this.distName +
                                                                         ": AD file not checked because IN or OT file not valid <br/> ";
                                                }
                                                else
                                                {
                                                    // Any other CHECKBYPRODUCT value validates the file
                                                    // anyway. A passing file is counted and processed
                                                    // right here because, with both data flags false,
                                                    // phase two does nothing for a passing file.
                                                    this.flagAD = this.validateADPRFile(this.FOLDERPATH, this.CUSTOMER,
                                                        file.Name, this.dtXMLRetailer, "AD");
                                                    if (this.flagAD)
                                                    {
                                                        // Every log line in this method carries the label
                                                        // "MainForm_Load ". Only the catch block writes
                                                        // under "importFiles", and it uses WriteToAppLogFile
                                                        // instead of WriteToLogFile.
                                                        this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                                        validFileCount++;
                                                        // The same three-level choice recurs for every type.
                                                        // With approval required, or with a non-differential
                                                        // import, the file is only recorded through
                                                        // EntryInFileWiseHashCode, and that only when
                                                        // IMPORTAT is "SERVER". Splitting happens only for a
                                                        // differential import without approval, and only for
                                                        // the SPLITFILEPERIOD values each case tests. A
                                                        // differential import whose period matches none of
                                                        // them gets neither a split nor a hash entry.
                                                        if (this.IsApprovalRequired == false)
                                                        {
                                                            if (this.IsDifferentialImport == true)
                                                            {
                                                                // Retailer files are only split by day. A
                                                                // differential import with any other period leaves a
                                                                // passing retailer file unsplit and unrecorded.
                                                                if (this.SPLITFILEPERIOD == "DAY")
                                                                {
                                                                    // The split runs before the hash entry, so an
                                                                    // exception inside splitFileDaywiseNewNaming leaves
                                                                    // the file without its entry and ends the pass.
                                                                    this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                        this.validName, this.dtXMLRetailer, "AD");
                                                                    if (this.IMPORTAT == "SERVER")
                                                                        this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                            "AD", this.dtRETAILER, this.flagAD);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A non-differential import leaves the file whole;
                                                                // on a server import it is only recorded.
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "AD", this.dtRETAILER, this.flagAD);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // When approval is required nothing is split,
                                                            // whatever the import mode; the file is only
                                                            // recorded.
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                    this.dtRETAILER, this.flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                this.dtRETAILER, this.flagAD);
                                                    }
                                                }
                                            }

                                            // Phase two runs for every retailer file, whichever
                                            // path phase one took, and reads flagAD as it stands
                                            // after phase one.
                                            if (this.flagAD)
                                            {
                                                // DataflagIN is tested before DataFlagOT, so with
                                                // both set the retailer file takes the counting path
                                                // below.
                                                if (this.DataflagIN)
                                                {
                                                    string[] retailerLines = System.IO.File.ReadAllLines(this.FOLDERPATH + "/" + file.Name);
                                                    // ReadAllLines loads the whole file, and fewer than
                                                    // three lines counts as blank here. With sales data
                                                    // present, a passing retailer file of 5 lines adds 1
                                                    // to validFileCount. One of 2 lines is reported in
                                                    // the log and the mail body and adds nothing.
                                                    if (retailerLines.Length >= 3)
                                                    {
                                                        // This count and the phase-one count never both
                                                        // happen for one file: phase one counts only when
                                                        // both data flags are false, and this branch needs
                                                        // DataflagIN true.
                                                        this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                                        validFileCount++;
                                                        passedFileTypes += "AD,";
                                                        if (this.IsApprovalRequired == false)
                                                        {
                                                            if (this.IsDifferentialImport == true)
                                                            {
                                                                if (this.SPLITFILEPERIOD == "DAY")
                                                                {
                                                                    this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                        this.validName, this.dtXMLRetailer, "AD");
                                                                    if (this.IMPORTAT == "SERVER")
                                                                        this.EntryInFileWiseHashCode(this.validName,
                                                                            file.Name, "AD", this.dtRETAILER, this.flagAD);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "AD", this.dtRETAILER, this.flagAD);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                    this.dtRETAILER, this.flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                            "AD file can not be blank when IN file contains data");
                                                        this.MailErrorBody = this.MailErrorBody + this.distName +
                                                                             ": AD file can not be blank when IN file contains data <br/> ";
                                                        // The reported file is still recorded, and with
                                                        // flagAD, which is true at this point because schema
                                                        // validation passed.
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                this.dtRETAILER, this.flagAD);
                                                    }
                                                }
                                                else if (this.DataFlagOT)
                                                {
                                                    // When only adjustments have data, the retailer file
                                                    // is logged and split but not added to validFileCount or
                                                    // passedFileTypes.
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                                    if (this.IsApprovalRequired == false)
                                                    {
                                                        if (this.IsDifferentialImport == true)
                                                        {
                                                            if (this.SPLITFILEPERIOD == "DAY")
                                                            {
                                                                this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLRetailer, "AD");
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "AD", this.dtRETAILER, this.flagAD);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                    this.dtRETAILER, this.flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                this.dtRETAILER, this.flagAD);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Reached whenever flagAD is false after phase one,
                                                // including when phase one skipped validation and
                                                // flagAD was already false. A server import records
                                                // the file with false before the log line.
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "AD", this.dtRETAILER,
                                                        this.flagAD);
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "AD file not present or invalid");
                                            }
                                            break;

                                        // The product file has no prerequisite and is validated
                                        // against ITEM. flagPR gates the IN, DN, OT and RT cases
                                        // that follow. Under CHECKBYPRODUCT "YES", IN, DN and OT
                                        // are validated only after a passing PR, and RT is
                                        // validated only after a passing PR whatever
                                        // CHECKBYPRODUCT holds.
                                        case "PR":
                                            this.flagPR = this.validateADPRFile(this.FOLDERPATH, this.ITEM, file.Name,
                                                this.dtXMLProduct, "PR");
                                            // A passing product file counts on validation alone
                                            // and is only split by day.
                                            if (this.flagPR)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PR file");
                                                validFileCount++;
                                                passedFileTypes += "PR,";
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLProduct, "PR");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "PR",
                                                                    this.dtPRODUCT, this.flagPR);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "PR",
                                                                this.dtPRODUCT, this.flagPR);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "PR",
                                                            this.dtPRODUCT, this.flagPR);
                                                }
                                            }
                                            else
                                            {
                                                // A failing product file is recorded with false on a
                                                // server import and logged. It adds no mail text,
                                                // and flagPR stays false for the entries that
                                                // follow.
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "PR", this.dtPRODUCT,
                                                        this.flagPR);
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "PR file not present or invalid");
                                            }
                                            break;

                                        // The sales file is validated against SALES. Without a
                                        // passing PR, CHECKBYPRODUCT "YES" skips validation and
                                        // leaves flagIN unassigned, while any other value logs the
                                        // PR problem and validates anyway.
                                        case "IN":
                                            if (this.flagPR)
                                            {
                                                this.flagIN = this.validateINOTDNFile(this.FOLDERPATH, this.SALES, file.Name,
                                                    this.dtXMLSales, "IN");
                                            }
                                            else
                                            {
                                                if (this.CHECKBYPRODUCT == "YES")
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "IN file not checked because PR file not valid");
                                                }
                                                else
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "PR file not present or invalid");
                                                    this.flagIN = this.validateINOTDNFile(this.FOLDERPATH, this.SALES,
                                                        file.Name, this.dtXMLSales, "IN");
                                                }
                                            }

                                            if (this.flagIN)
                                            {
                                                passedFileTypes += "IN,";
                                                // A passing sales file with at least three lines
                                                // sets DataflagIN, which opens the retailer data
                                                // path. It is set before the follow-up checks and
                                                // stays set if they fail. Nothing here sets it back
                                                // to false for a shorter file.
                                                string[] salesLines = System.IO.File.ReadAllLines(this.FOLDERPATH + "/" + file.Name);
                                                if (salesLines.Length >= 3)
                                                {
                                                    this.DataflagIN = true;
                                                }

                                                // Both checks are evaluated into locals before they
                                                // are combined, so validateForUniqueInvoice runs
                                                // even when validateAndCreateCSV returns false.
                                                // validateAndCreateCSV takes no file name argument.
                                                bool salesCodesKnown = this.validateAndCreateCSV();
                                                bool invoicesUnique = this.validateForUniqueInvoice(file.Name);
                                                if (salesCodesKnown && invoicesUnique)
                                                {
                                                    // Only a file that passes schema validation and both
                                                    // follow-up checks is counted. Sales is one of the
                                                    // types that can also split by month.
                                                    validFileCount++;
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect IN file");
                                                    if (this.IsApprovalRequired == false)
                                                    {
                                                        if (this.IsDifferentialImport == true)
                                                        {
                                                            if (this.SPLITFILEPERIOD == "DAY")
                                                            {
                                                                this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLSales, "IN");
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "IN", this.dtSALES, this.flagIN);
                                                            }

                                                            // The MONTH test is separate from the DAY test and
                                                            // records no hash entry, so a month-wise sales split
                                                            // on a server import leaves the file without one
                                                            // here.
                                                            if (this.SPLITFILEPERIOD == "MONTH")
                                                                this.splitFileMonthwise(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLSales, "IN");
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "IN",
                                                                    this.dtSALES, this.flagIN);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "IN",
                                                                this.dtSALES, this.flagIN);
                                                    }
                                                }
                                                else
                                                {
                                                    // A schema-valid sales file that fails a follow-up
                                                    // check clears flagIN, flagPR and flagAD. For the
                                                    // rest of the pass, DN and OT are skipped under
                                                    // CHECKBYPRODUCT "YES", RT is neither validated nor
                                                    // counted, and BL and CL cannot count. An AD entry
                                                    // that is not revalidated also falls into its
                                                    // failure branch.
                                                    this.flagIN = false;
                                                    this.flagPR = false;
                                                    this.flagAD = false;
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "IN",
                                                            this.dtSALES, this.flagIN);
                                                }
                                            }
                                            else
                                            {
                                                // Reached when validation failed, or was skipped
                                                // with flagIN already false; the hash entry carries
                                                // that false.
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "IN", this.dtSALES,
                                                        this.flagIN);
                                            }

                                            break;

                                        // The purchase file follows the PR prerequisite rule of
                                        // the IN case but writes no PR log line when it validates
                                        // anyway. It has no follow-up checks, so passing
                                        // validation is enough to count it, and it can split by
                                        // day or by month.
                                        case "DN":
                                            if (this.flagPR)
                                            {
                                                this.flagDN = this.validateINOTDNFile(this.FOLDERPATH, this.PURCHASE,
                                                    file.Name, this.dtXMLPurchase, "DN");
                                            }
                                            else
                                            {
                                                if (this.CHECKBYPRODUCT == "YES")
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "DN file not checked because PR file not valid");
                                                }
                                                else
                                                {
                                                    this.flagDN = this.validateINOTDNFile(this.FOLDERPATH, this.PURCHASE,
                                                        file.Name, this.dtXMLPurchase, "DN");
                                                }
                                            }

                                            if (this.flagDN)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect DN file");
                                                passedFileTypes += "DN,";
                                                validFileCount++;
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLPurchase, "DN");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "DN",
                                                                    this.dtSALES, this.flagDN);
                                                        }

                                                        if (this.SPLITFILEPERIOD == "MONTH")
                                                            this.splitFileMonthwise(this.FOLDERPATH, file.Name, this.validName,
                                                                this.dtXMLPurchase, "DN");
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "DN",
                                                                this.dtSALES, this.flagDN);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "DN",
                                                            this.dtSALES, this.flagDN);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "DN", this.dtSALES,
                                                        this.flagDN);
                                            }

                                            break;

                                        // The adjustment file follows the same PR prerequisite
                                        // rule. A passing file counts at once, and its rows then
                                        // set DataFlagOT, which the AD case reads. OT has to come
                                        // before AD in strArrFileSequence to change that flag
                                        // within the same pass.
                                        case "OT":
                                            if (this.flagPR)
                                            {
                                                this.flagOT = this.validateINOTDNFile(this.FOLDERPATH, this.OTHERTRNS,
                                                    file.Name, this.dtXMLOtherTrans, "OT");
                                            }
                                            else
                                            {
                                                if (this.CHECKBYPRODUCT == "YES")
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "OT file not checked because PRODUCT file not valid");
                                                }
                                                else
                                                    this.flagOT = this.validateINOTDNFile(this.FOLDERPATH, this.OTHERTRNS,
                                                        file.Name, this.dtXMLOtherTrans, "OT");
                                            }

                                            if (this.flagOT)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect OT file");
                                                passedFileTypes += "OT,";
                                                validFileCount++;
                                                // A passing adjustment file of fewer than three
                                                // lines leaves DataFlagOT as it was. Otherwise
                                                // iniFileCreationIN is called for the file. The rows
                                                // are then read with returnTable for FILETYPE "TXT",
                                                // or with ReadCSVToTable for "CSV" after
                                                // iniFileCreationINCSV is called with
                                                // FIELDSEPARATOR. Any other FILETYPE keeps the new
                                                // empty table.
                                                string[] adjustmentLines = System.IO.File.ReadAllLines(this.FOLDERPATH + "/" + file.Name);
                                                if (adjustmentLines.Length >= 3)
                                                {
                                                    this.txtToDt.iniFileCreationIN(this.FOLDERPATH, file.Name);
                                                    DataTable adjustmentTable = new DataTable();
                                                    if (this.FILETYPE == "TXT")
                                                    {
                                                        adjustmentTable = this.txtToDt.returnTable(this.FOLDERPATH, file.Name,
                                                            this.DIST_ID, "IN", this.DISTDATEFORMAT);
                                                    }
                                                    else if (this.FILETYPE == "CSV")
                                                    {
                                                        this.txtToDt.iniFileCreationINCSV(this.FOLDERPATH, file.Name,
                                                            this.FIELDSEPARATOR);
                                                        adjustmentTable = this.txtToDt.ReadCSVToTable(this.FOLDERPATH, file.Name, "IN",
                                                            this.DISTDATEFORMAT);
                                                    }

                                                    // DataFlagOT is assigned once per row from that
                                                    // row's vendorcode, so the last row decides: values
                                                    // "V1" then "" end with false, and "" then "V1" end
                                                    // with true. An empty table leaves the flag
                                                    // unchanged. Rows in a table without a vendorcode
                                                    // column make the indexer throw, which ends the
                                                    // pass.
                                                    for (int j = 0; j < adjustmentTable.Rows.Count; j++)
                                                    {
                                                        if (adjustmentTable.Rows[j]["vendorcode"].ToString() == "")
                                                        {
                                                            this.DataFlagOT = false;
                                                        }
                                                        else
                                                        {
                                                            this.DataFlagOT = true;
                                                        }
                                                    }
                                                }

                                                // Splitting and recording depend only on flagOT and
                                                // the settings, not on the value DataFlagOT took
                                                // above.
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        // Adjustment files can split by day or by month;
                                                        // only the day path records a hash entry.
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLOtherTrans, "OT");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "OT",
                                                                    this.dtSALES, this.flagOT);
                                                        }

                                                        if (this.SPLITFILEPERIOD == "MONTH")
                                                            this.splitFileMonthwise(this.FOLDERPATH, file.Name, this.validName,
                                                                this.dtXMLOtherTrans, "OT");
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "OT",
                                                                this.dtSALES, this.flagOT);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "OT",
                                                            this.dtSALES, this.flagOT);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "OT", this.dtSALES,
                                                        this.flagOT);
                                            }

                                            break;

                                        case "OS":
                                            // Outstanding validation takes ITEM as its schema
                                            // argument and has no prerequisite flag.
                                            this.flagOS = this.validateOSFile(this.FOLDERPATH, this.ITEM, file.Name,
                                                this.dtXMLOutstanding, "OS");
                                            // A passing outstanding file counts on validation
                                            // alone. It is split with
                                            // splitFileDaywiseNewNamingBILL, the variant also used
                                            // for BL and CL, and has no month-wise split.
                                            if (this.flagOS)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect OS file");
                                                validFileCount++;
                                                passedFileTypes += "OS,";
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNamingBILL(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLOutstanding, "OS");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                                    this.dtOUTSTANDING, this.flagOS);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                                this.dtOUTSTANDING, this.flagOS);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                            this.dtOUTSTANDING, this.flagOS);
                                                }
                                            }
                                            else
                                            {
                                                // A failing outstanding file is recorded with false
                                                // and logged, without mail text.
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                        this.dtOUTSTANDING, this.flagOS);
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "OS file not present or invalid");
                                            }

                                            break;

                                        // The bill file is validated against SALES with no
                                        // prerequisite, but it counts only when flagIN is true,
                                        // that is, after a sales file has passed.
                                        case "BL":
                                            this.flagBL = this.validateBILLFile(this.FOLDERPATH, this.SALES, file.Name,
                                                this.dtXMLBill, "BL");
                                            if (this.flagBL)
                                            {
                                                // A passing bill file with flagIN false is recorded
                                                // and logged in the else branch below, but not
                                                // counted or split.
                                                if (this.flagIN)
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect BL file");
                                                    passedFileTypes += "BL,";
                                                    // A passing bill file of three or more lines also
                                                    // sets DataflagIN. A sales file too short to set
                                                    // that flag can therefore be followed by a bill file
                                                    // that does, opening the retailer data path.
                                                    string[] billLines = System.IO.File.ReadAllLines(this.FOLDERPATH + "/" + file.Name);
                                                    if (billLines.Length >= 3)
                                                    {
                                                        this.DataflagIN = true;
                                                    }

                                                    // validateForUniqueBILL is the only follow-up check.
                                                    // A duplicate failure clears no flags, unlike a
                                                    // sales failure, and the hash entry in its else
                                                    // branch carries flagBL, which is true there.
                                                    bool billsUnique = this.validateForUniqueBILL(file.Name);
                                                    if (billsUnique)
                                                    {
                                                        validFileCount++;
                                                        if (this.IsApprovalRequired == false)
                                                        {
                                                            if (this.IsDifferentialImport == true)
                                                            {
                                                                if (this.SPLITFILEPERIOD == "DAY")
                                                                {
                                                                    // Bill files split by day with the BILL variant or
                                                                    // by month with splitFileMonthwise; only the day
                                                                    // path records a hash entry.
                                                                    this.splitFileDaywiseNewNamingBILL(this.FOLDERPATH,
                                                                        file.Name, this.validName, this.dtXMLBill, "BL");
                                                                    if (this.IMPORTAT == "SERVER")
                                                                        this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                            "BL", this.dtBILL, this.flagBL);
                                                                }

                                                                if (this.SPLITFILEPERIOD == "MONTH")
                                                                    this.splitFileMonthwise(this.FOLDERPATH, file.Name,
                                                                        this.validName, this.dtXMLBill, "BL");
                                                            }
                                                            else
                                                            {
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "BL", this.dtBILL, this.flagBL);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "BL",
                                                                    this.dtBILL, this.flagBL);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "BL",
                                                                this.dtBILL, this.flagBL);
                                                    }
                                                }
                                                else
                                                {
                                                    // Without a passing sales file the bill file is
                                                    // recorded with flagBL true and logged, but it is
                                                    // not counted or split.
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "BL",
                                                            this.dtBILL, this.flagBL);
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "Perfect BL file, but IN file invalid ");
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "BL", this.dtBILL,
                                                        this.flagBL);
                                            }

                                            break;

                                        // The closing stock file is validated against ITEM and,
                                        // like BL, counts only when flagIN is true. It has no
                                        // follow-up checks and only the day-wise BILL split.
                                        case "CL":
                                            this.flagCL = this.validateCLFile(this.FOLDERPATH, this.ITEM, file.Name,
                                                this.dtXMLClosingStock, "CL");
                                            if (this.flagCL)
                                            {
                                                if (this.flagIN)
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect CL file");
                                                    validFileCount++;
                                                    passedFileTypes += "CL,";
                                                    if (this.IsApprovalRequired == false)
                                                    {
                                                        if (this.IsDifferentialImport == true)
                                                        {
                                                            if (this.SPLITFILEPERIOD == "DAY")
                                                            {
                                                                this.splitFileDaywiseNewNamingBILL(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLClosingStock, "CL");
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "CL", this.dtCLOSINGS, this.flagCL);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "CL",
                                                                    this.dtCLOSINGS, this.flagCL);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "CL",
                                                                this.dtCLOSINGS, this.flagCL);
                                                    }
                                                }
                                                else
                                                {
                                                    // As with BL, a valid closing stock file without a
                                                    // passing sales file is recorded with flagCL true
                                                    // and logged, but not counted or split.
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "CL",
                                                            this.dtCLOSINGS, this.flagCL);
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "Perfect CL file, but IN file invalid ");
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "CL", this.dtCLOSINGS,
                                                        this.flagCL);
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "CL file not present or invalid");
                                            }

                                            break;
                                        // The returns file is validated against PURCHASE only when
                                        // flagPR is true, and CHECKBYPRODUCT plays no part.
                                        // Without a passing PR, flagINReturn is not assigned and
                                        // the branch below acts on its earlier value. Counting
                                        // also needs flagIN.
                                        case "RT":
                                            if (this.flagPR)
                                                this.flagINReturn = this.validateINOTDNFile(this.FOLDERPATH, this.PURCHASE,
                                                    file.Name, this.dtXMLReturn, "RT");
                                            if (this.flagINReturn)
                                            {
                                                if (this.flagIN)
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RT file");
                                                    passedFileTypes += "RT,";
                                                    validFileCount++;
                                                    if (this.IsApprovalRequired == false)
                                                    {
                                                        if (this.IsDifferentialImport == true)
                                                        {
                                                            if (this.SPLITFILEPERIOD == "DAY")
                                                            {
                                                                this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLReturn, "RT");
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "RT", this.dtRETURN, this.flagINReturn);
                                                            }

                                                            if (this.SPLITFILEPERIOD == "MONTH")
                                                                this.splitFileMonthwise(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLReturn, "RT");
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "RT",
                                                                    this.dtRETURN, this.flagINReturn);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "RT",
                                                                this.dtRETURN, this.flagINReturn);
                                                    }
                                                }
                                                else
                                                {
                                                    // A passing returns file without a passing sales
                                                    // file is recorded and logged but not counted or
                                                    // split.
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "RT",
                                                            this.dtRETURN, this.flagINReturn);
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                        "Perfect RT file, but IN file invalid ");
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "RT", this.dtRETURN,
                                                        this.flagINReturn);
                                            }

                                            break;
                                        // A sequence entry with no case here has its files listed
                                        // and name-checked, but not validated, counted or
                                        // recorded.
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    this.txtToDt.WriteToLogFile("MainForm_Load ", "Length of filename invalid");
                                    MainForm mainForm = this;
                                    // The mail line names the file, so each wrong-length name adds
                                    // its own line.
                                    mainForm.MailErrorBody = mainForm.MailErrorBody + this.distName +
                                                             ": Length of  file name " + file.Name + " is invalid  <br/> ";
                                }
                            }
                        }

                        // The sequence index moves forward whether or not a file for the current
                        // code was found.
                        index++;
                    }
                    // Scheme 1 archive step. The pattern starts with "??", so it lists files of
                    // every code, including codes absent from strArrFileSequence. When
                    // validFileCount as text equals TOTALFILES, for example 3 with "3", each
                    // listed file is copied to WHOLEFILEFOLDERPATH, overwriting an older copy, and
                    // deleted from FOLDERPATH. With TOTALFILES "03" or a count of 2, nothing
                    // moves.
                    foreach (System.IO.FileInfo file2 in di.GetFileSystemInfos("??" + this.validName + YEAREXTENSION + "??." + FILEEXTENSION))
                    {
                        // The comparison does not change inside the loop, so either all listed
                        // files move or none do, unless a copy or delete throws partway.
                        if (validFileCount.ToString() == this.TOTALFILES)
                        {
                            // Copying before deleting means a copy that throws leaves the source
                            // in place, and the exception ends the pass.
                            System.IO.File.Copy(this.FOLDERPATH + "/" + file2.Name, this.WHOLEFILEFOLDERPATH + "/" + file2.Name, true);
                            System.IO.File.Delete(this.FOLDERPATH + "/" + file2.Name);
                        }
                    }
                }
                else if (this.FILENAMING == "2")
                {
                    // Scheme 2 names are COMPANYALIAS_DIST_ERPCODE_ followed by a type word such
                    // as SALE, then FILEEXTENSION. As in scheme 1, this loop walks the sequence
                    // once.
                    while (index < this.strArrFileSequence.Length)
                    {
                        // Lists COMPANYALIAS + "_" + DIST_ERPCODE + "_" + entry + anything + "." +
                        // FILEEXTENSION, for example a name with SALE after the second underscore.
                        // No name length is checked in this scheme.
                        System.IO.FileSystemInfo[] list = this.di.GetFileSystemInfos(this.COMPANYALIAS + "_" + this.DIST_ERPCODE + "_" +
                                                                                    this.strArrFileSequence[index] + "*." + FILEEXTENSION);
                        for (int i = 0; i < list.Length; i++)
                        {
                            System.IO.FileInfo file = (System.IO.FileInfo)list[i];
                            string prefix = this.COMPANYALIAS + "_" + this.DIST_ERPCODE + "_" + this.strArrFileSequence[index];
                            // The prefix is tested both on the upper-cased name and on the name as
                            // is. A listed name that fails both is logged as invalid and added to
                            // the mail body in the else branch, and it is never counted.
                            if (file.Name.ToUpper().Contains(prefix) || file.Name.Contains(prefix))
                            {
                                // Scheme 2 sequence entries are whole words, but the validators,
                                // split methods and hash entries receive the same two-letter codes
                                // as in scheme 1 ("AD" for RETAILER, "IN" for SALE, and so on).
                                // Each word case therefore makes the calls of its scheme 1
                                // counterpart.
                                switch (this.strArrFileSequence[index])
                                {
                                    // This case uses the same two-phase logic as the scheme 1 AD
                                    // case, with two differences. Phase two does not read the file
                                    // or require three lines, so with DataflagIN true a passing
                                    // retailer file counts at once. When flagAD ends false, phase
                                    // two only writes a log line, without a hash entry.
                                    case "RETAILER":
                                        if (this.DataflagIN == true || this.DataFlagOT == true)
                                        {
                                            this.flagAD = this.validateADPRFile(this.FOLDERPATH, this.CUSTOMER, file.Name,
                                                this.dtXMLRetailer, "AD");
                                        }
                                        else
                                        {
                                            if (this.CHECKBYPRODUCT == "YES")
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                    "RETAILER file not checked because SALE or ADJUSTMENT file not valid");
                                                this.MailErrorBody = this.MailErrorBody + this.distName +
                                                                     ": RETAILER file not checked because SALE or ADJUSTMENT file not valid <br/> ";
                                            }
                                            else
                                            {
                                                this.flagAD = this.validateADPRFile(this.FOLDERPATH, this.CUSTOMER,
                                                    file.Name, this.dtXMLRetailer, "AD");
                                                // With both data flags false, this branch is the
                                                // only place a passing RETAILER file is counted.
                                                if (this.flagAD)
                                                {
                                                    this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file");
                                                    validFileCount++;
                                                    if (this.IsApprovalRequired == false)
                                                    {
                                                        if (this.IsDifferentialImport == true)
                                                        {
                                                            if (this.SPLITFILEPERIOD == "DAY")
                                                            {
                                                                this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLRetailer, "AD");
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "AD", this.dtRETAILER, this.flagAD);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                    "AD", this.dtRETAILER, this.flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                this.dtRETAILER, this.flagAD);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                            this.dtRETAILER, this.flagAD);
                                                }
                                            }
                                        }

                                        if (this.flagAD)
                                        {
                                            if (this.DataflagIN)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file");
                                                validFileCount++;
                                                passedFileTypes += "RETAILER,";
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLRetailer, "AD");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName,
                                                                    file.Name, "AD", this.dtRETAILER, this.flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                "AD", this.dtRETAILER, this.flagAD);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                            this.dtRETAILER, this.flagAD);
                                                }
                                            }
                                            else if (this.DataFlagOT)
                                            {
                                                // When only adjustments have data, the file is split
                                                // and logged but not counted or added to passedFileTypes.
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file");
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLRetailer, "AD");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                    "AD", this.dtRETAILER, this.flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                                this.dtRETAILER, this.flagAD);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "AD",
                                                            this.dtRETAILER, this.flagAD);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "RETAILER file not present or invalid");
                                        }
                                        break;

                                    // As in scheme 1, flagPR set here gates SALE, PURCHASE and
                                    // ADJUSTMENT under CHECKBYPRODUCT "YES", and RETURNS always.
                                    case "PRODUCT":
                                        this.flagPR = this.validateADPRFile(this.FOLDERPATH, this.ITEM, file.Name,
                                            this.dtXMLProduct, "PR");
                                        if (this.flagPR)
                                        {
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PRODUCT file");
                                            validFileCount++;
                                            passedFileTypes += "PRODUCT,";
                                            if (this.IsApprovalRequired == false)
                                            {
                                                if (this.IsDifferentialImport == true)
                                                {
                                                    if (this.SPLITFILEPERIOD == "DAY")
                                                    {
                                                        this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                            this.validName, this.dtXMLProduct, "PR");
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "PR",
                                                                this.dtPRODUCT, this.flagPR);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "PR",
                                                            this.dtPRODUCT, this.flagPR);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "PR",
                                                        this.dtPRODUCT, this.flagPR);
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "PR", this.dtPRODUCT,
                                                    this.flagPR);
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "PRODUCT file not present or invalid");
                                        }
                                        break;

                                    // With no passing PRODUCT file and CHECKBYPRODUCT other than
                                    // "YES", the sales file is validated without the PR log line
                                    // that the scheme 1 IN case writes.
                                    case "SALE":
                                        if (this.flagPR)
                                        {
                                            this.flagIN = this.validateINOTDNFile(this.FOLDERPATH, this.SALES, file.Name,
                                                this.dtXMLSales, "IN");
                                        }
                                        else
                                        {
                                            if (this.CHECKBYPRODUCT == "YES")
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                    "SALE file not checked because PRODUCT file not valid");
                                            }
                                            else
                                            {
                                                this.flagIN = this.validateINOTDNFile(this.FOLDERPATH, this.SALES,
                                                    file.Name, this.dtXMLSales, "IN");
                                            }
                                        }

                                        if (this.flagIN)
                                        {
                                            passedFileTypes += "SALE,";
                                            // As in scheme 1, three or more lines set DataflagIN
                                            // before the follow-up checks, and a later failure
                                            // does not clear it.
                                            string[] salesLines = System.IO.File.ReadAllLines(this.FOLDERPATH + "/" + file.Name);
                                            if (salesLines.Length >= 3)
                                            {
                                                this.DataflagIN = true;
                                            }

                                            // Both follow-up checks always run, and failing either
                                            // clears flagIN, flagPR and flagAD for the rest of the
                                            // sequence.
                                            bool salesCodesKnown = this.validateAndCreateCSV();
                                            bool invoicesUnique = this.validateForUniqueInvoice(file.Name);
                                            if (salesCodesKnown && invoicesUnique)
                                            {
                                                validFileCount++;
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect SALE file");
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLSales, "IN");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                    "IN", this.dtSALES, this.flagIN);
                                                        }

                                                        // The month-wise split records no hash entry, as in
                                                        // scheme 1.
                                                        if (this.SPLITFILEPERIOD == "MONTH")
                                                            this.splitFileMonthwise(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLSales, "IN");
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "IN",
                                                                this.dtSALES, this.flagIN);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "IN",
                                                            this.dtSALES, this.flagIN);
                                                }
                                            }
                                            else
                                            {
                                                this.flagIN = false;
                                                this.flagPR = false;
                                                this.flagAD = false;
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "IN",
                                                        this.dtSALES, this.flagIN);
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "IN", this.dtSALES,
                                                    this.flagIN);
                                        }

                                        break;

                                    // Counts on validation alone and splits by day or by month, as
                                    // in the scheme 1 DN case.
                                    case "PURCHASE":
                                        if (this.flagPR)
                                        {
                                            this.flagDN = this.validateINOTDNFile(this.FOLDERPATH, this.PURCHASE,
                                                file.Name, this.dtXMLPurchase, "DN");
                                        }
                                        else
                                        {
                                            if (this.CHECKBYPRODUCT == "YES")
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                    "PURCHASE file not checked because PRODUCT file not valid");
                                            }
                                            else
                                            {
                                                this.flagDN = this.validateINOTDNFile(this.FOLDERPATH, this.PURCHASE,
                                                    file.Name, this.dtXMLPurchase, "DN");
                                            }
                                        }

                                        if (this.flagDN)
                                        {
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PURCHASE file");
                                            passedFileTypes += "PURCHASE,";
                                            validFileCount++;
                                            if (this.IsApprovalRequired == false)
                                            {
                                                if (this.IsDifferentialImport == true)
                                                {
                                                    if (this.SPLITFILEPERIOD == "DAY")
                                                    {
                                                        this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                            this.validName, this.dtXMLPurchase, "DN");
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "DN",
                                                                this.dtSALES, this.flagDN);
                                                    }

                                                    if (this.SPLITFILEPERIOD == "MONTH")
                                                        this.splitFileMonthwise(this.FOLDERPATH, file.Name, this.validName,
                                                            this.dtXMLPurchase, "DN");
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "DN",
                                                            this.dtSALES, this.flagDN);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "DN",
                                                        this.dtSALES, this.flagDN);
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "DN", this.dtSALES,
                                                    this.flagDN);
                                        }

                                        break;

                                    // After counting, a file of three or more lines is parsed and
                                    // its last row sets DataFlagOT, as in the scheme 1 OT case.
                                    // RETAILER reads that flag, so ADJUSTMENT has to come earlier
                                    // in the sequence to affect it within the pass.
                                    case "ADJUSTMENT":
                                        if (this.flagPR)
                                        {
                                            this.flagOT = this.validateINOTDNFile(this.FOLDERPATH, this.OTHERTRNS,
                                                file.Name, this.dtXMLOtherTrans, "OT");
                                        }
                                        else
                                        {
                                            if (this.CHECKBYPRODUCT == "YES")
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                    "ADJUSTMENT file not checked because PRODUCT file not valid");
                                            }
                                            else
                                                this.flagOT = this.validateINOTDNFile(this.FOLDERPATH, this.OTHERTRNS,
                                                    file.Name, this.dtXMLOtherTrans, "OT");
                                        }

                                        if (this.flagOT)
                                        {
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect ADJUSTMENT file");
                                            passedFileTypes += "ADJUSTMENT,";
                                            validFileCount++;
                                            string[] adjustmentLines = System.IO.File.ReadAllLines(this.FOLDERPATH + "/" + file.Name);
                                            if (adjustmentLines.Length >= 3)
                                            {
                                                this.txtToDt.iniFileCreationIN(this.FOLDERPATH, file.Name);
                                                DataTable adjustmentTable = new DataTable();
                                                if (this.FILETYPE == "TXT")
                                                {
                                                    adjustmentTable = this.txtToDt.returnTable(this.FOLDERPATH, file.Name,
                                                        this.DIST_ID, "IN", this.DISTDATEFORMAT);
                                                }
                                                else if (this.FILETYPE == "CSV")
                                                {
                                                    this.txtToDt.iniFileCreationINCSV(this.FOLDERPATH, file.Name,
                                                        this.FIELDSEPARATOR);
                                                    adjustmentTable = this.txtToDt.ReadCSVToTable(this.FOLDERPATH, file.Name, "IN",
                                                        this.DISTDATEFORMAT);
                                                }

                                                for (int j = 0; j < adjustmentTable.Rows.Count; j++)
                                                {
                                                    if (adjustmentTable.Rows[j]["vendorcode"].ToString() == "")
                                                    {
                                                        this.DataFlagOT = false;
                                                    }
                                                    else
                                                    {
                                                        this.DataFlagOT = true;
                                                    }
                                                }
                                            }

                                            if (this.IsApprovalRequired == false)
                                            {
                                                if (this.IsDifferentialImport == true)
                                                {
                                                    if (this.SPLITFILEPERIOD == "DAY")
                                                    {
                                                        this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                            this.validName, this.dtXMLOtherTrans, "OT");
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "OT",
                                                                this.dtSALES, this.flagOT);
                                                    }

                                                    if (this.SPLITFILEPERIOD == "MONTH")
                                                        this.splitFileMonthwise(this.FOLDERPATH, file.Name, this.validName,
                                                            this.dtXMLOtherTrans, "OT");
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "OT",
                                                            this.dtSALES, this.flagOT);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "OT",
                                                        this.dtSALES, this.flagOT);
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "OT", this.dtSALES,
                                                    this.flagOT);
                                        }

                                        break;

                                    // Validated against ITEM with no prerequisite, counted on
                                    // validation alone and split only by day with the BILL
                                    // variant. Its failure log line uses the short name OS.
                                    case "OUTSTANDING":
                                        this.flagOS = this.validateOSFile(this.FOLDERPATH, this.ITEM, file.Name,
                                            this.dtXMLOutstanding, "OS");
                                        if (this.flagOS)
                                        {
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect OUTSTANDING file");
                                            validFileCount++;
                                            passedFileTypes += "OUTSTANDING,";
                                            if (this.IsApprovalRequired == false)
                                            {
                                                if (this.IsDifferentialImport == true)
                                                {
                                                    if (this.SPLITFILEPERIOD == "DAY")
                                                    {
                                                        this.splitFileDaywiseNewNamingBILL(this.FOLDERPATH, file.Name,
                                                            this.validName, this.dtXMLOutstanding, "OS");
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                                this.dtOUTSTANDING, this.flagOS);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                            this.dtOUTSTANDING, this.flagOS);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                        this.dtOUTSTANDING, this.flagOS);
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "OS",
                                                    this.dtOUTSTANDING, this.flagOS);
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "OS file not present or invalid");
                                        }

                                        break;

                                    // Validated against SALES but counted only when flagIN is true
                                    // and the bills are unique. Three or more lines set
                                    // DataflagIN, as in the scheme 1 BL case.
                                    case "BILL":
                                        this.flagBL = this.validateBILLFile(this.FOLDERPATH, this.SALES, file.Name,
                                            this.dtXMLBill, "BL");
                                        if (this.flagBL)
                                        {
                                            if (this.flagIN)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect BILL file");
                                                passedFileTypes += "BILL,";
                                                string[] billLines = System.IO.File.ReadAllLines(this.FOLDERPATH + "/" + file.Name);
                                                if (billLines.Length >= 3)
                                                {
                                                    this.DataflagIN = true;
                                                }

                                                // As in scheme 1, a duplicate-bill failure clears no
                                                // flags, and its hash entry carries flagBL as true.
                                                bool billsUnique = this.validateForUniqueBILL(file.Name);
                                                if (billsUnique)
                                                {
                                                    validFileCount++;
                                                    if (this.IsApprovalRequired == false)
                                                    {
                                                        if (this.IsDifferentialImport == true)
                                                        {
                                                            if (this.SPLITFILEPERIOD == "DAY")
                                                            {
                                                                this.splitFileDaywiseNewNamingBILL(this.FOLDERPATH,
                                                                    file.Name, this.validName, this.dtXMLBill, "BL");
                                                                if (this.IMPORTAT == "SERVER")
                                                                    this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                        "BL", this.dtBILL, this.flagBL);
                                                            }

                                                            if (this.SPLITFILEPERIOD == "MONTH")
                                                                this.splitFileMonthwise(this.FOLDERPATH, file.Name,
                                                                    this.validName, this.dtXMLBill, "BL");
                                                        }
                                                        else
                                                        {
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                    "BL", this.dtBILL, this.flagBL);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "BL",
                                                                this.dtBILL, this.flagBL);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "BL",
                                                            this.dtBILL, this.flagBL);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "BL",
                                                        this.dtBILL, this.flagBL);
                                                this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                    "Perfect BILL file, but SALE file invalid ");
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "BL", this.dtBILL,
                                                    this.flagBL);
                                        }

                                        break;

                                    // Validated against ITEM and counted only when flagIN is true;
                                    // its failure log line uses the short name CL.
                                    case "CLOSINGSTOCK":
                                        this.flagCL = this.validateCLFile(this.FOLDERPATH, this.ITEM, file.Name,
                                            this.dtXMLClosingStock, "CL");
                                        if (this.flagCL)
                                        {
                                            if (this.flagIN)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect CLOSINGSTOCK file");
                                                validFileCount++;
                                                passedFileTypes += "CLOSINGSTOCK,";
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNamingBILL(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLClosingStock, "CL");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                    "CL", this.dtCLOSINGS, this.flagCL);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "CL",
                                                                this.dtCLOSINGS, this.flagCL);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "CL",
                                                            this.dtCLOSINGS, this.flagCL);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "CL",
                                                        this.dtCLOSINGS, this.flagCL);
                                                this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                    "Perfect CLOSINGSTOCK file, but SALE file invalid ");
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "CL", this.dtCLOSINGS,
                                                    this.flagCL);
                                            this.txtToDt.WriteToLogFile("MainForm_Load ", "CL file not present or invalid");
                                        }

                                        break;

                                    // Validated only when flagPR is true and counted only when
                                    // flagIN is also true. Without a passing PRODUCT file, the
                                    // earlier flagINReturn value decides.
                                    case "RETURNS":
                                        if (this.flagPR)
                                            this.flagINReturn = this.validateINOTDNFile(this.FOLDERPATH, this.PURCHASE,
                                                file.Name, this.dtXMLReturn, "RT");
                                        if (this.flagINReturn)
                                        {
                                            if (this.flagIN)
                                            {
                                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETURNS file");
                                                passedFileTypes += "RETURNS,";
                                                validFileCount++;
                                                if (this.IsApprovalRequired == false)
                                                {
                                                    if (this.IsDifferentialImport == true)
                                                    {
                                                        if (this.SPLITFILEPERIOD == "DAY")
                                                        {
                                                            this.splitFileDaywiseNewNaming(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLReturn, "RT");
                                                            if (this.IMPORTAT == "SERVER")
                                                                this.EntryInFileWiseHashCode(this.validName, file.Name,
                                                                    "RT", this.dtRETURN, this.flagINReturn);
                                                        }

                                                        if (this.SPLITFILEPERIOD == "MONTH")
                                                            this.splitFileMonthwise(this.FOLDERPATH, file.Name,
                                                                this.validName, this.dtXMLReturn, "RT");
                                                    }
                                                    else
                                                    {
                                                        if (this.IMPORTAT == "SERVER")
                                                            this.EntryInFileWiseHashCode(this.validName, file.Name, "RT",
                                                                this.dtRETURN, this.flagINReturn);
                                                    }
                                                }
                                                else
                                                {
                                                    if (this.IMPORTAT == "SERVER")
                                                        this.EntryInFileWiseHashCode(this.validName, file.Name, "RT",
                                                            this.dtRETURN, this.flagINReturn);
                                                }
                                            }
                                            else
                                            {
                                                if (this.IMPORTAT == "SERVER")
                                                    this.EntryInFileWiseHashCode(this.validName, file.Name, "RT",
                                                        this.dtRETURN, this.flagINReturn);
                                                this.txtToDt.WriteToLogFile("MainForm_Load ",
                                                    "Perfect RETURNS file, but SALE file invalid ");
                                            }
                                        }
                                        else
                                        {
                                            if (this.IMPORTAT == "SERVER")
                                                this.EntryInFileWiseHashCode(this.validName, file.Name, "RT", this.dtRETURN,
                                                    this.flagINReturn);
                                        }

                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                this.txtToDt.WriteToLogFile("MainForm_Load ", "Invalid file name");
                                MainForm mainForm = this;
                                // Each name that fails the prefix test adds its own line to the
                                // mail body.
                                mainForm.MailErrorBody = mainForm.MailErrorBody + this.distName +
                                                         ": Invalid file name of " + file.Name + " <br/> ";
                            }
                        }

                        // The index advances once per sequence entry.
                        index++;
                    }
                    // Scheme 2 archive step. The pattern lists every COMPANYALIAS_DIST_ERPCODE_
                    // file with FILEEXTENSION, whatever word follows, and all of them move only
                    // when validFileCount as text equals TOTALFILES.
                    foreach (System.IO.FileInfo file2 in di.GetFileSystemInfos(this.COMPANYALIAS + "_" + this.DIST_ERPCODE + "_*." + FILEEXTENSION))
                    {
                        if (validFileCount.ToString() == this.TOTALFILES)
                        {
                            System.IO.File.Copy(this.FOLDERPATH + "/" + file2.Name, this.WHOLEFILEFOLDERPATH + "/" + file2.Name, true);
                            System.IO.File.Delete(this.FOLDERPATH + "/" + file2.Name);
                        }
                    }
                }
                else if (this.FILENAMING == "3")
                {
                    // Scheme 3 ignores strArrFileSequence and does not advance index. Every file
                    // named COMPANYALIAS + "_" + DIST_ERPCODE + anything + "." + FILEEXTENSION is
                    // validated against PURCHASE as a company purchase file ("CP"); no underscore
                    // is required after DIST_ERPCODE.
                    foreach (System.IO.FileInfo file2 in di.GetFileSystemInfos(this.COMPANYALIAS + "_" + this.DIST_ERPCODE + "*." + FILEEXTENSION))
                    {
                        // flagCOMDN is overwritten for each file, so after the loop it holds the
                        // last file's result.
                        this.flagCOMDN = this.validateINOTDNFile(this.FOLDERPATH, this.PURCHASE, file2.Name,
                            this.dtXMLCompanyPurcahse, "CP");
                        if (this.flagCOMDN)
                        {
                            this.txtToDt.WriteToLogFile("MainForm_Load ", "Perfect COMPANY PURCHASE file");
                            validFileCount++;
                            // A passing file is split by day when SPLITFILEPERIOD is "DAY",
                            // without the approval and differential tests the other schemes apply.
                            // No hash entry is recorded in this scheme.
                            if (this.SPLITFILEPERIOD == "DAY")
                                this.splitFileDaywiseNewNaming(this.FOLDERPATH, file2.Name, this.validName,
                                    this.dtXMLCompanyPurcahse, "CP");
                        }

                        // Every file is archived, valid or not. Here validFileCount only drives logging,
                        // not archiving.
                        System.IO.File.Copy(this.FOLDERPATH + "/" + file2.Name, this.WHOLEFILEFOLDERPATH + "/" + file2.Name, true);
                        System.IO.File.Delete(this.FOLDERPATH + "/" + file2.Name);
                    }
                }
            }
            catch (System.Exception ex)
            {
                TextToDataTable txtToDt = this.txtToDt;
                // The entry names the sequence code at index while index is still in range. An
                // exception after a sequence loop has finished, such as during archiving, has
                // index equal to the array length and logs an empty code. Only ex.Message is
                // written, and the exception is not rethrown, so the method returns normally after
                // a failure.
                txtToDt.WriteToAppLogFile("importFiles " + (index < this.strArrFileSequence.Length ? this.strArrFileSequence[index] : "") + " : " + DIST_ERPCODE + " ", ex.Message);
            }
            finally
            {
                // The finally block runs after success, after a caught exception and when
                // FILENAMING selects no scheme, and it always passes null as both sender and event
                // arguments.
                this.OnApplicationExit(null, null);
            }
        }
    }
}
