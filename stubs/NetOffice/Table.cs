// Stand-in for NetOffice's Outlook searches and tables: in-memory rows and the DASL filters the add-in writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace NetOffice.OutlookApi
{
	public class Search : COMObject
	{
		private readonly List<MAPIFolder> _scope;
		private readonly DaslFilter _filter;
		private readonly bool _subFolders;

		internal Search(List<MAPIFolder> scope, DaslFilter filter, bool subFolders, string tag)
		{
			_scope = scope;
			_filter = filter;
			_subFolders = subFolders;
			Tag = tag;
		}

		public string Tag { get; }
		public Results Results => new Results();
		public Table GetTable() => new Table(Matches());

		// Saves the search as a search folder of the store of its first scope folder.
		public MAPIFolder Save(string Name)
		{
			var folder = _scope.First().F.store.searchRoot.Folders.Add(Name, null);
			folder.F.search = this;
			return folder;
		}

		internal IEnumerable<COMObject> Matches() =>
			_scope.SelectMany(f => _subFolders ? f.Tree() : new[] { f.F }).Distinct().SelectMany(f => f.list).Where(_filter.Match).ToList();
	}

	// The add-in only wraps a search's results; it reads its matches through the search's table.
	public class _Results : COMObject
	{
		internal _Results() { }
		public _Results(COMObject parentObject, object comProxy) : base(parentObject, comProxy) { }
	}

	public class Results : _Results
	{
		internal Results() { }
		public Results(_Results replacedObject) : base(null, replacedObject) { }
	}

	public class Table : COMObject
	{
		private readonly List<COMObject> _rows;
		private int _next;

		internal Table(IEnumerable<COMObject> rows) { _rows = rows.ToList(); }

		public Columns Columns { get; } = new Columns();
		public bool EndOfTable => _next >= _rows.Count;
		public int GetRowCount() => _rows.Count;
		public Row GetNextRow() => EndOfTable ? null : new Row(_rows[_next++], Columns.list.ToList());

		// The add-in restricts with DASL filters: "@SQL=" followed by the condition.
		public Table Restrict(string Filter)
		{
			var f = new DaslFilter(Filter.Substring(5));
			var t = new Table(_rows.Where(f.Match));
			t.Columns.list.AddRange(Columns.list);
			return t;
		}
	}

	public class Columns : COMObject
	{
		internal readonly List<string> list = new List<string>();
		public void Add(string Name) => list.Add(Name);
		public void RemoveAll() => list.Clear();
	}

	// A row reads its item's values for the table's columns; strings come cut to 255 characters, as in Outlook.
	public class Row : COMObject
	{
		private readonly COMObject _item;
		private readonly List<string> _columns;

		internal Row(COMObject item, List<string> columns) { _item = item; _columns = columns; }

		public object this[object Index]
		{
			get
			{
				var name = _columns.FirstOrDefault(c => string.Equals(c, Index as string, StringComparison.OrdinalIgnoreCase));
				if (name == null) throw Mem.Fail("The column \"" + Index + "\" is not in the table.");
				var v = Mem.Value(_item, name);
				return v is string s && s.Length > 255 ? s.Substring(0, 255) : v;
			}
		}

		public string BinaryToString(object Index) => Mem.Hex(this[Index] as byte[]);
	}

	// Conditions "name" op 'value' (op: = >= LIKE ci_startswith, those the add-in writes) joined by AND
	// and parentheses. Dates compare in UTC, strings without case.
	internal class DaslFilter
	{
		private readonly List<string> _tokens = new List<string>();
		private readonly Func<COMObject, bool> _test;
		private int _pos;

		internal DaslFilter(string filter)
		{
			var m = Regex.Matches(filter, "\"(?:[^\"]|\"\")*\"|'(?:[^']|'')*'|>=|[()=]|[^\\s()=\"']+");
			foreach (Match t in m) _tokens.Add(t.Value);
			_test = And();
			if (_pos != _tokens.Count) throw Mem.Fail("The filter \"" + filter + "\" is not valid.");
		}

		internal bool Match(COMObject item) => _test(item);

		private string Next() => _pos < _tokens.Count ? _tokens[_pos++] : throw Mem.Fail("The filter ends too early.");
		private bool Take(string word)
		{
			if (_pos >= _tokens.Count || !string.Equals(_tokens[_pos], word, StringComparison.OrdinalIgnoreCase)) return false;
			_pos++;
			return true;
		}

		private Func<COMObject, bool> And()
		{
			var a = Term();
			while (Take("AND")) { var l = a; var r = Term(); a = o => l(o) && r(o); }
			return a;
		}

		private Func<COMObject, bool> Term()
		{
			if (Take("(")) { var x = And(); if (!Take(")")) throw Mem.Fail("A \")\" is missing in the filter."); return x; }
			var name = Next();
			if (!name.StartsWith("\"")) throw Mem.Fail("A property name is expected in the filter, not " + name + ".");
			name = name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
			var op = Next().ToLowerInvariant();
			var literal = Next();
			var value = literal.StartsWith("'") ? literal.Substring(1, literal.Length - 2).Replace("''", "'") : literal;
			if (!new[] { "=", ">=", "like", "ci_startswith" }.Contains(op)) throw Mem.Fail("The stand-in does not know the operator " + op + ".");
			return o => Test(Mem.Value(o, name), op, value);
		}

		private static bool Test(object v, string op, string value)
		{
			if (v == null) return false;
			if (op == "like")
				return Regex.IsMatch(Convert.ToString(v, CultureInfo.InvariantCulture),
					"^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (op == "ci_startswith")
				return Regex.Split(Convert.ToString(v, CultureInfo.InvariantCulture), "\\s+").Any(w => w.StartsWith(value, StringComparison.OrdinalIgnoreCase));
			int c;
			if (v is DateTime d) c = d.CompareTo(DateTime.Parse(value, CultureInfo.CurrentCulture));
			else if (v is string s) c = string.Compare(s, value, StringComparison.OrdinalIgnoreCase);
			else c = Convert.ToDouble(v, CultureInfo.InvariantCulture).CompareTo(double.Parse(value, CultureInfo.InvariantCulture));
			return op == "=" ? c == 0 : c >= 0;
		}
	}
}
