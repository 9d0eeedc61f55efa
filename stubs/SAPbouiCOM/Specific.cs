// Stand-in for the ERP client's UI API (SAPbouiCOM), not the real library: what an item holds,
// by its type; a matrix keeps its cells in memory.
using System.Collections.Generic;

namespace SAPbouiCOM
{
    public class Button
    {
        public string Caption { get; set; }
    }

    public class ComboBox
    {
        private ValidValue oSelected = null;

        /// <summary>The selected value, null while nothing is selected.</summary>
        public ValidValue Selected { get { return oSelected; } }

        /// <summary>Client side: the user selects a value.</summary>
        public void Select(string strValue)
        {
            oSelected = new ValidValue(strValue);
        }
    }

    public class ValidValue
    {
        private string strValue;

        internal ValidValue(string value)
        {
            strValue = value;
        }

        public string Value { get { return strValue; } }
    }

    public class EditText
    {
        public string Value { get; set; }
        public int ForeColor { get; set; }
    }

    public class Matrix
    {
        private Form oForm;
        private Columns columns;
        private int iRowCount = 0;

        internal Matrix(Form form)
        {
            oForm = form;
            columns = new Columns(this);
        }

        public Columns Columns { get { return columns; } }

        public int RowCount
        {
            get { lock (this) { return iRowCount; } }
        }

        /// <summary>
        /// Inserts Count empty rows after the 0-based row Position; -1 inserts them at the start.
        /// </summary>
        public void AddRow(int Count, int Position)
        {
            lock (this)
            {
                foreach (Column oColumn in columns.All)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        oColumn.Cells.Insert(Position + 1);
                    }
                }
                iRowCount += Count;
            }
        }

        /// <summary>
        /// Copies the values of the user data sources bound to the columns into the row (from 1).
        /// </summary>
        public void SetLineData(int Row)
        {
            lock (this)
            {
                foreach (Column oColumn in columns.All)
                {
                    if (oColumn.DataBind.Alias != null)
                    {
                        ((EditText)oColumn.Cells.Item(Row).Specific).Value =
                            oForm.DataSources.UserDataSources.Item(oColumn.DataBind.Alias).Value;
                    }
                }
            }
        }
    }

    public class Columns
    {
        private Matrix oMatrix;
        private List<Column> columns = new List<Column>();

        internal Columns(Matrix matrix)
        {
            oMatrix = matrix;
        }

        internal List<Column> All { get { return columns; } }

        public Column Add(string UniqueID, BoFormItemTypes ColumnType)
        {
            Column oColumn = new Column();
            for (int i = 0; i < oMatrix.RowCount; i++)
            {
                oColumn.Cells.Insert(i);
            }
            columns.Add(oColumn);
            return oColumn;
        }

        /// <summary>The column at the 0-based index.</summary>
        public Column Item(int Index)
        {
            return columns[Index];
        }
    }

    public class Column
    {
        private ColumnTitle oTitle = new ColumnTitle();
        private DataBind oDataBind = new DataBind();
        private Cells oCells = new Cells();

        public ColumnTitle TitleObject { get { return oTitle; } }
        public DataBind DataBind { get { return oDataBind; } }
        public Cells Cells { get { return oCells; } }
        public int Width { get; set; }
        public bool Editable { get; set; }
    }

    public class ColumnTitle
    {
        public string Caption { get; set; }
    }

    public class DataBind
    {
        private string strAlias;

        internal string Alias { get { return strAlias; } }

        public void SetBound(bool Bound, string TableName, string Alias)
        {
            strAlias = Bound ? Alias : null;
        }
    }

    public class Cells
    {
        private List<Cell> cells = new List<Cell>();

        /// <summary>The cell of the row (from 1).</summary>
        public Cell Item(int Row)
        {
            return cells[Row - 1];
        }

        internal void Insert(int iIndex)
        {
            cells.Insert(iIndex, new Cell());
        }
    }

    public class Cell
    {
        private EditText oEditText = new EditText();

        public object Specific { get { return oEditText; } }
    }
}
