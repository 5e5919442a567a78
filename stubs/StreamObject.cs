// Stand-in for the Dot.StreamObject library, which no registry serves: StreamContext and QueryRows
// over PostgreSQL through Npgsql (the "StreamContext" setting of the web root's web.config), VContexts over Newtonsoft.Json.
namespace Dot.StreamObject
{
	using System;
	using System.Collections.Generic;
	using System.Web;
	using System.Xml;
	using Newtonsoft.Json.Linq;
	using Npgsql;

	public class StreamContext
	{
		private string _ConnectionString;
		private NpgsqlConnection _Connection;
		private NpgsqlTransaction _Transaction;

		public StreamContext(string cDbName)
		{
			XmlDocument objConfig = new XmlDocument();
			objConfig.Load(HttpRuntime.AppDomainAppPath + "web.config");
			NpgsqlConnectionStringBuilder objBuilder = new NpgsqlConnectionStringBuilder(objConfig.SelectSingleNode("/configuration/appSettings/add[@key='StreamContext']/@value").Value);
			objBuilder.Database = cDbName;
			_ConnectionString = objBuilder.ConnectionString;
		}

		public bool Writeable
		{
			set
			{
				if(value && _Transaction == null)
				{
					_Transaction = Command(new NpgsqlCommand()).Connection.BeginTransaction();
				}
			}
		}

		internal NpgsqlCommand Command(NpgsqlCommand objCommand)
		{
			if(_Connection == null)
			{
				_Connection = new NpgsqlConnection(_ConnectionString);
				_Connection.Open();
			}
			objCommand.Connection = _Connection;
			objCommand.Transaction = _Transaction;
			return objCommand;
		}

		public void Execute(string cSQL)
		{
			Command(new NpgsqlCommand(cSQL)).ExecuteNonQuery();
		}

		public void Commit()
		{
			_Transaction.Commit();
			Close();
		}

		public void Close()
		{
			if(_Connection != null)
			{
				_Connection.Close();
			}
			_Connection = null;
			_Transaction = null;
		}
	}

	public class QueryRows
	{
		private StreamContext _Trans;
		private NpgsqlCommand _Command = new NpgsqlCommand();
		private NpgsqlDataReader _Reader;
		private bool _EOF = true;

		public QueryRows(StreamContext objTrans)
		{
			_Trans = objTrans;
		}

		public string CommandText
		{
			set { _Command.CommandText = value; }
		}

		public bool EOF
		{
			get { return _EOF; }
		}

		public void setParameter(string cName, object objValue)
		{
			_Command.Parameters.AddWithValue(cName, objValue);
		}

		public void Open()
		{
			_Reader = _Trans.Command(_Command).ExecuteReader();
			_EOF = !_Reader.Read();
		}

		public string getValue(string cName)
		{
			return Convert.ToString(_Reader[cName]);
		}

		public void Close()
		{
			_Reader.Close();
		}
	}

	public class VContexts
	{
		private JObject _Object;

		public VContexts() : this(new JObject())
		{
		}

		public VContexts(string cText) : this(JObject.Parse(cText))
		{
		}

		private VContexts(JObject objObject)
		{
			_Object = objObject;
		}

		public List<string> Names
		{
			get { return new List<string>(((IDictionary<string, JToken>)_Object).Keys); }
		}

		public VContexts getVContexts(string cName)
		{
			return new VContexts((JObject)_Object[cName]);
		}

		public string getValue(string cName)
		{
			JToken objToken = _Object[cName];
			return objToken == null ? null : objToken.ToString();
		}

		public void setValue(string cName, string cValue)
		{
			_Object[cName] = cValue;
		}

		public void setValue(string cName, VContexts objValue)
		{
			_Object[cName] = objValue._Object;
		}

		public override string ToString()
		{
			return _Object.ToString();
		}
	}
}
