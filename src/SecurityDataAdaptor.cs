/*
 * Reads the index encryption key and IV from the company database's preference tables over SQL
 * Anywhere, each through its own query and reader. ExecuteCommand opens both readers, ReadData
 * takes the first row of each into a SecurityDataDoc, and Close releases them. That order is
 * required, since ReadData uses readers that only ExecuteCommand sets.
 */
using System;
using System.Data;
using iAnywhere.Data.SQLAnywhere;

namespace QBSearchIndexer
{
    class SecurityDataAdaptor : IDataAdaptor
    {
        /// <summary>
        /// Joins preference names to their values. The first matching row is taken as the key.
        /// </summary>
        private const string keyQuery = "Select preference_value from cf_pref_attribute, cf_pref_attribute_value " +
                    "where cf_pref_attribute.preference_id = cf_pref_attribute_value.preference_id and " +
                    "cf_pref_attribute.preference_name = 'QBSEARCH.INDEXSECURITYKEY'";

        private const string IVQuery = "Select preference_value from cf_pref_attribute, cf_pref_attribute_value " +
                    "where cf_pref_attribute.preference_id = cf_pref_attribute_value.preference_id and " +
                    "cf_pref_attribute.preference_name = 'QBSEARCH.INDEXSECURITYIV'";

        IDataReader _keyReader;
        IDataReader _IVReader;
        /// <summary>
        /// Both commands come from the shared connection manager. Errors are logged and rethrown,
        /// so true only means both readers opened.
        /// </summary>
        public bool ExecuteCommand()
        {
            try
            {
                SACommand keyCmd = ConnectionManager.Instance.GetServerConnectionCommand();
                SACommand IVCmd = ConnectionManager.Instance.GetServerConnectionCommand();
                
                keyCmd.CommandText = SecurityDataAdaptor.keyQuery;
                _keyReader = keyCmd.ExecuteReader(CommandBehavior.SingleResult);

                IVCmd.CommandText = SecurityDataAdaptor.IVQuery;
                _IVReader = IVCmd.ExecuteReader(CommandBehavior.SingleResult);
                
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in ExecuteCommand of SecurityDataAdaptor");
                Logger.Log(ex);
                throw ex;
            }

            return true;
        }

        public object ReadData()
        {
            SecurityDataDoc _securityDataDoc = null;

            try
            {
                _securityDataDoc = new SecurityDataDoc(GetKey(), GetIV());
                
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in ReadData of SecurityDataAdaptor");
                Logger.Log(ex);
                throw ex;
            }
            return _securityDataDoc;
        }
        
        private string GetKey()
        {
            // Only the first row is read, and its first column must be a string for the cast to
            // succeed.
            _keyReader.Read();
            return (string)_keyReader[0];
        }

        private string GetIV()
        {
            _IVReader.Read();
            return (string)_IVReader[0];
        }

        /// <summary>
        /// Errors are logged and swallowed. If the key reader throws, for example when
        /// ExecuteCommand never ran, the IV reader lines are skipped.
        /// </summary>
        public void Close()
        {
            try
            {
                _keyReader.Close();
                _keyReader.Dispose();
                _keyReader = null;
                _IVReader.Close();
                _IVReader.Dispose();
                _IVReader = null;

            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in Close of securityDataAdaptor");
                Logger.Log(ex);
            }
        }
    }
}
