// Stand-in for the application server that KNmRanck talks to; it is not that server. It hosts the
// contract of src/ServiceReference/IKNmRanckWCF.cs on net.tcp with a plain in-memory store of data
// packets per provider, and has no database: EjecutarSQL returns the statement it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRanckBD.ServiceReference;

namespace KNmRanckServer
{
    /// <summary>
    /// One instance per session: it keeps the user who logged in; the store is shared by all.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRanckServicio : IKNmRanckWCF
    {
        #region Estado

        /// <summary>
        /// Provider name to its records (data packets), shared by every session.
        /// </summary>
        static readonly Dictionary<string, List<byte[]>> Almacen = new Dictionary<string, List<byte[]>>();

        /// <summary>
        /// User of this session; null until a good ProgramLogin.
        /// </summary>
        string usuario;

        #endregion

        #region Apoyo

        /// <summary>
        /// Prints the call and refuses it in a session that has not logged in.
        /// </summary>
        void Registrar(string operacion, object argumento)
        {
            Console.WriteLine(operacion + " " + argumento);
            if (usuario == null)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }

        /// <summary>
        /// Returns the records of a known provider; an unknown one is a fault.
        /// </summary>
        static List<byte[]> Registros(string ProviderName)
        {
            List<byte[]> registros;
            if (ProviderName == null || !Almacen.TryGetValue(ProviderName, out registros))
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            return registros;
        }

        /// <summary>
        /// Returns the text at position indice of the input, or null when there is none.
        /// </summary>
        static string Elemento(object[] pDataIN, int indice)
        {
            return pDataIN != null && pDataIN.Length > indice ? pDataIN[indice] as string : null;
        }

        /// <summary>
        /// Refuses a null or empty input with the operation's name.
        /// </summary>
        static void ExigirEntrada(bool vacia, string operacion)
        {
            if (vacia)
            {
                throw new FaultException(operacion + ": entrada vacia");
            }
        }

        #endregion

        #region Miembros de IKNmRanckWCF

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Elemento(pDataIN, 0);
            string clave = Elemento(pDataIN, 1);
            Console.WriteLine("ProgramLogin " + user);
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(clave))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName);
            lock (Almacen)
            {
                if (!Almacen.ContainsKey(ProviderName))
                {
                    Almacen[ProviderName] = new List<byte[]>();
                }
                Almacen[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName);
            lock (Almacen)
            {
                List<byte[]> registros = Registros(ProviderName);
                byte[][] enviados = (Count == -1 ? registros : registros.Take(Count)).ToArray();
                RecsOut = enviados.Length;
                return enviados.SelectMany(r => r).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames", "");
            lock (Almacen)
            {
                return string.Join(",", Almacen.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            lock (Almacen)
            {
                return Registros(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName);
            lock (Almacen)
            {
                Registros(ProviderName);
            }
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName);
            lock (Almacen)
            {
                List<byte[]> registros = Registros(ProviderName);
                if (string.IsNullOrEmpty(CommandText))
                {
                    throw new FaultException("Comando vacio");
                }
                registros.Clear();
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN.Length);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
            ExigirEntrada(string.IsNullOrEmpty(pStCodProg), "ActualizarSalidas");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma.Length);
            pDataOUT = pArrPrograma.Select(p => (object)string.Join("|", p, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN.Length);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN == null ? 0 : pDataIN.Length);
            ExigirEntrada(pDataIN == null || pDataIN.Length == 0, "AsignaEmpresa");
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sentencia = Elemento(pDataIN, 0);
            Registrar("EjecutarSQL", sentencia);
            if (string.IsNullOrEmpty(sentencia))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacia";
                return 1;
            }
            pDataOUT = new object[] { sentencia };
            pStError = "";
            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Starts the stand-in: KNmRanckServer.exe [port], 8523 by default.
    /// </summary>
    public static class Programa
    {
        /// <summary>
        /// Opens the service at net.tcp://localhost:{puerto}/KNmRanck, as ServiceWrapper reaches it.
        /// </summary>
        public static ServiceHost AbrirHost(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmRanckServicio));
            host.AddServiceEndpoint(typeof(IKNmRanckWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KNmRanck");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            AbrirHost(puerto);
            Console.WriteLine("Escuchando en net.tcp://localhost:" + puerto + "/KNmRanck");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
