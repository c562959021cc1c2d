/*
 * Builds an HTML table from JTableRow and JTableCell controls and keeps a parallel grid, Cells,
 * indexed [row][column], so callers can reach each cell directly. Rows and cells are created
 * through the JModuleTabHandler. Each AddRow variant appends or inserts a tr, fills it with
 * iColumnCount empty cells, and updates both the element tree and Cells in step. The column count
 * is set only by the sized constructor, so a table built with the other constructor has zero
 * columns and its added rows get no cells.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
	/// Table controls - a basic table layout control, can be used as a replacement for div layouts
	/// </summary>
    /// 

    public class JTable : ContainerControl, IBasicControl, IControl
    {

        /// <summary>
        /// Holds one inner list per row, in display order, holding that row's cells.
        /// </summary>
        private List<List<JTableCell>> iCells;
        private uint iColumnCount;
        private uint iRowCount;
        private JModuleTabHandler iJModuleTabHandler;

        public JTable(IModuleControl aModuleControl, JModuleTabHandler aJModuleTabHandler)
            : base(ControlArgs.TrivialElement(aModuleControl, "table"))
        {
            iJModuleTabHandler = aJModuleTabHandler;
            iCells = new List<List<JTableCell>>();
        }

        public JTable(IModuleControl aModuleControl, JModuleTabHandler aJModuleTabHandler, uint aRowCount, uint aColCount)
            : base(ControlArgs.TrivialElement(aModuleControl, "table"))
        {
            iJModuleTabHandler = aJModuleTabHandler;

            iCells = new List<List<JTableCell>>();

            iRowCount = aRowCount;
            iColumnCount = aColCount;

            // Example: 2 rows by 3 columns yields two tr elements of three td each, with
            // Cells[1][2] as the last cell.
            for (int r = 0; r < aRowCount; r++)
            {
                JTableRow _row = aJModuleTabHandler.CreateTableRow();
                ControlAdd(_row);

                iCells.Add(new List<JTableCell>());

                for (int c = 0; c < aColCount; c++)
                {
                    // Construct and add controls in one by one.
                    JTableCell _cell = aJModuleTabHandler.CreateTableCell();

                    iCells[iCells.Count - 1].Add(_cell);
                    _row.AddCell(_cell);
                }
            }
        }

        /// <summary>
        /// Returns the live grid rather than a copy, so changes to it alter the table's own
        /// bookkeeping.
        /// </summary>
        public List<List<JTableCell>> Cells
        {
            get
            {
                return iCells;
            }
        }

        #region Public API

        /// <summary>
        /// Empties both the elements and the grid. The column count is kept, so later rows have the
        /// same width.
        /// </summary>
        public void Clear()
        {
            ControlClear();
            iCells.Clear();
            iRowCount = 0;
        }

        #region Add a row

        /// <summary>
        /// Add a row to the bottom of the table and fill it with empty cells
        /// </summary>
        public void AddRow(JTableRow aControl)
        {
            // Cells the supplied row already holds are not recorded in Cells; only the ones
            // appended below are.
            ControlAdd(aControl);

            ++iRowCount;

            iCells.Add(new List<JTableCell>());

            for (int c = 0; c < iColumnCount; c++)
            {
                // Construct and add controls in one by one.
                JTableCell _cell = iJModuleTabHandler.CreateTableCell();

                iCells[iCells.Count - 1].Add(_cell);
                aControl.AddCell(_cell);
            }
        }

        /// <summary>
        /// Add empty row to table at given index
        /// </summary>
        public void AddRow(uint aIndex)
        {
            JTableRow _row = iJModuleTabHandler.CreateTableRow();
            ControlInsert(_row, aIndex);

            ++iRowCount;

            List<JTableCell> rowCells = new List<JTableCell>();
            // The grid index is clamped to the current row count, so aIndex 10 on a 3-row table
            // inserts grid row 3.
            iCells.Insert((int)System.Math.Min(aIndex, (uint)iCells.Count), rowCells);

            for (int c = 0; c < iColumnCount; c++)
            {
                // Construct and add controls in one by one.
                JTableCell _cell = iJModuleTabHandler.CreateTableCell();

                rowCells.Add(_cell);
                _row.AddCell(_cell);
            }
        }

        /// <summary>
        /// Add empty row to the bottom of the table
        /// </summary>
        public void AddRow()
        {
            JTableRow _row = iJModuleTabHandler.CreateTableRow();
            ControlAdd(_row);

            ++iRowCount;

            iCells.Add(new List<JTableCell>());

            for (int c = 0; c < iColumnCount; c++)
            {
                // Construct and add controls in one by one.
                JTableCell _cell = iJModuleTabHandler.CreateTableCell();

                iCells[iCells.Count - 1].Add(_cell);
                _row.AddCell(_cell);
            }
        }

        #endregion API

        #endregion


        #region IBasicControl implementation
        /// <summary>
        /// The explicit interface members below forward to the inherited base members.
        /// </summary>
        uint IBasicControl.FadeIn
        {
            get { return FadeIn; }
            set { FadeIn = value; }
        }

        uint IBasicControl.FadeOut
        {
            get { return FadeOut; }
            set { FadeOut = value; }
        }

        bool IBasicControl.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        bool IBasicControl.Disabled
        {
            get { return Disabled; }
            set { Disabled = value; }
        }

        void IBasicControl.AddClass(string[] aClasses)
        {
            AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(string[] aClasses)
        {
            RemoveClass(aClasses);
        }
        #endregion

        #region IControl Members

        string IControl.Id
        {
            get { return Id; }
        }

        #endregion
    }


    /// <summary>
    /// A plain tr container. Inserting, moving or removing cells here does not update the owning
    /// JTable's Cells grid.
    /// </summary>
    public class JTableRow : ContainerControl, IControl
    {
        public JTableRow(IModuleControl aModuleControl)
            : base(ControlArgs.TrivialElement(aModuleControl, "tr"))
        {
        }

        public void ClearRow()
        {
            ControlClear();
        }

        public void AddCell(JTableCell aControl)
        {
            ControlAdd(aControl);
        }

        public void Insert(JTableCell aControl, uint aIndex)
        {
            ControlInsert(aControl, aIndex);
        }

        public void Move(uint aFrom, uint aTo)
        {
            ControlMove(aFrom, aTo);
        }

        public void Remove(uint aIndex)
        {
            ControlRemove(aIndex);
        }

        #region IControl Members

        string IControl.Id
        {
            get { return Id; }
        }

        #endregion

    }

    /// <summary>
    /// 
    /// JTable Cell
    /// 
    /// </summary>
    /// 
    /// 
    public class JTableCell : JContainerControl
    {
        public JTableCell(IModuleControl aModuleControl)
            : base(ControlArgs.TrivialElement(aModuleControl, "td"))
        {
        }

        public override bool Init()
        {
            return false;
        }
    }
}
