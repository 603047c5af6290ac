/*
 * Keeps an ordered list of strings with index-based editing, joining, searching, sorting and
 * line-by-line file loading and saving. The static makeList overloads build new lists by splitting
 * text on a character, on a separator string or on whitespace. makeListQuotes combines the string
 * splitter with ToString(separator) to undo backslash escapes. Sorting and exchange work only
 * through at and replace.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace com.ellerix.engine {
	public class StringList {
		private List<String> _strings;

		public StringList() {
			_strings = new List<String>();
		}
		public StringList(int capacity) {
			_strings = new List<String>(capacity);
		}
		public StringList(StringList copy) {
			_strings = new List<String>();
			addStrings(copy);
		}
		public StringList(String[] copy) {
			_strings = new List<String>(copy.Length);
			addStrings(copy);
		}
		public void clear() { _strings.Clear(); }
		public int size() { return _strings.Count; }
		public String at(int i) { return _strings[i]; }
		/// <summary>
		/// Removes and then inserts at the same index, so the size is unchanged and i must already
		/// be a valid index.
		/// </summary>
		public void replace(int i, String v) {
			_strings.RemoveAt(i);
			_strings.Insert(i, v);
		}
		public void add(String text) { _strings.Add(text); }
		public void add(int text) { _strings.Add("" + text); }
		public void add(long text) { _strings.Add("" + text); }
		public void add(double text) { _strings.Add("" + text); }

		public override string ToString() {
			return ToString(" ");
		}

		/// <summary>
		/// Separators go only between entries: ["a","b"] with "," gives "a,b", and an empty list
		/// gives "".
		/// </summary>
		public string ToString(string separator) {
			int count = 0;
			StringBuilder builder = new StringBuilder();

			foreach (string s in _strings) {
				if (count != 0) {
					builder.Append(separator);
				}
				builder.Append(s);
				count++;
			}
			return builder.ToString();
		}


		/// <summary>
		/// Appends str to the final entry in place; on an empty list, at(-1) throws.
		/// </summary>
		public void addToLast(String str) {
			int last = size() - 1;
			String copy = at(last);

			replace(last, copy + str);
		}
		public void remove(int index) { _strings.RemoveAt(index); }
		public void exchange(int index1, int index2) {
			String tmp = at(index1);

			replace(index1, at(index2));
			replace(index2, tmp);
		}
		public int find(String text) { return _strings.IndexOf(text); }
		public int findIgnoreCase(String text) {
			String copy = text.ToLower();
			int index = 0;

			foreach (String s in _strings) {
				if (s.ToLower().Equals(copy)) {
					return index;
				}
				index++;
			}
			return -1;
		}
		public void insert(int index, String text) { _strings.Insert(index, text); }
		public void addStrings(StringList list) {
			if (list == null) {
				return;
			}
			foreach (String s in list._strings) {
				add(s);
			}
		}
		public void addStrings(String[] list) {
			foreach (String s in list) {
				add(s);
			}
		}
		public void saveToFile(String filename) {
			using (System.IO.StreamWriter file = new System.IO.StreamWriter(filename)) {
				foreach (String s in _strings) {
					file.WriteLine(s);
				}
			}
		}
		/// <summary>
		/// Appends each line to the current contents without clearing them first; line endings are
		/// dropped.
		/// </summary>
		public void loadFromFile(String filename) {
			using (System.IO.StreamReader file = new System.IO.StreamReader(filename)) {
				for (;;) {
					String line = file.ReadLine();
					if (line == null) {
						break;
					}
					add(line);
				}
			}
		}
		/// <summary>
		/// Partitions left..right around the last entry as pivot, using culture-aware CompareTo,
		/// and returns the pivot's final index. i stops at an entry not below the pivot and j at
		/// one not above it; such pairs are swapped until the two meet, and then the pivot is moved
		/// to i. Example ["c","a","b"]: i=0 and j=1, and the swap gives ["a","c","b"]; then i=1 and
		/// j=0, and swapping 1 with 2 gives ["a","b","c"], returning 1.
		/// </summary>
		private int makeSortPartition(int left, int right) {
            String pivot = at(right);
            int i = left - 1, j = right;

            for (;;) {
                while (++i < j && at(i).CompareTo(pivot) < 0) ;
                while (--j > i && at(j).CompareTo(pivot) > 0) ;
                if (i < j) {
                    exchange(i, j);
                    continue;
                }
                exchange(i, right);
                return i;
            }
		}
		private void quickSort(int left, int right) {
			if (left >= right) {
				return;
			}
			int m = makeSortPartition(left, right);

			quickSort(left, m - 1);
			quickSort(m + 1, right);
		}
		/// <summary>
		/// An empty list calls quickSort(0, -1), which returns at once.
		/// </summary>
		public void sort() {
			quickSort(0, size() - 1);
		}
		public static StringList makeList(String str, char ch) { return makeList(str, ch, true); }
		/// <summary>
		/// Each occurrence of ch ends an entry, so n separators give n+1 entries, empty ones
		/// included: "a, b," with ',' gives "a", "b" and "", and an empty str gives one empty
		/// entry.
		/// </summary>
		public static StringList makeList(String str, char ch, Boolean trim) {
			StringList list = new StringList();
			int start = 0, index = -1, strlen = str.Length, chlen = 1;

			while (index != strlen) {
				index = str.IndexOf(ch, index + 1);
				if (index == -1) {
					index = strlen;
				}
				String result = str.Substring(start, index - start);

				if (trim) {
					result = result.Trim();
				}
				list.add(result);
				start = index + chlen;
			}
			return list;
		}
		public static StringList makeList(String str, String separator) { return makeList(str, separator, true); }
		/// <summary>
		/// As the char version. The next match is looked for after the previous separator, so
		/// separators never overlap.
		/// </summary>
		public static StringList makeList(String str, String separateBy, Boolean trim) {
			StringList list = new StringList();
			int start = 0, index = -1, strlen = str.Length, chlen = separateBy.Length;

			while (index != strlen) {
				index = str.IndexOf(separateBy, start);
				if (index == -1) {
					index = strlen;
				}
				String result = str.Substring(start, index - start);

				if (trim) {
					result = result.Trim();
				}
				list.add(result);
				start = index + chlen;
			}
			return list;
		}
		/// <summary>
		/// Trims, then splits on runs of whitespace, so no entry is empty: " a  b " gives "a" and
		/// "b".
		/// </summary>
		public static StringList makeList(string str) {
			StringList list = new StringList();
			int i = 0;

			str = str.Trim();
			int len = str.Length;
			char[] chars = str.ToCharArray();

			while (i < len) {
				StringBuilder builder = new StringBuilder();

				while (i < len && !char.IsWhiteSpace(chars[i])) {
					builder.Append(chars[i]);
					i++;
				}
				if (builder.Length != 0) {
					list.add(builder.ToString());
				}
				while (i < len && char.IsWhiteSpace(chars[i])) {
					i++;
				}
			}
			return list;
		}
		/// <summary>
		/// Skips any ch that is preceded by a backslash and returns search.Length when none is
		/// left. In a\"b" searching for '"' from 0, the match at 2 is skipped and 4 is returned.
		/// </summary>
		private static int nextCharacter(String search, char ch, int from) {
			int next = search.IndexOf(ch, from);

			if (next != -1 && next != 0 && search.ToCharArray()[next - 1] == '\\') {
				return nextCharacter(search, ch, next + 1);
			}			
			if (next == -1) {
				next = search.Length;
			}
			return next;
		}
		/// <summary>
		/// Splits on whitespace, but text between double quotes or apostrophes stays one entry with
		/// its spaces: cp "a b" c gives "cp", "a b" and "c". A quote or apostrophe starts a new
		/// entry even in mid-word. An unclosed one takes the rest of the string, and an empty pair
		/// adds nothing.
		/// </summary>
		public static StringList makeListQuotes(String str) {
			StringList list = new StringList();

			str = str.Trim();
			char[] chars = str.ToCharArray();

			int len = str.Length, i = 0, quotePos = 0, aposPos = 0;

			while (i < len) {
				quotePos = i < quotePos ? quotePos : nextCharacter(str, '"', i);
				aposPos = i < aposPos ? aposPos : nextCharacter(str, '\'', i);

				int until = Math.Min(quotePos, aposPos);
				StringBuilder builder = new StringBuilder();

				if (quotePos != len && quotePos == i) {
					int endQuote = nextCharacter(str, '"', quotePos + 1);
					
					// Splitting on \" and joining with a bare quote turns each escaped quote
					// inside the token into a plain one.
					builder.Append(StringList.makeList(str.Substring(i + 1, endQuote - (i + 1)), "\\\"", false).ToString("\""));
					i = quotePos = endQuote + 1;
				} else if (aposPos != len && aposPos == i) {
					int endApos = nextCharacter(str, '\'', aposPos + 1);
					
					builder.Append(StringList.makeList(str.Substring(i + 1, endApos - (i + 1)), "\\'", false).ToString("'"));
					i = aposPos = endApos + 1;
				} else {
					while (i < until && !char.IsWhiteSpace(chars[i])) {
						builder.Append(chars[i]);
						i++;
					}
				}
				if (builder.Length != 0) {
					// Every entry, quoted or not, also goes through the same \" unescaping.
					list.add(StringList.makeList(builder.ToString(), "\\\"", false).ToString("\""));
				}
				while (i < len && char.IsWhiteSpace(chars[i])) {
					i++;
				}
			}
			return list;
		}
		public String[] toArray() {
			String[] list = new String[_strings.Count];
	
			int i = 0;
			foreach (String s in _strings) {
				list[i] = s;
				i++;
			}
			return list;
		}
		public StringList strings(int from) { return strings(from, size() - 1); }
		public StringList strings(int from, int last) {
			StringList list = new StringList();

			for (int i = from; i <= last; i++) {
				list.add(at(i));
			}
			return list;
		}
		/// <summary>
		/// Requires exactly the same runtime type and the same entries in the same order, compared
		/// case-sensitively.
		/// </summary>
		public override bool Equals(object right) {
			if (right == null) {
				return false;
			}
			if (this.GetType() != right.GetType()) {
				return false;
			}
			String[] left = toArray(), rightArray = (right as StringList).toArray();

			if (left.Length != rightArray.Length) {
				return false;
			}
			for (int i = 0; i < left.Length; i++) {
				if (!left[i].Equals(rightArray[i])) {
					return false;
				}
			}
			return true;
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		public System.Collections.IEnumerator GetEnumerator() {
			return _strings.GetEnumerator();
		}
	}
}
