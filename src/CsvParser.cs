/*
 * Splits CSV text into rows of cells in one character pass: Parse tracks a quoted state, builds
 * the current cell in a StringBuilder, and hands each finished line to EndRow, which also resets
 * the shared row, cell and flag for the next line.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reads CSV rows. A quoted cell may hold commas, line breaks and doubled quotes (""); empty lines are
/// skipped and a leading byte-order mark is ignored.
/// </summary>
public class CsvParser
{
    public string[][] Parse(TextReader reader)
    {
        var _rows = new List<string[]>();
        var _row = new List<string>();
        var _cell = new StringBuilder();
        bool _isQuoted = false, _hasCells = false;
        int _c;

        if (reader.Peek() == '\uFEFF') reader.Read();
        while ((_c = reader.Read()) != -1)
        {
            char _ch = (char)_c;
            if (_isQuoted)
            {
                // Inside quotes a doubled quote adds one literal quote, while a single quote only
                // ends quoting, so any text after it still joins the same cell.
                if (_ch != '"') _cell.Append(_ch);
                else if (reader.Peek() == '"') _cell.Append((char)reader.Read());
                else _isQuoted = false;
            }
            else if (_ch == '"') _isQuoted = _hasCells = true;
            else if (_ch == ',')
            {
                _row.Add(_cell.ToString());
                _cell.Clear();
                _hasCells = true;
            }
            else if (_ch == '\r' || _ch == '\n')
            {
                if (_ch == '\r' && reader.Peek() == '\n') reader.Read();
                EndRow(_rows, _row, _cell, ref _hasCells);
            }
            else
            {
                _cell.Append(_ch);
                _hasCells = true;
            }
        }
        // Flushes the last row when the input does not end with a line break.
        EndRow(_rows, _row, _cell, ref _hasCells);
        return _rows.ToArray();
    }

    private static void EndRow(List<string[]> rows, List<string> row, StringBuilder cell, ref bool hasCells)
    {
        // An empty line leaves this false and adds nothing, while a lone comma gives two empty
        // cells: "," yields ["", ""].
        if (hasCells)
        {
            row.Add(cell.ToString());
            rows.Add(row.ToArray());
        }
        row.Clear();
        cell.Clear();
        hasCells = false;
    }
}
