using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KAcTipcaBD;
using Midas;
using Xunit;

namespace KAcTipcaBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in application server on a free loopback port and drives KAcTipca as a
    /// COM client does, through IKAcTipca and Midas.IAppServer.
    /// </summary>
    public class KAcTipcaTests : IDisposable
    {
        /// <summary>
        /// Expected at the end of the COMException message once the host has gone.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        // Takes the server over a second, so the call times out after the server has run it.
        const string SlowInsert = "insert into {0} (a) select count(*) from (with recursive c(x) as (select 1 union all select x + 1 from c where x < 3000000) select x from c)";
        /// <summary>
        /// Kept so that RestartServer reopens on the address KAcTipca already points at.
        /// </summary>
        readonly int port;
        AppServerHost host;
        readonly KAcTipca kactipca = new KAcTipca();
        IKAcTipca Server { get { return kactipca; } }
        IAppServer App { get { return kactipca; } }
        object owner = "";

        public KAcTipcaTests()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped at once so the
            // host can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = new AppServerHost(port, "ana", "clave");
            // Only sets the address and does not log in, so Failures_ReachComAsCOMException starts
            // without a session.
            Server.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Exceptions from Dispose are dropped so that host.Abort still runs.
            try { kactipca.Dispose(); } catch (Exception) { }
            host.Abort();
        }

        /// <summary>
        /// Logs in with the credentials the host was started with, because every server call but
        /// ProgramLogin checks for a login.
        /// </summary>
        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        /// <summary>
        /// The first argument is the SQL and the rest are bound in order to its ? marks; the call
        /// must report no error.
        /// </summary>
        object[] Sql(params object[] sqlAndValues)
        {
            object dataOut;
            string error;
            Server.EjecutarSQL(sqlAndValues, out dataOut, out error);
            Assert.Equal("", error);
            return (object[])dataOut;
        }

        /// <summary>Makes calls on KAcTipca's current channel time out after 200 ms.</summary>
        void TimeOutSoon()
        {
            // Reads KAcTipca's private field com by reflection as the WCF channel. The 200 ms
            // limit is far below the second SlowInsert takes, so that call times out while the
            // server keeps running it.
            var channel = (IContextChannel)typeof(KAcTipca).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactipca);
            channel.OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        void RestartServer()
        {
            // Dropping the host ends every session, and the new host starts with no one logged in.
            host.Abort();
            host = new AppServerHost(port, "ana", "clave");
        }

        [Fact]
        public void ProgramLogin_RefusesWrongPasswordAndAcceptsTheRightOne()
        {
            object dataOut;
            string error;
            // The server answers a wrong password with 1 and an error that says the login was
            // refused.
            Assert.NotEqual(0, Server.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Contains("refused", error);

            Assert.Equal(0, Server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            // Under Mono, a call on a channel whose server has gone times out.
            host.Abort();
            // The lost server is expected to show up as a nonzero result, not as an exception.
            Assert.NotEqual(0, Server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            Login();
            // Host and test read the same machine clock, so a minute either way is ample.
            Assert.InRange(Server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_RunsStatementsWithValuesAndReportsErrorsAsText()
        {
            Login();
            Sql("create table sql_job (a integer, b text)");
            Sql("insert into sql_job values (?, ?)", 1, "uno");
            object dataOut;
            string error;
            // The result is the row count, 1, and SQLite integers come back as long, hence 1L.
            Assert.Equal(1, Server.EjecutarSQL(new object[] { "select a, b from sql_job where a = ?", 1 }, out dataOut, out error));
            Assert.Equal(new object[] { 1L, "uno" }, (object[])dataOut);

            // A SQL error comes back as -1 with SQLite's message, which names the table, and not
            // as an exception.
            Assert.Equal(-1, Server.EjecutarSQL(new object[] { "select * from no_such_table" }, out dataOut, out error));
            Assert.Contains("no_such_table", error);

            TimeOutSoon();
            Assert.Throws<COMException>(() => Server.EjecutarSQL(new object[] { string.Format(SlowInsert, "sql_job") }, out dataOut, out error));
            // 2 is the row inserted above plus the single row SlowInsert still wrote after the
            // timeout.
            Assert.Equal(new object[] { 2L }, Sql("select count(*) from sql_job"));
        }

        [Fact]
        public void Generic_CarriesAnArrayAndSendsDBNullAsOneEmptyString()
        {
            Login();
            object dataOut;
            Assert.Equal(2, Server.Generic(new object[] { "a", 2 }, out dataOut));
            Assert.Equal(new object[] { "a", 2 }, (object[])dataOut);

            // DBNull is expected to arrive as one empty string, so the server echoes one element
            // and returns 1.
            Assert.Equal(1, Server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void ProgramCalls_ReachTheServer()
        {
            Login();
            var serverOutput = new StringWriter();
            var console = Console.Out;
            // The host runs in this process, so its Console output is captured here, and finally
            // restores the console even if a call throws.
            Console.SetOut(serverOutput);
            try
            {
                Server.ActualizarSalidas("NOM01");
                Server.AsignaEmpresa(new object[] { "EMP7" });
            }
            finally { Console.SetOut(console); }
            Assert.Contains("ana ActualizarSalidas NOM01", serverOutput.ToString());
            Assert.Contains("ana AsignaEmpresa EMP7", serverOutput.ToString());

            object paths;
            Server.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "", "A", "ana", out paths);
            Assert.Equal(new object[] { "NOM01", "NOM02" }, (object[])paths);
            // The server returns the length of the array it receives.
            Assert.Equal(3, Server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AS_GetRecords_SendsNullTextAndDBNullAsEmptyWrapsOneValueAndResetsParams()
        {
            Login();
            Sql("create table records_job (a integer, b text)");
            Sql("insert into records_job values (1, 'uno'), (2, 'dos')");
            int recs;
            object parameters = DBNull.Value;
            // A null CommandText must reach the server as empty text so that it selects the whole
            // provider table. Rows are joined by newlines and columns by tabs, and a Count of -1
            // sets no limit.
            Assert.Equal("1\tuno\n2\tdos", App.AS_GetRecords("records_job", -1, out recs, 0, null, ref parameters, ref owner));
            Assert.Equal(2, recs);

            // A lone value is expected to be wrapped as one parameter for the single ? mark.
            parameters = 2;
            Assert.Equal("dos", App.AS_GetRecords("records_job", -1, out recs, 0, "select b from records_job where a = ?", ref parameters, ref owner));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_GivesDBNullWhenAppliedAndTheErrorCountWhenNot()
        {
            Login();
            Sql("create table updates_job (a integer)");
            int errors;
            // The server returns null when the statement runs, and KAcTipca is expected to pass
            // that on as DBNull.
            Assert.Equal(DBNull.Value, App.AS_ApplyUpdates("updates_job", "insert into updates_job values (5)", 0, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { 5L }, Sql("select a from updates_job"));

            Assert.NotEqual(DBNull.Value, App.AS_ApplyUpdates("updates_job", "insert into nowhere values (5)", 0, out errors, ref owner));
            Assert.Equal(1, errors);

            TimeOutSoon();
            Assert.Throws<COMException>(() => App.AS_ApplyUpdates("updates_job", string.Format(SlowInsert, "updates_job"), 0, out errors, ref owner));
            // 2 is the row holding 5 plus the row SlowInsert wrote; the failed insert added none.
            Assert.Equal(new object[] { 2L }, Sql("select count(*) from updates_job"));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsParams()
        {
            Login();
            Sql("create table execute_job (a integer)");
            object parameters = 7;
            App.AS_Execute("execute_job", "insert into execute_job values (?)", ref parameters, ref owner);
            Assert.Equal(new object[] { 7L }, Sql("select a from execute_job"));
        }

        [Fact]
        public void ProviderQueries_ReachTheServer()
        {
            Login();
            Sql("create table provider_job (a integer, b text)");
            // Contains is used because the shared database also holds other tests' tables.
            Assert.Contains("provider_job", ((string)App.AS_GetProviderNames()).Split(','));
            // A table's parameter names are its column names, in column order.
            Assert.Equal("a,b", App.AS_GetParams("provider_job", ref owner));
            Assert.Equal("", App.AS_DataRequest("provider_job", DBNull.Value));
            Assert.Equal("fila", App.AS_RowRequest("provider_job", "fila", 0, ref owner));
        }

        [Fact]
        public void Dispose_ClosesTheConnection()
        {
            Login();
            kactipca.Dispose();
            object dataOut;
            Assert.Throws<COMException>(() => Server.Generic(new object[] { "a" }, out dataOut));
        }

        [Fact]
        public void LostConnection_ReconnectsLogsInAgainAndRetries()
        {
            Login();
            Sql("create table reconnect_job (a integer)");
            Sql("insert into reconnect_job values (1)");
            // The restarted host has lost the login but keeps the table, so the call below
            // succeeds only after a fresh login on a new session.
            RestartServer();
            int recs;
            object parameters = DBNull.Value;
            Assert.Equal("1", App.AS_GetRecords("reconnect_job", -1, out recs, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void Failures_ReachComAsCOMException()
        {
            object dataOut;
            // Without a login, the server's fault text is expected to reach COM unchanged.
            var fault = Assert.Throws<COMException>(() => Server.Generic(new object[] { "a" }, out dataOut));
            Assert.Equal("Login required: call ProgramLogin on this session first", fault.Message);

            Login();
            RestartServer();
            object parameters = "";
            Assert.Throws<COMException>(() => App.AS_Execute("p", "select 1", ref parameters, ref owner));

            // The address is set again and a login made before the next case, which needs a live
            // session.
            Server.Set_Appserver("localhost", port.ToString());
            Login();
            host.Abort();
            var lost = Assert.Throws<COMException>(() => Server.Generic(new object[] { "a" }, out dataOut));
            // Expects the full name of a System exception type followed directly by Inactivity,
            // with nothing else around them.
            Assert.Matches(@"^System\.[\w.]+Exception" + Inactivity + "$", lost.Message);
        }
    }
}
