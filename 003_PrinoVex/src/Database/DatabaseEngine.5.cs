/*
 * Exposes six public events of the database engine, each backed by a private delegate field that
 * its accessors update without locks, plus a startup check and an SQL logging helper. Each add and
 * remove accessor reads its field, builds a new combined or reduced delegate, and publishes it
 * with Interlocked.CompareExchange, retrying until no other thread changed the field in between.
 * InitializeEngine logs the folder path it receives and throws if App.Engine.DatabasePassword is
 * null or empty. LogSql writes the given statement text to the class logger at information level.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Models;
using SQLite;
using static SQLite.SQLite3;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	/// <summary>
	/// Subscribers are stored in pts. Delegates are immutable, so each change builds a new
	/// invocation list instead of editing the old one, and a reader holding the previous value of
	/// pts keeps a consistent list while another thread subscribes.
	/// </summary>
	public event DatabaseShutdownHandler DatabaseShutdownEvent
	{
		add
		{
			// The first read happens outside the loop; after a failed swap the local is replaced
			// by the value CompareExchange returned, so the retry starts from the field's latest
			// content without reading pts again.
			DatabaseShutdownHandler databaseShutdownHandler = pts;
			DatabaseShutdownHandler databaseShutdownHandler2;
			do
			{
				databaseShutdownHandler2 = databaseShutdownHandler;
				DatabaseShutdownHandler value2 = (DatabaseShutdownHandler)Delegate.Combine(databaseShutdownHandler2, value);
				// CompareExchange writes value2 only if pts still equals the snapshot, and returns
				// what pts held. Example: thread A reads list L, thread B swaps in L plus handler
				// h; A's exchange returns L plus h, which differs from L, so A loops and
				// recombines from L plus h instead of dropping B's handler.
				databaseShutdownHandler = Interlocked.CompareExchange(ref pts, value2, databaseShutdownHandler2);
			}
			while (databaseShutdownHandler != databaseShutdownHandler2);
		}
		remove
		{
			DatabaseShutdownHandler databaseShutdownHandler = pts;
			DatabaseShutdownHandler databaseShutdownHandler2;
			do
			{
				databaseShutdownHandler2 = databaseShutdownHandler;
				// Delegate.Remove returns the list unchanged when value is not subscribed and null
				// when the last handler goes, so pts may become null here.
				DatabaseShutdownHandler value2 = (DatabaseShutdownHandler)Delegate.Remove(databaseShutdownHandler2, value);
				databaseShutdownHandler = Interlocked.CompareExchange(ref pts, value2, databaseShutdownHandler2);
			}
			while (databaseShutdownHandler != databaseShutdownHandler2);
		}
	}

	/// <summary>
	/// Same compare-and-swap pattern, applied to ptu.
	/// </summary>
	public event AttendanceChanged AttendanceChangedEvent
	{
		add
		{
			AttendanceChanged attendanceChanged = ptu;
			AttendanceChanged attendanceChanged2;
			do
			{
				attendanceChanged2 = attendanceChanged;
				AttendanceChanged value2 = (AttendanceChanged)Delegate.Combine(attendanceChanged2, value);
				attendanceChanged = Interlocked.CompareExchange(ref ptu, value2, attendanceChanged2);
			}
			while (attendanceChanged != attendanceChanged2);
		}
		remove
		{
			AttendanceChanged attendanceChanged = ptu;
			AttendanceChanged attendanceChanged2;
			do
			{
				attendanceChanged2 = attendanceChanged;
				AttendanceChanged value2 = (AttendanceChanged)Delegate.Remove(attendanceChanged2, value);
				attendanceChanged = Interlocked.CompareExchange(ref ptu, value2, attendanceChanged2);
			}
			while (attendanceChanged != attendanceChanged2);
		}
	}

	/// <summary>
	/// Same pattern, applied to pua.
	/// </summary>
	public event WeaponsHandoutHistoryChanged WeaponsHandoutHistoryChangedEvent
	{
		add
		{
			WeaponsHandoutHistoryChanged weaponsHandoutHistoryChanged = pua;
			WeaponsHandoutHistoryChanged weaponsHandoutHistoryChanged2;
			do
			{
				weaponsHandoutHistoryChanged2 = weaponsHandoutHistoryChanged;
				WeaponsHandoutHistoryChanged value2 = (WeaponsHandoutHistoryChanged)Delegate.Combine(weaponsHandoutHistoryChanged2, value);
				weaponsHandoutHistoryChanged = Interlocked.CompareExchange(ref pua, value2, weaponsHandoutHistoryChanged2);
			}
			while (weaponsHandoutHistoryChanged != weaponsHandoutHistoryChanged2);
		}
		remove
		{
			WeaponsHandoutHistoryChanged weaponsHandoutHistoryChanged = pua;
			WeaponsHandoutHistoryChanged weaponsHandoutHistoryChanged2;
			do
			{
				weaponsHandoutHistoryChanged2 = weaponsHandoutHistoryChanged;
				WeaponsHandoutHistoryChanged value2 = (WeaponsHandoutHistoryChanged)Delegate.Remove(weaponsHandoutHistoryChanged2, value);
				weaponsHandoutHistoryChanged = Interlocked.CompareExchange(ref pua, value2, weaponsHandoutHistoryChanged2);
			}
			while (weaponsHandoutHistoryChanged != weaponsHandoutHistoryChanged2);
		}
	}

	/// <summary>
	/// Same pattern, applied to pub.
	/// </summary>
	public event StatusMessageChangedHandler StatusMessageChangedEvent
	{
		add
		{
			StatusMessageChangedHandler statusMessageChangedHandler = pub;
			StatusMessageChangedHandler statusMessageChangedHandler2;
			do
			{
				statusMessageChangedHandler2 = statusMessageChangedHandler;
				StatusMessageChangedHandler value2 = (StatusMessageChangedHandler)Delegate.Combine(statusMessageChangedHandler2, value);
				statusMessageChangedHandler = Interlocked.CompareExchange(ref pub, value2, statusMessageChangedHandler2);
			}
			while (statusMessageChangedHandler != statusMessageChangedHandler2);
		}
		remove
		{
			StatusMessageChangedHandler statusMessageChangedHandler = pub;
			StatusMessageChangedHandler statusMessageChangedHandler2;
			do
			{
				statusMessageChangedHandler2 = statusMessageChangedHandler;
				StatusMessageChangedHandler value2 = (StatusMessageChangedHandler)Delegate.Remove(statusMessageChangedHandler2, value);
				statusMessageChangedHandler = Interlocked.CompareExchange(ref pub, value2, statusMessageChangedHandler2);
			}
			while (statusMessageChangedHandler != statusMessageChangedHandler2);
		}
	}

	/// <summary>
	/// Same pattern, applied to puf.
	/// </summary>
	public event UserTagChangedHandler UserTagChangedEvent
	{
		add
		{
			UserTagChangedHandler userTagChangedHandler = puf;
			UserTagChangedHandler userTagChangedHandler2;
			do
			{
				userTagChangedHandler2 = userTagChangedHandler;
				UserTagChangedHandler value2 = (UserTagChangedHandler)Delegate.Combine(userTagChangedHandler2, value);
				userTagChangedHandler = Interlocked.CompareExchange(ref puf, value2, userTagChangedHandler2);
			}
			while (userTagChangedHandler != userTagChangedHandler2);
		}
		remove
		{
			UserTagChangedHandler userTagChangedHandler = puf;
			UserTagChangedHandler userTagChangedHandler2;
			do
			{
				userTagChangedHandler2 = userTagChangedHandler;
				UserTagChangedHandler value2 = (UserTagChangedHandler)Delegate.Remove(userTagChangedHandler2, value);
				userTagChangedHandler = Interlocked.CompareExchange(ref puf, value2, userTagChangedHandler2);
			}
			while (userTagChangedHandler != userTagChangedHandler2);
		}
	}

	/// <summary>
	/// Same pattern, applied to pug.
	/// </summary>
	public event OnSettingsChangedHandler SettingsChangedEvent
	{
		add
		{
			OnSettingsChangedHandler onSettingsChangedHandler = pug;
			OnSettingsChangedHandler onSettingsChangedHandler2;
			do
			{
				onSettingsChangedHandler2 = onSettingsChangedHandler;
				OnSettingsChangedHandler value2 = (OnSettingsChangedHandler)Delegate.Combine(onSettingsChangedHandler2, value);
				onSettingsChangedHandler = Interlocked.CompareExchange(ref pug, value2, onSettingsChangedHandler2);
			}
			while (onSettingsChangedHandler != onSettingsChangedHandler2);
		}
		remove
		{
			OnSettingsChangedHandler onSettingsChangedHandler = pug;
			OnSettingsChangedHandler onSettingsChangedHandler2;
			do
			{
				onSettingsChangedHandler2 = onSettingsChangedHandler;
				OnSettingsChangedHandler value2 = (OnSettingsChangedHandler)Delegate.Remove(onSettingsChangedHandler2, value);
				onSettingsChangedHandler = Interlocked.CompareExchange(ref pug, value2, onSettingsChangedHandler2);
			}
			while (onSettingsChangedHandler != onSettingsChangedHandler2);
		}
	}

	/// <summary>
	/// dbFileFolderPath is used here only for the log entry; the one check made is that
	/// App.Engine.DatabasePassword holds a non-empty value.
	/// </summary>
	private void InitializeEngine(string dbFileFolderPath)
	{
		_Log.LogInformation("Initializing database engine with database file path: {dbFileFolderPath}", dbFileFolderPath);
		string databasePassword = App.Engine.DatabasePassword;
		// Null and an empty string are treated alike. The condition is logged first and then
		// thrown as an ApplicationException, so the failure appears both in the log and to the
		// caller.
		if (string.IsNullOrEmpty(databasePassword))
		{
			_Log.LogInformation("Database password is not set. Please set the password in the App.Engine.DatabasePassword property.");
			throw new ApplicationException("Database password is not set. Please set the password in the App.Engine.DatabasePassword property.");
		}
	}

	/// <summary>
	/// The statement goes through the structured {sql} placeholder, so loggers that keep message
	/// properties record it as a named value rather than only as formatted text.
	/// </summary>
	private void LogSql(string sql)
	{
		_Log.LogInformation("SQL: {sql}", sql);
	}
}
