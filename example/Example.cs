// Plays the COM client's part: Example <host> <port> <user> <password> "<sql>" [values...]
using System;
using KAcTipcaBD;

class Example
{
    static int Main(string[] args)
    {
        // The using block disposes the KAcTipca on both returns, including the early one after a
        // refused login.
        using (var kactipca = new KAcTipca())
        {
            IKAcTipca server = kactipca;
            server.Set_Appserver(args[0], args[1]);
            object loginOut;
            string error;
            // args[2] and args[3] are sent as user and password; any result other than 0 counts as
            // refused.
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login != 0)
                return 1;
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            // Everything from args[4] on goes as one array, with the SQL first and then the values
            // for its ? marks, all passed as strings.
            var sql = new object[args.Length - 4];
            Array.Copy(args, 4, sql, 0, sql.Length);
            object rows;
            int count = server.EjecutarSQL(sql, out rows, out error);
            Console.WriteLine("EjecutarSQL: " + count + " " + error);
            // Each element of the returned flat array is printed on its own line.
            foreach (var value in (object[])rows)
                Console.WriteLine(value);
            return 0;
        }
    }
}
