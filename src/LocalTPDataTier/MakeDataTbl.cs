/*
 * Builds rows for a DataTable one record at a time. Each registered column is tracked by a DBField
 * that holds the column's ordinal. Callers register columns with AddCol or FindAddCol, then for
 * each record call NewRecord, one or more AddData calls, and NewRecordEnd. In sequential mode, a
 * cursor reset by NewRecord and advanced by GetField and SkipCol walks the fields in registration
 * order. In random-access mode, fields are looked up by name in a hashtable. The constructor fixes
 * the mode, and only the collection for that mode is created; the other stays null.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Topos.TPDataTier;

namespace LocalTPDataTier
{
	public class MakeDataTbl
	{
		private DataTable mDataTbl;
		private bool mRandomAccess;
		private ArrayList mDbFields;
		/// <summary>
		/// Keyed by field name; Hashtable.Add throws on a duplicate key, so callers check for the
		/// name before registering.
		/// </summary>
		private Hashtable mRADbFields;
		/// <summary>
		/// Sequential cursor into mDbFields for the current record; reset to 0 by NewRecord.
		/// </summary>
		private int mDBFieldCnt;
		private DataRow mNewRow;
		/// <summary>
		/// Set by every successful AddData and cleared by NewRecord; NewRecordEnd uses it to decide
		/// whether the row is kept.
		/// </summary>
		private bool mDirty;

		public MakeDataTbl(DataTable dataTbl)
		{
			this.mDataTbl = dataTbl;
			this.mDbFields = new ArrayList();
			mRandomAccess = false;
		}		

		public MakeDataTbl(DataTable dataTbl, bool randomAccess)
		{
			this.mDataTbl = dataTbl;
			mRandomAccess = randomAccess;
			if (!mRandomAccess)
				mDbFields = new ArrayList();
			else
				mRADbFields = new Hashtable();
		}		

		/// <summary>
		/// Counts the sequential fields already consumed for the current record, not the total
		/// number registered.
		/// </summary>
		public int FieldCnt 
		{
			get 
			{
				return this.mDBFieldCnt;
			}
		}

		public bool Dirty
		{
			get 
			{
				return this.mDirty;
			}
		}

		/// <summary>
		/// Returns the same row as GetRow; it is null before the first NewRecord and after
		/// NewRecordEnd discards an unwritten record.
		/// </summary>
		public DataRow NewRow 
		{
			get 
			{
				return this.mNewRow;
			}
		}

		public string GetTableName 
		{
			get 
			{
				if (mDataTbl != null)
					return mDataTbl.TableName;
				else
					return null;
			}
		}

		public int TotalFieldCnt
		{
			get 
			{
				if (!this.mRandomAccess)
					return mDbFields.Count;
				else
					return mRADbFields.Count;
			}
		}

		public DataRow GetRow 
		{
			get 
			{
				return this.mNewRow;
			}
		}

		private void AddField(DBField field)
		{
			if (!this.mRandomAccess)
				this.mDbFields.Add(field);
			else
				this.mRADbFields.Add(field.GetFieldName, field);
		}

		/// <summary>
		/// In sequential mode fieldName is ignored and the next field is returned, advancing the
		/// cursor. For example, with 3 registered fields, the fourth call after NewRecord throws.
		/// In random-access mode an unknown name returns null, which the AddData overloads turn
		/// into an exception.
		/// </summary>
		public DBField GetField(string fieldName)
		{
			if (!mRandomAccess)
			{
				if (this.mDBFieldCnt < this.mDbFields.Count)
				{
					DBField dbField = (DBField)this.mDbFields[mDBFieldCnt];
					mDBFieldCnt++;
					return dbField; 
				}
				else
					throw new DataTierException("Tried to add a data point past the number of columns supported");
			} 
			else
			{
				object field = this.mRADbFields[fieldName];
				if (field != null)
					return (DBField)field;
				else
					return null;
			}
		}

		/// <summary>
		/// Always returns false in sequential mode, because only the name table is searched.
		/// </summary>
		public bool FindField(string fieldName)
		{
			bool found = false;

			if (mRandomAccess)
			{
				object field = this.mRADbFields[fieldName];
				if (field != null)
					found = true;
			}

			return found;
		}

		/// <summary>
		/// Only adds the table column; no DBField is registered, so AddData cannot reach it by
		/// cursor or name. The type string is resolved with Type.GetType, for example
		/// "System.String".
		/// </summary>
		public void InsertCol(string colName, string type, bool allowNull)
		{
			if (colName == null)
				throw new DataTierException("Can not add a column with a null column name");

			if (!mDataTbl.Columns.Contains(colName))
			{
				DataColumn col = new DataColumn();
				col.DataType = System.Type.GetType(type);
				col.AllowDBNull = allowNull;
				if (allowNull)
					col.DefaultValue = null;
				col.ColumnName = colName;
				mDataTbl.Columns.Add(col);
			}
		}

		/// <summary>
		/// Ensures the column exists, then registers a DBField carrying the column's ordinal. In
		/// sequential mode a new DBField is appended on every call, so adding the same name twice
		/// makes the cursor visit that column twice. In random-access mode an already registered
		/// name returns early.
		/// </summary>
		public void AddCol(string colName, string type, bool allowNull)
		{
			DBField dbField = null;

			if (colName == null)
				throw new DataTierException("Can not add a column with a null column name");

			if (!mDataTbl.Columns.Contains(colName))
			{
				DataColumn col = new DataColumn();
				col.DataType = System.Type.GetType(type);
				col.AllowDBNull = allowNull;
				if (allowNull)
					col.DefaultValue = null;
				col.ColumnName = colName;
				mDataTbl.Columns.Add(col);
			}

			object field = null;
			if (this.mRandomAccess && this.mRADbFields != null)
				field = this.mRADbFields[colName];

			if (field != null)
			{
				dbField = field as DBField;
				return;
			}
			else 
			{
				int idx = mDataTbl.Columns.IndexOf(colName);
				dbField = new DBField(idx, colName);
				AddField(dbField);
			}
		}

		/// <summary>
		/// Needs random-access mode. Looks the name up as given, then trimmed with spaces replaced
		/// by underscores, for example " Sample ID" becomes "Sample_ID". A new column and DBField
		/// are created under the normalized name.
		/// </summary>
		public DBField FindAddCol(string colName, string type, bool allowNull)
		{
			object field = null;
			DBField dbField = null;

			if (colName == null)
				throw new DataTierException("Can not add a column with a null column name");

			if (!mRandomAccess || (this.mRADbFields == null))
				throw new DataTierException("To return a DBField specify RandomAccess in the MakeDataTable constructor");

			field = this.mRADbFields[colName];

			if (field == null)
			{
				colName = colName.Trim().Replace(" ", "_");
				field = this.mRADbFields[colName];
			}

			if ((field == null) && !mDataTbl.Columns.Contains(colName))
			{
				DataColumn col = new DataColumn();
				col.DataType = System.Type.GetType(type);
				col.AllowDBNull = allowNull;
				if (allowNull)
					col.DefaultValue = null;
				col.ColumnName = colName;
				mDataTbl.Columns.Add(col);
			}

			if (field != null)
			{
				dbField = field as DBField;
			}

			else
			{
				int idx = mDataTbl.Columns.IndexOf(colName);
				dbField = new DBField(idx, colName);
				AddField(dbField);
			}

			return dbField;
		}
	
		/// <summary>
		/// Must run before any AddData, since every AddData writes into the row created here.
		/// </summary>
		public void NewRecord()
		{
			this.mDBFieldCnt = 0;
			this.mNewRow = this.mDataTbl.NewRow();
			mDirty = false;
		}

		/// <summary>
		/// A row with no written values is dropped and mNewRow becomes null. A written row is added
		/// to the table but stays referenced in mNewRow.
		/// </summary>
		public void NewRecordEnd()
		{
			if (this.mNewRow != null)
			{
				if (mDirty)
					this.mDataTbl.Rows.Add(this.mNewRow);
				else
					this.mNewRow = null;
			}
		}

		/// <summary>
		/// Fills the next column in registration order. In random-access mode the null name reaches
		/// the Hashtable lookup, which throws ArgumentNullException.
		/// </summary>
		public void AddData(string data)
		{
			DBField dbField = GetField(null);

			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException("Tried to add a data point past the number of columns supported");
		}

		/// <summary>
		/// In sequential mode the name is ignored and the next column in order is filled instead.
		/// </summary>
		public void AddData(string fieldName, string data)
		{
			DBField dbField = GetField(fieldName);

			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException(string.Format("Field name does not exist. Field Name - '{0}'", fieldName));
		}

		/// <summary>
		/// Bypasses both the cursor and the name lookup, so it works in either mode, for example
		/// with a DBField returned by FindAddCol.
		/// </summary>
		public void AddData(DBField dbField, string data)
		{
			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException("Field name does not exist.");
		}
		
		/// <summary>
		/// The double and object overloads below mirror the three string overloads; the DataRow
		/// indexer stores the value into the column's type.
		/// </summary>
		public void AddData(double data)
		{
			DBField dbField = GetField(null);

			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException("Tried to add a data point past the number of columns supported");
		}

		public void AddData(string fieldName, double data)
		{
			DBField dbField = GetField(fieldName);

			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException(string.Format("Field name does not exist. Field Name - '{0}'", fieldName));
		}

		public void AddData(DBField dbField, double data)
		{
			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException("Field name does not exist.");
		}

		public void AddData(object data)
		{
			DBField dbField = GetField(null);

			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException("Tried to add a data point past the number of columns supported");
		}

		public void AddData(string fieldName, object data)
		{
			DBField dbField = GetField(fieldName);

			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException(string.Format("Field name does not exist. Field Name - '{0}'", fieldName));
		}

		public void AddData(DBField dbField, object data)
		{
			if (dbField != null)
			{
				int ordinal = dbField.GetOrdinal;
   				mNewRow[ordinal] = data;
				mDirty = true;
			}
			else
				throw new DataTierException("Field name does not exist.");
		}

		/// <summary>
		/// Advances the cursor without writing, leaving that column at its default. It does nothing
		/// once all fields are consumed, or in random-access mode, where mDbFields is null.
		/// </summary>
		public void SkipCol() 
		{
			if ((mDbFields != null) && (mDBFieldCnt < mDbFields.Count))
				mDBFieldCnt++;
		}
	}
}
