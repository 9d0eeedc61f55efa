// Stand-in for the ERP's data API (SAPbobsCOM), not the real library: a query's rows read from
// the SQLite company database.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace SAPbobsCOM
{
    public class Recordset
    {
        private Company oCompany;
        private List<object[]> rows = new List<object[]>();

        internal Recordset(Company company)
        {
            oCompany = company;
        }

        /// <summary>
        /// Runs the SQL as given and keeps its rows; the first row is the current one.
        /// </summary>
        public void DoQuery(string strSql)
        {
            rows.Clear();
            using (SqliteCommand oCommand = oCompany.CreateCommand(strSql))
            using (SqliteDataReader oReader = oCommand.ExecuteReader())
            {
                while (oReader.Read())
                {
                    object[] values = new object[oReader.FieldCount];
                    oReader.GetValues(values);
                    rows.Add(values);
                }
            }
        }

        /// <summary>True when there is no current row.</summary>
        public bool EoF
        {
            get { return rows.Count == 0; }
        }

        public int RecordCount
        {
            get { return rows.Count; }
        }

        public Fields Fields
        {
            get { return new Fields(EoF ? null : rows[0]); }
        }
    }

    public class Fields
    {
        private object[] values;

        internal Fields(object[] currentRow)
        {
            values = currentRow;
        }

        public Field Item(int index)
        {
            return new Field(values == null || values[index] is DBNull ? null : values[index]);
        }
    }

    public class Field
    {
        private object value;

        internal Field(object fieldValue)
        {
            value = fieldValue;
        }

        /// <summary>The column of the current row, null when there is none.</summary>
        public object Value
        {
            get { return value; }
        }
    }
}
