// Stand-in for the Jet OLE DB text driver (Provider=Microsoft.Jet.OleDb.4.0, Extended
// Properties=Text), which exists only on Windows. It is compiled into the program only where that
// provider is absent, and holds just the OleDb members that TextToDataTable calls. It reads the
// folder's schema.ini section for the file in FROM [..], cuts each line by width or delimiter,
// types the columns as the schema says and evaluates the SELECT statements TextToDataTable builds.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            State = ConnectionState.Closed;
        }

        public string ConnectionString { get; set; }
        public ConnectionState State { get; private set; }
        internal string DataSource { get; private set; }
        internal bool Unicode { get; private set; }

        public void Open()
        {
            Dictionary<string, string> properties = Split(ConnectionString);
            string provider;
            properties.TryGetValue("provider", out provider);
            // Only the Jet 4.0 provider name opens here, while the real OleDbConnection opens any
            // OLE DB provider registered on the machine.
            if (!string.Equals((provider ?? "").Trim(), "Microsoft.Jet.OLEDB.4.0", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");
            string source;
            properties.TryGetValue("data source", out source);
            // A missing or empty data source throws InvalidOperationException in this stub,
            // whereas the real provider reports this path error as an OleDbException.
            if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
                throw new InvalidOperationException("'" + source + "' is not a valid path.");
            string extended;
            properties.TryGetValue("extended properties", out extended);
            string characterSet;
            Split(extended ?? "").TryGetValue("characterset", out characterSet);
            DataSource = source;
            Unicode = string.Equals(characterSet, "UNICODE", StringComparison.OrdinalIgnoreCase);
            State = ConnectionState.Open;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }

        // Splits "key=value;..." pairs; a value may be quoted with ' or ".
        internal static Dictionary<string, string> Split(string text)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = 0;
            while (i < text.Length)
            {
                int equals = text.IndexOf('=', i);
                if (equals < 0)
                    break;
                string key = text.Substring(i, equals - i).Trim().Trim(';').Trim();
                i = equals + 1;
                while (i < text.Length && text[i] == ' ')
                    i++;
                string value;
                if (i < text.Length && (text[i] == '"' || text[i] == '\''))
                {
                    int close = text.IndexOf(text[i], i + 1);
                    if (close < 0)
                        close = text.Length;
                    value = text.Substring(i + 1, close - i - 1);
                    i = close + 1;
                }
                else
                {
                    int end = text.IndexOf(';', i);
                    if (end < 0)
                        end = text.Length;
                    value = text.Substring(i, end - i).Trim();
                    i = end;
                }
                while (i < text.Length && text[i] == ';')
                    i++;
                result[key.ToLowerInvariant()] = value;
            }
            return result;
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            CommandTimeout = 30;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public int CommandTimeout { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
            : this(selectCommandText, new OleDbConnection(selectConnectionString))
        {
        }

        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            // This stub fills the first table in the set whatever its name, whereas the real
            // adapter fills the table named Table and adds it when the set has none.
            DataTable table = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : dataSet.Tables.Add("Table");
            return Fill(table);
        }

        public int Fill(DataTable dataTable)
        {
            OleDbConnection connection = SelectCommand.Connection;
            bool opened = connection.State != ConnectionState.Open;
            if (opened)
                connection.Open();
            try
            {
                return new JetTextQuery(SelectCommand.CommandText).Run(connection.DataSource, connection.Unicode, dataTable);
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>One parsed SELECT over one text file.</summary>
    sealed class JetTextQuery
    {
        delegate object Evaluator(object[] row);

        sealed class Expression
        {
            public Evaluator Eval;
            public Type Type;
            public string Name;
        }

        readonly List<string> tokens = new List<string>();
        int position;
        string[] columnNames;
        Type[] columnTypes;
        int[] columnWidths;
        string dateTimeFormat;

        public JetTextQuery(string sql)
        {
            Tokenize(sql);
        }

        public int Run(string folder, bool unicode, DataTable table)
        {
            Expect("select");
            int listStart = position;
            while (!IsWord(Peek(), "from"))
                Next();
            Next();
            string file = Next();
            if (!file.StartsWith("["))
                throw new InvalidOperationException("FROM [file] expected");
            file = file.Substring(1, file.Length - 2);

            Dictionary<string, string> schema = ReadSchema(folder, file);
            List<string[]> fields = ReadFields(Path.Combine(folder, file), unicode, schema);
            object[][] rows = new object[fields.Count][];
            for (int r = 0; r < fields.Count; r++)
            {
                rows[r] = new object[columnNames.Length];
                for (int c = 0; c < columnNames.Length; c++)
                    rows[r][c] = Convert(c < fields[r].Length ? fields[r][c] : null, columnTypes[c]);
            }

            Expression where = null;
            int fromEnd = position;
            if (IsWord(Peek(), "where"))
            {
                Next();
                where = ParseExpression();
            }
            if (Peek() != null)
                throw new InvalidOperationException("Syntax error near " + Peek());

            position = listStart;
            List<Expression> select = new List<Expression>();
            while (true)
            {
                Expression item = ParseExpression();
                if (IsWord(Peek(), "as"))
                {
                    Next();
                    item.Name = Next();
                }
                select.Add(item);
                if (Peek() != ",")
                    break;
                Next();
            }
            if (position != fromEnd - 2)
                throw new InvalidOperationException("Syntax error in the select list");

            for (int i = 0; i < select.Count; i++)
            {
                string name = select[i].Name ?? "Expr100" + i;
                if (!table.Columns.Contains(name))
                    table.Columns.Add(name, select[i].Type);
            }
            int count = 0;
            foreach (object[] row in rows)
            {
                object keep = where == null ? true : where.Eval(row);
                if (!(keep is bool && (bool)keep))
                    continue;
                DataRow dataRow = table.NewRow();
                for (int i = 0; i < select.Count; i++)
                {
                    object value = select[i].Eval(row);
                    DataColumn column = table.Columns[select[i].Name ?? "Expr100" + i];
                    dataRow[column] = value == null ? DBNull.Value : ChangeType(value, column.DataType);
                }
                table.Rows.Add(dataRow);
                count++;
            }
            table.AcceptChanges();
            return count;
        }

        // ---- schema.ini and the file ----

        Dictionary<string, string> ReadSchema(string folder, string file)
        {
            string iniPath = Path.Combine(folder, "schema.ini");
            Dictionary<string, string> section = null;
            bool inSection = false;
            if (File.Exists(iniPath))
            {
                foreach (string raw in File.ReadAllLines(iniPath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        inSection = string.Equals(line.Substring(1, line.Length - 2), file, StringComparison.OrdinalIgnoreCase);
                        if (inSection)
                            section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    }
                    else if (inSection && line.Contains("="))
                        section[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            // With no schema.ini section for the file, this stub throws, whereas the real Jet text
            // driver still reads the file and takes its format and column types from its defaults
            // and from scanning the data.
            if (section == null)
                throw new InvalidOperationException("schema.ini in " + folder + " has no section for " + file);

            List<string> names = new List<string>();
            List<Type> types = new List<Type>();
            List<int> widths = new List<int>();
            for (int n = 1; section.ContainsKey("Col" + n); n++)
            {
                string[] parts = section["Col" + n].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                names.Add(parts[0]);
                string type = parts.Length > 1 ? parts[1].ToLowerInvariant() : "text";
                // Only Double and DateTime give a typed column, so every other schema.ini type,
                // such as Long, Currency or Bit, is read as text here, unlike Jet, which gives
                // those columns their own types.
                types.Add(type == "double" ? typeof(double) : type == "datetime" ? typeof(DateTime) : typeof(string));
                int width = 0;
                for (int p = 2; p + 1 < parts.Length; p++)
                    if (parts[p].Equals("width", StringComparison.OrdinalIgnoreCase))
                        width = int.Parse(parts[p + 1]);
                widths.Add(width);
            }
            columnNames = names.ToArray();
            columnTypes = types.ToArray();
            columnWidths = widths.ToArray();
            string format;
            section.TryGetValue("DateTimeFormat", out format);
            dateTimeFormat = format;
            return section;
        }

        List<string[]> ReadFields(string path, bool unicode, Dictionary<string, string> schema)
        {
            // CharacterSet=UNICODE: a byte order mark decides, UTF-8 without one; otherwise ANSI.
            Encoding encoding = unicode ? (Encoding)new UTF8Encoding(false) : Ansi();
            string format;
            schema.TryGetValue("Format", out format);
            format = (format ?? "CSVDelimited").Trim();
            string header;
            schema.TryGetValue("ColNameHeader", out header);
            bool skipHeader = string.Equals(header, "True", StringComparison.OrdinalIgnoreCase);
            char delimiter = ',';
            if (format.StartsWith("Delimited(", StringComparison.OrdinalIgnoreCase) && format.Length > 11)
                delimiter = format[10];
            else if (format.Equals("TabDelimited", StringComparison.OrdinalIgnoreCase))
                delimiter = '\t';
            bool fixedLength = format.Equals("FixedLength", StringComparison.OrdinalIgnoreCase);

            List<string[]> result = new List<string[]>();
            using (StreamReader reader = new StreamReader(path, encoding, unicode))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (skipHeader)
                    {
                        skipHeader = false;
                        continue;
                    }
                    if (line.Length == 0)
                        continue;
                    result.Add(fixedLength ? CutFixed(line, columnWidths) : CutDelimited(line, delimiter));
                }
            }
            return result;
        }

        static Encoding Ansi()
        {
            try
            {
                return Encoding.GetEncoding(1252);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591);
            }
        }

        static string[] CutFixed(string line, int[] widths)
        {
            string[] fields = new string[widths.Length];
            int start = 0;
            for (int i = 0; i < widths.Length; i++)
            {
                if (start < line.Length)
                    fields[i] = line.Substring(start, Math.Min(widths[i], line.Length - start));
                start += widths[i];
            }
            return fields;
        }

        static string[] CutDelimited(string line, char delimiter)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        field.Append(c);
                }
                else if (c == '"' && field.ToString().Trim().Length == 0)
                {
                    field.Length = 0;
                    quoted = true;
                }
                else if (c == delimiter)
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        // An empty field, or one that does not convert to the column's type, is NULL.
        object Convert(string text, Type type)
        {
            if (text == null || text.Trim().Length == 0)
                return null;
            if (type == typeof(double))
            {
                double number;
                return double.TryParse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number)
                    ? (object)number : null;
            }
            if (type == typeof(DateTime))
            {
                DateTime date;
                return ParseDate(text.Trim(), out date) ? (object)date : null;
            }
            return text;
        }

        bool ParseDate(string text, out DateTime date)
        {
            if (!string.IsNullOrEmpty(dateTimeFormat) &&
                DateTime.TryParseExact(text, DotNetPattern(dateTimeFormat), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                return true;
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date);
        }

        // Jet's date patterns ignore case: m is the month, n the minute, h the hour.
        static string DotNetPattern(string jet)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in jet)
            {
                switch (char.ToLowerInvariant(c))
                {
                    case 'd': result.Append('d'); break;
                    case 'm': result.Append('M'); break;
                    case 'y': result.Append('y'); break;
                    case 'h': result.Append('H'); break;
                    case 'n': result.Append('m'); break;
                    case 's': result.Append('s'); break;
                    default: result.Append('\\').Append(c); break;
                }
            }
            return result.ToString();
        }

        static object ChangeType(object value, Type type)
        {
            if (type == typeof(string))
                return Text(value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static string Text(object value)
        {
            if (value is double)
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            return value.ToString();
        }

        // ---- the SELECT statement ----

        void Tokenize(string sql)
        {
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'')
                {
                    StringBuilder literal = new StringBuilder("'");
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '\'' && i + 1 < sql.Length && sql[i + 1] == '\'')
                        {
                            literal.Append('\'');
                            i += 2;
                        }
                        else if (sql[i] == '\'')
                        {
                            i++;
                            break;
                        }
                        else
                            literal.Append(sql[i++]);
                    }
                    tokens.Add(literal.ToString());
                }
                else if (c == '[')
                {
                    int close = sql.IndexOf(']', i);
                    tokens.Add(sql.Substring(i, close - i + 1));
                    i = close + 1;
                }
                else if (char.IsLetterOrDigit(c) || c == '_')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '.'))
                        i++;
                    tokens.Add(sql.Substring(start, i - start));
                }
                else
                {
                    tokens.Add(c.ToString());
                    i++;
                }
            }
        }

        string Peek()
        {
            return position < tokens.Count ? tokens[position] : null;
        }

        string Next()
        {
            if (position >= tokens.Count)
                throw new InvalidOperationException("Unexpected end of statement");
            return tokens[position++];
        }

        static bool IsWord(string token, string word)
        {
            return token != null && string.Equals(token, word, StringComparison.OrdinalIgnoreCase);
        }

        void Expect(string token)
        {
            string found = Next();
            if (!IsWord(found, token))
                throw new InvalidOperationException("Syntax error: '" + token + "' expected, '" + found + "' found");
        }

        // expression := sum [ '=' sum | IS [NOT] NULL ]
        Expression ParseExpression()
        {
            // Only = and IS [NOT] NULL compare, and + is the only other operator, so Jet's AND,
            // OR, <>, <, > and arithmetic other than + make this stub throw.
            Expression left = ParseSum();
            if (Peek() == "=")
            {
                Next();
                return Binary(left, ParseSum(), typeof(bool), (a, b) => a is double && b is double
                    ? (object)((double)a == (double)b) : string.Equals(Text(a), Text(b), StringComparison.OrdinalIgnoreCase));
            }
            if (IsWord(Peek(), "is"))
            {
                Next();
                bool not = IsWord(Peek(), "not");
                if (not)
                    Next();
                Expect("null");
                Evaluator operand = left.Eval;
                return new Expression { Type = typeof(bool), Eval = row => (operand(row) == null) != not };
            }
            return left;
        }

        // sum := primary ('+' primary)*; text joins, numbers add.
        Expression ParseSum()
        {
            Expression left = ParsePrimary();
            while (Peek() == "+")
            {
                Next();
                Expression right = ParsePrimary();
                bool numbers = left.Type == typeof(double) && right.Type == typeof(double);
                left = Binary(left, right, numbers ? typeof(double) : typeof(string), (a, b) => a is double && b is double
                    ? (object)((double)a + (double)b) : Text(a) + Text(b));
            }
            return left;
        }

        // A binary operator: NULL on either side gives NULL.
        static Expression Binary(Expression left, Expression right, Type type, Func<object, object, object> apply)
        {
            Evaluator l = left.Eval, r = right.Eval;
            return new Expression
            {
                Type = type,
                Eval = row =>
                {
                    object a = l(row), b = r(row);
                    return a == null || b == null ? null : apply(a, b);
                }
            };
        }

        Expression ParsePrimary()
        {
            string token = Next();
            if (token.StartsWith("'"))
            {
                string literal = token.Substring(1);
                return new Expression { Type = typeof(string), Eval = row => literal };
            }
            if (token == "(")
            {
                Expression inner = ParseExpression();
                Expect(")");
                return inner;
            }
            double number;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return new Expression { Type = typeof(double), Eval = row => number };
            if (Peek() == "(")
            {
                Next();
                List<Expression> args = new List<Expression>();
                while (Peek() != ")")
                {
                    args.Add(ParseExpression());
                    if (Peek() == ",")
                        Next();
                }
                Next();
                return Function(token.ToLowerInvariant(), args);
            }
            int index = Array.FindIndex(columnNames, n => string.Equals(n, token, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new InvalidOperationException("No value given for one or more required parameters: " + token);
            return new Expression { Type = columnTypes[index], Name = token, Eval = row => row[index] };
        }

        Expression Function(string name, List<Expression> args)
        {
            // Only LTrim, RTrim, IIf, Date and Format are known here, and any other name throws,
            // though Jet evaluates many more, such as Mid, Left or Val.
            switch (name)
            {
                case "ltrim":
                case "rtrim":
                    {
                        Evaluator a = args[0].Eval;
                        bool left = name == "ltrim";
                        return new Expression
                        {
                            Type = typeof(string),
                            Eval = row =>
                            {
                                object v = a(row);
                                if (v == null)
                                    return null;
                                string s = Text(v);
                                return left ? s.TrimStart(' ') : s.TrimEnd(' ');
                            }
                        };
                    }
                case "iif":
                    {
                        Evaluator condition = args[0].Eval, then = args[1].Eval, otherwise = args[2].Eval;
                        return new Expression
                        {
                            Type = args[1].Type == args[2].Type ? args[1].Type : typeof(string),
                            Eval = row =>
                            {
                                object c = condition(row);
                                return c is bool && (bool)c ? then(row) : otherwise(row);
                            }
                        };
                    }
                case "date":
                    return new Expression { Type = typeof(DateTime), Eval = row => DateTime.Today };
                case "format":
                    {
                        Evaluator value = args[0].Eval, pattern = args[1].Eval;
                        return new Expression
                        {
                            Type = typeof(string),
                            Eval = row => Format(value(row), Text(pattern(row)))
                        };
                    }
            }
            throw new InvalidOperationException("Undefined function '" + name + "' in expression.");
        }

        // format(value, pattern): dates with Jet's date pattern, numbers with a numeric one; text
        // that is neither comes back as it is.
        object Format(object value, string pattern)
        {
            if (value == null)
                return null;
            bool datePattern = pattern.IndexOfAny(new[] { 'd', 'D', 'm', 'M', 'y', 'Y' }) >= 0;
            if (datePattern)
            {
                DateTime date;
                if (value is DateTime)
                    date = (DateTime)value;
                else if (!(value is string) || !ParseDate(((string)value).Trim(), out date))
                    return Text(value);
                return date.ToString(DotNetPattern(pattern), CultureInfo.InvariantCulture);
            }
            double number;
            if (value is double)
                number = (double)value;
            else if (!double.TryParse(Text(value).Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
                return Text(value);
            return number.ToString(pattern, CultureInfo.InvariantCulture);
        }
    }
}
