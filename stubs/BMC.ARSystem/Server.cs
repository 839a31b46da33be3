// Stand-in for BMC.ARSystem.dll and the AR System server, in memory.
using System.Collections.Concurrent;
using System.Data;
using System.Text.RegularExpressions;

namespace BMC.ARSystem
{
    public class Server
    {
        private static readonly ConcurrentDictionary<string, DataSet> Servers = new();
        private DataSet forms;

        /// <summary>
        /// Any user and password are accepted here, unlike a real AR System server. Logins to the
        /// same server name share one in-memory store.
        /// </summary>
        public void Login(string server, string user, string password)
        {
            forms = Servers.GetOrAdd(server, new DataSet());
        }

        public void CreateEntry(string form, Dictionary<string, object> fieldValues)
        {
            DataTable table = forms.Tables[form] ?? forms.Tables.Add(form);
            DataRow row = table.Rows.Add();
            foreach (KeyValuePair<string, object> field in fieldValues)
            {
                if (!table.Columns.Contains(field.Key))
                {
                    table.Columns.Add(field.Key, field.Value.GetType());
                }
                row[field.Key] = field.Value;
            }
        }

        public List<Dictionary<string, object>> GetListEntryWithFields(string form, string qualification)
        {
            DataTable table = forms.Tables[form];
            string filter = Regex.Replace(qualification, "'(.*?)'|\"(.*?)\"|!=", match => match.Groups[1].Success ? "[" + match.Groups[1].Value + "]" : match.Groups[2].Success ? "'" + match.Groups[2].Value + "'" : "<>");
            return table == null ? new() : table.Select(filter).Select(row => table.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column])).ToList();
        }
    }
}
