using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace DalteZo.Service.Method.Tests
{
    public class SQLTests
    {
        private const string Json = @"{""Basic"":[{""Name"":""UserName"",""Value"":""abc""},{""Name"":""Age"",""Value"":30}],
            ""Items"":[{""Id"":1,""Title"":""a""},{""Id"":2,""Title"":""b""}],""Empty"":[]}";

        private const string Built = "@UserName=abc;@Age=30;@Items=Items 2 rows;@Empty=null";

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
            Assert.Equal("@IP=127.0.0.1;@UserId=5", Site.Run(() => Describe(SQL.BuildParameter(5))));
            Assert.Equal("@IP=127.0.0.1;@UserId=5;" + Built, Site.Run(() => Describe(SQL.BuildParameter(5, Json))));
            Assert.Equal(Built, Describe(SQL.BuildParameter(Json)));
            Assert.Equal("@IP=127.0.0.1;@UserId=5;" + Built,
                Site.Run(() => Describe(SQL.BuildParameter(5, JsonConvert.DeserializeObject<DataSet>(Json)))));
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
            Assert.Equal(2, Regex.Matches(Logged, "异常类型：Newtonsoft.Json.Json").Count);
        }
    }
}
