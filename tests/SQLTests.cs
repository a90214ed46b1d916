using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Stubs.SqlServer;
using Xunit;

namespace DalteZo.Service.Method.Tests
{
    public class SQLTests
    {
        private const string Json = @"{""Basic"":[{""Name"":""UserName"",""Value"":""abc""},{""Name"":""Age"",""Value"":30}],
            ""Items"":[{""Id"":1,""Title"":""a"",""Price"":1.5,""Paid"":true,""Day"":""2024-01-02T03:04:05""},
            {""Id"":2,""Title"":""b"",""Price"":-2.25,""Paid"":false,""Day"":""1999-12-31T00:00:00""}],""Empty"":[]}";

        /// <summary>
        /// Each Basic pair becomes a scalar parameter and each table one table-valued parameter
        /// named after it; a table with no rows gives null.
        /// </summary>
        private const string Built = "@UserName=abc;@Age=30;@Items=Items 2 rows;@Empty=null";

        /// <summary>
        /// A connection string to the SQL Server stand-in, started in the site's domain on a free port
        /// </summary>
        private static readonly Lazy<string> StandIn = new Lazy<string>(() => "Server=127.0.0.1," + Server.Start(0) + ";User ID=any;Password=any");

        /// <summary>
        /// A connection string to a loopback port where nothing listens
        /// </summary>
        private static string Nowhere()
        {
            // Starting and stopping on port 0 yields a free port where nothing listens, so the
            // connection is refused, and Connect Timeout bounds the wait.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            Listener.Stop();
            return "Server=127.0.0.1," + ((IPEndPoint)Listener.LocalEndpoint).Port + ";User ID=any;Password=any;Connect Timeout=5";
        }

        /// <summary>
        /// Each parameter as Name=Value, a table-valued one as its table's name and row count
        /// </summary>
        private static string Describe(SqlParameter[] Parameters)
        {
            return string.Join(";", Parameters.Select(Parameter => Parameter.ParameterName + "=" +
                (Parameter.Value is DataTable Table ? Table.TableName + " " + Table.Rows.Count + " rows" : Parameter.Value ?? "null")));
        }

        [Fact]
        public void BuildParameterMakesParametersInItsFiveForms()
        {
            // Inside Site.Run the overloads that take a user id put IP and UserId first; the
            // DataSet-only overload adds IP alone, and the JSON-only one, run here outside
            // Site.Run, adds neither.
            Assert.Equal("@IP=127.0.0.1;@UserId=5", Site.Run(() => Describe(SQL.BuildParameter(5))));
            Assert.Equal("@IP=127.0.0.1;@UserId=5;" + Built, Site.Run(() => Describe(SQL.BuildParameter(5, Json))));
            Assert.Equal(Built, Describe(SQL.BuildParameter(Json)));
            Assert.Equal("@IP=127.0.0.1;@UserId=5;" + Built,
                Site.Run(() => Describe(SQL.BuildParameter(5, JsonConvert.DeserializeObject<DataSet>(Json)))));
            // A null DataSet leaves only the two leading parameters.
            Assert.Equal("@IP=127.0.0.1;@UserId=5", Site.Run(() => Describe(SQL.BuildParameter(5, (DataSet)null))));
            Assert.Equal("@IP=127.0.0.1;" + Built, Site.Run(() => Describe(SQL.BuildParameter(JsonConvert.DeserializeObject<DataSet>(Json)))));
        }

        [Fact]
        public void BuildParameterOfJsonThatDoesNotParseIsLoggedAndGivesNull()
        {
            string Logged = Site.Logged(() =>
            {
                Assert.Null(SQL.BuildParameter("{\"Basic\":["));
                Assert.Null(SQL.BuildParameter(5, "not json"));
            });
            // Both parse failures are logged, and the pattern counts any Newtonsoft exception type
            // whose name begins with Json.
            Assert.Equal(2, Regex.Matches(Logged, "异常类型：Newtonsoft.Json.Json").Count);
        }

        [Fact]
        public void ExecuteCallsTheProcedureWithItsParametersAndReturnsEveryResultSet()
        {
            Assert.Equal(@"{""Table"":[{""Procedure"":""User_Save"",""IP"":""127.0.0.1"",""UserId"":""5"",""UserName"":""abc"",""Age"":""30"",""Empty"":null}],"
                + @"""Table1"":[{""Column1"":""1"",""Column2"":""a"",""Column3"":""1.5"",""Column4"":""1"",""Column5"":""2024-01-02 03:04:05.0000000""},"
                + @"{""Column1"":""2"",""Column2"":""b"",""Column3"":""-2.25"",""Column4"":""0"",""Column5"":""1999-12-31 00:00:00.0000000""}]}",
                Site.Run(() => JsonConvert.SerializeObject(SQL.Execute(StandIn.Value, "User_Save", SQL.BuildParameter(5, Json), 5))));
        }

        [Fact]
        public void ExecuteWhereNothingListensIsLoggedAndGivesTheDETable()
        {
            string Logged = Site.Logged(() =>
                Assert.Equal(@"{""Table"":[{""Message"":""0xDE""}]}", JsonConvert.SerializeObject(SQL.Execute(Nowhere(), "User_Save", null, 5))));
            Assert.Contains("异常类型：System.Data.SqlClient.SqlException", Logged);
        }
    }
}
