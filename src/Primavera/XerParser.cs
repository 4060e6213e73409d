using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;

namespace Primavera
{
    /// <summary>
    /// One table of a .xer file: the %F field names and the %R rows, each row holding one value
    /// per field (missing trailing values are empty strings).
    /// </summary>
    public sealed class XerTable
    {
        public string Name { get; }
        public string[] Fields { get; }
        public List<string[]> Rows { get; } = new List<string[]>();

        public XerTable(string name, string[] fields)
        {
            Name = name;
            Fields = fields;
        }

        public int FieldIndex(string field) => Array.IndexOf(Fields, field);
    }

    /// <summary>The projects of a .xer file: the normal ones and the baselines stored beside them.</summary>
    public sealed class XerFileProjects
    {
        public ProjectInfo[] normalProjects { get; }
        public ProjectInfo[] baselineProjects { get; }

        public XerFileProjects(ProjectInfo[] normalProjects, ProjectInfo[] baselineProjects)
        {
            this.normalProjects = normalProjects;
            this.baselineProjects = baselineProjects;
        }
    }

    public static partial class XerParser
    {
        /// <summary>
        /// Why a .xer file's projects could not be read; the text is what a user sees.
        /// </summary>
        public sealed class ParseProjectInfosError
        {
            public int Tag { get; }
            public string Item { get; }

            ParseProjectInfosError(int tag, string item)
            {
                Tag = tag;
                Item = item;
            }

            public static ParseProjectInfosError NewFileNotReadable(string item) => new ParseProjectInfosError(0, item);
            public static ParseProjectInfosError NewNotAnXerFile(string item) => new ParseProjectInfosError(1, item);
            public static ParseProjectInfosError NewInvalidValue(string item) => new ParseProjectInfosError(2, item);

            public bool IsFileNotReadable => Tag == 0;
            public bool IsNotAnXerFile => Tag == 1;
            public bool IsInvalidValue => Tag == 2;

            public override string ToString() =>
                (Tag == 0 ? "FileNotReadable " : Tag == 1 ? "NotAnXerFile " : "InvalidValue ") + Item;
        }

        /// <summary>Thrown inside the parser where a value cannot be read; turned into an error result.</summary>
        internal sealed class XerFormatException : Exception
        {
            public XerFormatException(string message) : base(message) { }
        }

        internal const string DateFormat = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Splits a .xer file into its tables. The first line must be the ERMHDR header; %T starts
        /// a table, %F names its fields, %R adds a row and %E ends the file.
        /// </summary>
        internal static Dictionary<string, XerTable> readTables(Encoding encoding, string path)
        {
            var tables = new Dictionary<string, XerTable>();
            XerTable current = null;
            string tableName = null;
            var first = true;
            foreach (var line in File.ReadLines(path, encoding))
            {
                var parts = line.Split('\t');
                if (first)
                {
                    if (parts[0] != "ERMHDR")
                        throw new XerFormatException("the file does not start with ERMHDR");
                    first = false;
                    continue;
                }
                switch (parts[0])
                {
                    case "%T":
                        current = null;
                        tableName = parts[1];
                        break;
                    case "%F":
                        if (tableName == null)
                            throw new XerFormatException("field names come before their table's name");
                        current = new XerTable(tableName, parts[1..]);
                        tables[tableName] = current;
                        break;
                    case "%R":
                        if (current == null)
                            throw new XerFormatException("a row comes before its table's fields");
                        var row = new string[current.Fields.Length];
                        for (var i = 0; i < row.Length; i++)
                            row[i] = i + 1 < parts.Length ? parts[i + 1] : "";
                        current.Rows.Add(row);
                        break;
                    case "%E":
                        return tables;
                }
            }
            if (first)
                throw new XerFormatException("the file is empty");
            return tables;
        }

        internal static string get(XerTable table, string[] row, string field)
        {
            var idx = table.FieldIndex(field);
            return idx < 0 ? "" : row[idx];
        }

        internal static int parseInt(XerTable table, string[] row, string field)
        {
            var text = get(table, row, field);
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                throw new XerFormatException($"{table.Name}.{field} is not a whole number: '{text}'");
            return value;
        }

        internal static FSharpValueOption<DateTime> parseDateOpt(XerTable table, string[] row, string field)
        {
            var text = get(table, row, field);
            if (text == "")
                return FSharpValueOption<DateTime>.ValueNone;
            if (!DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                throw new XerFormatException($"{table.Name}.{field} is not a date: '{text}'");
            return FSharpValueOption<DateTime>.NewValueSome(value);
        }

        internal static DateTime parseDate(XerTable table, string[] row, string field)
        {
            var value = parseDateOpt(table, row, field);
            if (value.IsNone)
                throw new XerFormatException($"{table.Name}.{field} is empty");
            return value.Item;
        }

        internal static Encoding encodingOrDefault(FSharpValueOption<Encoding> encoding) =>
            encoding.IsSome ? encoding.Item : Encoding.Default;

        internal static ProjectInfo parseProjectInfo(XerTable table, string[] row) =>
            new ProjectInfo(
                parseInt(table, row, "proj_id"),
                get(table, row, "proj_short_name"),
                parseDate(table, row, "last_recalc_date"),
                parseDate(table, row, "plan_start_date"),
                parseInt(table, row, "clndr_id"));

        /// <summary>
        /// Reads the PROJECT table of a .xer file. Rows with an orig_proj_id are baselines of
        /// another project; the rest are the normal projects.
        /// </summary>
        public static FSharpResult<XerFileProjects, ParseProjectInfosError> ParseProjectInfos(FSharpValueOption<Encoding> encoding, string path)
        {
            Dictionary<string, XerTable> tables;
            try
            {
                tables = readTables(encodingOrDefault(encoding), path);
            }
            catch (XerFormatException e)
            {
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewNotAnXerFile(e.Message));
            }
            catch (IOException e)
            {
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewFileNotReadable(e.Message));
            }
            catch (UnauthorizedAccessException e)
            {
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewFileNotReadable(e.Message));
            }

            if (!tables.TryGetValue("PROJECT", out var projectTable))
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewNotAnXerFile("the file has no PROJECT table"));

            var normal = new List<ProjectInfo>();
            var baselines = new List<ProjectInfo>();
            try
            {
                foreach (var row in projectTable.Rows)
                {
                    var info = parseProjectInfo(projectTable, row);
                    (get(projectTable, row, "orig_proj_id") == "" ? normal : baselines).Add(info);
                }
            }
            catch (XerFormatException e)
            {
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewInvalidValue(e.Message));
            }
            return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewOk(new XerFileProjects(normal.ToArray(), baselines.ToArray()));
        }
    }
}
