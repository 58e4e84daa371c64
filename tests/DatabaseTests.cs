/*
 * Exercises the BackEnd data access calls: scalar reads and writes, quiet execution that reports
 * failure as false, table reads, XML documents built from FOR XML queries, and the separate log
 * and recorder databases. Each test creates tables with their own names, so no test relies on
 * another's rows. Counts of established connections taken before and after a call check that the
 * call leaves none open. The safe checker test shows that a settable delegate runs before every
 * command and can stop the command by throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Tellera.Common;
using Xunit;

namespace Tellera.Tests
{
	public class DatabaseTests
	{
		public DatabaseTests()
		{
			// xUnit builds a new instance of this class for each test, so StandIn.Start runs
			// before every test, not once for the class.
			StandIn.Start();
		}

		[Fact]
		public void ExecuteSqlWritesAndExecuteReadsScalars()
		{
			BackEnd.ExecuteSql("create table [scalar] (id uniqueidentifier, n int)");
			BackEnd.ExecuteSql("insert into [scalar] values ('6f9619ff-8b86-d011-b42d-00c04fc964ff', 5)");

			Assert.Equal(5, BackEnd.Execute("select n from [scalar]"));
			// The where clause uses uppercase text against a lowercase insert and still matches,
			// and the result casts to Guid, so Execute returns the column's own type boxed.
			Assert.Equal(new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"),
				(Guid)BackEnd.Execute("select id from [scalar] where id='6F9619FF-8B86-D011-B42D-00C04FC964FF'"));
			// When no row matches, Execute returns null; it does not return DBNull and does not
			// throw.
			Assert.Null(BackEnd.Execute("select n from [scalar] where n=6"));
		}

		[Fact]
		public void ExecuteQuietlyReportsFailure()
		{
			BackEnd.ExecuteSql("create table [quiet] (n int)");

			Assert.True(BackEnd.ExecuteQuietly("insert into [quiet] values (1)"));
			// An insert into a table that doesn't exist yields false instead of an exception, and
			// the count of 1 confirms that only the first insert landed.
			Assert.False(BackEnd.ExecuteQuietly("insert into [missing] values (1)"));
			Assert.Equal(1, BackEnd.Execute("select count(*) from [quiet]"));
		}

		[Fact]
		public void GetTableReturnsRowsAndNulls()
		{
			BackEnd.ExecuteSql("create table [tab] (name nvarchar(50), n int)");
			BackEnd.ExecuteSql("insert into [tab] values ('a', 1); insert into [tab] values ('b', null)");

			DataTable table = BackEnd.GetTable("select * from [tab] order by name");

			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("a", table.Rows[0]["name"]);
			// Ordering by name puts 'b' second, and its SQL NULL arrives as DBNull.Value in the
			// DataTable, not as null.
			Assert.Equal(DBNull.Value, table.Rows[1]["n"]);
		}

		[Fact]
		public void XmlSqlDocumentJoinsRowsUnderRootAndLogsFailures()
		{
			BackEnd.ExecuteSql("create table [place] (name nvarchar(50))");
			BackEnd.ExecuteSql("insert into [place] values ('x & y'); insert into [place] values ('z')");
			// An Error threshold on the root logger's appender captures errors that XmlSqlDocument
			// logs, and it is removed at the end.
			MemoryAppender log = new MemoryAppender();
			log.Threshold = Level.Error;
			Logger root = ((Hierarchy)LogManager.GetRepository()).Root;
			root.AddAppender(log);

			XmlSqlDocument doc = new XmlSqlDocument(BackEnd.NewSqlCommand("select name from [place] p order by name for xml auto"));
			// Rows from FOR XML AUTO come back under a default root element, each named by the
			// alias p, with the ampersand escaped.
			Assert.Equal("<root><p name=\"x &amp; y\" /><p name=\"z\" /></root>", doc.DocumentElement.OuterXml);

			// With the root name "items" and true as the third argument, the failing query gives
			// an empty root and logs nothing.
			XmlSqlDocument quiet = new XmlSqlDocument(BackEnd.NewSqlCommand("select * from [nowhere] for xml raw"), "items", true);
			Assert.Equal("<items></items>", quiet.DocumentElement.OuterXml);
			Assert.Empty(log.GetEvents());

			// Without that flag the same failure still yields an empty document, but now an error
			// is logged.
			XmlSqlDocument failed = new XmlSqlDocument(BackEnd.NewSqlCommand("select * from [nowhere] for xml raw"));
			Assert.Equal(0, failed.DocumentElement.ChildNodes.Count);
			Assert.NotEmpty(log.GetEvents());
			root.RemoveAppender(log);
		}

		[Fact]
		public void LogDatabaseIsItsOwn()
		{
			BackEnd.ExecuteLog("create table [logged] (message nvarchar(50))");
			BackEnd.ExecuteLog("insert into [logged] values ('started')");

			// The count before and after two GetLogTable calls must match, so each call closes its
			// connection.
			int open = ClientConnections();
			Assert.Equal("started", BackEnd.GetLogTable("select * from [logged]").Rows[0]["message"]);
			BackEnd.GetLogTable("select * from [logged]");
			Assert.Equal(open, ClientConnections());
			using(SqlConnection connection = BackEnd.GetLogDatabaseConnection())
			{
				connection.Open();
				Assert.Equal(1, new SqlCommand("select count(*) from [logged]", connection).ExecuteScalar());
			}
			// The log table exists only in the log database, so a query through the main database
			// fails.
			Assert.False(BackEnd.ExecuteQuietly("select * from [logged]"));
		}

		[Fact]
		public void RecorderDatabaseIsItsOwn()
		{
			BackEnd.ExecuteRecorderSql("create table [recorded] (channel int)");
			int open = ClientConnections();

			Assert.True(BackEnd.ExecuteRecorderQuietly("insert into [recorded] values (7)"));
			// Supplying two values for one column makes the insert fail, and
			// ExecuteRecorderQuietly turns that failure into false.
			Assert.False(BackEnd.ExecuteRecorderQuietly("insert into [recorded] values (7, 8)"));
			Assert.Equal(7, BackEnd.ExecuteRecorder("select channel from [recorded]"));
			Assert.Equal(open, ClientConnections());
			// The recorder table is not visible through the main database.
			Assert.False(BackEnd.ExecuteQuietly("select * from [recorded]"));
		}

		[Fact]
		public void SafeCheckerRunsBeforeEachCommand()
		{
			BackEnd.ExecuteSql("create table [guarded] (n int)");
			int checks = 0;
			// databaseIsSafeChecker is a static hook, and the count of 3 shows it runs once each
			// for the main, log and recorder paths.
			BackEnd.databaseIsSafeChecker = delegate { checks++; };
			try
			{
				BackEnd.ExecuteSql("insert into [guarded] values (1)");
				BackEnd.ExecuteLog("select 1");
				BackEnd.ExecuteRecorder("select 1");
				Assert.Equal(3, checks);

				// A checker that throws stops the command, and its exception reaches the caller
				// unchanged.
				BackEnd.databaseIsSafeChecker = delegate { throw new InvalidOperationException("unsafe"); };
				Assert.Throws<InvalidOperationException>(() => BackEnd.ExecuteSql("insert into [guarded] values (2)"));
			}
			finally
			{
				// The hook is static, so it is reset in finally to keep it from reaching other
				// tests.
				BackEnd.databaseIsSafeChecker = null;
			}
			// A count of 1 proves the throwing checker ran before the second insert could execute.
			Assert.Equal(1, BackEnd.Execute("select count(*) from [guarded]"));
		}

		/// <summary>
		/// The open connections from this process to the SQL Server stand-in.
		/// </summary>
		private static int ClientConnections()
		{
			return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
				.Count(c => c.RemoteEndPoint.Port == 14330 && c.State == TcpState.Established);
		}
	}
}
