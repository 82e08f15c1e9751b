// Stand-in for Microsoft Office Excel interop (no registry serves it): workbooks are in-memory sheets of cells, saved as tab-separated text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlFileFormat { xlWorkbookNormal = -4143 }
	public enum XlSaveAsAccessMode { xlNoChange = 1 }
	public enum XlPlatform { xlWindows = 2 }

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000001")]
	public interface _Application
	{
		Workbooks Workbooks { get; }
		Sheets Worksheets { get; }
		bool Visible { get; set; }
		bool UserControl { get; set; }
		bool DisplayAlerts { get; set; }
		void Quit();
	}

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000002"), CoClass(typeof(ApplicationClass))]
	public interface Application : _Application { }

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000003")]
	public interface Workbooks
	{
		Workbook Add([Optional] object Template);
		Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format,
			[Optional] object Password, [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended,
			[Optional] object Origin, [Optional] object Delimiter, [Optional] object Editable, [Optional] object Notify,
			[Optional] object Converter, [Optional] object AddToMru, [Optional] object Local, [Optional] object CorruptLoad);
	}

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000004")]
	public interface _Workbook
	{
		Sheets Worksheets { get; }
		Sheets Sheets { get; }
		void SaveAs([Optional] object Filename, [Optional] object FileFormat, [Optional] object Password,
			[Optional] object WriteResPassword, [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup,
			[Optional] object AccessMode, [Optional] object ConflictResolution, [Optional] object AddToMru,
			[Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local);
		void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
	}

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000005")]
	public interface Workbook : _Workbook { }

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000006")]
	public interface Sheets
	{
		[IndexerName("Sheet")] dynamic this[object Index] { get; }
		// Item[n] and get_Item(n) / get__Default(n) are how callers index the collection.
		Sheets Item { get; }
		dynamic get_Item(object Index);
		dynamic get__Default(object Index);
	}

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000007")]
	public interface _Worksheet
	{
		Range Cells { get; }
		Range Rows { get; }
		Range Range { get; }
		Range get_Range(object Cell1, [Optional] object Cell2);
	}

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000008")]
	public interface Worksheet : _Worksheet { }

	[ComImport, Guid("3B0E6C51-7A1D-4C2E-9F10-5E1A00000009")]
	public interface Range
	{
		dynamic this[object RowIndex, [Optional] object ColumnIndex] { get; set; }
		dynamic Value2 { get; set; }
		string Text { get; }
		Range Columns { get; }
		int Count { get; }
		void Copy();
		void Insert();
	}

	public class ApplicationClass : Application, Workbooks
	{
		readonly List<WorkbookClass> books = new List<WorkbookClass>();
		public Workbooks Workbooks => this;
		public Sheets Worksheets => books[books.Count - 1];
		/// <summary>
		/// This stub only stores Visible, DisplayAlerts and UserControl, and nothing is shown or
		/// asked; in Excel, Visible shows its window and DisplayAlerts controls its prompts.
		/// </summary>
		public bool Visible { get; set; }
		public bool UserControl { get; set; }
		public bool DisplayAlerts { get; set; }
		/// <summary>
		/// This stub's Quit does nothing, whereas Excel's Quit ends the Excel application.
		/// </summary>
		public void Quit() { }

		public Workbook Add([Optional] object Template)
		{
			var book = new WorkbookClass(Template as string);
			books.Add(book);
			return book;
		}

		/// <summary>
		/// This stub reads the file as tab-separated text with form-feed lines between sheets, not
		/// as an Excel workbook, and it ignores every option except Filename.
		/// </summary>
		public Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format,
			[Optional] object Password, [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended,
			[Optional] object Origin, [Optional] object Delimiter, [Optional] object Editable, [Optional] object Notify,
			[Optional] object Converter, [Optional] object AddToMru, [Optional] object Local, [Optional] object CorruptLoad)
			=> Add(Filename);
	}

	class WorkbookClass : Workbook, Sheets
	{
		// Sheets are separated by a form-feed line in the tab-separated file.
		const string SheetBreak = "\f";
		readonly List<WorksheetClass> sheets = new List<WorksheetClass>();

		public WorkbookClass(string path)
		{
			sheets.Add(new WorksheetClass());
			// A missing template path gives an empty one-sheet workbook here; Excel's
			// Workbooks.Add raises an error for a template file it cannot find.
			if (path == null || !File.Exists(path))
				return;
			int r = 0;
			foreach (string line in File.ReadAllLines(path))
			{
				if (line == SheetBreak) { sheets.Add(new WorksheetClass()); r = 0; continue; }
				r++;
				string[] fields = line.Split('\t');
				for (int c = 0; c < fields.Length; c++)
					if (fields[c] != "")
						sheets[sheets.Count - 1].Values[Tuple.Create(r, c + 1)] = fields[c];
			}
		}

		public Sheets Worksheets => this;
		public Sheets Sheets => this;
		public Sheets Item => this;
		[IndexerName("Sheet")] public dynamic this[object Index] => sheets[Convert.ToInt32(Index) - 1];
		public dynamic get_Item(object Index) => this[Index];
		public dynamic get__Default(object Index) => this[Index];

		/// <summary>
		/// This stub writes tab-separated text whatever FileFormat asks for and ignores the other
		/// arguments, whereas Excel saves in the requested format.
		/// </summary>
		public void SaveAs([Optional] object Filename, [Optional] object FileFormat, [Optional] object Password,
			[Optional] object WriteResPassword, [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup,
			[Optional] object AccessMode, [Optional] object ConflictResolution, [Optional] object AddToMru,
			[Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local)
		{
			var lines = new List<string>();
			foreach (WorksheetClass sheet in sheets)
			{
				if (sheet != sheets[0])
					lines.Add(SheetBreak);
				int rows = sheet.Values.Keys.Select(k => k.Item1).DefaultIfEmpty().Max();
				int cols = sheet.Values.Keys.Select(k => k.Item2).DefaultIfEmpty().Max();
				for (int r = 1; r <= rows; r++)
					lines.Add(string.Join("\t", Enumerable.Range(1, cols).Select(c => sheet.Text(r, c).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' '))));
			}
			File.WriteAllLines((string)Filename, lines);
		}

		// The workbook lives only in memory, so closing it has nothing to write or release.
		public void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook) { }
	}

	public class WorksheetClass : Worksheet
	{
		internal const int MaxRow = 1048576, MaxColumn = 16384;
		internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();
		// Excel's clipboard: rows kept by Range.Copy for the next Range.Insert.
		internal static List<KeyValuePair<Tuple<int, int>, object>> Clipboard;
		internal static int ClipboardRows;

		internal string Text(int r, int c) => Values.TryGetValue(Tuple.Create(r, c), out object v) ? Convert.ToString(v) : "";

		public Range Cells => new RangeClass(this, 1, 1, MaxRow, MaxColumn, RangeKind.Cells);
		public Range Rows => new RangeClass(this, 1, 1, MaxRow, MaxColumn, RangeKind.Rows);
		public Range Range => Cells;

		public Range get_Range(object Cell1, [Optional] object Cell2)
		{
			Tuple<int, int> a = Parse((string)Cell1), b = Cell2 is string s ? Parse(s) : a;
			return new RangeClass(this, a.Item1, a.Item2, b.Item1, b.Item2, RangeKind.Cells);
		}

		// "AK6" -> (6, 37)
		static Tuple<int, int> Parse(string address)
		{
			int i = 0, col = 0;
			for (; i < address.Length && char.IsLetter(address[i]); i++)
				col = col * 26 + char.ToUpperInvariant(address[i]) - 'A' + 1;
			return Tuple.Create(int.Parse(address.Substring(i)), col);
		}
	}

	enum RangeKind { Cells, Rows, Columns }

	public class RangeClass : Range
	{
		readonly WorksheetClass sheet;
		readonly int r1, c1, r2, c2;
		readonly RangeKind kind;

		internal RangeClass(WorksheetClass sheet, int r1, int c1, int r2, int c2, RangeKind kind)
		{
			this.sheet = sheet; this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2; this.kind = kind;
		}

		// Item(n, m) is the cell n, m from the top left; Item(n) of Rows is the n-th row; "A1", "B2" is that block.
		public dynamic this[object RowIndex, [Optional] object ColumnIndex]
		{
			get { return At(RowIndex, ColumnIndex); }
			set { At(RowIndex, ColumnIndex).Value2 = value; }
		}

		Range At(object RowIndex, object ColumnIndex)
		{
			if (RowIndex is string)
				return sheet.get_Range(RowIndex, ColumnIndex);
			int n = Convert.ToInt32(RowIndex) - 1;
			if (ColumnIndex == null || ColumnIndex is System.Reflection.Missing)
			{
				if (kind == RangeKind.Rows)
					return new RangeClass(sheet, r1 + n, c1, r1 + n, c2, RangeKind.Rows);
				int width = c2 - c1 + 1;
				return new RangeClass(sheet, r1 + n / width, c1 + n % width, r1 + n / width, c1 + n % width, RangeKind.Cells);
			}
			int c = c1 + Convert.ToInt32(ColumnIndex) - 1;
			return new RangeClass(sheet, r1 + n, c, r1 + n, c, RangeKind.Cells);
		}

		public dynamic Value2
		{
			get { return sheet.Values.TryGetValue(Tuple.Create(r1, c1), out object v) ? v : null; }
			set
			{
				object v = value;
				if (v is Array a && a.Rank == 2)
				{
					for (int i = 0; i < a.GetLength(0); i++)
						for (int j = 0; j < a.GetLength(1); j++)
							Set(r1 + i, c1 + j, a.GetValue(a.GetLowerBound(0) + i, a.GetLowerBound(1) + j));
					return;
				}
				for (int r = r1; r <= r2; r++)
					for (int c = c1; c <= c2; c++)
						Set(r, c, v);
			}
		}

		void Set(int r, int c, object v)
		{
			if (v == null) sheet.Values.Remove(Tuple.Create(r, c));
			else sheet.Values[Tuple.Create(r, c)] = v;
		}

		public string Text => sheet.Text(r1, c1);
		public Range Columns => new RangeClass(sheet, r1, c1, r2, c2, RangeKind.Columns);
		public int Count => kind == RangeKind.Rows ? r2 - r1 + 1 : kind == RangeKind.Columns ? c2 - c1 + 1 : (r2 - r1 + 1) * (c2 - c1 + 1);

		/// <summary>
		/// This stub keeps the copied cells in a static field shared by all sheets, while Excel's
		/// Copy places the range on the Windows clipboard.
		/// </summary>
		public void Copy()
		{
			WorksheetClass.Clipboard = sheet.Values.Where(Inside)
				.Select(p => new KeyValuePair<Tuple<int, int>, object>(Tuple.Create(p.Key.Item1 - r1, p.Key.Item2), p.Value)).ToList();
			WorksheetClass.ClipboardRows = r2 - r1 + 1;
		}

		// Shifts the cells from the first row down and pastes what Copy kept into the gap.
		public void Insert()
		{
			int height = WorksheetClass.Clipboard != null ? WorksheetClass.ClipboardRows : r2 - r1 + 1;
			var moved = sheet.Values.Where(p => p.Key.Item1 >= r1 && p.Key.Item2 >= c1 && p.Key.Item2 <= c2).ToList();
			foreach (var p in moved)
				sheet.Values.Remove(p.Key);
			foreach (var p in moved)
				sheet.Values[Tuple.Create(p.Key.Item1 + height, p.Key.Item2)] = p.Value;
			foreach (var p in WorksheetClass.Clipboard ?? Enumerable.Empty<KeyValuePair<Tuple<int, int>, object>>())
				sheet.Values[Tuple.Create(r1 + p.Key.Item1, p.Key.Item2)] = p.Value;
			WorksheetClass.Clipboard = null;
		}

		bool Inside(KeyValuePair<Tuple<int, int>, object> p)
			=> p.Key.Item1 >= r1 && p.Key.Item1 <= r2 && p.Key.Item2 >= c1 && p.Key.Item2 <= c2;
	}
}
