/*
 * Hands out SQL Anywhere commands over two connections that are opened lazily and cached between
 * calls. The server connection uses the connection string from ProxyToQb. It also runs the grants
 * that give the search user its login and read access. The search-user connection reuses that
 * string with the search user's name and a fresh random password, so it can only open after those
 * grants have run over the server connection. Each Close method disposes its connection and clears
 * the field, so the next command request reopens it, and for the search user this means new grants
 * with a new password.
 */
using System;
using iAnywhere.Data.SQLAnywhere;
using ManagedCommon.Utils;

namespace QBSearchIndexer
{
    public class ConnectionManager
    {
        /// <summary>
        /// Cached server connection, shared by every command from GetServerConnectionCommand,
        /// including the grant commands issued for the search user.
        /// </summary>
        private SAConnection _serverConnection = null;
        /// <summary>
        /// Cached search-user connection; null means the next GetSIUserConnection call grants
        /// access again and opens a new connection.
        /// </summary>
        private SAConnection _siUserConnection = null;
        /// <summary>
        /// Password set by the latest GRANT CONNECT; it is replaced each time the search-user
        /// connection is rebuilt.
        /// </summary>
        private string _currentSearchUserPassword = string.Empty;
        private string _databaseFilename = string.Empty;
        private const string _connectionString = @"UID=""{0}"";PWD=""{1}"";DBN={2};ENG={3};DBF=""{4}""";
        private const string _searchUserCredentials = @"UID=""{0}"";PWD=""{1}""";
        private const string _searchUserId = "SearchIndexUser99fb8c997";
        private const string GrantConnectToSearchUserStatement = @"GRANT CONNECT TO {0} IDENTIFIED BY ""{1}""";
        private const string RevokeConnectFromSearchUserStatement = "GRANT CONNECT TO "+_searchUserId;
        private const string GrantSelectOnView = "GRANT SELECT ON QBAdminGroup.v_search_data TO "+ _searchUserId + " FROM QBAdminGroup";
        /// <summary>
        /// Created on the first read of Instance; the constructor is public, so other instances
        /// with their own connections can still exist.
        /// </summary>
        static private ConnectionManager _instance = null;
        static public ConnectionManager Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new ConnectionManager();
                }
                return _instance;
            }
        }

        readonly ProxyToQb _proxyToQb = new ProxyToQb();

        public ConnectionManager()
        { }

        public void SetFileName(string dbFileName)
        {
            _databaseFilename = dbFileName;
        }

        private SAConnection GetServerConnection( )
        {
            if(_serverConnection == null)
            {             
                    string connectionString = _proxyToQb.GetDbConnectionString();
                    // With pooling off, closing this connection ends its session instead of
                    // returning it to a pool.
                    connectionString += ";Pooling=false";

                    // Kept only once it is open, so the next call tries again after a failed open.
                    var connection = new SAConnection(connectionString);
                    connection.Open();
                    _serverConnection = connection;
                
            }
            return _serverConnection;
        }

        private SAConnection GetSIUserConnection()
        {
            if (_siUserConnection == null)
            {
                // Format "N" gives 32 hex digits with no dashes, so each new search-user
                // connection uses a new password.
                _currentSearchUserPassword = Guid.NewGuid().ToString("N");

                // The grants run over the server connection; the command is disposed when this
                // block ends, while that connection stays cached.
                using (SACommand command = GetServerConnectionCommand())
                {
                    try
                    {
                        // IDENTIFIED BY sets the search user's password to the one just generated,
                        // so this must run before the Open below, which logs in with it.
                        command.CommandText = string.Format(GrantConnectToSearchUserStatement, _searchUserId, _currentSearchUserPassword);
                        command.ExecuteNonQuery();
                        command.CommandText = GrantSelectOnView;
                        command.ExecuteNonQuery();

                        string connectionString = BuildSearchIndexUserConnectionString(_currentSearchUserPassword);

                        _siUserConnection = new SAConnection(connectionString);
                        _siUserConnection.Open();
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Exception raised in GetSIUserConnection of Connection manager");
                        Logger.Log(e);
                        // Clearing the field, even when it holds a connection that failed to open,
                        // makes the next call repeat the grants with a new password.
                        _siUserConnection = null;
                        throw e;
                    }
                }
            }
            return _siUserConnection;
        }

        string BuildSearchIndexUserConnectionString(string password)
        {
            // Starting from the server's connection string keeps the same server and database
            // settings; only user, password and pooling are replaced.
            SAConnectionStringBuilder sacb = new SAConnectionStringBuilder( _proxyToQb.GetDbConnectionString());
            sacb.UserID = _searchUserId;
            sacb.Password = password;
            sacb.Pooling = false;
            return sacb.ToString();
        }

        public SACommand GetServerConnectionCommand()
        {
            try
            {
                // The caller owns the returned command and disposes it; the connection itself
                // stays open and cached.
                return GetServerConnection().CreateCommand();
            }
            catch (Exception e)
            {
                Logger.Log("Exception raised in GetServerConnectionCommand");
                Logger.Log(e);
                throw e;
            }
        }

        public SACommand GetSearchUserConnectionCommand()
        {
            SACommand command = null;
            SAConnection conn = null;
            try
            {
                conn = GetSIUserConnection();
                if (conn != null)
                {
                    command = conn.CreateCommand();
                }
            }
            catch (Exception e )
            {
                Logger.Log("Exception raised in GetSearchUserConnectionCommand of ConnectionManager");
                Logger.Log(e);
                // conn is null when GetSIUserConnection threw, which already cleared its field;
                // otherwise the connection on which CreateCommand failed is closed before the
                // error is rethrown.
                if (conn != null)
                {
                    try
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    catch (Exception e2)
                    {
                        Logger.Log("Exception raised in GetSearchUserConnectionCommand exception handler while closing connection");
                        Logger.Log(e2);
                    }
                }
                throw e;
            }
            return command;
        }

        public void CloseSearchIndexUserConnection()
        {
            try
            {
                // After this, the next GetSearchUserConnectionCommand call grants a new password
                // and opens a new connection.
                if (_siUserConnection != null)
                {
                    _siUserConnection.Close();
                    _siUserConnection.Dispose();
                    _siUserConnection = null;
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception raised in CloseSearchIndexUserConnection of ConnectionManager");
                Logger.Log(e);
            }
        }

        /// <summary>
        /// This function is called to close server connection
        /// </summary>
        public void CloseSearchIndexDBConnection()
        {
            try
            {
                // Errors while closing are logged and not rethrown; the field is cleared only
                // after Close and Dispose both succeed.
                if (_serverConnection != null)
                {
                    _serverConnection.Close();
                    _serverConnection.Dispose();
                    _serverConnection = null;
                }
            }
            catch (Exception e)
            {
                Logger.Log("Exception raised in CloseSearchIndexDBConnection of ConnectionManager");
                Logger.Log(e);
            }
        }

    }
}
