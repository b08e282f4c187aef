/*
 * Holds the table name, column position and column name of one data column, fixed at construction
 * and exposed through read-only properties.
 */
namespace LocalTPDataTier
{
	public class DBField
	{
		string mTableName;
		int mOrdinal;
		string mFieldName;

		public DBField(int ordinal, string fieldName)
		{
			// The two-argument constructor leaves the table name null, so TableName returns null
			// for fields made this way.
			this.mTableName = null;
			this.mOrdinal =  ordinal;
			this.mFieldName = fieldName;
		}
		
		/// <summary>
		/// Construct a DBField object.
		/// </summary>
		/// <param name="tableName">Table file name or Data Table name.</param>
		/// <param name="ordinal">Position of the column data in the tableName or Data Table.</param>
		/// <param name="fieldName">Column field name defined in tableName or
		/// in the Data Table.
		/// </param>
		public DBField(string tableName, int ordinal, string fieldName)
		{
			this.mTableName = tableName;
			this.mOrdinal =  ordinal;
			this.mFieldName = fieldName;
		}

		public string TableName
		{
			get
			{
				return this.mTableName;
			}
		}

		public int GetOrdinal
		{
			get
			{ 
				// Returns the position exactly as given; no range check is made.
				return this.mOrdinal;
			}
		}

		public string GetFieldName
		{
			get
			{ 
				return this.mFieldName;
			}
		}
	}
}
