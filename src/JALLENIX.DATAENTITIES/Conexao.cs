/*
 * Runs one SQL statement with a single named parameter against PostgreSQL and returns its rows as
 * a DataTable. The connection string comes from LOGVIAEMAIL_CONEXAO, falling back to a local
 * default.
 */
using System;
using System.Data;
using Npgsql;

namespace JALLENIX.DATAENTITIES
{
    public static class Conexao
    {
        public static DataTable Consultar(string Sql, string Parametro, object Valor)
        {
            DataTable dataTable = new DataTable();
            string StringConexao = Environment.GetEnvironmentVariable("LOGVIAEMAIL_CONEXAO") ?? "Host=localhost;Database=logviaemail;Username=logviaemail;Password=logviaemail";

            using (NpgsqlConnection conexao = new NpgsqlConnection(StringConexao))
            using (NpgsqlCommand comando = new NpgsqlCommand(Sql, conexao))
            {
                comando.Parameters.AddWithValue(Parametro, Valor);
                conexao.Open();

                using (NpgsqlDataReader reader = comando.ExecuteReader())
                {
                    // The rows are copied into the table before the using blocks close the reader
                    // and connection, so the returned table stays usable afterwards.
                    dataTable.Load(reader);
                }
            }

            return dataTable;
        }
    }
}
