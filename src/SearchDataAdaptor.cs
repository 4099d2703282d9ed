/*
 * Reads rows from the v_search_data view over the ConnectionManager search-user connection and
 * turns each one into a DocumentData. ExecuteCommand opens a reader for the query. ReadData is
 * then called repeatedly and returns one record per row and null at the end. Close releases the
 * reader.
 */
using System;
using System.Data;

namespace QBSearchIndexer
{
    internal class SearchDataAdaptor : IDataAdaptor
    {
        IDataReader _dataReader;

        /// <summary>
        /// The column order sets the indexes used in ReadData: 0 type, 1 id, 2 amount, 3 date, 4
        /// text. Rows come sorted by type, then id.
        /// </summary>
        const string SearchDataQuery = @"Select entity_type, entity_id, amount_amt, transaction_date, search_data from QBAdminGroup.v_search_data order by entity_type, entity_id";

        public bool ExecuteCommand()
        {
            try
            {
                var cmd = ConnectionManager.Instance.GetSearchUserConnectionCommand();
                cmd.CommandText = SearchDataQuery;

                _dataReader = cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in ExecuteCommand of SearchDataAdaptor");
                Logger.Log(ex);
                throw ex;
            }

            // Any failure above throws, so this method never returns false.
            return true;
        }

        public object ReadData()
        {
            DocumentData documentData = null;
            try
            {
                if (_dataReader.Read())
                {
                    var entity_Id = ((int)_dataReader[1]);
                    // The casts need exact column types: int id, short type, DateTime date and
                    // string text. A null date or text fails its cast.
                    var entity_Type = ((short)_dataReader[0]);
                    decimal amount_Amt = 0;
                    // A null amount becomes 0.
                    if (!_dataReader[2].Equals(DBNull.Value))
                    {
                        amount_Amt = ((decimal)_dataReader[2]);
                    }
                    var transaction_Date = ((DateTime)_dataReader[3]);
                    var search_Data = ((string)_dataReader[4]);

                    // The cast also accepts values the enum does not define.
                    if ((EntityTypes)entity_Type == EntityTypes.PAYROLL_ITEM)
                    {
                        // Payroll item rows have their text rewritten by PayrollItemStringParser
                        // before indexing.
                        search_Data = PayrollItemStringParser.GetPayrollItemSearchString(search_Data);
                    }

                    documentData = new DocumentData((EntityTypes)entity_Type,
                                                         entity_Id,
                                                         transaction_Date,
                                                         amount_Amt,
                                                         search_Data);
                }
            }
            catch (NullReferenceException nulEx)
            {
                // A NullReferenceException, such as from calling ReadData before ExecuteCommand,
                // leaves the result null, which ends the caller's read loop.
                Logger.Log("Null reference exception raised in ReadData of SearchDataAdaptor");
                Logger.Log(nulEx);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in ReadData of SearchDataAdaptor");
                Logger.Log(ex);
                // Any other failure returns a DummyData placeholder instead of null, so the
                // caller's loop keeps reading past a bad row.
                documentData = new DocumentData();
                documentData.DummyData(); //dummy data insert existing file is invalid

            }

            return documentData;
        }

        public void Close()
        {
            try
            {
                // Calling Close with no open reader throws, and the exception is only logged.
                _dataReader.Close();
                _dataReader.Dispose();
                _dataReader = null;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in Close of SearchDataAdaptor");
                Logger.Log(ex);
            }
        }
    }

}
