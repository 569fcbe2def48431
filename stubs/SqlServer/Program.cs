// Stand-in for Microsoft SQL Server, which can't be had on these machines: a small TDS server on 127.0.0.1 that keeps
// its data in one in-memory SQLite database. It speaks only the TDS that System.Data.SqlClient uses for this API, and
// rewrites only the T-SQL that the API's Database/schema.sql and repositories use. Tables and procedures come from the
// scripts it is given: dotnet run --project stubs/SqlServer -- [--port N] file.sql ...
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Result = (System.Collections.Generic.List<(string[] Columns, System.Collections.Generic.List<object[]> Rows)> Sets, int Changes);

var port = 1433;
var files = new List<string>();
for (int i = 0; i < args.Length; i++)
    if (args[i] == "--port") port = int.Parse(args[++i]);
    else files.Add(args[i]);

var sql = new Sql();
foreach (var file in files)
    foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        if (batch.Trim() != "") sql.Run(batch, new());

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Tds(client.GetStream(), sql).Serve());
}

class Sql
{
    /// <summary>
    /// Data lives only in this process's in-memory SQLite database and is gone when it exits,
    /// unlike SQL Server, which keeps its databases on disk.
    /// </summary>
    readonly SqliteConnection db = new("Data Source=:memory:");

    public Sql()
    {
        db.Open();
        Run("ATTACH ':memory:' AS sys; CREATE TABLE sys.objects (name TEXT, type TEXT, params TEXT, body TEXT);", new());
    }

    // Runs one T-SQL batch: the result sets it returns and the rows it changed.
    public Result Run(string text, Dictionary<string, object> pars)
    {
        lock (this)
        {
            text = Rewrite(text);
            var m = Regex.Match(text, @"^\s*CREATE\s+PROC(?:EDURE)?\s+\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (m.Success)
                return Run("INSERT INTO sys.objects VALUES (@name, 'P', @params, @body);",
                    new() { ["name"] = m.Groups[1].Value, ["params"] = m.Groups[2].Value, ["body"] = m.Groups[3].Value });
            m = Regex.Match(text, @"^\s*EXEC(?:UTE)?\s+\[?(\w+)\]?(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (m.Success)
                return Call(m.Groups[1].Value, Regex.Matches(m.Groups[2].Value, @"'(?:[^']|'')*'|[^,\s]+").Select(a => Value(a.Value, pars)).ToList(), null);

            using var cmd = db.CreateCommand();
            cmd.CommandText = text;
            foreach (var (name, value) in pars) cmd.Parameters.AddWithValue("@" + name, value ?? DBNull.Value);
            using var reader = cmd.ExecuteReader();
            var sets = new List<(string[], List<object[]>)>();
            do
            {
                if (reader.FieldCount == 0) continue;
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                sets.Add((Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows));
            } while (reader.NextResult());
            return (sets, Math.Max(reader.RecordsAffected, 0));
        }
    }

    // Runs a stored procedure with its arguments by position (args) or by name (pars).
    public Result Call(string name, List<object> args, Dictionary<string, object> pars)
    {
        var proc = Run("SELECT params, body FROM sys.objects WHERE type = 'P' AND name = @name COLLATE NOCASE;", new() { ["name"] = Rewrite(name).Trim('[', ']') }).Sets[0].Rows;
        if (proc.Count == 0) throw new Exception($"Could not find stored procedure '{name}'.");
        if (args != null)
            pars = Regex.Matches((string)proc[0][0], @"@(\w+)").Select(p => p.Groups[1].Value).Zip(args).ToDictionary(p => p.First, p => p.Second);
        return Run((string)proc[0][1], pars);
    }

    static object Value(string arg, Dictionary<string, object> pars) =>
        arg.StartsWith('\'') ? arg[1..^1].Replace("''", "'")
        : arg.StartsWith('@') ? (pars.TryGetValue(arg[1..], out var v) ? v : throw new Exception($"Must declare the scalar variable \"{arg}\"."))
        : arg.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null
        : long.TryParse(arg, out var n) ? n : double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);

    static string Rewrite(string text)
    {
        text = Regex.Replace(text, @"--[^\n]*", "");
        text = Regex.Replace(text, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
        // datetime(...) gives text in SQLite, so the value reaches the client as NVARCHAR rather
        // than the datetime that SQL Server returns.
        text = Regex.Replace(text, @"\bGETDATE\(\)", "datetime('now', 'localtime')", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);
        // DECIMAL and NUMERIC become REAL, so these values are binary floating point and reach the
        // client as float columns, not the exact decimals SQL Server keeps.
        text = Regex.Replace(text, @"\b(DECIMAL|NUMERIC)\b(\s*\([\d\s,]*\))?", "REAL", RegexOptions.IgnoreCase);
        for (Match top; (top = Regex.Match(text, @"\bTOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase)).Success;)
        {
            // LIMIT goes at the end of the SELECT that holds TOP: before its closing parenthesis, a ';' or the end.
            int i = top.Index + top.Length, depth = 0;
            for (; i < text.Length && text[i] != ';'; i++)
                if (text[i] == '(') depth++;
                else if (text[i] == ')' && depth-- == 0) break;
            text = text[..top.Index] + text[(top.Index + top.Length)..i] + " LIMIT " + top.Groups[1].Value + " " + text[i..];
        }
        return text;
    }
}

class Tds(Stream stream, Sql sql)
{
    readonly MemoryStream output = new();

    public void Serve()
    {
        using var _ = stream;
        try
        {
            while (true)
            {
                var (type, message) = Read();
                var input = new BinaryReader(new MemoryStream(message));
                if (type == 0x12) // PRELOGIN: VERSION 15.0, ENCRYPTION not supported
                    output.Write([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2]);
                else if (type == 0x10) // LOGIN7: any login is taken
                {
                    output.Write([0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0]); // ENVCHANGE collation
                    var name = "SQL Server stand-in";
                    Token(0xAD, 10 + name.Length * 2);
                    output.Write([1, 0x74, 0, 0, 4]);
                    BVarChar(name);
                    output.Write([15, 0, 0, 0]);
                    Done(0xFD, 0, 0, 0);
                }
                else if (type == 0x01 || type == 0x03)
                {
                    input.BaseStream.Position = input.ReadInt32(); // ALL_HEADERS
                    if (type == 0x01) Answer(() => sql.Run(Encoding.Unicode.GetString(input.ReadBytes(message.Length)), new()), 0xFD); // SQL batch
                    else Answer(() => Rpc(input), 0xFE);
                }
                else Answer(() => throw new Exception($"Message type {type} is not supported."), 0xFD);
                Write();
            }
        }
        catch (Exception e) when (e is EndOfStreamException or IOException) { }
    }

    Result Rpc(BinaryReader input)
    {
        var length = input.ReadUInt16();
        // Of the procedure ids that SQL Server accepts in place of a name, only sp_executesql is
        // known here; any other becomes '?', which Call then cannot find.
        var name = length == 0xFFFF ? (input.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(input.ReadBytes(length * 2));
        input.ReadUInt16(); // option flags
        var pars = new List<(string Name, object Value)>();
        while (input.BaseStream.Position < input.BaseStream.Length)
        {
            var parName = Encoding.Unicode.GetString(input.ReadBytes(input.ReadByte() * 2)).TrimStart('@');
            input.ReadByte(); // status
            var type = input.ReadByte();
            // Only INTN and NVARCHAR parameters are read here, while SQL Server accepts parameters
            // of the other types too.
            if (type == 0x26) // INTN
            {
                input.ReadByte();
                var size = input.ReadByte();
                pars.Add((parName, size switch { 0 => null, 1 => input.ReadByte(), 2 => input.ReadInt16(), 4 => input.ReadInt32(), _ => input.ReadInt64() }));
            }
            else if (type == 0xE7) // NVARCHAR
            {
                input.ReadBytes(7);
                var size = input.ReadUInt16();
                pars.Add((parName, size == 0xFFFF ? null : Encoding.Unicode.GetString(input.ReadBytes(size))));
            }
            else throw new Exception($"Parameter type 0x{type:X2} is not supported.");
        }
        var named = pars.Skip(name == "sp_executesql" ? 2 : 0).ToDictionary(p => p.Name, p => p.Value);
        return name == "sp_executesql" ? sql.Run((string)pars[0].Value, named) : sql.Call(name, null, named);
    }

    // Result sets as COLMETADATA and ROW tokens, then the final DONE (or DONEPROC) with the rows changed; an ERROR token on failure.
    void Answer(Func<Result> run, int done)
    {
        try
        {
            var (sets, changes) = run();
            foreach (var (columns, rows) in sets)
            {
                // Column types are guessed from the returned values, so a column with no rows or
                // only NULLs goes out as NVARCHAR; SQL Server sends each column's declared type.
                var types = columns.Select((_, c) => rows.Any(r => r[c] is string) ? 'S' : rows.Any(r => r[c] is double) ? 'F' : rows.Any(r => r[c] is long) ? 'I' : 'S').ToArray();
                output.WriteByte(0x81);
                Short(columns.Length);
                for (int c = 0; c < columns.Length; c++)
                {
                    output.Write([0, 0, 0, 0, 1, 0]); // user type, flags: nullable
                    output.Write(types[c] == 'I' ? [0x26, 8] : types[c] == 'F' ? [0x6D, 8] : [0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34]);
                    BVarChar(columns[c]);
                }
                foreach (var row in rows)
                {
                    output.WriteByte(0xD1);
                    for (int c = 0; c < columns.Length; c++)
                        if (row[c] is DBNull) output.Write(types[c] == 'S' ? [0xFF, 0xFF] : [0]);
                        else if (types[c] == 'S')
                        {
                            var bytes = Encoding.Unicode.GetBytes(Convert.ToString(row[c], System.Globalization.CultureInfo.InvariantCulture));
                            Short(bytes.Length);
                            output.Write(bytes);
                        }
                        else
                        {
                            output.WriteByte(8);
                            output.Write(types[c] == 'I' ? BitConverter.GetBytes((long)row[c]) : BitConverter.GetBytes(Convert.ToDouble(row[c])));
                        }
                }
                Done(0xFF, 0x11, 0xC1, rows.Count);
            }
            Done(done, 0x10, sets.Count == 0 ? 0xC3 : 0xC1, changes);
        }
        catch (Exception e)
        {
            Token(0xAA, 14 + e.Message.Length * 2);
            // Every error goes out as number 50000 with state 1 and class 16, whereas SQL Server
            // gives each error its own number, state and severity.
            output.Write(BitConverter.GetBytes(50000));
            output.Write([1, 16]); // state, class
            Short(e.Message.Length);
            output.Write(Encoding.Unicode.GetBytes(e.Message));
            output.Write([0, 0, 1, 0, 0, 0]); // server name, procedure name, line number
            Done(done, 0x02, 0, 0);
        }
    }

    (int Type, byte[] Message) Read()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 1) == 0);
        return (header[0], message.ToArray());
    }

    // Sends what was written as reply packets of at most 4096 bytes.
    void Write()
    {
        var data = output.ToArray();
        output.SetLength(0);
        for (int i = 0; ; i += 4088)
        {
            int n = Math.Min(4088, data.Length - i);
            bool last = i + n == data.Length;
            stream.Write([4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0]);
            stream.Write(data, i, n);
            if (last) break;
        }
    }

    void Token(byte token, int length) { output.WriteByte(token); Short(length); }

    void Short(int value) => output.Write(BitConverter.GetBytes((ushort)value));

    void BVarChar(string text) { output.WriteByte((byte)text.Length); output.Write(Encoding.Unicode.GetBytes(text)); }

    void Done(int token, int status, int command, long rows)
    {
        output.WriteByte((byte)token);
        Short(status);
        Short(command);
        output.Write(BitConverter.GetBytes(rows));
    }
}
