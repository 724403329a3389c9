/*
 * Wraps one SqlConnection per instance, built from the YX_conn connection string, and runs SQL
 * text or a stored procedure on it. Open does nothing when the connection is already open, and
 * every query method calls it, but closing is left to the caller. A reader from Re_dr needs the
 * connection until the reader is closed, so callers close the reader first and then call Close.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DrabeTra
{
    /// <summary>
    /// 数据库操作: the connection of web.config's YX_conn
    /// </summary>
    public class YX_sql
    {
        public SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["YX_conn"].ConnectionString);

        public struct YX_ProceducreParameter
        {
            public string L_strPName;
            public SqlDbType L_dbtPType;
            public int L_iPSize;
            public object L_obPValue;
            public ParameterDirection L_pdDirection;
        }

        public void Open()
        {
            if (con.State != ConnectionState.Open)
            {
                con.Open();
            }
        }

        public void Close()
        {
            con.Close();
        }

        public void Executesql(string sql)
        {
            YX_ExecSql(sql);
        }

        public int YX_ExecSql(string sql)
        {
            Open();
            return new SqlCommand(sql, con).ExecuteNonQuery();
        }

        /// <summary>
        /// 第一行第一列的整数, 没有时为0
        /// </summary>
        public int YX_Execint(string sql)
        {
            Open();
            object value = new SqlCommand(sql, con).ExecuteScalar();
            // No row gives null and a NULL cell gives DBNull, and both become 0. Otherwise a value
            // such as 5L or "5" converts to 5.
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public SqlDataReader Re_dr(string sql)
        {
            Open();
            return new SqlCommand(sql, con).ExecuteReader();
        }

        public DataSet YX_PROCEDURE_DataSet(string procedureName, YX_ProceducreParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand(procedureName, con);
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (YX_ProceducreParameter p in parameters)
            {
                SqlParameter parameter = cmd.Parameters.Add(p.L_strPName, p.L_dbtPType, p.L_iPSize);
                parameter.Value = p.L_obPValue;
                parameter.Direction = p.L_pdDirection;
            }
            DataSet ds = new DataSet();
            // Open is not called here, because Fill opens a closed connection itself and closes it
            // again afterwards.
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }
    }
}
