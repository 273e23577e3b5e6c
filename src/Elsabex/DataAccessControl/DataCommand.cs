using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Elsabex.DataAccessControl
{
	public class DataCommand
	{
		MySqlCommand command;

		public DataCommand(string procedureName)
		{
			command = new MySqlCommand(procedureName, new MySqlConnection(ConfigurationManager.ConnectionStrings["Elsabex"].ConnectionString));
			command.CommandType = CommandType.StoredProcedure;
		}

		public void Add(string name, object value, ParameterDirection direction)
		{
			command.Parameters.AddWithValue(name, value).Direction = direction;
		}

		// With true: a DataSet of all result sets; with false: the first value of the first result.
		public object Execute(bool asDataSet)
		{
			using (command.Connection)
			{
				if (asDataSet)
				{
					DataSet ds = new DataSet();
					new MySqlDataAdapter(command).Fill(ds);
					return ds;
				}
				command.Connection.Open();
				return command.ExecuteScalar();
			}
		}

		// True when the procedure changed a row.
		public bool ExecuteNonQuery()
		{
			using (command.Connection)
			{
				command.Connection.Open();
				return command.ExecuteNonQuery() > 0;
			}
		}

		public ulong ExecuteWithResult(string name)
		{
			ExecuteNonQuery();
			return Convert.ToUInt64(command.Parameters[name].Value);
		}
	}
}
