/*
 * Runs SQL Server stored procedures and builds their parameter arrays from request data. Each
 * BuildParameter overload turns a DataSet, given directly or as JSON, into SqlParameters: each row
 * of the "Basic" table becomes a string parameter named "@" plus its Name, and every other table
 * becomes a table-valued parameter named after the table, or a null-valued one when the table is
 * empty. Three overloads add @IP and @UserId first, the DataSet-only one adds only @IP, and the
 * JSON-only one adds neither. Execute fills a DataSet and, on failure, returns a one-row marker
 * table instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;

namespace DalteZo.Service.Method
{
    public class SQL
    {
        /// <summary>
        /// 执行存储过程，返回结果集
        /// </summary>
        /// <param name="DBConn"></param>
        /// <param name="CommandText"></param>
        /// <param name="SqlParameters"></param>
        /// <param name="Timeout">超时（s）</param>
        public static DataSet Execute(string DBConn, string CommandText, SqlParameter[] SqlParameters, short Timeout)
        {
            // The result is created before the try block, so the method always returns a DataSet,
            // even after a failure.
            DataSet Result = new DataSet();
            SqlConnection Connection = new SqlConnection(DBConn);
            SqlCommand Command = new SqlCommand();
            if (SqlParameters != null)
                Command.Parameters.AddRange(SqlParameters);
            Command.Connection = Connection;
            Command.CommandType = CommandType.StoredProcedure;
            Command.CommandText = CommandText;
            // Timeout is in seconds, and 0 means the command waits without limit.
            Command.CommandTimeout = Timeout;
            try
            {
                Connection.Open();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                // Fill adds one table per result set, named Table, Table1 and so on.
                Adapter.Fill(Result);
                Adapter.Dispose();
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                // Partial results are discarded, so the caller sees only a table named "Table"
                // with a single Message row holding this fixed marker value.
                Result.Tables.Clear();
                Result.Tables.Add("Table");
                Result.Tables[0].Columns.Add("Message");
                Result.Tables[0].Rows.Add("0xDE");
            }
            finally
            {
                // Disposing closes the connection whether or not Open succeeded.
                Connection.Dispose();
                // A SqlParameter can belong to only one collection at a time, so detaching the
                // parameters here lets the same array be passed to a later Execute.
                Command.Parameters.Clear();
            }
            return Result;
        }

        /// <summary>
        /// 构造入参
        /// </summary>
        /// <returns></returns>
        public static SqlParameter[] BuildParameter(int UserId)
        {
            // @IP is always first and @UserId second, ahead of any data parameters.
            List<SqlParameter> Parameters = new List<SqlParameter>
                {new SqlParameter("@IP", Other.GetRequestIP())};
            Parameters.Add(new SqlParameter("@UserId", UserId));
            return Parameters.ToArray();
        }

        /// <summary>
        /// 构造入参
        /// </summary>
        /// <returns></returns>
        public static SqlParameter[] BuildParameter(int UserId, string Data)
        {
            List<SqlParameter> Parameters = new List<SqlParameter>
                {new SqlParameter("@IP", Other.GetRequestIP())};
            Parameters.Add(new SqlParameter("@UserId", UserId));
            try
            {
                // The JSON must be an object that maps table names to arrays of row objects, for
                // example {"Basic":[{"Name":"Phone","Value":"x"}]}, which gives @Phone = "x".
                DataSet ds =JsonConvert.DeserializeObject<DataSet>(Data);
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    if (ds.Tables[i].TableName == "Basic")
                    {
                        for (int j = 0; j < ds.Tables[i].Rows.Count; j++)
                        {
                            // Every Basic value is sent as its ToString form, so numbers travel as
                            // strings and a DBNull value becomes an empty string.
                            Parameters.Add(new SqlParameter("@" + ds.Tables[i].Rows[j]["Name"].ToString(),
                                ds.Tables[i].Rows[j]["Value"].ToString()));
                        }
                    }
                    else if (ds.Tables[i].Rows.Count > 0)
                    {
                        // A DataTable value makes SqlClient send the parameter as a structured,
                        // table-valued parameter, whose column layout must match the procedure's
                        // table type.
                        Parameters.Add(new SqlParameter("@" + ds.Tables[i].TableName, ds.Tables[i]));
                    }
                    else
                    {
                        // A table with no rows is sent with a null Value instead of an empty
                        // table.
                        Parameters.Add(new SqlParameter("@" + ds.Tables[i].TableName, null));
                    }
                }
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                // Any failure drops the parameters built so far, so the caller gets null rather
                // than a partial array.
                return null;
            }
            return Parameters.ToArray();
        }

        /// <summary>
        /// 构造入参
        /// </summary>
        /// <returns></returns>
        public static SqlParameter[] BuildParameter(string Data)
        {
            // No @IP or @UserId is added; every parameter comes from the JSON.
            List<SqlParameter> Parameters = new List<SqlParameter>();
            try
            {
                DataSet ds = JsonConvert.DeserializeObject<DataSet>(Data);
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    if (ds.Tables[i].TableName == "Basic")
                    {
                        for (int j = 0; j < ds.Tables[i].Rows.Count; j++)
                        {
                            Parameters.Add(new SqlParameter("@" + ds.Tables[i].Rows[j]["Name"].ToString(), ds.Tables[i].Rows[j]["Value"].ToString()));
                        }
                    }
                    else if (ds.Tables[i].Rows.Count > 0)
                    {
                        Parameters.Add(new SqlParameter("@" + ds.Tables[i].TableName, ds.Tables[i]));
                    }
                    else
                    {
                        Parameters.Add(new SqlParameter("@" + ds.Tables[i].TableName, null));
                    }
                }
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return null;
            }
            return Parameters.ToArray();
        }

        /// <summary>
        /// 构造入参
        /// </summary>
        /// <returns></returns>
        public static SqlParameter[] BuildParameter(int UserId, DataSet Data)
        {
            List<SqlParameter> Parameters = new List<SqlParameter>
                {new SqlParameter("@IP", Other.GetRequestIP())};
            Parameters.Add(new SqlParameter("@UserId", UserId));
            // A null DataSet is allowed and yields just @IP and @UserId.
            if (Data != null)
            {
                try
                {
                    for (int i = 0; i < Data.Tables.Count; i++)
                    {
                        if (Data.Tables[i].TableName == "Basic")
                        {
                            for (int j = 0; j < Data.Tables[i].Rows.Count; j++)
                            {
                                Parameters.Add(new SqlParameter("@" + Data.Tables[i].Rows[j]["Name"].ToString(),
                                    Data.Tables[i].Rows[j]["Value"].ToString()));
                            }
                        }
                        else if (Data.Tables[i].Rows.Count > 0)
                        {
                            Parameters.Add(new SqlParameter("@" + Data.Tables[i].TableName, Data.Tables[i]));
                        }
                        else
                        {
                            Parameters.Add(new SqlParameter("@" + Data.Tables[i].TableName, null));
                        }
                    }
                }
                catch (Exception Exception)
                {
                    Other.OutputException(Exception);
                    return null;
                }
            }
            return Parameters.ToArray();
        }

        /// <summary>
        /// 构造入参
        /// </summary>
        /// <returns></returns>
        public static SqlParameter[] BuildParameter(DataSet Data)
        {
            List<SqlParameter> Parameters = new List<SqlParameter>
                {new SqlParameter("@IP", Other.GetRequestIP())};
            try
            {
                // A null Data throws here, and the catch returns null; the (int, DataSet) overload
                // treats null as empty instead.
                for (int i = 0; i < Data.Tables.Count; i++)
                {
                    if (Data.Tables[i].TableName == "Basic")
                    {
                        for (int j = 0; j < Data.Tables[i].Rows.Count; j++)
                        {
                            Parameters.Add(new SqlParameter("@" + Data.Tables[i].Rows[j]["Name"].ToString(), Data.Tables[i].Rows[j]["Value"].ToString()));
                        }
                    }
                    else if (Data.Tables[i].Rows.Count > 0)
                    {
                        Parameters.Add(new SqlParameter("@" + Data.Tables[i].TableName, Data.Tables[i]));
                    }
                    else
                    {
                        Parameters.Add(new SqlParameter("@" + Data.Tables[i].TableName, null));
                    }
                }
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return null;
            }
            return Parameters.ToArray();
        }
    }
}
