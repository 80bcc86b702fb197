using Dorrevio.Net.Settings;
using Microsoft.Data.Sqlite;

namespace Dorrevio.Net.DataAccess
{
    /// <summary>
    /// Runs one statement on the database that appSetting ConnectionString names.
    /// </summary>
    public static class Database
    {
        /// <param name="sql">The statement, with its arguments as $p0, $p1, ...</param>
        /// <param name="read">Makes a row into a result.</param>
        public static List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params object[] args)
        {
            // Opens and disposes its own connection on every call.
            using var connection = new SqliteConnection(AppSetting.Settings["ConnectionString"]);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                // Binding is positional: args[0] fills $p0 and args[1] fills $p1, so the argument
                // order must match the placeholders.
                command.Parameters.AddWithValue($"$p{i}", args[i]);
            }

            var rows = new List<T>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                rows.Add(read(reader));
            }
            return rows;
        }

        public static void Execute(string sql, params object[] args)
        {
            // Runs through ExecuteReader; any rows a statement returns are read and dropped.
            Query(sql, reader => 0, args);
        }
    }
}
