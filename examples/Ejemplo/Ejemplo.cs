// Plays the part of the client program, which would create KNmRanckBD.KNmRanck through COM.
// Ejemplo.exe host:port service user password
using System;
using KNmRanckBD;

namespace Ejemplo
{
    /// <summary>
    /// The arguments are read by position: host:port, service, user, password.
    /// </summary>
    static class Programa
    {
        static int Main(string[] args)
        {
            KNmRanck servidor = new KNmRanck();
            // Set_Appserver has to be called before any other member; the tests expect a call made
            // without it to throw COMException.
            servidor.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            // A result of 1 means the login was refused, and error then holds the reason; the
            // program exits with code 1.
            Console.WriteLine("ProgramLogin: " + login + (login == 1 ? " " + error : ""));
            if (login == 1)
            {
                servidor.Dispose();
                return 1;
            }

            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());

            int errores;
            object owner = null;
            // The three-byte packet is applied to provider Clientes, so the AS_GetRecords below
            // has a record to read back.
            servidor.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, 0, out errores, ref owner);
            int recs;
            object parametros = DBNull.Value;
            // With Count 1, KNmRanckServer returns the bytes of at most one packet, and recs is
            // how many it sent.
            object paquete = servidor.AS_GetRecords("Clientes", 1, out recs, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + BitConverter.ToString((byte[])paquete) + " RecsOut " + recs);

            int sql = servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + sql);

            servidor.Dispose();
            return 0;
        }
    }
}
