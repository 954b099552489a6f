/*
 * Each method builds its SQL with VelmerenSqlBiluder and runs it on the command that GetCommand
 * returns. AddNoteService calls CreateTable before it inserts or selects, so the table exists on
 * first use.
 */
using System.Collections.Generic;
using Velmeren.DataAccess;
using Velmeren.Framework.Data;

namespace Velmeren.Example
{
    /// <summary>
    /// Reads and writes the table example_note.
    /// </summary>
    public class NoteDao : VelmerenAbstractDao
    {
        public void CreateTable()
        {
            // IF NOT EXISTS makes repeated calls harmless, and the serial id gives the order that
            // SelectAll sorts by.
            VelmerenSqlBiluder sql = new VelmerenSqlBiluder()
                .AppendLine("CREATE TABLE IF NOT EXISTS example_note (")
                .AppendLine("  id serial PRIMARY KEY,")
                .AppendLine("  text varchar(200) NOT NULL)");

            this.GetCommand().ExecuteNonQueryText(sql.ToString());
        }

        public int Insert(string text)
        {
            VelmerenSqlBiluder sql = new VelmerenSqlBiluder()
                .AppendLine("INSERT INTO example_note (text)")
                .AppendLine("VALUES (@text)");

            IVelmerenDbCommand command = this.GetCommand();
            // The text is bound to @text, not spliced into the SQL.
            command.SetParameter("text", text);
            // Returns the count of affected rows, 1 for this insert.
            return command.ExecuteNonQueryText(sql.ToString());
        }

        public List<Dictionary<string, object>> SelectAll()
        {
            VelmerenSqlBiluder sql = new VelmerenSqlBiluder()
                .AppendLine("SELECT id, text FROM example_note")
                .AppendLine("ORDER BY id");

            // Gives one dictionary per row, keyed "id" and "text", which is what Program reads.
            return this.GetCommand().ExecuteList(sql.ToString());
        }
    }
}
