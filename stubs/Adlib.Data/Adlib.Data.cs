// Stand-in for the Adlib.Data client library and the collections database server behind it:
// the records live in memory for the life of the process; the connection's URL is kept, never called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Adlib.Data
{
    public enum XmlType { Extended }

    public class AdlibConnection
    {
        //records of each url and database, shared by every connection
        private static readonly Dictionary<string, List<Dictionary<string, string>>> databases = new Dictionary<string, List<Dictionary<string, string>>>();
        private readonly string url;

        public AdlibConnection(string url)
        {
            this.url = url;
        }

        internal List<Dictionary<string, string>> Records(string database)
        {
            string key = url + " " + database;
            List<Dictionary<string, string>> records;
            if (!databases.TryGetValue(key, out records))
                databases[key] = records = new List<Dictionary<string, string>>();
            return records;
        }

        internal static string Field(Dictionary<string, string> record, string field)
        {
            string value;
            return record.TryGetValue(field, out value) ? value : string.Empty;
        }
    }

    public class AdlibRecordSet : XmlDocument
    {
        private readonly List<Dictionary<string, string>> records;

        public AdlibRecordSet(AdlibConnection conn, string database)
        {
            records = conn.Records(database);
            StartFrom = 1;
        }

        public XmlType XmlType { get; set; }
        public int Limit { get; set; }
        public int StartFrom { get; set; }
        public int Hits { get; private set; }

        //statement: terms joined by AND, each field='value' (equal, ignoring case; a quote in the value is doubled) or ALL
        public void Search(string statement)
        {
            MatchCollection terms = Regex.Matches(statement, @"(\w+)='((?:[^']|'')*)'");
            List<Dictionary<string, string>> found = records.Where(r => terms.Cast<Match>().All(t =>
                string.Equals(AdlibConnection.Field(r, t.Groups[1].Value), t.Groups[2].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase))).ToList();
            Hits = found.Count;

            XmlNode recordList = AppendChild(CreateElement("adlibXML")).AppendChild(CreateElement("recordList"));
            foreach (Dictionary<string, string> r in found.Skip(StartFrom - 1).Take(Limit))
            {
                XmlElement record = (XmlElement)recordList.AppendChild(CreateElement("record"));
                record.SetAttribute("priref", r["priref"]);
                record.AppendChild(CreateElement("object_number")).InnerText = AdlibConnection.Field(r, "object_number");
                record.AppendChild(CreateElement("object_category")).InnerText = AdlibConnection.Field(r, "object_category");
                record.AppendChild(CreateElement("Title")).AppendChild(CreateElement("title")).AppendChild(CreateElement("value")).InnerText = AdlibConnection.Field(r, "title");
            }
        }

        public void Dispose()
        {
        }
    }

    public class AdlibRecord
    {
        private readonly List<Dictionary<string, string>> records;
        private Dictionary<string, string> fields = new Dictionary<string, string>();

        public AdlibRecord(AdlibConnection conn, string database)
        {
            records = conn.Records(database);
        }

        public XmlType XmlType { get; set; }
        public int Priref { get; set; }
        public int Hits { get; private set; }

        public object this[string field]
        {
            get { return AdlibConnection.Field(fields, field); }
            set { fields[field] = value.ToString(); }
        }

        public void Search(int priref)
        {
            int index = IndexOf(priref);
            Priref = priref;
            fields = index < 0 ? new Dictionary<string, string>() : new Dictionary<string, string>(records[index]);
            Hits = index < 0 ? 0 : 1;
        }

        //priref 0 asks for the next free priref
        public void Insert()
        {
            Priref = records.Select(r => int.Parse(r["priref"])).DefaultIfEmpty(0).Max() + 1;
            fields["priref"] = Priref.ToString();
            records.Add(new Dictionary<string, string>(fields));
            Hits = 1;
        }

        public void Update()
        {
            int index = StoredIndex();
            fields["priref"] = Priref.ToString();
            records[index] = new Dictionary<string, string>(fields);
            Hits = 1;
        }

        public void Delete()
        {
            records.RemoveAt(StoredIndex());
            Hits = 1;
        }

        private int IndexOf(int priref)
        {
            return records.FindIndex(r => r["priref"] == priref.ToString());
        }

        private int StoredIndex()
        {
            int index = IndexOf(Priref);
            if (index < 0)
                throw new Exception("Record " + Priref + " does not exist in the database");
            return index;
        }
    }
}
