using System.Collections.Generic;
using UnityEngine;

namespace Tether
{
	/// <summary>
	/// Catalogue of session and lifetime achievements keyed by id, read from the achieveSession and
	/// achieveLifetime CSV files on first use.
	/// </summary>
	public class Achievements
	{
		//---------------------------
		// Static variables
		//---------------------------
		private static Achievements _instance;

		//----------------------------
		// Instance variables
		//----------------------------
		private Dictionary<int, Entry> sessionEntries;
		private Dictionary<int, Entry> lifetimeEntries;

		//----------------------------
		// constructors/property
		//---------------------------
		public Achievements()
		{
		}

		public static Achievements Instance
		{
			get
			{
				// The first access reads both files; every later caller shares the same
				// dictionaries.
				if(_instance == null)
				{
					_instance = new Achievements();
					_instance.load();
				}

				return _instance;
			}
		}

		//----------------------------
		// protected methods
		//----------------------------
		protected void loadEntries(string filename, Dictionary<int, Entry> dic)
		{
			// A null result leaves dic empty, so no rows appear for that file.
			List<Dictionary<string, string>> list = CSVReader.Read(filename);
			if(list != null)
			{
				for(int i = 0; i < list.Count; i++)
				{
					Entry entry = new Entry();
					entry.id = Tools.getInt("id", list[i], i);
					if(list[i].ContainsKey("desc"))
					{
						entry.desc = list[i]["desc"];
					}
					else
					{
						entry.desc = string.Empty;
					}

					if(list[i].ContainsKey("group"))
					{
						entry.groupName = list[i]["group"];
					}
					else
					{
						entry.groupName = string.Empty;
					}

					if(list[i].ContainsKey("summary"))
					{
						entry.summary = list[i]["summary"];
					}
					else
					{
						entry.summary = string.Empty;
					}

					if(list[i].ContainsKey("icon"))
					{
						entry.iconName = list[i]["icon"];
					}
					else
					{
						entry.iconName = string.Empty;
					}

					if(list[i].ContainsKey("stars"))
					{
						entry.earnStars = Tools.getInt("stars", list[i], 0);
					}
					else
					{
						entry.earnStars = 0;
					}

					// A row whose goal fails to parse is logged and still stored, keeping whatever
					// rule and condition were set before the failure.
					if(!Goals.parseExpression(entry.expression, list[i]))
					{
						Debug.LogFormat("ERROR parsing achievement {0}", i);
					}
					// A repeated id replaces the earlier row, so the later row wins.
					dic[entry.id] = entry;
				}
			}
		}

		protected void load()
		{
			sessionEntries = new Dictionary<int, Entry>();
			loadEntries("achieveSession", sessionEntries);

			lifetimeEntries = new Dictionary<int, Entry>();
			loadEntries("achieveLifetime", lifetimeEntries);
		}

		//-------------------------------
		// public methods
		//-------------------------------
		public string ToString(Entry entry)
		{
			// Ignores the summary column and always uses the generated goal text, unlike
			// Entry.ToString.
			string summary = Goals.ToString(entry.expression);
			return summary;
		}

		/// <summary>
		/// Returns null, not an empty list, when no new goal is met. Goals already marked complete
		/// are skipped.
		/// </summary>
		public List<Entry> evaluateSession(IGoalSessionInterface del)
		{
			List<Entry> all = null;

			foreach(KeyValuePair<int,Entry> pair in sessionEntries)
			{
				if(AchieveProgress.Instance.isComplete(pair.Key+"")) { continue; }

				bool done = Goals.evaluate(del, pair.Value.expression);
				if(done)
				{
					if(all == null)
					{
						all = new List<Entry>();
					}
					all.Add(pair.Value);
				}
			}

			return all;
		}

		public List<Entry> evaluateLifetime()
		{
			IGoalLifetimeInterface del = AchieveStats.Instance;
			List<Entry> all = null;

			foreach(KeyValuePair<int,Entry> pair in lifetimeEntries)
			{
				if(AchieveProgress.Instance.isComplete(pair.Key+"")) { continue; }

				bool done = Goals.evaluate(del, pair.Value.expression);
				if(done)
				{
					if(all == null)
					{
						all = new List<Entry>();
					}
					all.Add(pair.Value);
				}
			}

			return all;
		}

		/// <summary>
		/// Returns the live dictionary, so changes made by a caller are seen by every later caller.
		/// </summary>
		public Dictionary<int, Entry> getAllSession()
		{ return sessionEntries; }

		public Dictionary<int, Entry> getAllLifetime()
		{ return lifetimeEntries; }


		//------------------------------------------
		// class: Entry
		//------------------------------------------
		public class Entry
		{
			public int id;
			public string desc;
			public string groupName;
			public string summary;
			public string iconName;
			public Sprite icon;
			public Goals.Expression expression;
			public int earnStars;

			public Entry()
			{
				expression = new Goals.Expression();
				desc = string.Empty;
				groupName = string.Empty;
				summary = string.Empty;
				iconName = string.Empty;
				earnStars = 0;
			}

			/// <summary>
			/// A non-empty summary column overrides the generated goal text.
			/// </summary>
			public override string ToString()
			{
				if(this.summary.Length > 0)
				{
					return this.summary;
				}
				else
				{
					return Goals.ToString(this.expression);
				}
			}
		}
	}
}
