using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Newtonsoft.Json;

namespace DalteZo.Service.Method.Example
{
    /// <summary>
    /// The example: does the ASP.NET host's part over the folder above bin/, and in one request there makes the calls a service method makes
    /// </summary>
    public class Program : MarshalByRefObject
    {
        /// <summary>
        /// Arguments: the connection string, the procedure name and the JSON data
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: mono example/bin/Example.exe <connection string> <procedure> <JSON data>");
                return 2;
            }
            string Folder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            Program Host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", Folder);
            Console.WriteLine(Host.Request(args[0], args[1], args[2]));
            return 0;
        }

        /// <summary>
        /// In the site's domain: one request that checks the data against the rule table and, when it passes, runs the procedure with it
        /// </summary>
        public string Request(string DBConn, string CommandText, string Json)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", string.Empty, TextWriter.Null));
            try
            {
                DataSet Set = JsonConvert.DeserializeObject<DataSet>(Json);
                DataTable Rule = Data.InitCheckRuleDataTable();
                Rule.Rows.Add((byte)1, "UserName", "106,3,20", false);
                if (!Data.Check(Set, Rule))
                    return "The data was refused.";
                return JsonConvert.SerializeObject(SQL.Execute(DBConn, CommandText, SQL.BuildParameter(1, Set), 30), Formatting.Indented);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
