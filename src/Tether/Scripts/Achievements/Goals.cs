/*
 * Parses achievement goals from string dictionaries into an Expression made of a rule, a condition
 * and a numeric threshold. The goals are then evaluated against one of two stat sources: a single
 * session (IGoalSessionInterface) or lifetime totals (IGoalLifetimeInterface). parseExpression
 * must fill the Expression before evaluate, getPct or ToString can use it. Each overload of
 * evaluate and getPct dispatches on the rule. Rules an overload does not handle give false or 0,
 * and the two overloads read different stats for the same rule. Session getPct returns either 0 or
 * 1, while lifetime getPct returns a fraction between 0 and 1.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Tether
{
	/// <summary>
	/// Lifetime stat source; the goal methods below read time played, consecutive days, games
	/// played, score total, moves total, and stars earned and spent.
	/// </summary>
	public interface IGoalLifetimeInterface
	{
		float getTimePlayed();
		float getTimeMin();
		int getConsecutiveDays();
		int getGamesPlayed();
		int getScoreMax();
		int getScoreTotal();
		int getMovesTotal();
		int getMovesMin();
		int getStarsEarned();
		int getStarsSpent();
	};
	

	/// <summary>
	/// Stat source for a single game; the Moves and Time goals require isSolved to be true before
	/// they can pass.
	/// </summary>
	public interface IGoalSessionInterface
	{
		bool isSolved();
		float getTime();
		int getScore();
		int getMoves();
	};

	public class Goals
	{
		//--------------------------------------
		// enum types
		//--------------------------------------
		public enum Rule
		{
			/// <summary>
			/// Rule chooses which stat is read. Condition only matters to the Earn, Spend and Time
			/// rules in the code below.
			/// </summary>
			Score=0,
			Time,
			Moves,
			PlayGame,
			PlayDay,
			Earn,
			Spend,
		};

		public enum Condition
		{
			Greater=0,
			Lesser,
			Before,
			Equal,
			Endless,
			Consecutive,
			Stars
		};

		//--------------------------------------
		// class: Expression
		//--------------------------------------
		public class Expression
		{
			public Rule rule;
			public Condition condition;
			/// <summary>
			/// Threshold read from the "value" entry. For lifetime Time it is in minutes, and for
			/// session Time it is in seconds.
			/// </summary>
			public float val1Number;
			public float val2Number;

			public Expression()
			{ }
		};

		//--------------------------------------
		// constructors
		//--------------------------------------
		public Goals()
		{
		}

		//--------------------------------------
		// parse methods
		//--------------------------------------
		public static bool parseRule(Expression exp, string str)
		{
			// Matching is exact and case-sensitive, and singular and plural forms map to the same
			// rule; any other string returns false and leaves exp.rule unchanged.
			switch(str)
			{
			case "move":
			case "moves":
				exp.rule = Rule.Moves;
				break;
			case "day":
			case "days":
				exp.rule = Rule.PlayDay;
				break;
			case "game":
			case "games":
				exp.rule = Rule.PlayGame;
				break;
			case "score":
				exp.rule = Rule.Score;
				break;
			case "time":
				exp.rule = Rule.Time;
				break;
			case "earn":
			case "earned":
				exp.rule = Rule.Earn;
				break;
			case "spend":
			case "spent":
				exp.rule = Rule.Spend;
				break;
			default:
				return false;
			}

			return true;
		}

		public static bool parseCondition(Expression exp, string str)
		{
			// Works like parseRule: "inarow" is another spelling of Consecutive, and an unknown
			// word returns false without changing exp.condition.
			switch(str)
			{
			case "less":
			case "lesser":
				exp.condition = Condition.Lesser;
				break;
			case "more":
			case "greater":
				exp.condition = Condition.Greater;
				break;
			case "before":
			case "first":
				exp.condition = Condition.Before;
				break;
			case "equal":
			case "equals":
				exp.condition = Condition.Equal;
				break;
			case "consecutive":
			case "inarow":
				exp.condition = Condition.Consecutive;
				break;
			case "star":
			case "stars":
				exp.condition = Condition.Stars;
				break;
			case "endless":
				exp.condition = Condition.Endless;
				break;
			default:
				return false;
			}

			return true;
		}

		public static bool parseValues(Expression exp, Dictionary<string, string> values)
		{
			// Every rule reads the same "value" entry through Tools.getFloat, passing 1.0f as the
			// fallback; this method returns true in every case.
			switch(exp.rule)
			{
			case Rule.Score:
			case Rule.Time:
			case Rule.Moves:
			case Rule.PlayGame:
			case Rule.PlayDay:
			case Rule.Earn:
			case Rule.Spend:
				exp.val1Number = Tools.getFloat("value", values, 1.0f);
				break;
			default:
				break;
			}

			return true;
		}

		//--------------------------------------
		// public methods
		//--------------------------------------
		public static bool parseExpression(Expression exp, Dictionary<string,string> data)
		{
			// The dictionary indexer throws KeyNotFoundException if "rule" or "condition" is
			// missing. The order matters because parseValues switches on the rule set here.
			string ruleStr = data["rule"];
			if(!parseRule(exp, ruleStr))
			{
				Debug.LogFormat("ERROR parsing RULE {0}", ruleStr);
				return false;
			}

			string condStr = data["condition"];
			if(!parseCondition(exp, condStr))
			{
				Debug.LogFormat("ERROR parsing CONDITION {0}, with rule {1} ", condStr, ruleStr);
				return false;
			}

			if(!parseValues(exp, data))
			{
				Debug.LogFormat("ERROR parsing VALUES with rule {0}, condition {1}", ruleStr, condStr);
				return false;
			}

			return true;
		}

		public static string ToString(Expression exp)
		{
			string str = string.Empty;

			// Earn and Spend give text only when the condition is Stars; for Score, Moves, PlayDay
			// and PlayGame the condition is ignored.
			switch(exp.rule)
			{
			case Rule.Earn:
				if(exp.condition == Condition.Stars)
				{
					str = "Earn at least " + Formatter.commaSep(exp.val1Number, 0) + " stars";
				}
				break;
			case Rule.Spend:
				if(exp.condition == Condition.Stars)
				{
					str = "Spend at least " + Formatter.commaSep(exp.val1Number, 0) + " stars";
				}
				break;
			case Rule.Score:
				str = "Score at least " + Formatter.commaSep(exp.val1Number, 0);
				break;
			case Rule.Moves:
				str = "Solve the level in under " + Formatter.commaSep(exp.val1Number, 0) + " total moves";
				break;
			case Rule.Time:
				if(exp.condition == Condition.Lesser)
				{
					// Lesser is the session form, where val1Number is in seconds and is passed
					// straight to the formatter.
					str = "Solve the deck in under " + Formatter.asTime(exp.val1Number, false, true);
				}
				else
				{
					// Any other condition is the lifetime form, where val1Number is in minutes;
					// for example, 30 becomes 1800 seconds.
					str = "Play for more than " + Formatter.asTime(exp.val1Number * 60.0f, false, true);
				}
				break;
			case Rule.PlayDay:
				str = "Play for " + Formatter.commaSep(exp.val1Number, 0) + " consecutive days";
				break;
			case Rule.PlayGame:
				str = "Play at least " + Formatter.commaSep(exp.val1Number, 0) + " games";
				break;
			default:
				break;
			}

			// An empty result means no text was found for this rule and condition pair, so the
			// pair is logged as integers.
			if(str.CompareTo(string.Empty) == 0)
			{
				Debug.LogFormat("ERROR: Unable to find string for rule: {0}, con: {1}", 
					(int)exp.rule, (int)exp.condition);
			}

			return str;
		}

		public static string getProgressString(IGoalSessionInterface del, Expression exp)
		{
			string str = string.Empty;

			// Only Score, Moves and Time give text; Moves shows moves used over the limit, for
			// example "42/50".
			switch(exp.rule)
			{
			case Rule.Score:
				str = Formatter.commaSep(del.getScore());
				break;
			case Rule.Moves:
				str = string.Format("{0}/{1}", Formatter.commaSep(del.getMoves()), Formatter.commaSep(exp.val1Number, 0));
				break;
			case Rule.Time:
				float time = del.getTime();
				str = Formatter.asTime(time, false, false);
				break;
			default:
				break;
			}

			return str;
		}

		//------------------------------------------
		// Public Session Evaluate methods
		//------------------------------------------
		static bool evaluateScore(IGoalSessionInterface del, Expression exp)
		{
			// The session Score rule checks this game's score, whereas the lifetime overload
			// checks getScoreTotal.
			int value = del.getScore();
			return value >= Mathf.RoundToInt(exp.val1Number);
		}

		static bool evaluateMoves(IGoalSessionInterface del, Expression exp)
		{
			// An unsolved game never meets a moves limit, even if it used few moves.
			if (!del.isSolved())
			{
				return false;
			}

			int moves = del.getMoves();
			return moves <= Mathf.RoundToInt(exp.val1Number);
		}

		static bool evaluateSessionTime(IGoalSessionInterface del, Expression exp)
		{
			// Passes when the game is solved at or under the threshold in seconds; for example,
			// 59.5 against 60 passes.
			if(!del.isSolved()) { return false; }
			float secs = del.getTime();
			return secs <= exp.val1Number;
		}

		public static bool evaluate(IGoalSessionInterface del, Expression exp)
		{
			switch(exp.rule)
			{
			case Rule.Score:
				return evaluateScore(del, exp);
			case Rule.Moves:
				return evaluateMoves(del, exp);
			case Rule.Time:
				return evaluateSessionTime(del, exp);
			default:
				return false;
			}
		}

		//------------------------------------------
		// Public Lifetime Evaluate methods
		//------------------------------------------
		static bool evaluateEarn(IGoalLifetimeInterface del, Expression exp)
		{
			// Earn counts only under the Stars condition; any other condition fails here.
			if(exp.condition != Condition.Stars) { return false; }
			int value = del.getStarsEarned();
			return value >= Mathf.RoundToInt(exp.val1Number);
		}

		static bool evaluateSpend(IGoalLifetimeInterface del, Expression exp)
		{
			if(exp.condition != Condition.Stars) { return false; }
			int value = del.getStarsSpent();
			return value >= Mathf.RoundToInt(exp.val1Number);
		}			

		static bool evaluatePlayDay(IGoalLifetimeInterface del, Expression exp)
		{
			int value = del.getConsecutiveDays();
			return value >= Mathf.RoundToInt(exp.val1Number);
		}

		static bool evaluatePlayGame(IGoalLifetimeInterface del, Expression exp)
		{
			int value = del.getGamesPlayed();
			return value >= Mathf.RoundToInt(exp.val1Number);
		}

		static bool evaluateScore(IGoalLifetimeInterface del, Expression exp)
		{
			int value = del.getScoreTotal();
			return value >= Mathf.RoundToInt(exp.val1Number);
		}

		static bool evaluateMoves(IGoalLifetimeInterface del, Expression exp)
		{
			// For lifetime, Moves means reaching at least this many total moves, whereas in a
			// session it is an upper limit.
			int value = del.getMovesTotal();
			return value >= Mathf.RoundToInt(exp.val1Number);
		}

		static bool evaluateLifetimeTime(IGoalLifetimeInterface del, Expression exp)
		{
			float secs = del.getTimePlayed();
			// getTimePlayed is compared in seconds against the threshold converted from minutes;
			// for example, a threshold of 10 needs 600 seconds.
			return secs >= (exp.val1Number * 60.0f);
		}

		public static bool evaluate(IGoalLifetimeInterface del, Expression exp)
		{
			switch(exp.rule)
			{
			case Rule.Earn:
				return evaluateEarn(del, exp);
			case Rule.Spend:
				return evaluateSpend(del, exp);
			case Rule.PlayDay:
				return evaluatePlayDay(del, exp);
			case Rule.PlayGame:
				return evaluatePlayGame(del, exp);
			case Rule.Score:
				return evaluateScore(del, exp);
			case Rule.Moves:
				return evaluateMoves(del, exp);
			case Rule.Time:
				return evaluateLifetimeTime(del, exp);
			default:
				return false;
			}
		}

		//------------------------------------------
		// Percent complete SESSION GETTER METHODS
		//------------------------------------------
		static float getPctScore(IGoalSessionInterface del, Expression exp)
		{
			int value = del.getScore();
			// (int) truncates the threshold, so 10.6 gives 10, while evaluate rounds 10.6 to 11.
			return value >= (int)exp.val1Number ? 1.0f : 0.0f;
		}

		static float getPctMoves(IGoalSessionInterface del, Expression exp)
		{
			if(!del.isSolved()) { return 0.0f; }
			int moves = del.getMoves();
			return moves <= (int)exp.val1Number ? 1.0f : 0.0f;
		}

		static float getPctSessionTime(IGoalSessionInterface del, Expression exp)
		{
			if(!del.isSolved()) { return 0.0f; }
			float secs = del.getTime();
			// The comparison is strict here, so a time exactly equal to the threshold gives 0 even
			// though evaluate passes it.
			return secs < exp.val1Number ? 1.0f : 0.0f;
		}

		public static float getPct(IGoalSessionInterface del, Expression exp)
		{
			switch(exp.rule)
			{
			case Rule.Score:
				return getPctScore(del, exp);
			case Rule.Moves:
				return getPctMoves(del, exp);
			case Rule.Time:
				return getPctSessionTime(del, exp);
			default:
				return 0.0f;
			}
		}

		//------------------------------------------
		// Percent complete LIFETIME GETTER METHODS
		//------------------------------------------
		static float getPctEarn(IGoalLifetimeInterface del, Expression exp)
		{
			if(exp.condition != Condition.Stars) { return 0.0f; }

			float val = (float)del.getStarsEarned();
			// The fraction is clamped to the range 0 to 1; for example, 30 stars against 120 gives
			// 0.25, and 150 stars against 120 gives 1.
			return Mathf.Clamp01(val / exp.val1Number);
		}

		static float getPctSpend(IGoalLifetimeInterface del, Expression exp)
		{
			if(exp.condition != Condition.Stars) { return 0.0f; }

			float val = (float)del.getStarsSpent();
			return Mathf.Clamp01(val / exp.val1Number);
		}

		static float getPctPlayDay(IGoalLifetimeInterface del, Expression exp)
		{
			float val = (float)del.getConsecutiveDays();
			return Mathf.Clamp01(val / exp.val1Number);
		}

		static float getPctPlayGame(IGoalLifetimeInterface del, Expression exp)
		{
			float val = (float)del.getGamesPlayed();
			return Mathf.Clamp01(val / exp.val1Number);
		}

		static float getPctScore(IGoalLifetimeInterface del, Expression exp)
		{
			float val = (float)del.getScoreTotal();
			return Mathf.Clamp01(val / exp.val1Number);
		}

		static float getPctMoves(IGoalLifetimeInterface del, Expression exp)
		{
			float val = (float)del.getMovesTotal();
			return Mathf.Clamp01(val / exp.val1Number);
		}

		static float getPctLifetimeTime(IGoalLifetimeInterface del, Expression exp)
		{
			// Seconds are converted to minutes to match the threshold; for example, 900 seconds
			// against 30 minutes gives 15 / 30 = 0.5.
			float val = del.getTimePlayed() / 60.0f;
			return Mathf.Clamp01(val / exp.val1Number);
		}

		public static float getPct(IGoalLifetimeInterface del, Expression exp)
		{
			switch(exp.rule)
			{
			case Rule.Earn:
				return getPctEarn(del, exp);
			case Rule.Spend:
				return getPctSpend(del, exp);
			case Rule.PlayDay:
				return getPctPlayDay(del, exp);
			case Rule.PlayGame:
				return getPctPlayGame(del, exp);
			case Rule.Score:
				return getPctScore(del, exp);
			case Rule.Moves:
				return getPctMoves(del, exp);
			case Rule.Time:
				return getPctLifetimeTime(del, exp);
			default:
				return 0.0f;
			}
		}
	}
}
