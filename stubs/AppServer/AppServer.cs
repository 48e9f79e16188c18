// Stand-in for the application server behind IKAcTipcaWCF, which can't be had here: it hosts the
// contract over net.tcp, logs sessions in against the user and password it was started with, and
// hands SQL on to one in-memory SQLite database shared by all sessions.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KAcTipcaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    public class AppServerHost : ServiceHost
    {
        public readonly string User, Password;

        /// <summary>Opens the host at net.tcp://localhost:{port}/IKAcTipcaWCF.</summary>
        public AppServerHost(int port, string user, string password) : base(typeof(AppServer))
        {
            User = user;
            Password = password;
            AddServiceEndpoint(typeof(IKAcTipcaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKAcTipcaWCF");
            Open();
        }

        static void Main(string[] args)
        {
            new AppServerHost(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("AppServer listening at net.tcp://localhost:" + args[0] + "/IKAcTipcaWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Mono passes a FaultException's own text on to the client only with exception detail included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKAcTipcaWCF
    {
        static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");

        string user;
        object company;

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("Login required: call ProgramLogin on this session first");
        }

        /// <summary>Runs sql with values bound in order to its ? parameters; returns the rows read, or
        /// the rows changed when the statement reads none.</summary>
        static int Run(string sql, object[] values, List<object[]> rows)
        {
            lock (Db)
            {
                if (Db.State != System.Data.ConnectionState.Open)
                    Db.Open();
                using (var cmd = new SqliteCommand(sql, Db))
                {
                    foreach (var v in values)
                        cmd.Parameters.Add(new SqliteParameter { Value = v });
                    using (var r = cmd.ExecuteReader())
                    {
                        if (r.FieldCount == 0)
                            return r.RecordsAffected;
                        while (r.Read())
                        {
                            var row = new object[r.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                            rows.Add(row);
                        }
                        return rows.Count;
                    }
                }
            }
        }

        static object[] Values(object p)
        {
            if (p == null || p is DBNull) return new object[0];
            return p as object[] ?? new[] { p };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var host = (AppServerHost)OperationContext.Current.Host;
            if (pDataIN != null && pDataIN.Length >= 2 && host.User.Equals(pDataIN[0]) && host.Password.Equals(pDataIN[1]))
            {
                user = host.User;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Login refused: wrong user or password";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            var rows = new List<object[]>();
            var values = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, values, 0, values.Length);
            pStError = "";
            pDataOUT = new object[0];
            try
            {
                int n = Run((string)pDataIN[0], values, rows);
                var flat = new List<object>();
                foreach (var row in rows)
                    flat.AddRange(row);
                pDataOUT = flat.ToArray();
                return n;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return -1;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            try
            {
                Run(CommandText, Values(Params), new List<object[]>());
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            var rows = new List<object[]>();
            Run(CommandText == "" ? "select * from " + ProviderName : CommandText, Values(Params), rows);
            if (Count >= 0 && rows.Count > Count)
                rows.RemoveRange(Count, rows.Count - Count);
            RecsOut = rows.Count;
            return string.Join("\n", rows.ConvertAll(r => string.Join("\t", r)));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            ErrorCount = 0;
            try
            {
                Run((string)Delta, new object[0], new List<object[]>());
                return null;
            }
            catch (SqliteException e)
            {
                ErrorCount = 1;
                return e.Message;
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            var rows = new List<object[]>();
            Run("select name from sqlite_master where type = 'table' order by name", new object[0], rows);
            return string.Join(",", rows.ConvertAll(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            var rows = new List<object[]>();
            Run("select name from pragma_table_info(?)", new object[] { ProviderName }, rows);
            return string.Join(",", rows.ConvertAll(r => r[0]));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return string.Join(",", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Row;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine(user + " ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
            Console.WriteLine(user + " AsignaEmpresa " + company);
        }
    }
}
