// Stand-in for Microsoft Office Word interop (no registry serves it): a document is its text and tables, held in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	public enum WdFindWrap { wdFindStop = 0 }

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000001")]
	public interface _Application
	{
		Documents Documents { get; }
		bool Visible { get; set; }
		void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
	}

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000002"), CoClass(typeof(ApplicationClass))]
	public interface Application : _Application { }

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000003")]
	public interface Documents
	{
		Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible);
	}

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000004")]
	public interface _Document
	{
		Sections Sections { get; }
		Tables Tables { get; }
		void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
	}

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000005")]
	public interface Document : _Document { }

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000006")]
	public interface Sections { Section this[int Index] { get; } }

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000007")]
	public interface Section { Range Range { get; } }

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000008")]
	public interface Range
	{
		Find Find { get; }
		string Text { get; set; }
	}

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B00000009")]
	public interface Find
	{
		bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord,
			[Optional] ref object MatchWildcards, [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms,
			[Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format, [Optional] ref object ReplaceWith,
			[Optional] ref object Replace, [Optional] ref object MatchKashida, [Optional] ref object MatchDiacritics,
			[Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl);
	}

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B0000000A")]
	public interface Tables { Table this[int Index] { get; } }

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B0000000B")]
	public interface Table
	{
		Cell Cell(int Row, int Column);
		Rows Rows { get; }
	}

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B0000000C")]
	public interface Cell { Range Range { get; } }

	[ComImport, Guid("8C4F2D70-1E3B-4A6D-B2C9-7D2B0000000D")]
	public interface Rows { void Add([Optional] ref object BeforeRow); }

	public class ApplicationClass : Application, Documents
	{
		public Documents Documents => this;
		public bool Visible { get; set; }
		/// <summary>
		/// This stub's Quit does nothing, whereas Word's Quit closes Word after handling unsaved
		/// documents as SaveChanges says.
		/// </summary>
		public void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument) { }

		/// <summary>
		/// Word would open the template as a Word document; this stub parses it as plain text and
		/// starts empty when the file is missing.
		/// </summary>
		public Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible)
			=> new DocumentClass(Template as string);
	}

	// The template is read as plain text: lines holding tabs are table rows (a run of them is one table, cells split
	// at the tabs), the other lines are the text of the single section.
	class DocumentClass : Document, Sections, Tables
	{
		string text = "";
		readonly List<TableClass> tables = new List<TableClass>();

		public DocumentClass(string template)
		{
			if (template == null || !File.Exists(template))
				return;
			TableClass table = null;
			foreach (string line in File.ReadAllLines(template))
			{
				if (!line.Contains("\t")) { text += line + "\r"; table = null; continue; }
				if (table == null) tables.Add(table = new TableClass());
				table.Cells.Add(new List<string>(line.Split('\t')));
			}
		}

		public Sections Sections => this;
		public Tables Tables => this;
		public void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument) { }

		Section Sections.this[int Index]
		{
			get
			{
				// Only one section exists in this stub; a Word document can have several sections.
				if (Index != 1) throw new ArgumentOutOfRangeException(nameof(Index));
				return new Part(new RangeClass(() => text, v => text = v));
			}
		}

		Table Tables.this[int Index] => tables[Index - 1];
	}

	class TableClass : Table, Rows
	{
		internal readonly List<List<string>> Cells = new List<List<string>>();

		public Rows Rows => this;
		public Cell Cell(int Row, int Column)
			=> new Part(new RangeClass(() => Cells[Row - 1][Column - 1], v => Cells[Row - 1][Column - 1] = v));

		// Appends a row as wide as the last one.
		public void Add([Optional] ref object BeforeRow)
			=> Cells.Add(new List<string>(new string[Cells.Count > 0 ? Cells[Cells.Count - 1].Count : 1]));
	}

	// A section or a table cell: something that has a range.
	class Part : Section, Cell
	{
		public Part(Range range) { Range = range; }
		public Range Range { get; }
	}

	class RangeClass : Range, Find
	{
		readonly Func<string> get;
		readonly Action<string> set;
		public RangeClass(Func<string> get, Action<string> set) { this.get = get; this.set = set; }

		public Find Find => this;
		public string Text { get => get() ?? ""; set => set(value); }

		// Looks for FindText in the range's text; with ReplaceWith given, the first occurrence is replaced.
		public bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord,
			[Optional] ref object MatchWildcards, [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms,
			[Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format, [Optional] ref object ReplaceWith,
			[Optional] ref object Replace, [Optional] ref object MatchKashida, [Optional] ref object MatchDiacritics,
			[Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl)
		{
			string s = Text, what = FindText as string;
			int i = string.IsNullOrEmpty(what) ? -1 : s.IndexOf(what, StringComparison.Ordinal);
			if (i < 0)
				return false;
			// This stub ignores Replace and the matching options: it searches case-sensitively and
			// replaces one match whenever ReplaceWith is given. Word replaces only when Replace
			// asks for it, and replaces every match with wdReplaceAll.
			if (ReplaceWith != null && !(ReplaceWith is System.Reflection.Missing))
				Text = s.Substring(0, i) + Convert.ToString(ReplaceWith) + s.Substring(i + what.Length);
			return true;
		}
	}
}
