/*
 * Builds distributor file lines and file names for client-side tests, and configures a ProgramRun
 * to expect them. Each record helper passes (value, width) pairs to Line, which pads them for TXT
 * or comma-joins them otherwise. FullSet gathers one good file per type code, with sales and bills
 * that refer only to the codes in its product and retailer files. Use writes a set of files into
 * Data and matches FILENAMING, CHECKFILESEQUENCE, both TOTALFILES, FILETYPE and FILEEXTENSION to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FileInspection.Tests
{
    /// <summary>
    /// Lines of distributor files in the layouts of Settings.xml: fixed width (TXT) or comma
    /// separated (CSV), and the file names of naming schemes 1 and 2 for distributor 7, D001.
    /// </summary>
    public static class SampleFiles
    {
        /// <summary>
        /// These are the values of words, in the order of its entries, joined with commas.
        /// </summary>
        public const string NamingTwoSequence = "PRODUCT,SALE,PURCHASE,ADJUSTMENT,RETURNS,RETAILER,BILL,OUTSTANDING,CLOSINGSTOCK";

        /// <summary>
        /// Maps each two-letter type code to the word used in naming-2 file names and sequences.
        /// </summary>
        static readonly Dictionary<string, string> words = new Dictionary<string, string>
        {
            { "PR", "PRODUCT" }, { "IN", "SALE" }, { "DN", "PURCHASE" }, { "OT", "ADJUSTMENT" }, { "RT", "RETURNS" },
            { "AD", "RETAILER" }, { "BL", "BILL" }, { "OS", "OUTSTANDING" }, { "CL", "CLOSINGSTOCK" }
        };

        public static string FileName(string naming, string code, string fileType)
        {
            string extension = fileType.ToLower();
            // Naming "1" turns PR and TXT into PR072401.txt. Any other naming uses the fixed
            // prefix plus the word, so IN and CSV give ..._SALE.csv. An unknown code throws
            // KeyNotFoundException.
            return naming == "1" ? code + "072401." + extension : "ACME_D001_" + words[code] + "." + extension;
        }

        public static string Date(DateTime date)
        {
            // The invariant culture keeps the slashes whatever culture the test process runs
            // under.
            return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        // Fields as (value, width) pairs: padded for TXT, joined with commas for CSV.
        static string Line(string fileType, params object[] fields)
        {
            List<string> values = new List<string>();
            string line = "";
            for (int i = 0; i < fields.Length; i += 2)
            {
                values.Add((string)fields[i]);
                // Fields must alternate string and int, or the casts throw. PadRight never
                // truncates, so a value longer than its width widens the line.
                line += ((string)fields[i]).PadRight((int)fields[i + 1]);
            }
            // Values are not quoted, so a comma inside a value would add a column.
            return fileType == "TXT" ? line : string.Join(",", values);
        }

        public static string Product(string fileType, string code, string name)
        {
            // The TXT line is 10 + 100 + 3 + 10 = 123 characters long.
            return Line(fileType, code, 10, name, 100, "12", 3, "1", 10);
        }

        // The delimited retailer layout has a location column after the name.
        public static string Retailer(string fileType, string code, string name)
        {
            // The TXT line is 10 + 115 + 10 + 10 + 7 + 150 = 302 characters long. The CSV line
            // gets "Pune" as its location.
            return fileType == "TXT"
                ? Line(fileType, code, 10, name, 115, "LT", 10, "LN1", 10, "411001", 7, "Main Road", 150)
                : string.Join(",", code, name, "Pune", "LT", "LN1", "411001", "Main Road");
        }

        public static string Sale(string fileType, string voucher, string date, string retailer, string product, string quantity = "5")
        {
            // Ten fields, eight of width 10 plus widths 3 and 10, give 93 characters in TXT. The
            // eighth field is blank.
            return Line(fileType, voucher, 10, date, 10, retailer, 10, product, 10, quantity, 10, "0", 10, "C1", 10, "", 10, "1", 3, "10", 10);
        }

        public static string Purchase(string fileType, string voucher, string date, string supplier, string product)
        {
            // Same as Sale except that the seventh field is 15 wide, giving 98 characters.
            return Line(fileType, voucher, 10, date, 10, supplier, 10, product, 10, "5", 10, "0", 10, "C1", 15, "", 10, "1", 3, "10", 10);
        }

        public static string Return(string fileType, string voucher, string date, string retailer, string product)
        {
            // Appends a reason: 150 padded characters in TXT, so 243 in all, or one more column in
            // CSV.
            return Sale(fileType, voucher, date, retailer, product) + (fileType == "TXT" ? "damaged".PadRight(150) : ",damaged");
        }

        public static string Bill(string fileType, string voucher, string date, string amount = "100")
        {
            // The date and the amount each appear twice in the line.
            return Line(fileType, voucher, 10, date, 10, amount, 10, "CASH", 10, "R1", 10, date, 10, amount, 10, "SBI", 100, "0", 10);
        }

        public static string Outstanding(string fileType, string code, string amount)
        {
            return Line(fileType, code, 10, amount, 20, "30/04/2024", 10);
        }

        public static string Closing(string fileType, string code, string quantity)
        {
            return Line(fileType, code, 10, quantity, 10, "30/04/2024", 10);
        }

        /// <summary>A good file of every type, keyed by type code.</summary>
        public static Dictionary<string, string[]> FullSet(string fileType)
        {
            // The sales and the bills use only P001, P002, R001 and R002, which the PR and AD
            // files define.
            return new Dictionary<string, string[]>
            {
                { "PR", new[] { Product(fileType, "P001", "Soap"), Product(fileType, "P002", "Oil") } },
                { "IN", new[] { Sale(fileType, "V1", "05/04/2024", "R001", "P001"), Sale(fileType, "V2", "06/04/2024", "R002", "P002") } },
                { "DN", new[] { Purchase(fileType, "D1", "05/04/2024", "S001", "P001") } },
                { "OT", new[] { Sale(fileType, "O1", "05/04/2024", "R001", "P001") } },
                { "RT", new[] { Return(fileType, "T1", "05/04/2024", "R001", "P001") } },
                { "AD", new[] { Retailer(fileType, "R001", "Shop One"), Retailer(fileType, "R002", "Shop Two") } },
                { "BL", new[] { Bill(fileType, "V1", "05/04/2024"), Bill(fileType, "V2", "06/04/2024") } },
                { "OS", new[] { Outstanding(fileType, "R001", "500") } },
                { "CL", new[] { Closing(fileType, "P001", "50") } }
            };
        }

        /// <summary>Writes the files into Data and sets the sequence, naming and file type to match.</summary>
        public static void Use(ProgramRun run, string naming, string fileType, Dictionary<string, string[]> files, string sequence)
        {
            run.Setting("FILENAMING", naming);
            // Naming 1 keeps the codes. Other namings map each code to its word, so "PR,IN"
            // becomes "PRODUCT,SALE".
            run.Setting("CHECKFILESEQUENCE", naming == "1" ? sequence : string.Join(",", sequence.Split(',').Select(code => words[code])));
            // Both TOTALFILES settings equal the number of files given.
            run.Setting("TOTALFILES", files.Count.ToString());
            run.Dist("TOTALFILES", files.Count.ToString());
            run.Dist("FILETYPE", fileType);
            run.Dist("FILEEXTENSION", fileType.ToLower());
            // The delimited checks read the first DATEPERIOD part as the earliest date.
            if (fileType == "CSV")
                run.Setting("DATEPERIOD", "01/01/2020");
            // Each type's lines go into Data under the name FileName builds for that naming.
            foreach (KeyValuePair<string, string[]> file in files)
                run.WriteFile("Data/" + FileName(naming, file.Key, fileType), file.Value);
        }
    }
}
