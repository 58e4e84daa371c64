// Stand-in for Microsoft SQL Server, which can't be had on this machine: a small TDS 7.4
// listener on a loopback port that the SqlClient logs into, running each batch on SQLite
// (Mono.Data.Sqlite), one in-memory database per Database name given at login.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace Tellera.Stubs
{
	public class SqlServerStandIn
	{
		private TcpListener _listener;
		private Hashtable _databases = new Hashtable();

		/// <summary>
		/// Listens on this machine at the port that the connection string's data source names.
		/// </summary>
		public static SqlServerStandIn Start(string connectionString)
		{
			string source = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString).DataSource;
			int port = source.Contains(",") ? Convert.ToInt32(source.Substring(source.IndexOf(',') + 1)) : 1433;
			SqlServerStandIn server = new SqlServerStandIn();
			server._listener = new TcpListener(IPAddress.Loopback, port);
			server._listener.Start();
			Thread thread = new Thread(server.Accept);
			thread.IsBackground = true;
			thread.Start();
			return server;
		}

		private void Accept()
		{
			while(true)
			{
				Thread thread = new Thread(Serve);
				thread.IsBackground = true;
				thread.Start(_listener.AcceptTcpClient());
			}
		}

		private void Serve(object client)
		{
			NetworkStream stream = ((TcpClient)client).GetStream();
			Database database = null;
			try
			{
				int type;
				byte[] message;
				while((message = ReadMessage(stream, out type)) != null)
				{
					if(type == 0x12)
						WriteMessage(stream, PreLoginReply());
					else if(type == 0x10)
					{
						database = GetDatabase(LoginDatabase(message));
						WriteMessage(stream, LoginReply());
					}
					else if(type == 0x01)
					{
						int headers = BitConverter.ToInt32(message, 0);
						string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
						WriteMessage(stream, database.Run(sql));
					}
				}
			}
			catch(IOException)
			{
			}
			((TcpClient)client).Close();
		}

		private Database GetDatabase(string name)
		{
			lock(_databases)
			{
				if(_databases[name.ToUpper()] == null)
					_databases[name.ToUpper()] = new Database();
				return (Database)_databases[name.ToUpper()];
			}
		}

		#region PACKETS
		/// <summary>
		/// Joins packet payloads up to the end-of-message bit; null when the client has gone.
		/// </summary>
		private static byte[] ReadMessage(Stream stream, out int type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if(!ReadFully(stream, header, 8))
					return null;
				type = header[0];
				byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
				if(!ReadFully(stream, payload, payload.Length))
					return null;
				message.Write(payload, 0, payload.Length);
			}
			while((header[1] & 0x01) == 0);
			return message.ToArray();
		}

		private static bool ReadFully(Stream stream, byte[] buffer, int count)
		{
			int read = 0;
			while(read < count)
			{
				int got = stream.Read(buffer, read, count - read);
				if(got <= 0)
					return false;
				read += got;
			}
			return true;
		}

		/// <summary>
		/// Sends a reply in packets of at most 4096 bytes, the last one marked end of message.
		/// </summary>
		private static void WriteMessage(Stream stream, byte[] reply)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int length = Math.Min(4096 - 8, reply.Length - offset);
				bool last = offset + length == reply.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)((length + 8) >> 8);
				packet[3] = (byte)(length + 8);
				packet[5] = 0x33;
				packet[6] = packetId++;
				Array.Copy(reply, offset, packet, 8, length);
				stream.Write(packet, 0, packet.Length);
				offset += length;
			}
			while(offset < reply.Length);
		}

		private static byte[] PreLoginReply()
		{
			// VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte): not supported
			return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF,
				15, 0, 0x07, 0xD0, 0, 0, 0x02 };
		}

		private static string LoginDatabase(byte[] login)
		{
			int offset = BitConverter.ToUInt16(login, 68);
			int length = BitConverter.ToUInt16(login, 70);
			return Encoding.Unicode.GetString(login, offset, length * 2);
		}

		private static byte[] LoginReply()
		{
			TokenWriter reply = new TokenWriter();
			string program = "Tellera SQL stand-in";
			reply.Byte(0xAD);
			reply.UShort(1 + 4 + 1 + program.Length * 2 + 4);
			reply.Byte(1);
			reply.Bytes(new byte[] { 0x74, 0, 0, 0x04 });
			reply.BVarChar(program);
			reply.Bytes(new byte[] { 15, 0, 0, 1 });
			reply.Done(0xFD, 0, 0, 0);
			return reply.ToArray();
		}
		#endregion

		/// <summary>
		/// One SQLite database and the procedures created in it.
		/// </summary>
		private class Database
		{
			private SqliteConnection _connection = new SqliteConnection("Data Source=:memory:");
			private Hashtable _procedures = new Hashtable();

			private static Regex CreateProcedure = new Regex(@"^\s*create\s+proc(edure)?\s+\[?([^\]\s]+)\]?(.*?)\s+as\s+(.*)$",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);
			private static Regex CallProcedure = new Regex(@"^\s*(exec(ute)?\s+)?\[?([^\]\s]+)\]?\s*(.*?)\s*;?\s*$",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);
			private static Regex ForXml = new Regex(@"\s+for\s+xml\s+(raw\s*(\(\s*'([^']*)'\s*\))?|auto)\s*;?\s*$",
				RegexOptions.IgnoreCase);
			private static Regex FromTable = new Regex(@"\bfrom\s+(\[[^\]]+\]|\w+)(\s+(as\s+)?(\[[^\]]+\]|\w+))?",
				RegexOptions.IgnoreCase);
			private static string[] Keywords = { "where", "join", "inner", "left", "right", "cross", "on", "order", "group" };

			public Database()
			{
				_connection.Open();
			}

			/// <summary>
			/// Runs a batch and answers with its result sets, or with an error and nothing else.
			/// </summary>
			public byte[] Run(string sql)
			{
				TokenWriter reply = new TokenWriter();
				try
				{
					lock(this)
						Execute(sql, reply);
				}
				catch(Exception e)
				{
					reply = new TokenWriter();
					reply.Error(e.Message.Replace("\n", " "));
				}
				return reply.ToArray();
			}

			private void Execute(string sql, TokenWriter reply)
			{
				Match match = CreateProcedure.Match(sql);
				if(match.Success)
				{
					_procedures[match.Groups[2].Value.ToLower()] = new string[] { match.Groups[3].Value, match.Groups[4].Value };
					reply.Done(0xFD, 0, 0, 0);
					return;
				}
				match = CallProcedure.Match(sql);
				string[] procedure = match.Success ? (string[])_procedures[match.Groups[3].Value.ToLower()] : null;
				if(procedure != null)
				{
					Execute(Substitute(procedure[0], procedure[1], match.Groups[4].Value), reply);
					return;
				}
				match = ForXml.Match(sql);
				if(match.Success)
				{
					ForXmlQuery(sql.Substring(0, match.Index), match, reply);
					return;
				}
				if(Regex.IsMatch(sql, @"\bcreate\s+table\b", RegexOptions.IgnoreCase))
					sql = Regex.Replace(sql, @"\buniqueidentifier\b", "uniqueidentifier collate nocase", RegexOptions.IgnoreCase);

				SqliteCommand command = new SqliteCommand(sql, _connection);
				bool results = false;
				using(SqliteDataReader reader = command.ExecuteReader())
				{
					do
					{
						if(reader.FieldCount == 0)
							continue;
						reply.ResultSet(reader);
						results = true;
					}
					while(reader.NextResult());
					if(results || reader.RecordsAffected < 0)
						reply.Done(0xFD, 0x00, 0, 0);
					else
						reply.Done(0xFD, 0x10, 0, reader.RecordsAffected);
				}
			}

			/// <summary>
			/// Puts each argument's literal text in place of its parameter in the body.
			/// </summary>
			private static string Substitute(string parameters, string body, string arguments)
			{
				MatchCollection names = Regex.Matches(parameters, @"@\w+");
				MatchCollection values = Regex.Matches(arguments, @"'([^']|'')*'|[^,\s]+");
				for(int i = 0; i < names.Count && i < values.Count; i++)
				{
					string value = values[i].Value;
					body = Regex.Replace(body, names[i].Value + @"\b", delegate(Match m) { return value; }, RegexOptions.IgnoreCase);
				}
				return body;
			}

			/// <summary>
			/// Answers as SQL Server does: one column of XML text, an element for each row, split
			/// into rows of 2033 characters.
			/// </summary>
			private void ForXmlQuery(string query, Match forXml, TokenWriter reply)
			{
				string element = "row";
				if(forXml.Groups[3].Success)
					element = forXml.Groups[3].Value;
				else if(forXml.Groups[1].Value.ToLower() == "auto")
				{
					Match from = FromTable.Match(query);
					element = from.Groups[1].Value;
					if(from.Groups[4].Success && Array.IndexOf(Keywords, from.Groups[4].Value.ToLower()) < 0)
						element = from.Groups[4].Value;
					element = element.Trim('[', ']');
				}
				StringBuilder xml = new StringBuilder();
				SqliteCommand command = new SqliteCommand(query, _connection);
				using(SqliteDataReader reader = command.ExecuteReader())
					while(reader.Read())
					{
						xml.Append("<" + element);
						for(int i = 0; i < reader.FieldCount; i++)
						{
							object value = reader.GetValue(i);
							if(value is DBNull)
								continue;
							string text = value is Guid ? value.ToString().ToUpper() : Convert.ToString(value, CultureInfo.InvariantCulture);
							xml.Append(" " + reader.GetName(i) + "=\"" + Escape(text) + "\"");
						}
						xml.Append("/>");
					}
				ArrayList rows = new ArrayList();
				for(int i = 0; i < xml.Length; i += 2033)
					rows.Add(new object[] { xml.ToString(i, Math.Min(2033, xml.Length - i)) });
				reply.ResultSet(new string[] { "XML_F52E2B61-18A1-11d1-B105-00805F49916B" }, new Type[] { typeof(string) }, rows);
				reply.Done(0xFD, 0x00, 0, 0);
			}

			private static string Escape(string text)
			{
				return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
					.Replace("\r", "&#x0D;").Replace("\n", "&#x0A;").Replace("\t", "&#x09;");
			}
		}

		/// <summary>
		/// Builds the reply tokens.
		/// </summary>
		private class TokenWriter
		{
			private MemoryStream _stream = new MemoryStream();

			public byte[] ToArray() { return _stream.ToArray(); }
			public void Byte(int value) { _stream.WriteByte((byte)value); }
			public void Bytes(byte[] value) { _stream.Write(value, 0, value.Length); }
			public void UShort(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
			public void BVarChar(string value) { Byte(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }
			public void USVarChar(string value) { UShort(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }

			public void Done(int token, int status, int command, long rows)
			{
				Byte(token);
				UShort(status);
				UShort(command);
				Bytes(BitConverter.GetBytes(rows));
			}

			public void Error(string message)
			{
				string server = "localhost";
				Byte(0xAA);
				UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
				Bytes(BitConverter.GetBytes(50000));
				Byte(1);
				Byte(16);
				USVarChar(message);
				BVarChar(server);
				BVarChar("");
				Bytes(BitConverter.GetBytes(1));
				Done(0xFD, 0x02, 0, 0);
			}

			/// <summary>
			/// Each column takes its declared type; an expression column takes the type of its
			/// values.
			/// </summary>
			public void ResultSet(SqliteDataReader reader)
			{
				ArrayList rows = new ArrayList();
				while(reader.Read())
				{
					object[] row = new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row);
				}
				string[] names = new string[reader.FieldCount];
				Type[] types = new Type[reader.FieldCount];
				for(int i = 0; i < names.Length; i++)
				{
					names[i] = reader.GetName(i);
					string declared = reader.GetDataTypeName(i).ToLower();
					if(declared.StartsWith("uniqueidentifier"))
						types[i] = typeof(Guid);
					else if(declared.StartsWith("int"))
						types[i] = typeof(int);
					else if(declared == "")
						types[i] = ValueType(rows, i);
					else
						types[i] = typeof(string);
				}
				ResultSet(names, types, rows);
			}

			private static Type ValueType(ArrayList rows, int column)
			{
				foreach(object[] row in rows)
				{
					if(row[column] is long || row[column] is int)
						return typeof(int);
				}
				return typeof(string);
			}

			public void ResultSet(string[] names, Type[] types, ArrayList rows)
			{
				Byte(0x81);
				UShort(names.Length);
				for(int i = 0; i < names.Length; i++)
				{
					Bytes(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
					if(types[i] == typeof(Guid))
						Bytes(new byte[] { 0x24, 16 });
					else if(types[i] == typeof(int))
						Bytes(new byte[] { 0x26, 4 });
					else
						Bytes(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
					BVarChar(names[i]);
				}
				foreach(object[] row in rows)
				{
					Byte(0xD1);
					for(int i = 0; i < names.Length; i++)
						Value(types[i], row[i]);
				}
				Done(0xFD, 0x11, 0xC1, rows.Count);
			}

			private void Value(Type type, object value)
			{
				bool isNull = value == null || value is DBNull;
				if(type == typeof(string))
				{
					if(isNull)
						UShort(0xFFFF);
					else
					{
						byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
						UShort(text.Length);
						Bytes(text);
					}
				}
				else if(isNull)
					Byte(0);
				else if(type == typeof(Guid))
				{
					Byte(16);
					Bytes(((Guid)value).ToByteArray());
				}
				else
				{
					Byte(4);
					Bytes(BitConverter.GetBytes(Convert.ToInt32(value)));
				}
			}
		}
	}
}
