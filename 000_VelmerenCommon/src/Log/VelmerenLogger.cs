using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;

namespace Velmeren.Common.Log
{
    /// <summary>
    /// Logger of the service layer, written through log4net
    /// </summary>
    public static class VelmerenLogger
    {
        /// <summary>
        /// Logger of log4net
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Debug log on or off
        /// </summary>
        public static bool IsDebugEnabled
        {
            get
            {
                return logger.IsDebugEnabled;
            }
        }

        /// <summary>
        /// Error log of an exception, with its message and stack
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void Log(Exception ex)
        {
            logger.Error(ex.Message, ex);
        }

        /// <summary>
        /// Debug log of a message
        /// </summary>
        /// <param name="message">Message</param>
        public static void Debug(object message)
        {
            logger.Debug(message);
        }

        /// <summary>
        /// Debug log of a formatted message
        /// </summary>
        /// <param name="format">Format</param>
        /// <param name="args">Arguments of the format</param>
        public static void DebugFormat(string format, params object[] args)
        {
            logger.DebugFormat(format, args);
        }

        /// <summary>
        /// Debug log of a table: the column names, then one line a row
        /// </summary>
        /// <param name="table">Table</param>
        /// <param name="maxRows">Most rows written</param>
        public static void Debug(DataTable table, int maxRows)
        {
            if (logger.IsDebugEnabled)
            {
                StringBuilder logs = new StringBuilder()
                    .AppendLine(string.Join(", ", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));

                foreach (DataRow row in table.Rows.Cast<DataRow>().Take(maxRows))
                {
                    logs.AppendLine(string.Join(", ", row.ItemArray));
                }

                logger.Debug(logs.ToString());
            }
        }

        /// <summary>
        /// Debug log of a row list, one line a row
        /// </summary>
        /// <param name="rows">Rows of key and value</param>
        /// <param name="maxRows">Most rows written</param>
        public static void Debug(IEnumerable<IEnumerable<KeyValuePair<string, object>>> rows, int maxRows)
        {
            if (logger.IsDebugEnabled)
            {
                StringBuilder logs = new StringBuilder();

                foreach (IEnumerable<KeyValuePair<string, object>> row in rows.Take(maxRows))
                {
                    logs.AppendLine(string.Join(", ", row.Select(item => item.Key + " = " + item.Value)));
                }

                logger.Debug(logs.ToString());
            }
        }

        /// <summary>
        /// Debug log of a dictionary, one entry a line
        /// </summary>
        /// <param name="items">Entries of key and value</param>
        public static void Debug(IEnumerable<KeyValuePair<string, object>> items)
        {
            if (logger.IsDebugEnabled)
            {
                foreach (KeyValuePair<string, object> item in items)
                {
                    logger.DebugFormat("  {0} : {1}", item.Key, item.Value);
                }
            }
        }
    }
}
