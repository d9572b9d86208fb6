/*
 * Writes a hex dump of a byte range to a TextWriter. An optional header line gives the byte count.
 * Each row shows the row offset in eight hex digits, the bytes in hex, and an ASCII column in
 * which any byte that is not printable appears as '.'. A run of full rows that each repeat the row
 * before them collapses into one '*' line. Every public overload funnels into _HexDump. Overloads
 * without a writer use Console.Out, and GetHexDump captures the output in a StringWriter. The
 * prefix, suffix and header settings are per-instance state that all calls share.
 */
using System;
using System.IO;
using System.Globalization;

namespace LorvaVel
{
  class HexDumper
  {
    /// <summary>
    /// The newline is taken from Console.Out once, when the type is initialised.
    /// </summary>
    private static readonly string p_defaultLineSuffix = " |" + Console.Out.NewLine;
    private const string p_defaultLinePrefix = "  | ";
    private int p_bytesPerRow = 16;
    private string p_linePrefix = p_defaultLinePrefix;
    private string p_lineSuffix = p_defaultLineSuffix;
    private bool p_showBytesCount = true;

    public HexDumper()
    {
    }

    public HexDumper(int bytesPerRow, string linePrefix, string lineSuffix, bool showBytesCount)
    {
      this.BytesPerRow = bytesPerRow;
      this.LinePrefix = linePrefix;
      this.LineSuffix = lineSuffix;
      this.ShowBytesCount = showBytesCount;
    }

    public HexDumper(int bytesPerRow, string linePrefix, string lineSuffix)
      : this(bytesPerRow, linePrefix, lineSuffix, true)
    {
    }

    public HexDumper(int bytesPerRow)
      : this(bytesPerRow, p_defaultLinePrefix, p_defaultLineSuffix, true)
    {
    }

    #region Properties
    public int BytesPerRow
    {
      get { return p_bytesPerRow; }
      set { p_bytesPerRow = value; }
    }

    public string LinePrefix
    {
      get
      {
        return p_linePrefix;
      }
      set
      {
        p_linePrefix = value;
      }
    }

    public string LineSuffix
    {
      get
      {
        return p_lineSuffix;
      }
      set
      {
        p_lineSuffix = value;
      }
    }

    public bool ShowBytesCount
    {
      get
      {
        return p_showBytesCount;
      }
      set
      {
        p_showBytesCount = value;
      }
    }
    #endregion Properties

    private void _HexDump(TextWriter output, byte[] data, int offset, int count, int bytesPerRow)
    {
      // The row width is validated here on every dump, not in the BytesPerRow setter.
      if (bytesPerRow < 1 || bytesPerRow > 1024)
        throw new ArgumentOutOfRangeException("bytesPerRow", "Invalid number of bytes per row.");

      if (p_showBytesCount)
      {
        output.Write(p_linePrefix);
        // A count of 0 or 1 gets the singular word.
        string temp = string.Format(CultureInfo.InvariantCulture, "({0} {1})", count, (count > 1 ? "bytes" : "byte"));
        output.Write(temp);
        // Pads the header to a row's width: 10 columns for the offset and its two spaces, 3 per
        // hex byte, 1 separator and 1 per ASCII character. For 16 bytes per row, that is 75
        // columns.
        for (int i = 10 + 3 * bytesPerRow + 1 + bytesPerRow, j = temp.Length; j < i; j++)
          output.Write(' ');
        output.Write(p_lineSuffix);
      }
      bool duplicateTrimming = false;
      for (int i = 0; i < count; )
      {
        bool trim = false;
        // Only a row that is full and not the first is compared with the row before it, so a
        // partial last row always prints.
        if (i >= bytesPerRow && (count - i) >= bytesPerRow)
        {
          trim = true;
          for (int j = 0; j < bytesPerRow; ++j)
          {
            // The comparison is with the preceding bytes in the data, even when that earlier row
            // was itself collapsed.
            if (data[offset + i + j] != data[offset + i + j - bytesPerRow])
            {
              trim = false;
              break;
            }
          }
        }
        if (trim)
        {
          // Only the first row in a duplicate run writes the marker. Later duplicates print
          // nothing until a differing row resets the flag.
          if (!duplicateTrimming)
          {
            output.Write(p_linePrefix + "       *    ");
            output.Write("   ");
            for (int j = 1; j < bytesPerRow; ++j)
              output.Write("    ");
            output.Write(p_lineSuffix);
            duplicateTrimming = true;
          }
          i += bytesPerRow;
        }
        else
        {
          duplicateTrimming = false;
          // The printed offset counts from the start of the dumped range, not from the start of
          // the array.
          output.Write(p_linePrefix + "{0:x8}  ", i);
          int j;
          for (j = 0; j < bytesPerRow && i + j < count; j++)
            output.Write("{0:x2} ", data[offset + i + j]);
          // Pads a short last row so that its ASCII column lines up with full rows.
          for (; j < bytesPerRow; ++j)
            output.Write("   ");
          output.Write(' ');
          // This loop is the one that advances i to the next row, since the hex loop above only
          // indexed with i + j.
          for (j = 0; j < bytesPerRow && i < count; ++j, ++i)
          {
            byte b = data[offset + i];
            // Only bytes 0x20 to 0x7E print as themselves, because char.IsControl rejects the
            // bytes below 0x20 and 0x7F.
            if (!char.IsControl((char)b) && b < 128)
              output.Write((char)b);
            else
              output.Write('.');
          }
          for (; j < bytesPerRow; ++j)
            output.Write(' ');
          output.Write(p_lineSuffix);
        }
      }
    }

    public void HexDump(TextWriter output, byte[] data, int offset, int count, int bytesPerRow)
    {
      // With minCount 0, an empty range prints only the header, if that is enabled.
      DataHelper.CheckBytesRange(data, offset, count, 0);
      _HexDump(output, data, offset, count, bytesPerRow);
    }

    public void HexDump(TextWriter output, byte[] data, int offset, int count)
    {
      HexDump(output, data, offset, count, p_bytesPerRow);
    }

    public void HexDump(TextWriter output, byte[] data, int bytesPerRow)
    {
      if (data == null)
        throw new ArgumentNullException("data");

      // Whole-array overloads check only for null, because the range is the full array by
      // construction.
      _HexDump(output, data, 0, data.Length, bytesPerRow);
    }

    public void HexDump(TextWriter output, byte[] data)
    {
      HexDump(output, data, p_bytesPerRow);
    }

    public void HexDump(byte[] data, int offset, int count, int bytesPerRow)
    {
      HexDump(Console.Out, data, offset, count, bytesPerRow);
    }

    public void HexDump(byte[] data, int offset, int count)
    {
      HexDump(Console.Out, data, offset, count);
    }

    public void HexDump(byte[] data, int bytesPerRow)
    {
      HexDump(Console.Out, data, bytesPerRow);
    }

    public void HexDump(byte[] data)
    {
      HexDump(Console.Out, data);
    }

    public string GetHexDump(byte[] data, int offset, int count, int bytesPerRow)
    {
      // An invariant-culture writer keeps the formatted output the same on any machine.
      StringWriter w = new StringWriter(CultureInfo.InvariantCulture);
      HexDump(w, data, offset, count, bytesPerRow);
      return w.ToString();
    }

    public string GetHexDump(byte[] data, int offset, int count)
    {
      StringWriter w = new StringWriter(CultureInfo.InvariantCulture);
      HexDump(w, data, offset, count);
      return w.ToString();
    }

    public string GetHexDump(byte[] data, int bytesPerRow)
    {
      StringWriter w = new StringWriter(CultureInfo.InvariantCulture);
      HexDump(w, data, bytesPerRow);
      return w.ToString();
    }

    public string GetHexDump(byte[] data)
    {
      StringWriter w = new StringWriter(CultureInfo.InvariantCulture);
      HexDump(w, data);
      return w.ToString();
    }
  }
}
